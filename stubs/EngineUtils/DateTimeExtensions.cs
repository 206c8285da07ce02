// Replaces the maker's utility library (EngineUtils): GPS and UTC time conversions. GPS time runs
// from 1980-01-06 00:00:00 and is ahead of UTC by the leap seconds (GpsLeapSeconds).
using System.Globalization;

namespace EngineUtils;

public static class DateTimeExtensions
{
    public enum GpsTimeFormat
    {
        /// <summary>Week and seconds of week: "wwww_ssssss.sss".</summary>
        WeeksAndSeconds,
        /// <summary>Seconds of the GPS week: "ssssss.sss".</summary>
        SecondsSinceGPSTime,
        /// <summary>Week and whole seconds: "wwww ssssss".</summary>
        SimpleDisplayIgnoreMs,
        /// <summary>Week and seconds for an EXIF text field: "wwww:ssssss.sss".</summary>
        FormattedForExif,
    }

    public static readonly DateTime UnixEpoch = DateTime.UnixEpoch;

    public static readonly DateTime GpsEpoch = new DateTime(1980, 1, 6, 0, 0, 0, DateTimeKind.Utc);

    private static DateTime? _gpsDate;

    /// <summary>Seconds that GPS time is ahead of UTC (18 since 2017).</summary>
    public static int GpsLeapSeconds { get; set; } = 18;

    /// <summary>The date last received from the GPS; today's UTC date until one is set.</summary>
    public static DateTime GpsDate
    {
        get => _gpsDate ?? DateTime.UtcNow.Date;
        set => _gpsDate = value;
    }

    /// <summary>Week and seconds counted on the UTC scale (no leap-second shift).</summary>
    public static DateTime FromUtcWeeksAndSeconds(uint weeks, double seconds) =>
        GpsEpoch.AddDays(7.0 * weeks).AddSeconds(seconds);

    /// <summary>Week and seconds of GPS time, returned as UTC.</summary>
    public static DateTime FromGpsWeeksAndSeconds(uint weeks, double seconds) =>
        FromUtcWeeksAndSeconds(weeks, seconds).AddSeconds(-GpsLeapSeconds);

    /// <summary>GPS week and seconds of week of the given time (local times are taken to UTC first).</summary>
    public static void GpsWeeksAndSeconds(DateTime time, out uint weeks, out double seconds)
    {
        var sinceEpoch = time.ToUniversalTime().AddSeconds(GpsLeapSeconds) - GpsEpoch;
        weeks = (uint)(sinceEpoch.Ticks / TimeSpan.TicksPerDay / 7);
        seconds = (sinceEpoch - TimeSpan.FromDays(7.0 * weeks)).TotalSeconds;
    }

    public static string FormattedGpsTime(this DateTime time, GpsTimeFormat format = GpsTimeFormat.WeeksAndSeconds)
    {
        GpsWeeksAndSeconds(time, out var weeks, out var seconds);
        var c = CultureInfo.InvariantCulture;
        return format switch
        {
            GpsTimeFormat.SecondsSinceGPSTime => seconds.ToString("000000.000", c),
            GpsTimeFormat.SimpleDisplayIgnoreMs => string.Format(c, "{0:0000} {1:000000}", weeks, Math.Floor(seconds)),
            GpsTimeFormat.FormattedForExif => string.Format(c, "{0:0000}:{1:000000.000}", weeks, seconds),
            _ => string.Format(c, "{0:0000}_{1:000000.000}", weeks, seconds),
        };
    }

    /// <summary>Seconds since the Unix epoch.</summary>
    public static double ToUnixTime(this DateTime time) => (time.ToUniversalTime() - UnixEpoch).TotalSeconds;

    public static long ToUnixMicroseconds(this DateTime time) =>
        (time.ToUniversalTime() - UnixEpoch).Ticks / (TimeSpan.TicksPerMillisecond / 1000);

    public static DateTime FromMillisecondsSinceUnixEpoch(this long milliseconds) => UnixEpoch.AddMilliseconds(milliseconds);
}
