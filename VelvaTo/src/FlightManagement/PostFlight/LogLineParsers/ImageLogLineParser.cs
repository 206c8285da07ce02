/*
 * Parses a log line that carries one captured image as JSON, stores the result in Image and, when
 * LogFolder is set, derives the image's preview paths. Parse returns false for a line with no JSON
 * object after the fixed 13-character prefix, for a record that fails LoggedImage.IsValid, and for
 * any exception. In those cases Image may still hold a partial or earlier record.
 */
using System;
using System.IO;
using System.Text.Json;
using P1Infrastructure.Logging;
using P1Infrastructure.Utils;

namespace VelvaTo.FlightManagement.PostFlight.LogLineParsers
{
    public class ImageLogLineParser : BasicLogLineParser
    {
        public BasicLogLineParser.LoggedImage Image;

        public ImageLogLineParser(string logFolder) : base(logFolder)
        {
        }

        public override bool Parse(string line)
        {
            try {

                string substringFromJSON = line.Remove(0, 13); // remove the logLevel; Format...; fields
                if (substringFromJSON[0] == '{') {

                    Image = JsonSerializer.Deserialize<BasicLogLineParser.LoggedImage>(substringFromJSON);
                    if (!Image.IsValid)
                        return false;
                } else
                    return false;
            } catch (Exception) {
                return false;
            }

            try {
                if (LogFolder != "") {
                    Image.MissionFolder = LogFolder;
                    string previewFolder = Path.Combine(LogFolder, "Previews");
                    string previewLowResFolder = Path.Combine(previewFolder, "LowRes");
                    string imageName = $"{Image.LineNum}.{Image.NumInLine}.{Image.ImageCollectionIndex} {Image.CameraConfiguration.Name}";
                    Image.PreviewPath = Path.Combine(previewFolder, imageName + ".jpeg");
                    Image.LowResPreviewPath = Path.Combine(previewLowResFolder, imageName + ".jpeg");
                }
            } catch(Exception ex) {
                Logger.LogDebug("image log line parser (Preview) exception: " + ex.Message);
                return false;
            }

            return true;
        }
    }
}
