/*
 * Renames camera image files in one folder whose names still have an eight-character, dot,
 * three-character shape, using each image's metadata and its matching capture. Outside rename-only
 * mode it also collects log lines for them. Two data events drive the work through the
 * EventHandlerThread base. Reaching a flight line starts a rename pass, and mission end starts a
 * final pass and then rewrites the three exif logs. Both paths run inside MutexAccess. The pending
 * lists are filled by CreateLogLines and emptied by WriteExifLogLines, WriteImageLog or
 * OnTerminate.
 */
using EngineUtils;
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Common.PositionedModels.CaptureModel;
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using ImageEngine.Contract;
using P1.ImageSdk;
using VelvaTo.FlightManagement.Helpers;
using static VelvaTo.FlightManagement.PostFlight.LogLineParsers.BasicLogLineParser;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using P1WindowsFoundation.FileNameBuilder;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using Time = VelvaTo.FlightManagement.PostFlight.LogLineParsers.BasicLogLineParser.Time;

namespace iXFlight.FlightManagement.ImageManagement
{
    internal class ImageNamesChecker : EventHandlerThread, IDisposable
    {
        /// <summary>
        /// Pending CSV exif lines, one per renamed image, kept until the mission-end rewrite merges
        /// them into the existing CSV log files.
        /// </summary>
        private readonly List<string> _exifLogs;
        /// <summary>
        /// Pending space-separated exif lines, built in step with _exifLogs so that both lists hold
        /// the same images in the same order.
        /// </summary>
        private readonly List<string> _exifTabLogs;
        /// <summary>
        /// Pending "weeks-seconds then filename" lines for the image id log, sorted by
        /// ReorderImageId when written.
        /// </summary>
        private readonly List<string> _imageIdLogs;
        /// <summary>
        /// Entries for the "ImageLog" application log, added only for images whose capture was
        /// found; WriteImageLog flushes them after every check.
        /// </summary>
        private readonly List<LoggedImage> _loggedImages;
        private readonly string _folderPath;
        private IFileNameBuildingService _fileNameBuildingService;
        private CameraSettingsEventGroup _cameraSettingsEventGroup;

        private readonly string _exifLogName;
        private readonly string _exifTabLogName;
        private readonly string _imageIdLogName;

        private readonly string _cameraSerial;
        /// <summary>
        /// Maps an image's capture number to its Capture, or returns null; it is set to null on
        /// terminate, after which FindCaptureForImage reports no capture.
        /// </summary>
        private Func<ulong, Capture> _captureFinderFunc;
        /// <summary>
        /// Serialises the event-triggered check and write work through MutexAccess.
        /// </summary>
        private Mutex _mutex;
        private bool _disposed;
        /// <summary>
        /// True in rename-only mode, where no log lines are built, MissionIsFinished is not
        /// unsubscribed and WriteImageLog is skipped.
        /// </summary>
        private readonly bool _isOnlyRename;

        private readonly FlightControlEventGroup _flightControlEventGroup;
        private readonly FlightViewEventGroup _flightViewEventGroup;

        /// <summary>
        /// External gate checked at the start of every CheckImageFilenames call; when it returns
        /// false the whole pass, including the image log flush, is skipped.
        /// </summary>
        private readonly Func<bool> _canRunCheckFunc;

        #region Events

        /// <summary>
        /// Values are passed as client ids when subscribing, and HandleDataEvent casts clientId
        /// back to this enum to choose the handler.
        /// </summary>
        private enum EventId
        {
            kOwnShipOnFlightLine = 1,
            kOnMissionEnd
        }

        #endregion //Events

        #region Constructors

        /// <summary>
        /// Rename-only constructor: it chains to the full constructor with empty log names, and
        /// then sets the flag that stops log lines and the image log being produced.
        /// </summary>
        public ImageNamesChecker(
            string folderPath, string cameraSerial, Func<ulong, Capture> captureFinderFunc, Func<bool> canRunCheckFunc,
            IFileNameBuildingService fileNameBuildingService, CameraSettingsEventGroup cameraSettingsEventGroup,
            FlightControlEventGroup flightControlEventGroup, FlightViewEventGroup flightViewEventGroup) : this(
            folderPath, "", "", "", cameraSerial, captureFinderFunc, canRunCheckFunc, fileNameBuildingService,
            cameraSettingsEventGroup, flightControlEventGroup, flightViewEventGroup)
        {
            _isOnlyRename = true;
        }

        /// <summary>
        /// Full constructor: it stores the log file names used later by WriteExifLogLines, names
        /// the handler thread after the camera serial and subscribes to the flight events straight
        /// away, so events can arrive as soon as it returns.
        /// </summary>
        public ImageNamesChecker(
            string folderPath, string exifLogName, string exifTabLogName, string imageIdLogName, string cameraSerial,
            Func<ulong, Capture> captureFinderFunc, Func<bool> canRunCheckFunc, IFileNameBuildingService fileNameBuildingService,
            CameraSettingsEventGroup cameraSettingsEventGroup,
            FlightControlEventGroup flightControlEventGroup, FlightViewEventGroup flightViewEventGroup) : base(
            $"ImageNamesChecker-{cameraSerial}", ThreadPriority.Normal, true)
        {
            _folderPath = folderPath;
            _cameraSerial = cameraSerial;
            _exifLogName = exifLogName;
            _exifTabLogName = exifTabLogName;
            _imageIdLogName = imageIdLogName;
            _loggedImages = new List<LoggedImage>();
            _exifLogs = new List<string>();
            _exifTabLogs = new List<string>();
            _imageIdLogs = new List<string>();

            _mutex = new Mutex();

            _captureFinderFunc = captureFinderFunc;
            _canRunCheckFunc = canRunCheckFunc;
            _fileNameBuildingService = fileNameBuildingService;
            _cameraSettingsEventGroup = cameraSettingsEventGroup;
            _flightControlEventGroup = flightControlEventGroup;
            _flightViewEventGroup = flightViewEventGroup;
            _isOnlyRename = false;

            SubscribeDataEvents();
            Logger.LogDebug($"ImageNamesChecker: new checker for {folderPath} and {cameraSerial}");
        }

        #endregion //Constructors

        #region Methods

        /// <summary>
        /// Collects candidate files first and renames them afterwards, so File.Move does not run
        /// while Directory.GetFiles results are still being walked.
        /// </summary>
        private void CheckImageFilenames()
        {
            if(!_canRunCheckFunc.Invoke())
            {
                Logger.LogDebug($"ImageNamesChecker: skipping check, not allowed to run");
                return;
            }
            Logger.LogDebug($"ImageNamesChecker: looking for randoms at {_folderPath}...");
            var toRename = new List<string>();
            foreach (var path in Directory.GetFiles(_folderPath))
            {
                // The comparison is case-sensitive, so a file ending in ".iiq" is not treated as a
                // candidate.
                if(Path.GetExtension(path) != ".IIQ")
                    continue;
                string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(path);
                if(!fileNameWithoutExtension.Contains('.'))
                    continue;
                string[] fileNameParts = fileNameWithoutExtension.Split(".");
                // Only a name of exactly two parts, eight characters then three, passes. For
                // example "AB12CD34.X7Z.IIQ" is renamed, but "AB12CD34.X7.IIQ" or "A.B.C.IIQ" are
                // left alone.
                if(fileNameParts.Length != 2 || fileNameParts[0].Length != 8 || fileNameParts[1].Length != 3)
                    continue;
                toRename.Add(path);
            }

            if(toRename.Count > 0)
            {
                Logger.LogDebug($"ImageNamesChecker: found {toRename.Count} randoms at {_folderPath}");
                RenameImages(toRename);
            }
            else
                Logger.LogDebug($"ImageNamesChecker: no randoms at {_folderPath}");

            // Flushes _loggedImages even when nothing was renamed, so entries left from an earlier
            // pass are still written.
            if(!_isOnlyRename)
                WriteImageLog();
        }

        /// <summary>
        /// Each file is handled in its own try block, so a failure is logged and the loop continues
        /// with the next path.
        /// </summary>
        private void RenameImages(List<string> toRename)
        {
            foreach(var path in toRename)
            {
                IRawImage rawImage = null;
                try
                {
                    var sdkImage = new RawImage(path);
                    rawImage = EntryPoint.CreateImage(sdkImage);
                    // The capture is looked up by the metadata capture number; a null capture
                    // later gives the no-line id, index -1 and "XXXX" log fields.
                    FindCaptureForImage(rawImage.Metadata.CaptureNumber, out Capture capture);
                    DateTime gpsTimeStamp = sdkImage != null ? rawImage.Metadata.GpsTimeStampUTC : DateTime.MinValue;
                    // A GPS time equal to DateTime.MinValue counts as unset and is replaced by
                    // local time, so the fallback name still carries a time.
                    gpsTimeStamp = gpsTimeStamp == DateTime.MinValue ? DateTime.Now : gpsTimeStamp;
                    string cameraAndTime;
                    try
                    {
                        // Uses the part after the first ':' of the serial. "AB:1234" gives
                        // "1234-...", while a serial without ':' throws IndexOutOfRange and falls
                        // back to the whole serial. hh is the 12-hour field, so 14:05:09.123456
                        // becomes "02-05-09-123456".
                        cameraAndTime = $"{_cameraSerial.Split(":")[1]}-{gpsTimeStamp:hh-mm-ss-ffffff}";
                    }
                    catch
                    {
                        cameraAndTime = $"{_cameraSerial}-{gpsTimeStamp:hh-mm-ss-ffffff}";
                    }
                    // Index -1 for a missing capture keeps the Black_ref prefix below limited to a
                    // found capture whose original index is 0.
                    FlightLineId line = capture?.FlightLineId ?? CaptureInfo.NoLineNumber;
                    int originalIndex = capture?.OriginalIndex ?? -1;
                    var cameraName = _cameraSettingsEventGroup.CameraName.Data != "" ? _cameraSettingsEventGroup.CameraName.Data : "XXXX";
                    var customFileName = _fileNameBuildingService.GetResolvedString(
                        new ImageHandler.FileNameParamsImpl(rawImage, line, originalIndex, cameraName));
                    // An empty result from the naming service falls back to the camera-and-time
                    // name.
                    customFileName = customFileName == "" ? cameraAndTime : customFileName;
                    if (originalIndex == 0)
                        customFileName = $"Black_ref_{customFileName}";
                    // For a model string containing "280" an L or R suffix is added, L when the
                    // XMP text contains "Left", before the extension is attached.
                    if(rawImage.Metadata.Model.Contains("280"))
                    {
                        String orientation = rawImage.Metadata.Xmp.Contains("Left") ? "L" : "R";
                        customFileName += orientation;
                    }
                    customFileName += ".IIQ";
                    string oldFileName = Path.GetFileName(path);
                    // Builds the new path by substituting the file name inside the old path, so
                    // the file stays in the same folder.
                    string newPath = path.Replace(oldFileName, customFileName);
                    // The image is disposed before File.Move, so the move is not attempted while
                    // this image object still holds the file; the finally block disposes it again
                    // on the error path.
                    rawImage.Dispose();
                    Thread.Sleep(100);
                    File.Move(path, newPath);
                    Logger.LogDebug($"ImageNamesChecker: renamed {oldFileName} to {customFileName}");

                    // Log lines are built only after a successful move, so they carry the new file
                    // name.
                    if(!_isOnlyRename)
                        CreateLogLines(customFileName, rawImage.Metadata, capture, _cameraSettingsEventGroup);
                }

                catch(Exception e)
                {
                    Logger.LogError($"ImageNamesChecker: failed to rename {path}. {e.Message}");
                }
                finally
                {
                    rawImage?.Dispose();
                }
            }
        }

        /// <summary>
        /// Gives a null capture when no finder is set, for example after OnTerminate has cleared
        /// it.
        /// </summary>
        private bool FindCaptureForImage(ulong imageId, out Capture capture)
        {
            if(_captureFinderFunc != null)
                capture = _captureFinderFunc.Invoke(imageId);
            else
                capture = null;
            return capture != null;
        }


        /// <summary>
        /// Builds one line for each of the three log formats from the image metadata and appends
        /// them to the pending lists. When a capture exists it also queues a LoggedImage for the
        /// JSON image log.
        /// </summary>
        private void CreateLogLines(string newFilename, ImageMetadata metadata, Capture capture, CameraSettingsEventGroup cameraSettingsEventGroup)
        {
            // Converts the APEX-style exponent into seconds. For example 6.9 gives 2^6.9 ≈ 119.4,
            // truncated to 119 and rounded up to 120, so the result is 1/120 ≈ 0.00833.
            double GetShutter(double shutter)
            {
                var re = (int)Math.Pow(2, shutter);
                re = re % 10 != 0 ? re + (10 - (re % 10)) : re;
                return 1.0 / re;
            }

            // Placeholders are used when no capture matched, so the line still has every column.
            string line = "XXXX", nol = "XXXXXX";
            if(capture != null) 
            {
                line = $"{capture.LineNumber}";
                nol = $"{capture.OriginalIndex}";
            }
            // The clock time shown in the logs is the GPS timestamp shifted by the leap-second
            // offset and formatted as 24-hour HH:mm:ss.
            var time = $"{metadata.GpsTimeStampUTC.AddSeconds(DateTimeExtensions.GpsLeapSeconds):HH:mm:ss}";

            string weeksSeconds = metadata.GpsTimeStampUTC.FormattedGpsTime(DateTimeExtensions.GpsTimeFormat.SecondsSinceGPSTime);
            // The image id log uses the simple display format, which ReorderImageId later parses
            // from the start of each line.
            string weeksSecondsTab = metadata.GpsTimeStampUTC.FormattedGpsTime(DateTimeExtensions.GpsTimeFormat.SimpleDisplayIgnoreMs);

            string shutter = ShutterPresentation(metadata);
            // Column order must match the CSV header inserted by Reorder. Aperture is √2 raised to
            // the metadata value, so 4 gives "4" and 5 gives "5.7" with the 0.# format.
            string log = $"{newFilename}," +
                     $"{metadata.GpsEventId}," +
                     $"{time}," +
                     $"{weeksSeconds}," +
                     $"{line}," +
                     $"{nol}," +
                     $"{metadata.Longitude}," +
                     $"{metadata.Latitude}," +
                     $"{metadata.Altitude}," +
                     $"{metadata.Pitch}," +
                     $"{metadata.Roll}," +
                     $"{metadata.Yaw}," +
                     $"{(metadata.YawRef == YawReference.True ? "T" : "U")}," +
                     $"{metadata.Iso}," +
                     $"{Math.Pow(Math.Sqrt(2), metadata.Aperture):0.#}," +
                     $"{shutter}";

            // Same columns separated by runs of spaces; Reorder splits this format on single
            // spaces.
            string logTab = $"{newFilename}   " +
                        $"{metadata.GpsEventId}    " +
                        $"{time}    " +
                        $"{weeksSeconds}    " +
                        $"{line}    " +
                        $"{nol}   " +
                        $"{metadata.Longitude}   " +
                        $"{metadata.Latitude}    " +
                        $"{metadata.Altitude}    " +
                        $"{metadata.Pitch}   " +
                        $"{metadata.Roll}    " +
                        $"{metadata.Yaw}    " +
                        $"{(metadata.YawRef == YawReference.True ? "T" : "U")}   " +
                        $"{metadata.Iso}    " +
                        $"{Math.Pow(Math.Sqrt(2), metadata.Aperture):0.#}    " +
                        $"{shutter}";
            string logImageId = $"{weeksSecondsTab}    {newFilename}";
            _exifLogs.Add(log);
            _exifTabLogs.Add(logTab);
            _imageIdLogs.Add(logImageId);
            if(capture != null)
            {
                var pos = new Position
                {
                    Pitch = metadata.Pitch,
                    Roll = metadata.Roll,
                    Yaw = metadata.Yaw,
                    Altitude = metadata.Altitude,
                    Latitude = metadata.Latitude,
                    Longitude = metadata.Longitude
                };

                // An unset GPS time (DateTime.MinValue) makes the entry time fall back to
                // DateTimeOriginal, parsed as local "yyyy:MM:dd HH:mm:ss" and converted to UTC.
                var eventTime = metadata.GpsTimeStampUTC;
                var isSetTime = eventTime != DateTime.MinValue;
                var speed = capture.MepSpeedData;
                var eventId = metadata.GpsEventId;
                
                // ImageCollectionIndex falls back to 1 when the capture has no collection list,
                // and State follows the capture's MarkedBad flag.
                LoggedImage loggedImage = new()
                {
                    NumInLine = capture.OriginalIndex,
                    LineNum = capture.LineNumber,
                    Position = pos,
                    ImageID = (int)metadata.CaptureNumber,
                    State = capture.MarkedBad ? LoggedImageState.Bad : LoggedImageState.Good,
                    Time = Time.FromDateTime(isSetTime 
                        ? eventTime.AddSeconds(DateTimeExtensions.GpsLeapSeconds) 
                        : DateTime.ParseExact(metadata.DateTimeOriginal, "yyyy:MM:dd HH:mm:ss", null).ToUniversalTime()),
                    EventId = eventId,
                    CameraConfiguration = cameraSettingsEventGroup.CameraConfiguration,
                    CameraSerialNo = metadata.CameraSerialNo,
                    RawFilePath = Path.Combine(_folderPath, newFilename),
                    ImageCollectionIndex = capture.ImageCollections?.Count ?? 1,
                    CameraModel = metadata.Model,
                    GroundSpeed = speed.GroundSpeed,
                    GroundTrack = speed.GroundTrack,
                    VerticalSpeed = speed.VerticalSpeed,
                    ShutterSpeed = GetShutter(metadata.ShutterSpeed),
                    ISO = metadata.Iso,
                    Aperture = Math.Pow(Math.Sqrt(2), metadata.Aperture)
                }; 
                _loggedImages.Add(loggedImage);
            }
            
            Logger.LogDebug($"ImageNamesChecker: added logs for {newFilename} L-{line} I-{nol}");
        }
        
        /// <param name="missionBaseFolder">Base log folder for mission</param>
        private void WriteExifLogLines(string missionBaseFolder)
        {
            
            #region MoveAndWrite

            // Pauses the external log writer for the file, merges old and new lines through
            // reorder, moves the old file to the backup folder and writes the merged lines as a
            // fresh file at the same path. Reorder must read the file before the move. Any failure
            // is logged here and not rethrown, and the finally block resumes the writer.
            void MoveAndWrite(string logFilename, string logFolder, string backupFolder, 
                bool isCsv, List<string> newLogLines, Func<string, List<string>, bool, List<string>> reorder)
            {
                string path = null;
                try
                {
                    path = Path.Combine(logFolder, logFilename);
                    ExifApplicationLog.Terminate(path);

                    var reordered = reorder(path, newLogLines, isCsv);
                    // The backup name is the current local time in dd-MM-yy_HH-mm-ss.fff form
                    // followed by the log name, so repeated writes do not overwrite earlier
                    // backups.
                    File.Move(path, Path.Combine(backupFolder, $"{DateTime.Now:dd-MM-yy_HH-mm-ss.fff}_{logFilename}"));
                    // The file has just been moved away, so AppendAllLines creates it again with
                    // only the reordered lines.
                    File.AppendAllLines(path, reordered);
                    
                    Logger.LogDebug("ImageNamesChecker: finish MoveAndWrite " + logFolder + "\\" + logFilename);
                }
                catch(Exception e)
                {
                    Logger.LogError($"ImageNamesChecker: Failed MoveAndWrite {logFolder}\\{logFilename}. {e.Message}");
                }
                finally
                {
                    if(path != null)
                        ExifApplicationLog.Continue(path);
                }
            }

            #endregion
            
            Logger.LogDebug($"ImageNamesChecker: Running WriteExifLogLines for {_folderPath}");
            // True when any list is empty; the rewrite needs all three lists to hold entries.
            bool hasNoNewImagesLogs = _exifLogs.Count == 0 || _exifTabLogs.Count == 0 || _imageIdLogs.Count == 0;
            // Warns when some lists have entries and others do not, which means the three formats
            // are out of step. No file is written in that case.
            if ((_exifLogs.Count != 0 || _exifTabLogs.Count != 0 || _imageIdLogs.Count != 0) && hasNoNewImagesLogs)
            {
                Logger.LogWarning($"ImageNamesChecker: we have miss alignment with exif logs new entries. {_folderPath}");
                Logger.LogWarning($"ImageNamesChecker: {_folderPath}. _exifLogs: {_exifLogs.Count} | _exifTabLogs: {_exifTabLogs.Count} | _imageIdLogs: {_imageIdLogs.Count}");
            }
            if(hasNoNewImagesLogs)
            {
                Logger.LogDebug($"ImageNamesChecker: No need for changing logs. {_folderPath}");
                return;
            }
            Logger.LogDebug($"ImageNamesChecker: re-writing exif logs at {_folderPath}");
            string cameraFolder = _cameraSettingsEventGroup.UniqueOrientationName;
            try
            {
                string backupLogFolder = Path.Combine(_folderPath, "Old Logs");
                Directory.CreateDirectory(backupLogFolder);

                string postLogFolder = Path.Combine(missionBaseFolder, "Cameras", cameraFolder);
                string postBackupLogFolder = Path.Combine(postLogFolder, "Old Logs");
                Directory.CreateDirectory(postBackupLogFolder);

                #region CSV
                
                // The image-folder copy and the mission copy get the same lines. Each list is
                // cleared only after both writes, and it is cleared even if a write failed,
                // because MoveAndWrite swallows its own errors.
                MoveAndWrite(_exifLogName, _folderPath, backupLogFolder, 
                    true, _exifLogs, Reorder);
                
                MoveAndWrite(_exifLogName, postLogFolder, postBackupLogFolder, 
                    true, _exifLogs, Reorder);

                _exifLogs.Clear();
                
                #endregion

                #region Exif
                MoveAndWrite(_exifTabLogName, _folderPath, backupLogFolder,
                    false, _exifTabLogs, Reorder);

                MoveAndWrite(_exifTabLogName, postLogFolder, postBackupLogFolder,
                    false, _exifTabLogs, Reorder);

                _exifTabLogs.Clear();
                #endregion

                #region LOG

                // The image id log uses ReorderImageId, which keeps every old line and inserts no
                // header.
                MoveAndWrite(_imageIdLogName, _folderPath, backupLogFolder,
                    false, _imageIdLogs, ReorderImageId);
                
                MoveAndWrite(_imageIdLogName, postLogFolder, postBackupLogFolder,
                    false, _imageIdLogs, ReorderImageId);

                _imageIdLogs.Clear();
                #endregion
            }
            catch(Exception e)
            {
                Logger.LogDebug("ImageNamesChecker: failed writing exif logs at " + _folderPath + ". " + e.Message);
            }
        }

        /// <summary>
        /// Writes each queued LoggedImage as one JSON line, in ImageID order. The list is cleared
        /// only when every write succeeds, so an exception leaves the entries queued for the next
        /// flush.
        /// </summary>
        private void WriteImageLog()
        {
            try
            {
                ApplicationLog applicationLog = ApplicationLog.Logs["ImageLog"];
                foreach (var loggedImage in _loggedImages.OrderBy(i => i.ImageID))
                    applicationLog.LogInformation(JsonSerializer.Serialize(loggedImage) ?? "");
                Logger.LogDebug($"ImageNamesChecker: wrote {_loggedImages.Count} images to ImageLog");
                _loggedImages.Clear();
            }
            catch (Exception e)
            {
                Logger.LogError($"ImageNamesChecker: failed writing to ImageLog. {e.Message}");
            }
        }

        /// <summary>
        /// Same rounding as GetShutter, but returns text. For example 7 gives 2^7 = 128, rounded up
        /// to 130, so the result is "1/130"; a value already ending in 0, such as 250, stays as it
        /// is.
        /// </summary>
        private string ShutterPresentation(ImageMetadata metadata)
        {
            var re = (int)Math.Pow(2, metadata.ShutterSpeed);
            re = re % 10 != 0 ? re + (10 - (re % 10)) : re;
            return $"1/{re}";
        }

        /// <summary>
        /// Merges the existing log with new lines and sorts them by GPS time. Old lines containing
        /// "Filename" (the header) are dropped and the header is inserted again at the top.
        /// </summary>
        private List<string> Reorder(string filepath, List<string> newLines, bool isCsv)
        {
            try
            {
                string[] oldLines = File.ReadAllLines(filepath);
                List<string> allLines = new();
                
                allLines.AddRange(oldLines.Where(l => !l.Contains("Filename")));
                allLines.AddRange(newLines);
                try
                {
                    // Sorts by the last field containing ':'. Because Weeks:Seconds follows the
                    // HH:mm:ss time, that is the weeks:seconds field, which is split into weeks
                    // and seconds and turned into a DateTime.
                    allLines = allLines.OrderBy(l =>
                        {
                            string[] split = l.Split(
                                (isCsv ? ',' : ' '), (StringSplitOptions.None))
                                .Last(sp => sp.Contains(":")).Split(":");
                            uint weeks = uint.Parse(split[0]);
                            double seconds = double.Parse(split[1]);
                            return DateTimeExtensions.FromGpsWeeksAndSeconds(weeks, seconds);
                        }
                    ).ToList();
                }
                catch (Exception)
                {
                    allLines = allLines.OrderBy(l =>
                    {
                        string[] split = l.Split(
                            (isCsv ? ',' : ' '), (StringSplitOptions.None));
                        return int.TryParse(split[(isCsv ? 1 : 4)], out int res) ? res : 0;
                    }).ToList();
                }
                allLines.Insert(0,isCsv
                    ? "Filename,GPS Event,GPS Time,Weeks:Seconds,Line Number,Number in Line,Longitude,Latitude,Altitude,Pitch,Roll,Yaw,Yaw Type,ISO,Aperture,Shutter Speed"
                    : "Filename    GPS Event   GPS Time    Weeks:Seconds   Line Number   Number in Line  Longitude   Latitude    Altitude    Pitch   Roll    Yaw    Yaw Type    ISO  Aperture    Shutter Speed");

                return allLines;
            }
            catch (Exception e)
            {
                Logger.LogError($"ImageNamesChecker could not reorder file {filepath}. {e.Message}");
                // Rethrows so that MoveAndWrite skips the move and write and keeps the old file in
                // place.
                throw;
            }
        }

        /// <summary>
        /// Merges old and new image id lines and sorts them by their first space-separated token.
        /// The third parameter is unused and exists only to match the delegate type MoveAndWrite
        /// takes.
        /// </summary>
        private List<string> ReorderImageId(string filepath, List<string> newLines, bool __)
        {
            try
            {
                string[] oldLines = File.ReadAllLines(filepath);
                List<string> allLines = new();
                
                allLines.AddRange(oldLines);
                allLines.AddRange(newLines);
                allLines = allLines.OrderBy(l =>
                {
                    string[] split = l.Split(" ", StringSplitOptions.None);
                    try
                    {
                        string weeksAndSeconds = split[0];
                        // Only the current GPS week is taken from now; the parsed token is used as
                        // the seconds value within that week.
                        DateTimeExtensions.GpsWeeksAndSeconds(DateTime.Now, out uint weeks, out double seconds);
                        double weeksAndSecondsDouble = double.Parse(weeksAndSeconds);
                        return DateTimeExtensions.FromGpsWeeksAndSeconds(weeks, weeksAndSecondsDouble);
                    }
                    catch (Exception)
                    {
                        // Lines whose first token is not a number, such as blank lines, sort as
                        // the current time, so they end up after lines that parse.
                        return DateTime.Now;
                    }
                }).ToList();
                return allLines;
            }
            catch (Exception e)
            {
                Logger.LogError($"ImageNamesChecker could not reorder image id file {filepath}. {e.Message}");
                throw;
            }
        }


        #endregion //Methods

        #region EventDataClient

        private void SubscribeDataEvents()
        {
            if(!_isOnlyRename)
            {
                // The mission-end handler is subscribed only outside rename-only mode, because it
                // writes exif logs.
                _flightControlEventGroup.MissionIsFinished.Subscribe(DataEventDispatcher, (int)EventId.kOnMissionEnd);
            }

            _flightControlEventGroup.OwnShipOnFlightLine.Subscribe(DataEventDispatcher, (int)EventId.kOwnShipOnFlightLine);
        }

        private void UnsubscribeDataEvents()
        {
            if(!_isOnlyRename)
            {
                _flightControlEventGroup.MissionIsFinished.Unsubscribe(DataEventDispatcher, (int)EventId.kOnMissionEnd);
            }

            _flightControlEventGroup.OwnShipOnFlightLine.Unsubscribe(DataEventDispatcher, (int)EventId.kOwnShipOnFlightLine);
        }

        /// <summary>
        /// Ignores events after termination, then dispatches on the client id given at
        /// subscription.
        /// </summary>
        public override void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            if(_disposed)
                return;
            var eventId = (EventId)clientId;
            switch(eventId)
            {
                case EventId.kOwnShipOnFlightLine:
                {
                    // Arriving to a line, waiting to capture, rename images
                    if(_flightControlEventGroup.OwnShipOnFlightLine.Data == false || _flightViewEventGroup.IsInCaptureSequence.Data ||
                       !(_flightViewEventGroup.TimeToNextImageDataEvent.Data > 15))
                        break;
                    MutexAccess("kOwnShipOnFlightLine", out var stackOut, () => CheckImageFilenames());
                    break;
                }
                case EventId.kOnMissionEnd:
                {
                    // Finished Mission, write exif-logs
                    Thread.Sleep(new TimeSpan(0, 0, 0, 5)); // Due to copy time
                    
                    // A final rename pass runs first, so images not yet renamed still get log
                    // lines. The lines are then written using the MissionIsFinished value as the
                    // mission base folder.
                    MutexAccess("kOnMissionEnd", out var stackOut, () =>
                    {
                        CheckImageFilenames(); // To catch leftovers - for quick aborts
                        WriteExifLogLines(_flightControlEventGroup.MissionIsFinished.Data);
                    });
                    break;
                }
            }
        }

        #endregion //EventDataClient

        #region Dispose

        /// <summary>
        /// Repeated calls after termination return at once; otherwise termination goes through the
        /// base Terminate, which leads to OnTerminate.
        /// </summary>
        public void Dispose()
        {
            if(_disposed)
                return;
            Terminate();
        }

        /// <summary>
        /// Unsubscribes and drops all pending lines and entries. _disposed makes later events
        /// return at once, and the finder, naming service and settings references are released.
        /// </summary>
        protected override void OnTerminate()
        {
            UnsubscribeDataEvents();
            _loggedImages.Clear();
            _exifLogs.Clear();
            _exifTabLogs.Clear();
            _imageIdLogs.Clear();
            _disposed = true;
            _captureFinderFunc = null;
            _fileNameBuildingService = null;
            _cameraSettingsEventGroup = null;
        }

        /// <summary>
        /// Waits up to 1 ms for the mutex, runs the action, logs any exception and returns it
        /// through threwException, and releases the mutex in finally. Callers ignore the returned
        /// exception, so failures show up only in the log.
        /// </summary>
        private void MutexAccess(string caller, out Exception threwException, Action inMutexAction)
        {
            try
            {
                threwException = null;
                _mutex.WaitOne(1);

                inMutexAction();
            }
            catch(Exception e)
            {
                Logger.LogError($"ImageNamesChecker: MutexAccess called by {caller}, error: {e.Message}");
                threwException = e;
            }
            finally
            {
                _mutex.ReleaseMutex();
            }
        }

        #endregion //Dispose
    }
}
