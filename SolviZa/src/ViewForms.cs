using System;
using System.Collections.Generic;

namespace SolviZa
{
    public partial class Viewport2D
    {
        public Viewport2D(Renderer renderer)
        {
            this.renderer = renderer;
        }

        /// <summary>The viewport's picture: a bitmap of its size (the stand-in engine draws nothing into it).</summary>
        public System.Drawing.Bitmap snapShot()
        {
            return new System.Drawing.Bitmap(Math.Max(1, getWidth()), Math.Max(1, getHeight()));
        }

        /// <summary>Blocks until the viewport is next updated; 0 when the render went well.</summary>
        public unsafe int waitForRender()
        {
            NorraRia.Native.WaitSignal(getNativeObject());
            return 0;
        }

        public unsafe int getWidth() { return NorraRia.Native.Get<int>(getNativeObject(), "Viewport.Width"); }
        public unsafe int getHeight() { return NorraRia.Native.Get<int>(getNativeObject(), "Viewport.Height"); }

        /// <summary>The geographic origin of the world (X, Y) coordinates of world primitives.</summary>
        public unsafe GeoPoint WorldOrigin
        {
            get { return NorraRia.Native.Get<GeoPoint>(getNativeObject(), "Viewport2D.WorldOrigin", new LatLongPoint()); }
            set { NorraRia.Native.Set(getNativeObject(), "Viewport2D.WorldOrigin", value); }
        }

        public unsafe Color BackgroundColor
        {
            get { return NorraRia.Native.Get(getNativeObject(), "Viewport2D.BackgroundColor", new Color(0, 0, 0)); }
            set { NorraRia.Native.Set(getNativeObject(), "Viewport2D.BackgroundColor", value); }
        }

        /// <summary>
        /// The geographic point under a screen point: the camera's centre (moved by its pan offset)
        /// is at the middle of the viewport and the camera's range spans the smaller side.
        /// </summary>
        public GeoPoint getGeoPoint(ScreenPoint point)
        {
            Camera2D camera = Camera;
            if (camera == null || camera.Center == null)
                return null;
            int width = getWidth(), height = getHeight();
            double metersPerPixel = camera.Range._meterValue / camera.ZoomFactor / Math.Max(1, Math.Min(width, height));
            double east = (point.X._pixelValue - width / 2.0 - camera.PanOffsetX) * metersPerPixel;
            double north = (height / 2.0 - point.Y._pixelValue + camera.PanOffsetY) * metersPerPixel;
            return camera.Center.move(new CartesianPoint(new Meter(east), new Meter(north)));
        }
    }

    public partial class Camera2D
    {
        /// <summary>The ground distance the camera shows across the smaller side of the viewport.</summary>
        public unsafe WorldDistance Range
        {
            get { return NorraRia.Native.Get(getNativeObject(), "Camera2D.Range", new WorldDistance(1000)); }
            set { NorraRia.Native.Set(getNativeObject(), "Camera2D.Range", value); }
        }

        public unsafe GeoPoint Center
        {
            get { return NorraRia.Native.Get<GeoPoint>(getNativeObject(), "Camera2D.Center"); }
            set { NorraRia.Native.Set(getNativeObject(), "Camera2D.Center", value); }
        }

        /// <summary>Shifts the view so that the centre sits the given pixels off the viewport's middle.</summary>
        public unsafe void panViewCenter(ScreenDistance offsetX, ScreenDistance offsetY)
        {
            NorraRia.Native.Set(getNativeObject(), "Camera2D.PanX", offsetX._pixelValue);
            NorraRia.Native.Set(getNativeObject(), "Camera2D.PanY", offsetY._pixelValue);
        }

        internal unsafe int PanOffsetX { get { return NorraRia.Native.Get<int>(getNativeObject(), "Camera2D.PanX"); } }
        internal unsafe int PanOffsetY { get { return NorraRia.Native.Get<int>(getNativeObject(), "Camera2D.PanY"); } }
        internal unsafe double ZoomFactor { get { return NorraRia.Native.Get(getNativeObject(), "Camera2D.Zoom", 1.0); } }
    }

    public partial class Camera3D
    {
        public unsafe GeoPoint3D ViewPosition
        {
            get { return NorraRia.Native.Get(getNativeObject(), "Camera3D.ViewPosition", new GeoPoint3D()); }
            set { NorraRia.Native.Set(getNativeObject(), "Camera3D.ViewPosition", value); }
        }

        /// <summary>Yaw clockwise from north, pitch down from the horizon, roll left wing down:
        /// FootPrintCalculator negates the aircraft pitch and roll into these, and a nadir camera
        /// has pitch 90.</summary>
        public unsafe Orientation3D Orientation
        {
            get { return NorraRia.Native.Get(getNativeObject(), "Camera3D.Orientation", new Orientation3D()); }
            set { NorraRia.Native.Set(getNativeObject(), "Camera3D.Orientation", value); }
        }

        public unsafe Angle FieldOfViewX
        {
            get { return NorraRia.Native.Get(getNativeObject(), "Camera3D.FieldOfViewX", new DegreeAngle(60)); }
            set { NorraRia.Native.Set(getNativeObject(), "Camera3D.FieldOfViewX", value); }
        }

        public unsafe Angle FieldOfViewY
        {
            get { return NorraRia.Native.Get(getNativeObject(), "Camera3D.FieldOfViewY", new DegreeAngle(45)); }
            set { NorraRia.Native.Set(getNativeObject(), "Camera3D.FieldOfViewY", value); }
        }
    }

    public partial class Viewport3D
    {
        private const double MajorAxis = 6378137.0;
        private const double MinorAxis = 6356752.314245;

        public Viewport3D(Renderer renderer)
        {
            this.renderer = renderer;
        }

        public unsafe int getWidth() { return NorraRia.Native.Get<int>(getNativeObject(), "Viewport.Width"); }
        public unsafe int getHeight() { return NorraRia.Native.Get<int>(getNativeObject(), "Viewport.Height"); }

        /// <summary>
        /// The point where the camera ray through a screen point meets the WGS84 ellipsoid (height
        /// 0). Pixel 0 and the last pixel are the edges of the field of view. A ray that misses the
        /// earth gives latitude and longitude of -1 radian.
        /// </summary>
        public GeoPoint3D getGeoPointAtTerrain(ScreenPoint point)
        {
            var miss = new GeoPoint3D(new Angle(-1.0), new Angle(-1.0), new Meter());
            Camera3D camera = currentCamera;
            int width = getWidth(), height = getHeight();
            if (camera == null || width <= 0 || height <= 0)
                return miss;

            Orientation3D o = camera.Orientation;
            double yaw = o.Yaw.Radians, pitch = -o.Pitch.Radians, roll = -o.Roll.Radians;
            double cy = Math.Cos(yaw), sy = Math.Sin(yaw), cp = Math.Cos(pitch), sp = Math.Sin(pitch), cr = Math.Cos(roll), sr = Math.Sin(roll);
            // Body axes (forward, right, down) in north-east-down.
            double[] forward = { cp * cy, cp * sy, -sp };
            double[] right = { -sy * cr + cy * sp * sr, cy * cr + sy * sp * sr, cp * sr };
            double[] down = { cy * sp * cr + sy * sr, sy * sp * cr - cy * sr, cp * cr };
            double nx = (2.0 * point.X._pixelValue / (width - 1) - 1.0) * Math.Tan(camera.FieldOfViewX.Radians / 2);
            double ny = (2.0 * point.Y._pixelValue / (height - 1) - 1.0) * Math.Tan(camera.FieldOfViewY.Radians / 2);
            double north = forward[0] + nx * right[0] + ny * down[0];
            double east = forward[1] + nx * right[1] + ny * down[1];
            double up = -(forward[2] + nx * right[2] + ny * down[2]);

            GeoPoint3D eye = camera.ViewPosition;
            double lat = eye.Latitude.Radians, lon = eye.Longitude.Radians, alt = eye.Altitude._meterValue;
            double[] origin = toEcef(lat, lon, alt);
            double sLat = Math.Sin(lat), cLat = Math.Cos(lat), sLon = Math.Sin(lon), cLon = Math.Cos(lon);
            double[] dir =
            {
                -sLon * east - sLat * cLon * north + cLat * cLon * up,
                cLon * east - sLat * sLon * north + cLat * sLon * up,
                cLat * north + sLat * up
            };

            // |P + t D| on the ellipsoid: a t^2 + b t + c = 0 in axis-scaled coordinates.
            double a2 = MajorAxis * MajorAxis, b2 = MinorAxis * MinorAxis;
            double qa = (dir[0] * dir[0] + dir[1] * dir[1]) / a2 + dir[2] * dir[2] / b2;
            double qb = 2 * ((origin[0] * dir[0] + origin[1] * dir[1]) / a2 + origin[2] * dir[2] / b2);
            double qc = (origin[0] * origin[0] + origin[1] * origin[1]) / a2 + origin[2] * origin[2] / b2 - 1;
            double disc = qb * qb - 4 * qa * qc;
            if (disc < 0)
                return miss;
            double t = (-qb - Math.Sqrt(disc)) / (2 * qa);
            if (t <= 0)
                return miss;
            double x = origin[0] + t * dir[0], y = origin[1] + t * dir[1], z = origin[2] + t * dir[2];
            return new GeoPoint3D(new Angle(geodeticLatitude(x, y, z)), new Angle(Math.Atan2(y, x)), new Meter());
        }

        private static double[] toEcef(double lat, double lon, double alt)
        {
            double e2 = 1 - MinorAxis * MinorAxis / (MajorAxis * MajorAxis);
            double n = MajorAxis / Math.Sqrt(1 - e2 * Math.Sin(lat) * Math.Sin(lat));
            return new[]
            {
                (n + alt) * Math.Cos(lat) * Math.Cos(lon),
                (n + alt) * Math.Cos(lat) * Math.Sin(lon),
                (n * (1 - e2) + alt) * Math.Sin(lat)
            };
        }

        /// <summary>Latitude of a point on the ellipsoid surface: the normal there.</summary>
        private static double geodeticLatitude(double x, double y, double z)
        {
            double p = Math.Sqrt(x * x + y * y);
            return Math.Atan2(z * MajorAxis * MajorAxis, p * MinorAxis * MinorAxis);
        }
    }
}
