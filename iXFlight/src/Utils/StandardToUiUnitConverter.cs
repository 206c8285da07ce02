/*
 * Static helpers that convert speeds and distances between metres per second or metres and a
 * chosen SpeedUnit or DistanceUnit, and that give short and long unit labels for the UI. Each
 * conversion pair is symmetric: one method sets the metric value on a SolviZa unit object and
 * reads the display value back, and the other does the reverse. Metres, metres per second and
 * kilometres are handled directly without a unit object. A unit added to either enum needs a case
 * in every switch, or it throws NotSupportedException, or gets an empty string for the full name.
 */
namespace iXFlight.Utils
{
    using SolviZa;

    internal class StandardToUiUnitConverter
    {
        /// <summary>
        /// Converts a speed given in the display unit into metres per second; GetSpeed is the
        /// inverse. Metres per second passes through unchanged.
        /// </summary>
        public static double GetSpeedInMeterPerSecond(double value, SpeedUnit unit)
        {
            switch (unit)
            {
                case SpeedUnit.Knots:
                    // The value is assigned as knots, and the metres-per-second equivalent is read
                    // back from the same object.
                    return new Knots { KnotsValue = value }.MetersPerSecondValue;
                case SpeedUnit.KmPerHour:
                    return new KilometersPerHour { KilometersPerHourValue = value }.MetersPerSecondValue;
                case SpeedUnit.MilesPerHour:
                    return new MilesPerHour { MilesPerHourValue = value }.MetersPerSecondValue;
                case SpeedUnit.MeterPerSecond:
                    return value;
                default:
                    // An unhandled SpeedUnit throws rather than passing the value through
                    // unchanged.
                    throw new System.NotSupportedException();
            }
        }

        /// <summary>
        /// Converts metres per second into the display unit. For example, 10 m/s with KmPerHour
        /// gives 36.
        /// </summary>
        public static double GetSpeed(double value, SpeedUnit unit)
        {
            switch (unit)
            {
                case SpeedUnit.Knots:
                    return new Knots { MetersPerSecondValue = value }.KnotsValue;
                case SpeedUnit.KmPerHour:
                    return new KilometersPerHour { MetersPerSecondValue = value }.KilometersPerHourValue;
                case SpeedUnit.MilesPerHour:
                    return new MilesPerHour { MetersPerSecondValue = value }.MilesPerHourValue;
                case SpeedUnit.MeterPerSecond:
                    return value;
                default:
                    throw new System.NotSupportedException();
            }
        }

        public static string GetSpeedUnitText(SpeedUnit unit)
        {
            switch (unit)
            {
                case SpeedUnit.Knots:
                    return "kn";
                case SpeedUnit.KmPerHour:
                    return "km/h";
                case SpeedUnit.MilesPerHour:
                    return "mph";
                case SpeedUnit.MeterPerSecond:
                    return "m/s";
                default:
                    throw new System.NotSupportedException();
            }
        }

        /// <summary>
        /// Converts metres into the display unit, the inverse of GetDistanceInMeter; an unhandled
        /// unit throws NotSupportedException.
        /// </summary>
        public static double GetDistance(double value, DistanceUnit unit)
        {
            switch (unit)
            {
                case DistanceUnit.Foot:
                    return new Foot { MeterValue = value }.FootValue;
                case DistanceUnit.NauticalMile:
                    return new NauticalMile { MeterValue = value }.NauticalMileValue;
                case DistanceUnit.Meter:
                    return value;
                case DistanceUnit.Km:
                    // Kilometres are computed directly: 2500 m gives 2.5 km.
                    return value / 1000;
                case DistanceUnit.Mile:
                    return new Mile { MeterValue = value }.MileValue;
                default:
                    throw new System.NotSupportedException();
            }
        }

        public static double GetDistanceInMeter(double value, DistanceUnit unit)
        {
            switch (unit)
            {
                case DistanceUnit.Foot:
                    return new Foot { FootValue = value }.MeterValue;
                case DistanceUnit.NauticalMile:
                    return new NauticalMile { NauticalMileValue = value }.MeterValue;
                case DistanceUnit.Meter:
                    return value;
                case DistanceUnit.Km:
                    // This reverses the kilometre case in GetDistance: 2.5 km gives 2500 m, so a
                    // round trip returns the starting value.
                    return value * 1000;
                case DistanceUnit.Mile:
                    return new Mile { MileValue = value }.MeterValue;
                default:
                    throw new System.NotSupportedException();
            }
        }

        /// <summary>
        /// Short label for the display unit, for example Foot gives ft; an unhandled unit throws.
        /// </summary>
        public static string GetDistanceUnitText(DistanceUnit unit)
        {
            switch (unit)
            {
                case DistanceUnit.Foot:
                    return "ft";
                case DistanceUnit.NauticalMile:
                    return "nm";
                case DistanceUnit.Meter:
                    return "m";
                case DistanceUnit.Km:
                    return "km";
                case DistanceUnit.Mile:
                    return "mi";
                default:
                    throw new System.NotSupportedException();
            }
        }

        /// <summary>
        /// Unlike the other switches, an unhandled unit yields an empty string instead of throwing,
        /// so callers get no error for a missing case.
        /// </summary>
        public static string GetDistanceUnitFullName(DistanceUnit unit)
        {
            switch (unit)
            {
                case DistanceUnit.Meter:
                    return "Meters";
                case DistanceUnit.Km:
                    return "Kilometers";
                case DistanceUnit.Foot:
                    return "Feet";
                case DistanceUnit.NauticalMile:
                    return "Nautical Miles";
                case DistanceUnit.Mile:
                    return "Miles";
                default:
                    return "";
            }
        }
    }
}
