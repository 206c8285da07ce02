using System;
using System.Collections.Generic;

namespace SolviZa
{
	/// <summary>
	/// The extensions' module helpers: earth constants, vector math on unit vectors of the sphere,
	/// and layout helpers for screen groups. They extend the module (Module1) that the engine
	/// assembly already holds.
	/// </summary>
	internal static class ModuleHelpers
	{
		private static double rth = 6378137.0;
		private static double bAxis = 6356752.314245;
		private static double inverseFlattening = 298.257223563;

		extension(Module1)
		{
			internal static double Pi => Math.PI;
			internal static double HalfPi => Math.PI / 2.0;
			internal static double TwoPi => Math.PI * 2.0;
			internal static double epsilon => 1e-12;

			/// <summary>Semi-major axis (earth radius) in meters; setDefaultSpheroidModel changes it.</summary>
			internal static double RTH { get => rth; set => rth = value; }
			internal static double B_axis { get => bAxis; set => bAxis = value; }
			internal static double ɑ { get => inverseFlattening; set => inverseFlattening = value; }

			internal static int ButtonSize => 16;
			internal static int MinTitleBarHeight => 20;
			internal static int TITLE_FONT_SIZE => 12;
			internal static uint MajorTickWidth => 10;
			internal static uint MinorTickWidth => 5;

			/// <summary>The unit vector of a point on the sphere (x towards 0/0, z towards the north pole).</summary>
			internal static WorldPoint3D crossProduct(GeoPoint first, GeoPoint second)
			{
				return crossProduct(unitVector(first), unitVector(second));
			}

			internal static WorldPoint3D crossProduct(WorldPoint3D a, WorldPoint3D b)
			{
				double ax = a.X._meterValue, ay = a.Y._meterValue, az = a.Z._meterValue;
				double bx = b.X._meterValue, by = b.Y._meterValue, bz = b.Z._meterValue;
				return new WorldPoint3D(new WorldDistance(ay * bz - az * by), new WorldDistance(az * bx - ax * bz), new WorldDistance(ax * by - ay * bx));
			}

			internal static double dotProduct(WorldPoint3D a, WorldPoint3D b)
			{
				return a.X._meterValue * b.X._meterValue + a.Y._meterValue * b.Y._meterValue + a.Z._meterValue * b.Z._meterValue;
			}

			internal static double dotProduct(double[] a, double[] b)
			{
				double sum = 0;
				for (int i = 0; i < Math.Min(a.Length, b.Length); i++)
					sum += a[i] * b[i];
				return sum;
			}

			internal static double vectorLength(WorldPoint3D v)
			{
				return Math.Sqrt(dotProduct(v, v));
			}

			internal static WorldPoint3D normalize(WorldPoint3D v, double length)
			{
				return new WorldPoint3D(new WorldDistance(v.X._meterValue / length), new WorldDistance(v.Y._meterValue / length), new WorldDistance(v.Z._meterValue / length));
			}

			/// <summary>Latitude and longitude (radians) of the direction of a vector.</summary>
			internal static double[] convertCartesianToGeo(WorldPoint3D v)
			{
				double x = v.X._meterValue, y = v.Y._meterValue, z = v.Z._meterValue;
				return new[] { Math.Atan2(z, Math.Sqrt(x * x + y * y)), Math.Atan2(y, x) };
			}

			/// <summary>Gnomonic projection of a point about a centre on a sphere of the given radius: {east, north}.</summary>
			internal static double[] gnomonicProject(GeoPoint point, GeoPoint center, double radius)
			{
				double φ = point.Latitude.Radians, λ = point.Longitude.Radians, φ1 = center.Latitude.Radians, λ0 = center.Longitude.Radians;
				double cosC = Math.Sin(φ1) * Math.Sin(φ) + Math.Cos(φ1) * Math.Cos(φ) * Math.Cos(λ - λ0);
				return new[]
				{
					radius * Math.Cos(φ) * Math.Sin(λ - λ0) / cosC,
					radius * (Math.Cos(φ1) * Math.Sin(φ) - Math.Sin(φ1) * Math.Cos(φ) * Math.Cos(λ - λ0)) / cosC
				};
			}

			/// <summary>Great-circle distance in meters between two points on the sphere of radius RTH.</summary>
			internal static double clairautDistance(GeoPoint first, GeoPoint second)
			{
				double φ1 = first.Latitude.Radians, φ2 = second.Latitude.Radians, Δλ = second.Longitude.Radians - first.Longitude.Radians;
				double h = Math.Pow(Math.Sin((φ2 - φ1) / 2), 2) + Math.Cos(φ1) * Math.Cos(φ2) * Math.Pow(Math.Sin(Δλ / 2), 2);
				return 2 * rth * Math.Asin(Math.Min(1.0, Math.Sqrt(h)));
			}

			/// <summary>atan2 in 0 to 2π.</summary>
			internal static double atan2Pi(double y, double x)
			{
				double a = Math.Atan2(y, x);
				return a < 0 ? a + 2 * Math.PI : a;
			}

			/// <summary>The child at a position of a screen group, or null past its end.</summary>
			internal static DisplayObject GetElementAt(ScreenGroup group, uint index)
			{
				IEnumerator<DisplayObject> children = group.enumerator();
				for (uint i = 0; children.MoveNext(); i++)
				{
					if (i == index)
						return children.Current;
				}
				return null;
			}

			/// <summary>The union of the extents of a group's screen primitives.</summary>
			internal static ScreenExtent GetExtents(ScreenGroup group)
			{
				ScreenExtent union = null;
				IEnumerator<DisplayObject> children = group.enumerator();
				while (children.MoveNext())
				{
					ScreenExtent extent = children.Current is ScreenPrimitive p ? p.Extent : children.Current is ScreenGroup g ? GetExtents(g) : null;
					if (extent != null)
						union = union == null ? extent : union.getUnion(extent);
				}
				return union ?? new ScreenExtent();
			}

			/// <summary>Shows or hides every child the enumerator walks.</summary>
			internal static void wj(IEnumerator<DisplayObject> children, bool visible)
			{
				while (children.MoveNext())
					children.Current.Visibility = visible;
			}

			internal static void wm(IEnumerator<DisplayObject> children, bool visible)
			{
				wj(children, visible);
			}
		}

		private static WorldPoint3D unitVector(GeoPoint point)
		{
			double φ = point.Latitude.Radians, λ = point.Longitude.Radians;
			return new WorldPoint3D(new WorldDistance(Math.Cos(φ) * Math.Cos(λ)), new WorldDistance(Math.Cos(φ) * Math.Sin(λ)), new WorldDistance(Math.Sin(φ)));
		}
	}
}
