/*
 * Shared base for parsers that turn one log line at a time into typed values. Subclasses implement
 * Parse and use ParseTime and ParseGPSTime, which fill missing date parts from ManualDateSetting
 * once it has been set. The nested LoggedImage is the record of one capture, identified by
 * UniqueId. The Time struct holds GPS week/second fields and calendar clock fields, with
 * conversions to DateTime. LogFolder is kept so subclasses can locate files next to the log.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json.Serialization;
using VelvaTo.CameraSystem;
using VelvaTo.FlightManagement.Helpers;
using VelvaTo.JsonConverters;
using EngineUtils;

namespace VelvaTo.FlightManagement.PostFlight.LogLineParsers
{
    public abstract class BasicLogLineParser : IDisposable
    {
        public abstract bool Parse(string line);

        /// <summary>
        /// An empty string means no folder; ImageLogLineParser skips building preview paths in that
        /// case.
        /// </summary>
        public string LogFolder { get; set; } = "";

        public BasicLogLineParser(string logFolder)
        {
            LogFolder = logFolder;
        }
        
        public DateTime LogLineTime { get; protected set; }

        /// <summary>
        /// A value whose Year is 1, as in the default DateTime, counts as not set in ParseTime and
        /// ParseGPSTime.
        /// </summary>
        public DateTime ManualDateSetting { get; set; }
        
        [JsonConverter(typeof(LoggedImageJsonConverter))]
        public class LoggedImage :  IEquatable<LoggedImage>
        {
            public Position Position { get; set; }
            
            /// <summary>
            /// int.MinValue, uint.MaxValue and NaN are the "not set" markers for the fields below,
            /// and IsValid checks for them.
            /// </summary>
            public int NumInLine { get; set; } = int.MinValue;
            public int LineNum { get; set; } = int.MinValue;
            public int ImageID { get; set; } = int.MinValue;
            
            public uint EventId { get; set; } = uint.MaxValue;
            
            public int ImageCollectionIndex { get; set; } = int.MinValue;
            
            public LoggedImageState State { get; set; }
            public Time Time { get; set; }

            public double GroundSpeed { get; set; } = Double.NaN;
            public double GroundTrack { get; set; } = Double.NaN;
            public double VerticalSpeed { get; set; } = Double.NaN;

            public string RawFilePath { get; set; }
            public string PreviewPath { get; set; }

            public string LowResPreviewPath { get; set; }
            
            public string CameraModel { get; set; }
            public string CameraSerialNo { get; set; }
            
            public string MissionFolder { get; set; }

            /// <summary>
            /// True only when every marked field has been replaced, Position, RawFilePath and
            /// CameraModel are non-null, and the Time condition in the second group holds.
            /// ImageLogLineParser rejects any record for which this is false.
            /// </summary>
            [JsonIgnore]
            public bool IsValid => (NumInLine != Int32.MinValue && LineNum != Int32.MinValue && Position != null &&
                ImageID != Int32.MinValue)
                && (!Time.IsValid && EventId != uint.MaxValue && RawFilePath != null && CameraModel != null &&
                ImageCollectionIndex != Int32.MinValue && !Double.IsNaN(GroundSpeed) && !Double.IsNaN(GroundTrack) &&
                !Double.IsNaN(VerticalSpeed));

            public CameraConfiguration CameraConfiguration { get; set; }

            [JsonIgnore]
            public string UniqueId
            {
                // Built once and then cached, from CameraSerialNo if present, else EventId, else
                // the literal EMPTY, each followed by an underscore and ImageID. Serial "S1" with
                // ImageID 42 gives "S1_42"; EventId 7 with ImageID 3 gives "7_3". Changing those
                // fields afterwards does not change a value already computed.
                get
                {
                    if (_uniqueId != null)
                        return _uniqueId;

                    if (CameraSerialNo != null)
                    {
                        _uniqueId = CameraSerialNo + $"_{ImageID}";
                    }
                    else if (EventId != UInt32.MaxValue)
                    {
                        _uniqueId = EventId + $"_{ImageID}";
                    }
                    else
                    {
                        _uniqueId = "EMPTY" + $"_{ImageID}";
                    }
                    
                    return _uniqueId;
                }
            }

            private string _uniqueId;

            public Position FootprintCenter { get; set; }
            public List<Position> FootprintCorners { get; set; } = new();

            /// <summary>
            /// Two records are equal when their UniqueIds match, so the same serial or event and
            /// the same ImageID count as one image even if other fields differ.
            /// </summary>
            public bool Equals(LoggedImage other)
            {
                if (other == null)
                {
                    return false;
                }
                
                return UniqueId == other.UniqueId;
            }

            public double ShutterSpeed { get; set; } = Double.NaN;
            public int ISO { get; set; } = Int32.MinValue;
            public double Aperture { get; set; } = Double.NaN;
        }
        
        public enum LoggedImageState
        {
            Good,
            Bad,
            Missed
        }
        
        /// <summary>
        /// GPS week and week-seconds sit beside a separate calendar date and UTC clock time. The
        /// parsers fill one or both groups depending on the log line.
        /// </summary>
        public struct Time
        {
            public ushort GpsWeeks { get; set; }

            public double GPSWeekSeconds { get; set; }

            /// <summary>
            /// UTC time hours
            /// </summary>
            public byte GPSHours { get; set; }

            /// <summary>
            /// UTC time minutes
            /// </summary>
            public byte GPSMinutes { get; set; }

            /// <summary>
            /// UTC time seconds (2 digits)
            /// </summary>
            public double GPSSeconds { get; set; }

            public int Day { get; set; }

            public int Month { get; set; }

            public int Year { get; set; }
            
            public string ShortDateAndTime()
            {
                return $"{Day:D2}/{Month:D2} {GPSHours:D2}:{GPSMinutes:D2}";
            }
            
            /// <summary>
            /// Keeps whole seconds only, so 12:34:56.7 becomes 12:34:56. Any out-of-range part,
            /// such as the zero Year, Month and Day of Unknown, returns DateTime.MinValue instead
            /// of throwing.
            /// </summary>
            public DateTime ToDateTime(DateTimeKind kind = DateTimeKind.Utc)
            {
                try {
                    return new DateTime(Year, Month, Day, GPSHours, GPSMinutes, (int)GPSSeconds, kind);
                } catch (Exception) {
                    return DateTime.MinValue;
                }
            }
            
            public DateTime ToDateTimeFormWeeksSeconds()
            {
                return DateTimeExtensions.FromUtcWeeksAndSeconds(GpsWeeks, GPSWeekSeconds);
            }
            
            /// <summary>
            /// Log Line formatted as your eyes will probably expect to see it.
            /// </summary>
            public string ToWeeksSeconds()
            {
                return ToDateTime().FormattedGpsTime();
            }

            public string ToWeeksSecondsForExif()
            {
                return ToDateTime().FormattedGpsTime(DateTimeExtensions.GpsTimeFormat.FormattedForExif);
            }

            public static Time Unknown = new Time
            {
                GPSHours = 0,
                Day = 0,
                GPSMinutes = 0,
                GPSSeconds = 0,
                GpsWeeks = 0,
                GPSWeekSeconds = 0,
                Month = 0,
                Year = 0,
            };

            /// <summary>
            /// All six fields must be non-zero. Unknown is therefore never valid, nor is any value
            /// built by FromDateTime, which leaves the week fields at zero. A time whose hour is 0
            /// also fails this check.
            /// </summary>
            [JsonIgnore]
            public bool IsValid => (GpsWeeks != 0)
                                   && GPSWeekSeconds != 0
                                   && GPSHours != 0
                                   && Day != 0
                                   && Month != 0
                                   && Year != 0;

            /// <summary>
            /// Copies the calendar date and clock time only; milliseconds are dropped, and GpsWeeks
            /// and GPSWeekSeconds stay 0.
            /// </summary>
            public static Time FromDateTime(DateTime dateTime)
            {
                return new Time()
                {
                    GPSHours = (byte)dateTime.Hour,
                    GPSMinutes = (byte)dateTime.Minute,
                    GPSSeconds = dateTime.Second,
                    Day = dateTime.Day,
                    Month = dateTime.Month,
                    Year = dateTime.Year
                };
            }
        }
        
        public void Dispose(){}

        /// <summary>
        /// First tries a full timestamp with date, milliseconds and UTC offset, then a time-only
        /// form with milliseconds. Both formats end in a space, which the input must include. The
        /// time-only form takes its date from ManualDateSetting when that is set, as local time,
        /// and otherwise uses the current date that TryParseExact supplies. If neither format
        /// matches, LogLineTime keeps its previous value.
        /// </summary>
        protected void ParseTime(string time)
        {
            if (DateTime.TryParseExact(time, "yyyy-MM-dd HH:mm:ss.fff zzz ", null, DateTimeStyles.None, out DateTime parsedTime)) {
                LogLineTime = parsedTime;
            } else if (DateTime.TryParseExact(time, "HH:mm:ss.fff ", null, DateTimeStyles.None, out DateTime parsedShortTime)) {
                if(ManualDateSetting.Year != 1)
                    LogLineTime = new DateTime(ManualDateSetting.Year, ManualDateSetting.Month, ManualDateSetting.Day, parsedShortTime.Hour, parsedShortTime.Minute, parsedShortTime.Second, parsedShortTime.Millisecond, DateTimeKind.Local);
                else
                    LogLineTime = parsedShortTime;
            }
        }

        /// <summary>
        /// Splits "hh:mm:ss.s" on ':' and parses the parts with the current culture; fewer than
        /// three parts or a bad number throws to the caller. Day, Month and Year stay 0 unless
        /// ManualDateSetting is set, and the week fields always stay 0.
        /// </summary>
        protected Time ParseGPSTime(string time)
        {
            string[] numbers = time.Split(":");

            Time result = new Time{
                GPSHours = byte.Parse(numbers[0]),
                GPSMinutes = byte.Parse(numbers[1]),
                GPSSeconds = double.Parse(numbers[2])
            };
            if(ManualDateSetting.Year != 1) {
                result.Year = ManualDateSetting.Year;
                result.Month = ManualDateSetting.Month;
                result.Day = ManualDateSetting.Day;
            }
            return result;
        }
    }
}
