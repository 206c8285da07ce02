using System;

namespace SolviZa
{
    /// <summary>A bearing measured clockwise from north.</summary>
    public class Azimuth
    {
        private Angle _angle;

        public Azimuth() { _angle = new Angle(); }
        public Azimuth(Angle angle) { _angle = new Angle(angle.Radians); }

        public Angle AngleValue { get { return _angle; } set { _angle = value; } }
    }

    /// <summary>A point on the screen in pixels, X to the right and Y down.</summary>
    public class ScreenPoint
    {
        private ScreenDistance _x;
        private ScreenDistance _y;

        public ScreenPoint() : this(0, 0) { }
        public ScreenPoint(int x, int y) : this(new ScreenDistance(x), new ScreenDistance(y)) { }
        public ScreenPoint(int x, ScreenDistance y) : this(new ScreenDistance(x), y) { }
        public ScreenPoint(ScreenDistance x, int y) : this(x, new ScreenDistance(y)) { }
        public ScreenPoint(ScreenDistance x, ScreenDistance y) { _x = new ScreenDistance(x._pixelValue); _y = new ScreenDistance(y._pixelValue); }

        public ScreenDistance X { get { return _x; } set { _x = value; } }
        public ScreenDistance Y { get { return _y; } set { _y = value; } }

        public static ScreenPoint operator +(ScreenPoint first, ScreenPoint second) { return new ScreenPoint(first._x._pixelValue + second._x._pixelValue, first._y._pixelValue + second._y._pixelValue); }
        public static ScreenPoint operator -(ScreenPoint first, ScreenPoint second) { return new ScreenPoint(first._x._pixelValue - second._x._pixelValue, first._y._pixelValue - second._y._pixelValue); }
    }

    /// <summary>A world point given by east (X) and north (Y) distances.</summary>
    public class CartesianPoint : WorldPoint
    {
        public CartesianPoint() { }
        public CartesianPoint(WorldDistance x, WorldDistance y) { _x = new WorldDistance(x); _y = new WorldDistance(y); }
        public CartesianPoint(WorldPoint3D point) : this(point.X, point.Z) { }
    }

    /// <summary>
    /// A world point given by azimuth (clockwise from north) and range; X = range * sin(azimuth) is
    /// east and Y = range * cos(azimuth) is north, the convention GeoPoint.move reads.
    /// </summary>
    public class PolarPoint : WorldPoint
    {
        public PolarPoint() { }
        public PolarPoint(Angle azimuth, WorldDistance range) { setCoordinates(azimuth, range); }
        public PolarPoint(WorldPoint point) { _x = new WorldDistance(point._x); _y = new WorldDistance(point._y); }
        public PolarPoint(WorldPoint3D point) { _x = new WorldDistance(point.X); _y = new WorldDistance(point.Z); }

        public Angle Azimuth
        {
            get
            {
                double az = Math.Atan2(_x._meterValue, _y._meterValue);
                return new Angle(az < 0 ? az + 2 * Math.PI : az);
            }
        }

        public WorldDistance Range { get { return new Meter(Math.Sqrt(_x._meterValue * _x._meterValue + _y._meterValue * _y._meterValue)); } }

        public void setCoordinates(Angle azimuth, WorldDistance range)
        {
            _x = new WorldDistance(range._meterValue * Math.Sin(azimuth.Radians));
            _y = new WorldDistance(range._meterValue * Math.Cos(azimuth.Radians));
        }
    }

    /// <summary>
    /// A 3D world point given by azimuth, slant range and elevation; on WorldPoint3D's axes X is
    /// east, Y is up and Z is north.
    /// </summary>
    public class PolarPoint3D : WorldPoint3D
    {
        public PolarPoint3D() { }
        public PolarPoint3D(Angle azimuth, WorldDistance range, Angle elevation) { setCoordinates(azimuth, range, elevation); }
        public PolarPoint3D(WorldPoint3D point) : base(new WorldDistance(point.X), new WorldDistance(point.Y), new WorldDistance(point.Z)) { }

        public Angle Azimuth
        {
            get
            {
                double az = Math.Atan2(_x._meterValue, _z._meterValue);
                return new Angle(az < 0 ? az + 2 * Math.PI : az);
            }
        }

        public WorldDistance Range { get { return new Meter(Math.Sqrt(_x._meterValue * _x._meterValue + _y._meterValue * _y._meterValue + _z._meterValue * _z._meterValue)); } }

        public Angle Elevation { get { return new Angle(Math.Atan2(_y._meterValue, Math.Sqrt(_x._meterValue * _x._meterValue + _z._meterValue * _z._meterValue))); } }

        public void setCoordinates(Angle azimuth, WorldDistance range, Angle elevation)
        {
            double horizontal = range._meterValue * Math.Cos(elevation.Radians);
            _x = new WorldDistance(horizontal * Math.Sin(azimuth.Radians));
            _y = new WorldDistance(range._meterValue * Math.Sin(elevation.Radians));
            _z = new WorldDistance(horizontal * Math.Cos(azimuth.Radians));
        }
    }

    /// <summary>Yaw, pitch and roll of a body or camera.</summary>
    public class Orientation3D
    {
        public Orientation3D() : this(new Angle(), new Angle(), new Angle()) { }
        public Orientation3D(Angle yaw, Angle pitch, Angle roll) { Yaw = yaw; Pitch = pitch; Roll = roll; }

        public Angle Yaw { get; set; }
        public Angle Pitch { get; set; }
        public Angle Roll { get; set; }
    }

    /// <summary>The base of the geographic and screen extents.</summary>
    public abstract class Extent
    {
    }

    /// <summary>An earth ellipsoid and its axes.</summary>
    public class SpheroidModel
    {
        public enum SpheroidModelType
        {
            WGS84,
            Sphere
        }

        public SpheroidModel() : this(SpheroidModelType.WGS84) { }
        public SpheroidModel(SpheroidModelType type) { TypeOfSpheroidModel = type; }

        public SpheroidModelType TypeOfSpheroidModel { get; set; }

        /// <summary>Semi-major axis in meters; the sphere has the radius GeoPoint.move uses.</summary>
        public static double getMajorAxis(SpheroidModelType type)
        {
            return type == SpheroidModelType.WGS84 ? 6378137.0 : 6378145.0;
        }

        public static double getMinorAxis(SpheroidModelType type)
        {
            return type == SpheroidModelType.WGS84 ? 6356752.314245 : 6378145.0;
        }
    }
}
