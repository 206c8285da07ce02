using SolviZa;
using VelvaTo.FlightManagement.Helpers;

namespace VelvaTo.Utils;

/// <summary>
/// Conversions between positions and SolviZa map points, both in degrees.
/// </summary>
public static partial class MathExtended
{
    public static GeoPoint PositionToGeoPoint(this Position position)
    {
        return new LatLongPoint(new DegreeAngle(position.Latitude), new DegreeAngle(position.Longitude));
    }

    public static Position GeoPointToPosition(this GeoPoint geoPoint)
    {
        return new Position { Latitude = geoPoint.Latitude.Degrees, Longitude = geoPoint.Longitude.Degrees };
    }
}
