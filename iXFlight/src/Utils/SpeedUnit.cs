/*
 * Internal set of speed units: metres per second, kilometres per hour, knots and miles per hour.
 */
namespace iXFlight.Utils
{
    internal enum SpeedUnit
    {
        MeterPerSecond,
        KmPerHour,
        Knots,
        MilesPerHour
    }
}
