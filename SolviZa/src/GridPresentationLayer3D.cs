using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System.Security;

namespace SolviZa
{
	/// <summary>
	/// Grid overlay whose children are GridLinePresentation3D lines; a line with equal end
	/// latitudes (within 1e-6 rad) counts as a latitude line, and one with equal end longitudes
	/// counts as a longitude line.
	/// </summary>
	public class GridPresentationLayer3D : PresentationLayer3D
	{
		private bool m_longitudesAsSet;
		public GridPresentationLayer3D()
		{
			m_longitudesAsSet = false;
		}

		/// <summary>
		/// Adds one latitude line per entry of latitudeVector spanning the corners' longitude
		/// range, then one longitude line per entry of longitudeVector spanning their latitude
		/// range. Empty vectors add nothing, and existing lines are kept.
		/// </summary>
		public void createGridLines(GridLinePresentation3D latitudeLinePrototype, GridLinePresentation3D longitudeLinePrototype, GeoPoint firstCorner, GeoPoint secondCorner, List<Angle> latitudeVector, List<Angle> longitudeVector)
		{
			LatLongPoint latLongPoint;
			LatLongPoint latLongPoint2;
            Angle angle;
			Angle angle1;
			Angle angle2;
			Angle angle5;
			Angle minLongitude;
			Angle maxLongitude;
			Angle minLatitude;
			Angle maxLatitude;
			angle2 = firstCorner.Latitude;
			angle1 = firstCorner.Longitude;
			angle5 = secondCorner.Latitude;
			angle = secondCorner.Longitude;
			latLongPoint = new LatLongPoint();
			latLongPoint2 = new LatLongPoint();
			// The min/max choice puts the smaller longitude first whatever order the corners come
			// in, so every latitude line runs in the same direction.
			foreach (Angle angle3 in latitudeVector)
			{
				if (angle1.Radians < angle.Radians)
				{
					minLongitude = angle1;
				}
				else
				{
					minLongitude = angle;
				}
				if (angle1.Radians > angle.Radians)
				{
					maxLongitude = angle1;
				}
				else
				{
					maxLongitude = angle;
				}
				GridLinePresentation3D gridLinePresentation3D = latitudeLinePrototype.clone();
				// Each clone takes the layer's current LongitudesAsSet, so changing the property
				// later does not touch lines already added.
				gridLinePresentation3D.LongitudesAsSet = m_longitudesAsSet;
				latLongPoint.Latitude = angle3;
				latLongPoint.Longitude = minLongitude;
				latLongPoint2.Latitude = angle3;
				latLongPoint2.Longitude = maxLongitude;
				// latLongPoint and latLongPoint2 are reused for every line, so setPoints must read
				// their values before the next iteration overwrites them.
				gridLinePresentation3D.setPoints(latLongPoint, latLongPoint2);
				this.add(gridLinePresentation3D);
			}
			foreach (Angle angle4 in longitudeVector)
			{
				if (angle2.Radians < angle5.Radians)
				{
					minLatitude = angle2;
				}
				else
				{
					minLatitude = angle5;
				}
				if (angle2.Radians > angle5.Radians)
				{
					maxLatitude = angle2;
				}
				else
				{
					maxLatitude = angle5;
				}
				GridLinePresentation3D gridLinePresentation3D2 = longitudeLinePrototype.clone();
				gridLinePresentation3D2.LongitudesAsSet = this.m_longitudesAsSet;
				latLongPoint.Latitude = minLatitude;
				latLongPoint.Longitude = angle4;
				latLongPoint2.Latitude = maxLatitude;
				latLongPoint2.Longitude = angle4;
				gridLinePresentation3D2.setPoints(latLongPoint, latLongPoint2);
				this.add(gridLinePresentation3D2);
			}
		}
		/// <summary>
		/// Spaces the lines evenly between the corners, including both ends. For example, 3
		/// latitude lines from 0 to 1 rad give a step of 0.5 and the values 0, 0.5 and 1. A single
		/// line sits at the midpoint, and a count of 0 gives no lines.
		/// </summary>
		public void createGridLines(GridLinePresentation3D latitudeLinePrototype, GridLinePresentation3D longitudeLinePrototype, GeoPoint firstCorner, GeoPoint secondCorner, uint numberOfLatitudeLines, uint numberOfLongitudeLines)
		{
			Angle angle;
			Angle angle1;
			Angle angle2;
            List<double> list = new List<double>();
			List<double> list1 = new List<double>();
			angle2 = firstCorner.Latitude;
			angle = firstCorner.Longitude;
			Angle angle4 = secondCorner.Latitude;
			angle1 = secondCorner.Longitude;
			if (numberOfLatitudeLines > 0U)
			{
				if (numberOfLatitudeLines > 1U)
				{
					// The divisor is count-1 so that the last line lands exactly on the second
					// corner.
					double num = (angle4.Radians - angle2.Radians) / (numberOfLatitudeLines - 1U);
					uint num2 = 0U;
					if (num2 < numberOfLatitudeLines)
					{
						do
						{
							double num3 = (double)num2 * num;
							// When both corners share a latitude the step is 0, so every value
							// repeats and this check keeps only one line.
							if (!list.Contains(angle2.Radians + num3))
							{
								list.Add(angle2.Radians + num3);
							}
							num2 += 1U;
						}
						while (num2 < numberOfLatitudeLines);
					}
				}
				else if (numberOfLatitudeLines == 1U)
				{
					double num4 = (angle4.Radians - angle2.Radians) * 0.5;
					if (!list.Contains(angle2.Radians + num4))
					{
						list.Add(angle2.Radians + num4);
					}
				}
			}
			if (numberOfLongitudeLines > 0U)
			{
				if (numberOfLongitudeLines > 1U)
				{
					double num5;
					// With LongitudesAsSet on and the first longitude greater than the second, the
					// span wraps eastward across the ±π seam. Adding 2π to the end gives the
					// eastward distance. For example, from 3 rad to -3 rad the span becomes 2π-6,
					// about 0.283 rad.
					if (m_longitudesAsSet && angle > angle1)
					{
						double num6 = angle1.Radians + 6.283185307179586;
						num5 = (num6 - angle.Radians) / (numberOfLongitudeLines - 1U);
					}
					else
					{
						num5 = (angle1.Radians - angle.Radians) / (numberOfLongitudeLines - 1U);
					}
					uint num7 = 0U;
					if (num7 < numberOfLongitudeLines)
					{
						do
						{
							double num8 = (double)num7 * num5;
							// On the wrapped path the values can go past π. They are passed to
							// Angle unchanged.
							if (!list1.Contains(angle.Radians + num8))
							{
								list1.Add(angle.Radians + num8);
							}
							num7 += 1U;
						}
						while (num7 < numberOfLongitudeLines);
					}
				}
				else if (numberOfLongitudeLines == 1U)
				{
					double num9;
					if (m_longitudesAsSet && angle > angle1)
					{
						double num10 = angle1.Radians + 6.283185307179586;
						num9 = (num10 - angle.Radians) * 0.5;
					}
					else
					{
						num9 = (angle1.Radians - angle.Radians) * 0.5;
					}
					if (!list1.Contains(angle.Radians + num9))
					{
						list1.Add(angle.Radians + num9);
					}
				}
			}
			// Sorting makes the lines get added in ascending angle order.
			list.Sort();
			list1.Sort();
			List<Angle> list2 = new List<Angle>();
			List<Angle> list3 = new List<Angle>();
			foreach (double num11 in list)
			{
				list2.Add(new Angle(num11));
			}
			foreach (double num12 in list1)
			{
				list3.Add(new Angle(num12));
			}
			this.createGridLines(latitudeLinePrototype, longitudeLinePrototype, firstCorner, secondCorner, list2, list3);
		}

        /// <summary>
        /// Draws one latitude line for each distinct latitude in gridPoints and one longitude line
        /// for each distinct longitude. Only exact double equality removes a duplicate. The lines
        /// still span the corners, not the extent of the points.
        /// </summary>
        public void createGridLines(GridLinePresentation3D latitudeLinePrototype, GridLinePresentation3D longitudeLinePrototype, GeoPoint firstCorner, GeoPoint secondCorner, List<GeoPoint> gridPoints)
		{
			// An empty list returns before anything is added, so the layer stays unchanged.
			if (gridPoints.Count <= 0)
			{
				GC.KeepAlive(this);
				return;
			}
			List<double> list = new List<double>();
			List<double> list1 = new List<double>();
            global::GeoPointSelector geoPointSelector = new global::GeoPointSelector(global::GeoPointSelector.LatitudeSelect);
            global::GeoPointSelector geoPointSelector1 = new global::GeoPointSelector(global::GeoPointSelector.LongitudeSelect);
            foreach (GeoPoint geoPoint in gridPoints)
			{
				double num = geoPointSelector.select(geoPoint).Radians;
				if (!list.Contains(num))
				{
					list.Add(num);
				}
				double num1 = geoPointSelector1.select(geoPoint).Radians;
				if (!list1.Contains(num1))
				{
					list1.Add(num1);
				}
			}
			List<Angle> list2 = new List<Angle>();
			List<Angle> list3 = new List<Angle>();
			foreach (double num2 in list)
			{
				list2.Add(new Angle(num2));
			}
			foreach (double num3 in list1)
			{
				list3.Add(new Angle(num3));
			}
			this.createGridLines(latitudeLinePrototype, longitudeLinePrototype, firstCorner, secondCorner, list2, list3);
		}

		public void removeAllLines()
		{
			this.clear();
		}

		/// <summary>
		/// Built from the first latitude line and the first longitude line found. Returns null
		/// unless the layer has at least one of each.
		/// </summary>
		public GeoExtent Extent
		{
			get
			{
				GeoPoint geoPoint;
				GeoPoint geoPoint2;
				bool flag;
				bool flag1 = false;
				flag = false;
                Angle angle;
				Angle angle3;
				Angle angle1 = null;
				Angle angle2 = null;
				angle2 = null;
				angle = null;
				angle3 = null;
				var gridLinePresentation = (IEnumerator<DisplayObject>)this.enumerator();
				while (gridLinePresentation.MoveNext())
				{
					GridLinePresentation3D gridLinePresentation3D = (GridLinePresentation3D)gridLinePresentation.Current;
					if (!(gridLinePresentation3D is null))
					{
						geoPoint2 = (GeoPoint)gridLinePresentation3D.FirstPoint;
						geoPoint = (GeoPoint)gridLinePresentation3D.SecondPoint;
						if (Math.Abs(geoPoint2.Latitude.Radians - geoPoint.Latitude.Radians) < 1E-06 && !flag)
						{
							angle1 = geoPoint2.Longitude;
							angle2 = geoPoint.Longitude;
							flag = true;
						}
						if (Math.Abs(geoPoint2.Longitude.Radians - geoPoint.Longitude.Radians) < 1E-06 && !flag1)
						{
							angle = geoPoint2.Latitude;
							angle3 = geoPoint.Latitude;
							flag1 = true;
						}
					}
					if (flag1 && flag)
					{
						break;
					}
				}
				if (flag1 && flag)
				{
					// The first corner pairs the first point of the longitude line with the first
					// point of the latitude line. The order of the corners follows the order in
					// which those lines were stored.
					var geoPoint3 = new LatLongPoint(angle, angle1);
					var geoPoint4 = new LatLongPoint(angle3, angle2);
					GC.KeepAlive(this);
					return new GeoExtent(geoPoint3, geoPoint4);
				}
				return null;
			}
		}
		/// <summary>
		/// Pairs latitudes and longitudes by index rather than forming every crossing. For example,
		/// 3 latitude lines and 5 longitude lines give 5 points: (lat0,lon0), (lat1,lon1),
		/// (lat2,lon2), (lat2,lon3), (lat2,lon4).
		/// </summary>
		public List<GeoPoint> getIntersectionPoints()
		{
            uint numberOfLatitudeLines;
            uint num;
            uint num1;
            List<Angle> list;
			List<Angle> list1;
            List<GeoPoint> list2 = new List<GeoPoint>();
			list1 = new List<Angle>();
			list = new List<Angle>();
			GridLinePresentation3D gridLinePresentation3D;
			var gridLinePresentation = (IEnumerator<DisplayObject>)this.enumerator();
			while (gridLinePresentation.MoveNext())
			{
				gridLinePresentation3D = (GridLinePresentation3D)gridLinePresentation.Current;
				if (!(gridLinePresentation3D is null))
				{
					GeoPoint firstPoint = (GeoPoint)gridLinePresentation3D.FirstPoint;
					GeoPoint secondPoint = (GeoPoint)gridLinePresentation3D.SecondPoint;
					// A line that passes both tolerance tests is counted as a latitude line only.
					if (Math.Abs(firstPoint.Latitude.Radians - secondPoint.Latitude.Radians) < 1E-06)
					{
						list1.Add(firstPoint.Latitude);
					}
					else if (Math.Abs(checked(firstPoint.Longitude.Radians - secondPoint.Longitude.Radians)) < 1E-06)
					{
						list.Add(firstPoint.Longitude);
					}
				}
			}
			numberOfLatitudeLines = checked((uint)list1.Count);
			num = checked((uint)list.Count);
			num1 = 0U;
			if (num1 < numberOfLatitudeLines)
			{
				// The first phase pairs index i with index i while i stays below both counts.
				while (num1 < num)
				{
					var latLongPoint = new LatLongPoint();
					latLongPoint.Latitude = list1[checked((int)num1)];
					latLongPoint.Longitude = list[checked((int)num1)];
					list2.Add(latLongPoint);
					checked { num1 += 1U; }
					if (num1 >= numberOfLatitudeLines)
						break;
				}
			}
			// Extra longitudes are paired with the last latitude. The else branch pairs extra
			// latitudes with the last longitude. If either list is empty, the result is empty.
			if (numberOfLatitudeLines < num && numberOfLatitudeLines > 0U)
			{
				uint num3 = numberOfLatitudeLines - 1U;
				uint num4 = numberOfLatitudeLines;
				do
				{
					var latLongPoint1 = new LatLongPoint();
					latLongPoint1.Latitude = list1[(int)num3];
					latLongPoint1.Longitude = list[(int)num4];
					list2.Add(latLongPoint1);
					num4 += 1U;
				}
				while (num4 < num);
			}
			else if (numberOfLatitudeLines > num && num > 0U)
			{
				num1 = num;
				if (num < numberOfLatitudeLines)
				{
					uint num5 = num - 1U;
					do
					{
						var latLongPoint2 = new LatLongPoint();
						latLongPoint2.Latitude = list1[(int)num1];
						latLongPoint2.Longitude = list[(int)num5];
						list2.Add(latLongPoint2);
						num1 += 1U;
					}
					while (num1 < numberOfLatitudeLines);
				}
			}
			GC.KeepAlive(this);
			return list2;
		}
		/// <summary>
		/// Counts the children that pass the latitude-line test. Both this count and
		/// NumberOfLongitudeLines can include the same degenerate line.
		/// </summary>
		public uint NumberOfLatitudeLines
		{
			get
			{
				GridLinePresentation3D gridLinePresentation3D;
				uint num;
				// The checked block makes an overflow of the uint counter throw instead of
				// wrapping.
				checked
				{
					var gridLinePresentation = (IEnumerator<DisplayObject>)this.enumerator();
					num = 0U;
					if (gridLinePresentation.MoveNext())
					{
						do
						{
							gridLinePresentation3D = (GridLinePresentation3D)gridLinePresentation.Current;
							if (!(gridLinePresentation3D is null))
							{
								GeoPoint firstPoint = (GeoPoint)gridLinePresentation3D.FirstPoint;
								GeoPoint secondPoint = (GeoPoint)gridLinePresentation3D.SecondPoint;
								if (Math.Abs(firstPoint.Latitude.Radians - secondPoint.Latitude.Radians) < 1E-06)
									num += 1U;
							}
						}
						while (gridLinePresentation.MoveNext());
					}
				}
				GC.KeepAlive(this);
				return num;
			}
		}
		public uint NumberOfLongitudeLines
		{
			get
			{
				GridLinePresentation3D gridLinePresentation3D;
				uint num;
				checked
				{
					var gridLinePresentation = (IEnumerator<DisplayObject>)this.enumerator();
					num = 0U;
					if (gridLinePresentation.MoveNext())
					{
						do
						{
							gridLinePresentation3D = (GridLinePresentation3D)gridLinePresentation.Current;
							if (!(gridLinePresentation3D is null))
							{
								GeoPoint firstPoint = (GeoPoint)gridLinePresentation3D.FirstPoint;
								GeoPoint secondPoint = (GeoPoint)gridLinePresentation3D.SecondPoint;
								if (Math.Abs(firstPoint.Longitude.Radians - secondPoint.Longitude.Radians) < 1E-06)
									num += 1U;
							}
						}
						while (gridLinePresentation.MoveNext());
					}
				}
				GC.KeepAlive(this);
				return num;
			}
		}
		/// <summary>
		/// Latitudes come back in child order, with no sorting and no duplicate removal.
		/// </summary>
		public List<Angle> getLatitudes()
		{
			GridLinePresentation3D gridLinePresentation3D;
            IEnumerator<DisplayObject> verbose;
			GeoPoint geoPoint;
            List<Angle> list = new List<Angle>();
			verbose = this.enumerator();
			while (verbose.MoveNext())
			{
				gridLinePresentation3D = (GridLinePresentation3D)verbose.Current;
				if (!(gridLinePresentation3D is null))
				{
					geoPoint = (GeoPoint)gridLinePresentation3D.FirstPoint;
					GeoPoint secondPoint = (GeoPoint)gridLinePresentation3D.SecondPoint;
					if (Math.Abs(geoPoint.Latitude.Radians - secondPoint.Latitude.Radians) < 1E-06)
					{
						list.Add(geoPoint.Latitude);
					}
				}
			}
			GC.KeepAlive(this);
			return list;
		}
		public List<Angle> getLongitudes()
		{
            GridLinePresentation3D gridLinePresentation3D;
            IEnumerator<DisplayObject> verbose;
			GeoPoint geoPoint;
            List<Angle> list = new List<Angle>();
			verbose = this.enumerator();
			while (verbose.MoveNext())
			{
				gridLinePresentation3D = (GridLinePresentation3D)verbose.Current;
				if (!(gridLinePresentation3D is null))
				{
					geoPoint = (GeoPoint)gridLinePresentation3D.FirstPoint;
					GeoPoint secondPoint = (GeoPoint)gridLinePresentation3D.SecondPoint;
					if (Math.Abs(geoPoint.Longitude.Radians - secondPoint.Longitude.Radians) < 1E-06)
					{
						list.Add(geoPoint.Longitude);
					}
				}
			}
			GC.KeepAlive(this);
			return list;
		}
		/// <summary>
		/// The MarshalAs U1 attributes marshal the bool as a single byte.
		/// </summary>
		public bool Visibility
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return base.Visibility;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				base.Visibility = value;
			}
		}
		public bool LongitudesAsSet
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return m_longitudesAsSet;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				m_longitudesAsSet = value;
			}
		}
		/// <summary>
		/// Refreshes each line's label without changing its geometry.
		/// </summary>
		public void updateGrid()
		{
			var gridLinePresentation = (IEnumerator<DisplayObject>)this.enumerator();
			if (gridLinePresentation.MoveNext())
			{
				do
				{
					GridLinePresentation3D gridLinePresentation3D = (GridLinePresentation3D)gridLinePresentation.Current;
					if (!(gridLinePresentation3D is null))
					{
						gridLinePresentation3D.updateLabel();
					}
				}
				while (gridLinePresentation.MoveNext());
			}
			GC.KeepAlive(this);
		}
	}
}
