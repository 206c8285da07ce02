/*
 * Computes the sun's altitude and azimuth in degrees from a UTC date and time and a latitude and
 * longitude in degrees. GetSunPosition turns the time into a fractional day count, derives the
 * sun's ecliptic longitude and obliquity, converts them to right ascension and declination, then
 * uses local sidereal time and latitude for the horizontal angles; Test runs it once on fixed
 * inputs and logs the result.
 */
using System;
using P1Infrastructure.Logging;

namespace iXFlight.SunAngle
{
    public static class SunAngleCalculator
    {
        public static void GetSunPosition(
            double UTHours, double UTMinutes, double UTSeconds,
            int year, int month, int day,
            double latitude, double longitude,
            out double altitude, out double azimuth)
        {
            double pi = 3.14159265f;

            // Holds a full turn (2π), used below to wrap negative Atan2 results into the range 0
            // to 2π.
            double PI = 2 * pi;
            double Rad = pi / 180;
            double EarthMeanRadius = 6371.01f;	// In km
            double AstronomicalUnit = 149597890f;	// In km

            // Example: 12:30:30 gives 12 + (30 + 30/60) / 60 = 12.5083 hours.
            double UTDecimalHours = UTHours + (UTMinutes + UTSeconds / 60) / 60;
            // Integer division truncating toward zero gives 0 for March to December and -1 for
            // January and February, e.g. (1 - 14) / 12 = -1 and (3 - 14) / 12 = 0.
            long year1 = (month - 14) / 12;
            // The calendar terms are integer arithmetic with each division truncating, and only
            // the half-day and hour-fraction terms bring in doubles; the large constant shifts the
            // result to a day count from a fixed epoch.
            double JulianDate =
                1461 * (year + 4800 + year1) / 4 +
                367 * (month - 2 - 12 * year1) / 12 -
                3 * ((year + 4900 + year1) / 100) / 4 +
                day - 32075 - 0.5 + UTDecimalHours / 24 - 2451545;

            double L = 2.1429 - 0.0010394594 * JulianDate;
            double MeanLongitude = 4.895063 + 0.017202791698 * JulianDate;
            double MeanAnomaly = 6.24006 + 0.0172019699 * JulianDate;
            double EclipticLongitude =
                MeanLongitude +
                0.03341607 * Math.Sin(MeanAnomaly) +
                0.00034894 * Math.Sin(2 * MeanAnomaly) -
                0.0001134 -
                0.0000203 * Math.Sin(L);
            double EclipticObliquity =
                0.4090928 -
                0.0000000062140 * JulianDate +
                0.0000396 * Math.Cos(L);

            double Numerator = Math.Sin(EclipticLongitude);
            double Denominator1 = Math.Cos(EclipticObliquity) * Numerator;
            double Denominator2 = Math.Cos(EclipticLongitude);
            double RightAscension = Math.Atan2(Denominator1, Denominator2);
            // Atan2 returns -π to π, so adding a full turn keeps right ascension in 0 to 2π.
            if (RightAscension < 0.0) RightAscension = RightAscension + PI;
            double Declination = Math.Asin(Math.Sin(EclipticObliquity) * Numerator);

            double GreenwichMeanSiderealTime =
                6.6974243242 + 0.0657098283 * JulianDate + UTDecimalHours;
            double LocalMeanSiderealTime =
                (GreenwichMeanSiderealTime * 15 + longitude) * Rad;
            // Sidereal hours times 15 gave degrees above; the hour angle is left unnormalized
            // because it is only passed to sin and cos.
            double HourAngle = LocalMeanSiderealTime - RightAscension;
            double LatitudeInRadians = latitude * Rad;
            double Cos_Latitude = Math.Cos(LatitudeInRadians);
            double Sin_Latitude = Math.Sin(LatitudeInRadians);
            double Cos_HourAngle = Math.Cos(HourAngle);

            // Altitude
            double ZenithAngle = Math.Acos(
                Cos_Latitude * Cos_HourAngle * Math.Cos(Declination) +
                Math.Sin(Declination) * Sin_Latitude);

            // Azimuth
            double Y = -Math.Sin(HourAngle);
            double X = Math.Tan(Declination) * Cos_Latitude -
                Sin_Latitude * Cos_HourAngle;
            double Azimuth = Math.Atan2(Y, X);
            // Same wrap as right ascension, so the conversion below gives 0 to 360 degrees.
            if (Azimuth < 0.0) Azimuth = Azimuth + PI;
            Azimuth = Azimuth / Rad;

            // Parallax Correction
            double Parallax =
                (EarthMeanRadius / AstronomicalUnit) *
                Math.Sin(ZenithAngle);
            // The parallax term is in radians, so it is added before the zenith angle is converted
            // to degrees.
            ZenithAngle = (ZenithAngle + Parallax) / Rad;

            // Return
            azimuth = Azimuth;
            altitude = 90 - ZenithAngle;
        }

        public static void Test()
        {
            // Input values
            double UTHours = 12;
            double UTMinutes = 0;
            double UTSeconds = 0;
            double latitude = 55;
            double longitude = 12;
            int year = 2020;
            int month = 4;
            int day = 1;

            // Variables
            double sunAltitude;
            double sunAzimuth;

            // Call the function
            GetSunPosition(UTHours, UTMinutes, UTSeconds, year, month, day, latitude, longitude, out sunAltitude, out sunAzimuth);

            // Log the result
            Logger.LogInformation("At Lat = {0}, Lon = {1}", latitude, longitude);
            Logger.LogInformation("UTC Date: {0:D2}/{1:D2}/{2:D4} local time: {3}:{4:D2}", month, day, year, (int)UTHours, (int)UTMinutes);
            Logger.LogInformation("Sun altitude = {0}, azimuth = {1}", sunAltitude, sunAzimuth);
        }
    }
}
