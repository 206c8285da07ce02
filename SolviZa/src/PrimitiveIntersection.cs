using System.Collections.Generic;

namespace SolviZa
{
    /// <summary>
    /// Whether two geo polygons meet, worked out on longitude and latitude in degrees: an edge of
    /// one crosses an edge of the other, or one holds a vertex of the other; or whether a polygon
    /// holds a point.
    /// </summary>
    public static class PrimitiveIntersection
    {
        public static bool isIntersecting(GeoPolygon first, GeoPolygon second)
        {
            List<GeoPoint> a = first.getPoints(), b = second.getPoints();
            if (a.Count == 0 || b.Count == 0)
                return false;
            for (int i = 0; i < a.Count; i++)
                for (int j = 0; j < b.Count; j++)
                    if (crosses(a[i], a[(i + 1) % a.Count], b[j], b[(j + 1) % b.Count]))
                        return true;
            return contains(a, b[0]) || contains(b, a[0]);
        }

        /// <summary>
        /// Whether the point lies inside the polygon.
        /// </summary>
        public static bool isIntersecting(GeoPolygon polygon, GeoPoint point)
        {
            List<GeoPoint> a = polygon.getPoints();
            return a.Count > 0 && contains(a, point);
        }

        private static double side(GeoPoint o, GeoPoint p, GeoPoint q)
        {
            return (p.Longitude.Degrees - o.Longitude.Degrees) * (q.Latitude.Degrees - o.Latitude.Degrees) -
                   (p.Latitude.Degrees - o.Latitude.Degrees) * (q.Longitude.Degrees - o.Longitude.Degrees);
        }

        private static bool crosses(GeoPoint p1, GeoPoint p2, GeoPoint q1, GeoPoint q2)
        {
            return (side(q1, q2, p1) > 0) != (side(q1, q2, p2) > 0) && (side(p1, p2, q1) > 0) != (side(p1, p2, q2) > 0);
        }

        private static bool contains(List<GeoPoint> polygon, GeoPoint point)
        {
            bool inside = false;
            double x = point.Longitude.Degrees, y = point.Latitude.Degrees;
            for (int i = 0, j = polygon.Count - 1; i < polygon.Count; j = i++)
            {
                double xi = polygon[i].Longitude.Degrees, yi = polygon[i].Latitude.Degrees;
                double xj = polygon[j].Longitude.Degrees, yj = polygon[j].Latitude.Degrees;
                if ((yi > y) != (yj > y) && x < (xj - xi) * (y - yi) / (yj - yi) + xi)
                    inside = !inside;
            }
            return inside;
        }
    }
}
