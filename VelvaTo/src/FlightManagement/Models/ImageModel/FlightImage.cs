/*
 * Describes one captured image of a flight. It holds where the image was triggered, its flight
 * line and its index on that line, its ID, its camera configuration and its file paths, plus
 * editable review state such as duplicate flags, notes and tags. Several constructors cover
 * different sources. Only the constructor that takes a LoggedImage fills the preview and raw
 * paths, the low-res preview path and IsMissed from the log record.
 */
using VelvaTo.CameraSystem;
using VelvaTo.FlightManagement.Helpers;
using VelvaTo.FlightManagement.PostFlight.LogLineParsers;
using P1Infrastructure.Utils;
using System.Collections.Generic;

namespace VelvaTo.FlightManagement.Models.ImageModel
{
    public class FlightImage
    {
        public int LineNumber { get; }
        public int NumberInLine { get; }
        public Position TriggerPosition { get; }
        public string RawFilePath { get; }
        public string OriginalPreviewFilePath { get; }

        public string LowResPreviewFilePath { get; }
        public ulong ImageID { get; } 
        public CameraConfiguration Configuration { get; }
        public virtual bool IsInROI { get; set; }

        public BasicLogLineParser.LoggedImage LoggedImage { get; protected set; }
        public virtual bool IsDuplicate { get; set; } 
        
        public virtual bool IsDuplicateInWorkingSet { get; set; } 
        public virtual int DuplicateState { get; set; }
        /// <summary>
        /// Get-only, so it is set solely by the LoggedImage constructor; every other constructor
        /// leaves it false.
        /// </summary>
        public bool IsMissed { get; }
        public virtual string Notes { get; set; } = "";

        public virtual List<string> Tags { get; set; } = new List<string>(); 

        public FlightImage(Position triggerPosition, ulong imageID, int lineNumber, int numberInLine, CameraConfiguration configuration)
        {
            TriggerPosition = triggerPosition;
            ImageID = imageID;
            LineNumber = lineNumber;
            NumberInLine = numberInLine;
            Configuration = configuration;
        }

        /// <summary>
        /// Chains to the path constructor with the logged values. In the default unchecked context,
        /// a negative ImageID becomes a very large ulong; for example, -1 gives
        /// 18446744073709551615.
        /// </summary>
        public FlightImage(BasicLogLineParser.LoggedImage loggedImage, CameraConfiguration configuration)
            : this(loggedImage.Position,
                   loggedImage.PreviewPath,
                   loggedImage.RawFilePath,
                   loggedImage.LineNum,
                   loggedImage.NumInLine,
                   (ulong)loggedImage.ImageID,
                   configuration)
        {
            LoggedImage = loggedImage;
            LowResPreviewFilePath = loggedImage.LowResPreviewPath;
            // Missed captures carry negative IDs (-1, -2, ...) from MissionExecutionLogLineParser.
            // int.MinValue is LoggedImage's "not set" marker, so an image with no ID is not
            // counted as missed.
            IsMissed = loggedImage.ImageID < 0 && loggedImage.ImageID != int.MinValue;
        }

        /// <summary>
        /// Keeps the caller's IDs and position but takes the low-res path from loggedImage; the
        /// preview and raw paths stay null.
        /// </summary>
        public FlightImage(Position triggerPosition, ulong imageID, int lineNumber, int numberInLine, 
            CameraConfiguration configuration, BasicLogLineParser.LoggedImage loggedImage) 
            : this(triggerPosition, imageID, lineNumber, numberInLine,  configuration)
        {
            LoggedImage = loggedImage;
            LowResPreviewFilePath = loggedImage.LowResPreviewPath;
        }

        public FlightImage(Position triggerPosition, string previewFilePath, string rawFilePath, int lineNumber, int numberInLine, ulong imageID, CameraConfiguration configuration)
        {
            TriggerPosition = triggerPosition;
            OriginalPreviewFilePath = previewFilePath;
            RawFilePath = rawFilePath;
            LineNumber = lineNumber;
            NumberInLine = numberInLine;
            ImageID = imageID;

            Configuration = configuration;
        }

        /// <summary>
        /// Minimal form: ImageID is 0, and Configuration and all paths are null.
        /// </summary>
        public FlightImage(Position triggerPosition, int lineNumber, int numberInLine)
        {
            TriggerPosition = triggerPosition;
            LineNumber = lineNumber;
            NumberInLine = numberInLine;
        }
    }
}
