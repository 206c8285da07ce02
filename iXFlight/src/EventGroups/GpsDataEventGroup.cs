/*
 * Holds one observable value per piece of GPS receiver output: connection and logging state,
 * status text, time, date, position, speed, attitude, gimbal and capture data, and unfiltered
 * copies of position and speed. Each property is a DataEvent built in the constructor from a
 * string and a starting value, so readers see a defined value before any GPS data arrives. The
 * group has no logic of its own. Whatever code owns the GPS connection writes into these events,
 * and other code reads them.
 */
using System;

using P1Infrastructure.DataEvents;

namespace iXFlight.EventGroups
{
    /// <summary>
    /// Every setter is public, so any holder of the group can swap a whole DataEvent for another
    /// instance, not only change its value. Code that captured the old instance keeps that old
    /// instance.
    /// </summary>
    class GpsDataEventGroup
    {
        public DataEvent<GpsState> GeneralStatus
        {
            get;
            set;
        }
        public DataEvent<String> StatusMessage
        {
            get;
            set;
        }
        public DataEvent<String> StatusDescription
        {
            get;
            set;
        }
        public DataEvent<GpsLoggingState> LoggingStatus
        {
            get;
            set;
        }
        public DataEvent<GpsMountDataState> MountDataStatus
        {
            get;
            set;
        }
        public DataEvent<Int64> NmeaTimeStampTicks
        {
            get;
            set;
        }
        public DataEvent<Int64> GsofTimeStampTicks
        {
            get;
            set;
        }
        public DataEvent<Int64> PosavTimeStampTicks
        {
            get;
            set;
        }
        public DataEvent<Int64> GpsLoggingTicks
        {
            get;
            set;
        }
        public DataEvent<GpsTime> Time
        {
            get;
            set;
        }
        public DataEvent<GpsTimeZone> TimeZone
        {
            get;
            set;
        }
        public DataEvent<GpsDate> Date
        {
            get;
            set;
        }
        public DataEvent<GpsWeeksAndSeconds> WeeksSeconds
        {
            get;
            set;
        }
        public DataEvent<GpsPosition> Position
        {
            get;
            set;
        }
        public DataEvent<GpsGeoid> Geoid
        {
            get;
            set;
        }
        public DataEvent<GpsSpeed> Speed
        {
            get;
            set;
        }
        public DataEvent<GpsAttitude> Attitude
        {
            get;
            set;
        }
        public DataEvent<GpsAttitudeAccuracy> AttitudeAccuracy
        {
            get;
            set;
        }
        public DataEvent<GpsStatus> Status
        {
            get;
            set;
        }
        public DataEvent<GpsGimbalDataAndStatus> GimbalData
        {
            get;
            set;
        }
        public DataEvent<GpsAttitude> AircraftAttitude
        {
            get;
            set;
        }
        public DataEvent<GpsCaptureInfo> Capture
        {
            get;     
            set;
        }
        public DataEvent<Boolean> GpsDataFilterEnabled
        {
            get;
            set;
        }
        public DataEvent<Double> GroundSpeedUnfiltered
        {
            get;
            set;
        }
        public DataEvent<GpsPositionUnfiltered> PositionUnfiltered
        {
            get;
            set;
        }
        public DataEvent<GpsSpeedUnfiltered> SpeedUnfiltered
        {
            get;
            set;
        }
        public DataEvent<Boolean> IsInCaptureSequence
        {
            get;
            set;
        }

        public GpsDataEventGroup()
        {
            // Connection state starts as NotConnected, and both status strings start empty rather
            // than null. Code can compare or display them before the first status update.
            GeneralStatus   = new DataEvent<GpsState>("GpsGeneralStatus", GpsState.NotConnected);
            StatusMessage   = new DataEvent<String>("GpsStatusMessage", "");
            StatusDescription = new DataEvent<String>("GpsStatusDescription", "");
            LoggingStatus   = new DataEvent<GpsLoggingState>("GpsLoggingState", GpsLoggingState.Disabled);
            MountDataStatus = new DataEvent<GpsMountDataState>("GpsMountDataState", GpsMountDataState.Disabled);
            // Each of the three Int64 tick counters starts at zero, as does the logging counter,
            // so zero means no timestamp received yet. Each has its own separate event rather than
            // sharing a field in one struct.
            NmeaTimeStampTicks = new DataEvent<Int64>("GpsNmeaTimeStamp", 0);
            GsofTimeStampTicks = new DataEvent<Int64>("GpsGsofTimeStamp", 0);
            PosavTimeStampTicks = new DataEvent<Int64>("GpsPosavTimeStamp", 0);
            GpsLoggingTicks = new DataEvent<Int64>("GpsLoggingTimeStamp", 0);
            // The structured payloads start as their parameterless-constructed instances; for any
            // that are structs, every field is at its type default until real data is written.
            Time            = new DataEvent<GpsTime>("GpsTime", new GpsTime());
            TimeZone        = new DataEvent<GpsTimeZone>("GpsTimeZone", new GpsTimeZone());
            Date            = new DataEvent<GpsDate>("GpsDate", new GpsDate());
            WeeksSeconds    = new DataEvent<GpsWeeksAndSeconds>("GpsWeeksAndSeconds", new GpsWeeksAndSeconds());
            Position        = new DataEvent<GpsPosition>("GpsPosition", new GpsPosition());
            Geoid           = new DataEvent<GpsGeoid>("GpsGeoid", new GpsGeoid());
            Speed           = new DataEvent<GpsSpeed>("GpsSpeed", new GpsSpeed());
            // Attitude and AircraftAttitude carry the same GpsAttitude type but are separate
            // events with different strings, so an update to one never shows up in the other.
            Attitude        = new DataEvent<GpsAttitude>("GpsAttitude", new GpsAttitude());
            AttitudeAccuracy= new DataEvent<GpsAttitudeAccuracy>("GpsAttitudeAccuracy", new GpsAttitudeAccuracy());
            Status          = new DataEvent<GpsStatus>("GpsStatus", new GpsStatus());
            GimbalData      = new DataEvent<GpsGimbalDataAndStatus>("GpsGimbalData", new GpsGimbalDataAndStatus());
            AircraftAttitude = new DataEvent<GpsAttitude>("GpsAircraftAttitude", new GpsAttitude());
            Capture         = new DataEvent<GpsCaptureInfo>("GpsCaptureInfo", new GpsCaptureInfo());
            // The filter flag starts true. The unfiltered speed, position and speed events below
            // sit beside the ordinary Position and Speed events as their own parallel events.
            GpsDataFilterEnabled = new DataEvent<bool>("GpsDataFilterEnabled", true);
            // This one is a bare Double, unlike SpeedUnfiltered, which carries a
            // GpsSpeedUnfiltered payload. Its starting value is 0.0.
            GroundSpeedUnfiltered = new DataEvent<Double>("GroundSpeedUnfiltered", 0.0);
            PositionUnfiltered = new DataEvent<GpsPositionUnfiltered>("GpsPositionUnfiltered", new GpsPositionUnfiltered());
            SpeedUnfiltered = new DataEvent<GpsSpeedUnfiltered>("GpsSpeedUnfiltered", new GpsSpeedUnfiltered());
        }
    }
}
