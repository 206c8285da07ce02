// Stand-in for the vendor raw-image SDK (a codec that is not here): the GPS and IMU blocks of an image.
namespace P1.ImageSdk;

public enum YawReference
{
    Unknown = 0,
    True = 1,
    Magnetic = 2,
    kTrue = True,
}

public sealed class SdkValue
{
    public SdkValue(double value) => DecimalValue = value;

    public double DecimalValue { get; }
}

public sealed class ImuData
{
    public ImuData(double roll, double pitch, double yaw, YawReference yawRef)
    {
        Roll = new SdkValue(roll);
        Pitch = new SdkValue(pitch);
        Yaw = new SdkValue(yaw);
        YawRef = yawRef;
    }

    public SdkValue Roll { get; }
    public SdkValue Pitch { get; }
    public SdkValue Yaw { get; }
    public YawReference YawRef { get; }
}

public sealed class GpsDateTimeComponents
{
    /// <summary>The time as recorded; isGpsTime tells it is on the GPS scale (ahead of UTC).</summary>
    public GpsDateTimeComponents(DateTime time, bool isGpsTime, bool hasDate = true)
    {
        IsGpsTime = isGpsTime;
        HasDate = hasDate;
        Year = (uint)time.Year;
        Month = (uint)time.Month;
        Day = (uint)time.Day;
        Hours = time.Hour;
        Minutes = time.Minute;
        Seconds = time.Second + time.Millisecond / 1000.0;
    }

    public bool IsGpsTime { get; }
    public bool HasDate { get; }
    public uint Year { get; }
    public uint Month { get; }
    public uint Day { get; }
    public int Hours { get; }
    public int Minutes { get; }
    public double Seconds { get; }
}

public sealed class GpsData
{
    public GpsData(double latitude, double longitude, double altitudeMeters, GpsDateTimeComponents stamp)
    {
        LatitudeAsDecimal = latitude;
        LongitudeAsDecimal = longitude;
        AltitudeMeters = new SdkValue(altitudeMeters);
        GpsDateTimeStamp = stamp;
    }

    public double LatitudeAsDecimal { get; }
    public double LongitudeAsDecimal { get; }
    public SdkValue AltitudeMeters { get; }
    public GpsDateTimeComponents GpsDateTimeStamp { get; }
}
