/*
 * Parses semicolon-separated mission-execution log lines: field 0 is the timestamp, field 1 is the
 * event name, and the remaining fields depend on the event. Parse sets Type and then, depending on
 * the event, StringValue and DoubleValue, GPSTime, or Capture for bad and missed images. Values
 * from earlier lines are not cleared, so a caller should read only the properties that the current
 * Type fills. ParseTime runs before ParseGPSTimes because the GPS clock time takes its date from
 * LogLineTime.
 */
using System;
using System.Threading;
using VelvaTo.FlightManagement.Helpers;
using P1Infrastructure.Logging;
using P1Infrastructure.Utils;

namespace VelvaTo.FlightManagement.PostFlight.LogLineParsers
{
    public class MissionExecutionLogLineParser : BasicLogLineParser
    {
        public MissionExecutionLogLineParser(string logFolder) : base(logFolder)
        {
        }
        
        public enum LineType
        {
            StartMission,
            EndMission,
            
            StartLine,
            EndLine,

            TargetGroundTrack,
            TargetAltitude,
            Pitch,
            Roll,
            Yaw,
            GroundTrack,
            Altitude,
            DistanceAvg,
            DistanceMax,
            DistanceStdev,
            
            MarkedBad,
            MissedImage,
            Unknown,
        }
        
        /// <summary>
        /// Unknown after a line with no ';' or with an unrecognised event name.
        /// </summary>
        public LineType Type { get; private set; }

        public double DoubleValue { get; private set; }
        public string StringValue { get; private set; }

        public LoggedImage Capture { get; private set; }

        public Time GPSTime { get; private set; }

        /// <summary>
        /// Shared by all parser instances and incremented atomically, so missed images get distinct
        /// IDs -1, -2, ... across the process.
        /// </summary>
        private static int _uniqueMissedId = 0;
        
        public override bool Parse(string line) {

            // Too few fields, or a number that does not parse in the mission, line or value
            // events, throws out of Parse. Only the capture events catch their own errors.
            string[] splitLogLine = line.Split(";");

            if (splitLogLine.Length == 1) {
                Type = LineType.Unknown;

                return false;
            }

            #region parse ALLERA/GARTARO/ZMissionViewModel/MissionExecutionLogLineParser

            ParseTime(splitLogLine[0]);
            
            // An event name not listed here sets Type to Unknown and returns false.
            switch (splitLogLine[1]) {
                // Fields 2 to 4 are a text value, the GPS week field and the clock time;
                // DoubleValue is set to NaN.
                case "Start Mission":
                    Type = LineType.StartMission;

                    StringValue = splitLogLine[2];
                    DoubleValue = Double.NaN;
                    
                    ParseGPSTimes(splitLogLine[3], splitLogLine[4]);

                    break;
                case "End Mission":
                    Type = LineType.EndMission;

                    StringValue = splitLogLine[2];
                    DoubleValue = Double.NaN;
                    
                    ParseGPSTimes(splitLogLine[3], splitLogLine[4]);

                    break;
                // The value in field 2 is also parsed as a double, so "4" gives 4.0.
                case "Start Line":
                    Type = LineType.StartLine;

                    StringValue = splitLogLine[2];
                    DoubleValue = Double.Parse(StringValue);
                    
                    ParseGPSTimes(splitLogLine[3], splitLogLine[4]);

                    break;
                case "End Line":
                    Type = LineType.EndLine;
                    
                    StringValue = splitLogLine[2];
                    DoubleValue = Double.Parse(StringValue);
                    
                    ParseGPSTimes(splitLogLine[3], splitLogLine[4]);
                    
                    break;
                case "Target Heading":
                    Type = LineType.TargetGroundTrack;
                    ParseDoubleValue(splitLogLine[2]);
                    
                    break;
                case "Target Altitude":
                    Type = LineType.TargetAltitude;
                    ParseDoubleValue(splitLogLine[2]);
                    
                    break;
                case "Pitch":
                    Type = LineType.Pitch;
                    ParseDoubleValue(splitLogLine[2]);
                    
                    break;
                case "Roll":
                    Type = LineType.Roll;
                    ParseDoubleValue(splitLogLine[2]);
                    
                    break;
                case "GroundTrack":
                    Type = LineType.GroundTrack;
                    ParseDoubleValue(splitLogLine[2]);
                    
                    break;
                case "Altitude":
                    Type = LineType.Altitude;
                    ParseDoubleValue(splitLogLine[2]);
                    
                    break;
                case "Yaw":
                    Type = LineType.Yaw;
                    ParseDoubleValue(splitLogLine[2]);
                    
                    break;
                case "Dist. MAX":
                    Type = LineType.DistanceMax;
                    ParseDoubleValue(splitLogLine[2]);
                    
                    break;
                case "Dist. AVG":
                    Type = LineType.DistanceAvg;
                    ParseDoubleValue(splitLogLine[2]);
                    
                    break;
                case "Dist. STDEV":
                    Type = LineType.DistanceStdev;
                    ParseDoubleValue(splitLogLine[2]);
                    
                    break;
                // Fields 2 to 6 are line ID, capture index, latitude, longitude and clock time.
                // Parse returns ParseLoggedCapture's result directly.
                case "MarkedBad":
                    Type = LineType.MarkedBad;
                    
                    return ParseLoggedCapture(splitLogLine[2], splitLogLine[3], splitLogLine[4], splitLogLine[5], splitLogLine[6]);
                case "Missed":
                    Type = LineType.MissedImage;
                    
                    return ParseLoggedCapture(splitLogLine[2], splitLogLine[3], splitLogLine[4], splitLogLine[5], splitLogLine[6]);
                default:
                    Type = LineType.Unknown;

                    return false;
            }

            #endregion

            return true;
        }

        /// <summary>
        /// Uses double.Parse with the current culture; a bad value throws to Parse's caller.
        /// </summary>
        private void ParseDoubleValue(string value)
        {
            StringValue = value;
            DoubleValue = double.Parse(value);
        }

        /// <summary>
        /// Builds a LoggedImage whose state is Missed or Bad, taken from Type, and fills only line
        /// number, capture index, clock time, latitude and longitude; altitude and attitude stay 0.
        /// Any parse failure is logged and returns false, leaving Capture as a partial record.
        /// </summary>
        private bool ParseLoggedCapture(string lineID, string capIndex, string lat, string lon, string time)
        {
            try {

                Capture = new LoggedImage();
                Capture.State = Type == LineType.MissedImage ? LoggedImageState.Missed : LoggedImageState.Bad;
                Capture.MissionFolder = LogFolder;
                
                // Иногда идет от надстроек, где лог на русском. Там разделитель ','
                // Не уверен, что имеет значение, но пусть будет
                bool lineNumParsed = false;
                // Accepts a plain integer ("5"), a possibly quoted decimal from which the part
                // before the '.' is taken ("\"5.0\"" gives 5), or a quoted integer ("\"5\"").
                if (int.TryParse(lineID, out int lineNum))
                {
                    Capture.LineNum = lineNum;
                    lineNumParsed = true;
                }
                else if (lineID.Trim('"').Contains('.'))
                {
                    if (int.TryParse(lineID.Trim('"').Split(".")[0], out lineNum))
                    {
                        Capture.LineNum = lineNum;
                        lineNumParsed = true;
                    }
                }
                else
                {
                    if (int.TryParse(lineID.Trim('"'), out lineNum))
                    {
                        Capture.LineNum = lineNum;
                        lineNumParsed = true;
                    }
                }

                if (!lineNumParsed)
                    throw new Exception("Unable to determine LineNo");
                
                Capture.NumInLine = int.Parse(capIndex);
                
                Capture.Time = ParseGPSTime(time);
                
                Capture.Position = new Position
                {
                    Latitude = double.Parse(lat),
                    Longitude = double.Parse(lon)
                };

                // Only missed captures get an ID; marked-bad ones keep the int.MinValue marker.
                // FlightImage sets IsMissed from this negative value.
                if (Capture.State == LoggedImageState.Missed) {
                    Capture.ImageID = -Interlocked.Increment(ref _uniqueMissedId);
                }

            } catch (Exception ex) {
                Logger.LogDebug($"MissionExecutionParser: failed parsing image | lineID:{lineID} | capIndex:{capIndex} | lat:{lat} | lon:{lon} | time:{time}", ex);

                return false;
            }

            return true;
        }

        /// <summary>
        /// The week field is "week:seconds" and the time field is "hh:mm:ss.s" with quotes removed;
        /// the date comes from LogLineTime. The result is shifted by 18 seconds and rebuilt through
        /// ToDateTime and FromDateTime, so fractional seconds and the parsed week values are
        /// dropped. For example, 10:00:59.5 becomes 10:01:17 with GpsWeeks 0.
        /// </summary>
        private void ParseGPSTimes(string weekString, string timeString)
        {
            string[] weekitems = weekString.Split(":");
            string[] gpstimeitems = timeString.Replace("\"", "").Split(":");

            Time gpsTime = new Time{
                GpsWeeks = ushort.Parse(weekitems[0]),
                GPSWeekSeconds =  double.Parse(weekitems[1]),
                GPSHours =  byte.Parse(gpstimeitems[0]),
                GPSMinutes =  byte.Parse(gpstimeitems[1]),
                GPSSeconds =  double.Parse(gpstimeitems[2]),
                Day = LogLineTime.Day,
                Month = LogLineTime.Month,
                Year = LogLineTime.Year
            };

            GPSTime = Time.FromDateTime(gpsTime.ToDateTime(DateTimeKind.Utc) + new TimeSpan(0, 0, 18));
        }
    }
}
