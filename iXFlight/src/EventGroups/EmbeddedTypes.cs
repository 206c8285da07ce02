/*
 * Plain value types that carry GPS, attitude, status and gimbal readings between parts of the
 * program. They hold data only and have no behaviour. Each reading carries its own TimeStampTicks,
 * so pieces that arrive separately can be matched or ordered by time. GpsCaptureInfo bundles
 * several readings into one value with an IsValid flag, and the two Unfiltered types add a Counter
 * beside the usual fields.
 */
using System;
using P1Infrastructure.DataEvents;
using P1Infrastructure.DataEventStorage;

namespace iXFlight.EventGroups
{
    /// <summary>
    /// Being a struct, a GpsTime is copied on assignment and when passed by value, and an unset
    /// instance has zero hours, minutes, seconds and ticks.
    /// </summary>
    internal struct GpsTime
    {
        public byte Hours { get; set; }
        public byte Minutes { get; set; }
        public double Seconds { get; set; }
        public long TimeStampTicks { get; set; }
    }
    internal struct GpsTimeZone
    {
        /// <summary>
        /// The hour part is signed and can hold a negative offset, while the minute part is an
        /// unsigned byte from 0 to 255.
        /// </summary>
        public sbyte LocalZoneH { get; set; }
        public byte LocalZoneM { get; set; }
        public long TimeStampTicks { get; set; }
    }
    internal struct GpsDate
    {
        public ushort Year { get; set; }
        public byte Month { get; set; }
        public byte Day { get; set; }
        public long TimeStampTicks { get; set; }
    }

    internal struct GpsWeeksAndSeconds
    {
        public ushort Weeks { get; set; }
        public double WeekSeconds { get; set; }
        public char TimeTag { get; set; }
        public double LeapSeconds { get; set; }
        public long TimeStampTicks { get; set; }
    }

    internal struct GpsPosition
    {
        public double Longitude { get; set; }
        public double Latitude { get; set; }
        public double Altitude { get; set; }
        public long TimeStampTicks { get; set; }
    }

    internal struct GpsGeoid
    {
        public double HeightOfGeoid { get; set; }
        public long TimeStampTicks { get; set; }
    }

    internal struct GpsSpeed
    {
        public double GroundSpeed { get; set; }
        public double VerticalSpeed { get; set; }
        public double GroundTrack { get; set; }
        public long TimeStampTicks { get; set; }
    }
    internal struct GpsAttitude
    {
        public double Heading { get; set; }
        public double Roll { get; set; }
        public double Pitch { get; set; }
        public long TimeStampTicks { get; set; }
    }
    internal struct GpsAttitudeAccuracy
    {
        public double HeadingAccuracy { get; set; }
        public double RollAccuracy { get; set; }
        public double PitchAccuracy { get; set; }
        public long TimeStampTicks { get; set; }
    }

    internal struct GpsEventId
    {
        public uint EventId { get; set; }
        public long TimeStampTicks { get; set; }
    }

    internal struct GpsStatus
    {
        public byte FixType { get; set; }
        public byte ImuAlignmentStatus { get; set; }
        public byte GnssStatus { get; set; }
        public uint NumSatellitesBeingTracked { get; set; }
        public double DilutionOfPrecision { get; set; }
        public double HorizontalDilutionOfPrecision { get; set; }
        public double VerticalDilutionOfPrecision { get; set; }
        public double TimeDilutionOfPrecision { get; set; }
        public long TimeStampTicks { get; set; }
    }

    internal struct GpsGimbalDataAndStatus
    {
        public byte Type { get; set; }
        public byte InterfaceStatus { get; set; }
        public byte Stabilization { get; set; }
        public byte YawDriftCorrectionStatus { get; set; }
        public double GimbalRoll { get; set; }
        public double GimbalPitch { get; set; }
        public double GimbalYaw { get; set; }
        public string RawMountStatus { get; set; }
        public long TimeStampTicks { get; set; }
    }
    // A 'composed' struct
    internal struct GpsCaptureInfo
    {
        /// <summary>
        /// These are public fields rather than properties, so a nested value can be changed in
        /// place, as in info.position.Latitude = 1.0; with struct-typed properties that assignment
        /// would not compile.
        /// </summary>
        public GpsEventId eventId;
        public GpsWeeksAndSeconds weeksSeconds;
        public GpsPosition position;
        public GpsGeoid geoid;
        public GpsAttitude attitude;
        public GpsSpeed speed;
        /// <summary>
        /// A default GpsCaptureInfo has IsValid false, so a zero-filled bundle counts as invalid
        /// until something sets the flag.
        /// </summary>
        public bool IsValid { get; set; }
    }

    internal struct GpsPositionUnfiltered
    {
        public double Longitude { get; set; }
        public double Latitude { get; set; }
        public double Altitude { get; set; }
        public long TimeStampTicks { get; set; }
        /// <summary>
        /// Counter is the only member that GpsPositionUnfiltered adds over the fields of
        /// GpsPosition, and GpsSpeedUnfiltered likewise adds only Counter over GpsSpeed.
        /// </summary>
        public long Counter { get; set; }
    }

    internal struct GpsSpeedUnfiltered
    {
        public double GroundSpeed { get; set; }
        public double VerticalSpeed { get; set; }
        public double GroundTrack { get; set; }
        public long TimeStampTicks { get; set; }
        public long Counter { get; set; }
    }
}
