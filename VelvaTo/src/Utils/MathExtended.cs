using System;
using VelvaTo.FlightManagement.Helpers;

namespace VelvaTo.Utils;

/// <summary>
/// Great-circle geodesy on positions in degrees and metres. Uses the sphere of SolviZa's
/// GeoPoint.move (radius 6378145 m), so results agree with map points moved there.
/// </summary>
public static partial class MathExtended
{
    private const double EarthRadiusMeters = 6378145.0;

    public static double ConvertToDegrees(double radians)
    {
        return radians * 180.0 / Math.PI;
    }

    private static double ConvertToRadians(double degrees)
    {
        return degrees * Math.PI / 180.0;
    }

    /// <summary>
    /// Great-circle (haversine) distance in metres; altitude is ignored.
    /// </summary>
    public static double FindDistanceBetweenPositions(Position first, Position second)
    {
        double lat1 = ConvertToRadians(first.Latitude), lat2 = ConvertToRadians(second.Latitude);
        double sinHalfLat = Math.Sin((lat2 - lat1) / 2);
        double sinHalfLon = Math.Sin(ConvertToRadians(second.Longitude - first.Longitude) / 2);
        double a = sinHalfLat * sinHalfLat + Math.Cos(lat1) * Math.Cos(lat2) * sinHalfLon * sinHalfLon;
        return 2 * EarthRadiusMeters * Math.Asin(Math.Min(1.0, Math.Sqrt(a)));
    }

    /// <summary>
    /// Initial great-circle bearing from one position to another, in degrees 0 to 360 clockwise
    /// from north.
    /// </summary>
    public static double CalculateBearing(Position from, Position to)
    {
        double lat1 = ConvertToRadians(from.Latitude), lat2 = ConvertToRadians(to.Latitude);
        double dLon = ConvertToRadians(to.Longitude - from.Longitude);
        double y = Math.Sin(dLon) * Math.Cos(lat2);
        double x = Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(dLon);
        return (ConvertToDegrees(Math.Atan2(y, x)) + 360.0) % 360.0;
    }

    /// <summary>
    /// The point reached by going the given metres along a great circle starting at the given
    /// bearing in degrees. Altitude and attitude are copied from the start position.
    /// </summary>
    public static Position CalculatePointWithDisplacement(Position position, double bearingDegrees, double meters)
    {
        double lat = ConvertToRadians(position.Latitude);
        double bearing = ConvertToRadians(bearingDegrees);
        double arc = meters / EarthRadiusMeters;
        double newLat = Math.Asin(Math.Sin(arc) * Math.Cos(lat) * Math.Cos(bearing) + Math.Cos(arc) * Math.Sin(lat));
        double dLon = Math.Atan2(Math.Sin(bearing) * Math.Sin(arc),
            Math.Cos(arc) * Math.Cos(lat) - Math.Sin(arc) * Math.Sin(lat) * Math.Cos(bearing));
        return new Position(position)
        {
            Latitude = ConvertToDegrees(newLat),
            Longitude = (position.Longitude + ConvertToDegrees(dLon) + 540.0) % 360.0 - 180.0
        };
    }

    /// <summary>
    /// Along-track distance in metres from the position to the point of its heading line closest
    /// to the target, and the signed angle in degrees (-180 to 180) from the heading to the
    /// target; ±90 means the target is abeam.
    /// </summary>
    public static (double distance, double angle) GetDistanceToClosestPointOnLine(Position position, Position target, double headingDegrees)
    {
        double angle = (CalculateBearing(position, target) - headingDegrees) % 360.0;
        if (angle > 180.0)
            angle -= 360.0;
        else if (angle <= -180.0)
            angle += 360.0;

        double distance = FindDistanceBetweenPositions(position, target);
        return (Math.Abs(distance * Math.Cos(ConvertToRadians(angle))), angle);
    }

    /// <summary>
    /// Distance in metres from the position to the nearest point of the line through the start
    /// extension, the captures 0 .. count-1 and the end extension. Points that are null or
    /// Position.Unknown are left out. Segments are measured in a local flat frame around the
    /// position.
    /// </summary>
    public static double FindDistanceBetweenLineAndPosition(int capturesCount, Position extensionToStart, Position extensionFromEnd,
        Position position, Func<int, Position> getCapturePosition, out Position closestPoint)
    {
        var points = new List<Position> { extensionToStart };
        for (int i = 0; i < capturesCount; i++)
            points.Add(getCapturePosition(i));
        points.Add(extensionFromEnd);
        points.RemoveAll(p => p == null || p.Equals(Position.Unknown));

        closestPoint = Position.Unknown;
        if (points.Count == 0)
            return double.NaN;

        double cosLat = Math.Cos(ConvertToRadians(position.Latitude));
        (double x, double y) ToLocal(Position p) =>
            ((p.Longitude - position.Longitude) * cosLat, p.Latitude - position.Latitude);

        double best = double.MaxValue;
        for (int i = 0; i < points.Count; i++)
        {
            var a = ToLocal(points[i]);
            var b = ToLocal(points[Math.Min(i + 1, points.Count - 1)]);
            double dx = b.x - a.x, dy = b.y - a.y;
            double lengthSquared = dx * dx + dy * dy;
            double t = lengthSquared == 0 ? 0 : Math.Clamp(-(a.x * dx + a.y * dy) / lengthSquared, 0, 1);
            double px = a.x + t * dx, py = a.y + t * dy;
            double squared = px * px + py * py;
            if (squared < best)
            {
                best = squared;
                closestPoint = new Position
                {
                    Latitude = position.Latitude + py,
                    Longitude = position.Longitude + (cosLat == 0 ? 0 : px / cosLat)
                };
            }
        }

        return FindDistanceBetweenPositions(position, closestPoint);
    }
}
