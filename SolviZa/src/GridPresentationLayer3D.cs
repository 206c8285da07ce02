/*
 * Builds a layer of grid lines across a rectangular latitude/longitude area by cloning a
 * latitude-line prototype and a longitude-line prototype for each requested value. Two of the
 * createGridLines overloads turn either a line count or a set of grid points into angle lists.
 * They pass those lists, with the same corners, to the list overload, which creates and adds the
 * lines. Every later query walks the layer's children and tells latitude lines from longitude
 * lines by whether both endpoints share a latitude or a longitude within 1E-06 radians. The
 * LongitudesAsSet flag is copied onto each line when that line is created.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System.Security;

namespace SolviZa
{
	public class GridPresentationLayer3D : PresentationLayer3D
	{
		/// <summary>
		/// Copied onto each new line and used by the count overload to decide whether a span whose
		/// first longitude is greater than its second crosses the wrap point; changing it does not
		/// touch lines already created.
		/// </summary>
		private bool m_longitudesAsSet;
		public GridPresentationLayer3D()
		{
			m_longitudesAsSet = false;
		}

		/// <summary>
		/// Adds one latitude line per entry of latitudeVector and one longitude line per entry of
		/// longitudeVector, in list order; duplicate entries produce duplicate lines and empty
		/// lists add nothing.
		/// </summary>
		public void createGridLines(GridLinePresentation3D latitudeLinePrototype, GridLinePresentation3D longitudeLinePrototype, GeoPoint firstCorner, GeoPoint secondCorner, List<Angle> latitudeVector, List<Angle> longitudeVector)
		{
			LatLongPoint startPoint;
			LatLongPoint endPoint;
            Angle secondLongitude;
			Angle firstLongitude;
			Angle firstLatitude;
			Angle secondLatitude;
			Angle minLongitude;
			Angle maxLongitude;
			Angle minLatitude;
			Angle maxLatitude;
			firstLatitude = firstCorner.Latitude;
			firstLongitude = firstCorner.Longitude;
			secondLatitude = secondCorner.Latitude;
			secondLongitude = secondCorner.Longitude;
			startPoint = new LatLongPoint();
			endPoint = new LatLongPoint();
			foreach (Angle latitude in latitudeVector)
			{
				// Latitude lines run from the smaller to the larger corner longitude by raw radian
				// value, so corners of 3.0 and -3.0 give a line from -3.0 to 3.0 whatever the
				// LongitudesAsSet setting.
				if (firstLongitude.Radians < secondLongitude.Radians)
				{
					minLongitude = firstLongitude;
				}
				else
				{
					minLongitude = secondLongitude;
				}
				if (firstLongitude.Radians > secondLongitude.Radians)
				{
					maxLongitude = firstLongitude;
				}
				else
				{
					maxLongitude = secondLongitude;
				}
				// Each line is a fresh clone; the prototypes themselves are never added to the
				// layer.
				GridLinePresentation3D latitudeLine = latitudeLinePrototype.clone();
				latitudeLine.LongitudesAsSet = m_longitudesAsSet;
				startPoint.Latitude = latitude;
				startPoint.Longitude = minLongitude;
				endPoint.Latitude = latitude;
				endPoint.Longitude = maxLongitude;
				// startPoint and endPoint are reused for every line, so setPoints must read
				// their values before the next iteration overwrites them.
				latitudeLine.setPoints(startPoint, endPoint);
				this.add(latitudeLine);
			}
			foreach (Angle longitude in longitudeVector)
			{
				// Longitude lines likewise span from the lower to the higher corner latitude,
				// whatever order the corners were given in.
				if (firstLatitude.Radians < secondLatitude.Radians)
				{
					minLatitude = firstLatitude;
				}
				else
				{
					minLatitude = secondLatitude;
				}
				if (firstLatitude.Radians > secondLatitude.Radians)
				{
					maxLatitude = firstLatitude;
				}
				else
				{
					maxLatitude = secondLatitude;
				}
				GridLinePresentation3D longitudeLine = longitudeLinePrototype.clone();
				longitudeLine.LongitudesAsSet = this.m_longitudesAsSet;
				startPoint.Latitude = minLatitude;
				startPoint.Longitude = longitude;
				endPoint.Latitude = maxLatitude;
				endPoint.Longitude = longitude;
				longitudeLine.setPoints(startPoint, endPoint);
				this.add(longitudeLine);
			}
		}
		/// <summary>
		/// Spreads the requested number of lines evenly between the corner values, including both
		/// corners, then sorts them and hands them to the list overload; a count of zero yields no
		/// lines of that kind.
		/// </summary>
		public void createGridLines(GridLinePresentation3D latitudeLinePrototype, GridLinePresentation3D longitudeLinePrototype, GeoPoint firstCorner, GeoPoint secondCorner, uint numberOfLatitudeLines, uint numberOfLongitudeLines)
		{
			Angle firstLongitude;
			Angle secondLongitude;
			Angle firstLatitude;
            List<double> latitudes = new List<double>();
			List<double> longitudes = new List<double>();
			firstLatitude = firstCorner.Latitude;
			firstLongitude = firstCorner.Longitude;
			Angle secondLatitude = secondCorner.Latitude;
			secondLongitude = secondCorner.Longitude;
			if (numberOfLatitudeLines > 0U)
			{
				if (numberOfLatitudeLines > 1U)
				{
					// For latitudes 0.0 and 1.0 with three lines the step is 0.5, giving 0.0, 0.5
					// and 1.0; if the second corner is below the first the step is negative and
					// the later sort restores ascending order.
					double latitudeStep = (secondLatitude.Radians - firstLatitude.Radians) / (numberOfLatitudeLines - 1U);
					uint latitudeIndex = 0U;
					if (latitudeIndex < numberOfLatitudeLines)
					{
						do
						{
							double latitudeOffset = (double)latitudeIndex * latitudeStep;
							// This is an exact equality check; when both corners share a latitude
							// the step is zero and only one value survives, so fewer lines than
							// requested are created.
							if (!latitudes.Contains(firstLatitude.Radians + latitudeOffset))
							{
								latitudes.Add(firstLatitude.Radians + latitudeOffset);
							}
							latitudeIndex += 1U;
						}
						while (latitudeIndex < numberOfLatitudeLines);
					}
				}
				else if (numberOfLatitudeLines == 1U)
				{
					// A single line is placed halfway between the two corner latitudes.
					double latitudeHalfSpan = (secondLatitude.Radians - firstLatitude.Radians) * 0.5;
					if (!latitudes.Contains(firstLatitude.Radians + latitudeHalfSpan))
					{
						latitudes.Add(firstLatitude.Radians + latitudeHalfSpan);
					}
				}
			}
			if (numberOfLongitudeLines > 0U)
			{
				if (numberOfLongitudeLines > 1U)
				{
					double longitudeStep;
					// With LongitudesAsSet on and the first longitude greater than the second, the
					// span goes through the wrap point: first 3.0 and second -3.0 give a span of
					// -3.0 + Module1.TwoPi - 3.0 rather than -6.0. The resulting values are not
					// brought back into range here.
					if (m_longitudesAsSet && firstLongitude > secondLongitude)
					{
						double wrappedLongitude = secondLongitude.Radians + Module1.TwoPi;
						longitudeStep = (wrappedLongitude - firstLongitude.Radians) / (numberOfLongitudeLines - 1U);
					}
					else
					{
						longitudeStep = (secondLongitude.Radians - firstLongitude.Radians) / (numberOfLongitudeLines - 1U);
					}
					uint longitudeIndex = 0U;
					if (longitudeIndex < numberOfLongitudeLines)
					{
						do
						{
							double longitudeOffset = (double)longitudeIndex * longitudeStep;
							if (!longitudes.Contains(firstLongitude.Radians + longitudeOffset))
							{
								longitudes.Add(firstLongitude.Radians + longitudeOffset);
							}
							longitudeIndex += 1U;
						}
						while (longitudeIndex < numberOfLongitudeLines);
					}
				}
				else if (numberOfLongitudeLines == 1U)
				{
					double longitudeHalfSpan;
					// Same wrap rule as the multi-line case, placing the single line at the
					// midpoint of the wrapped span.
					if (m_longitudesAsSet && firstLongitude > secondLongitude)
					{
						double wrappedLongitude = secondLongitude.Radians + Module1.TwoPi;
						longitudeHalfSpan = (wrappedLongitude - firstLongitude.Radians) * 0.5;
					}
					else
					{
						longitudeHalfSpan = (secondLongitude.Radians - firstLongitude.Radians) * 0.5;
					}
					if (!longitudes.Contains(firstLongitude.Radians + longitudeHalfSpan))
					{
						longitudes.Add(firstLongitude.Radians + longitudeHalfSpan);
					}
				}
			}
			// Sorting by radians means the list overload adds lines from the lowest to the highest
			// value of each kind.
			latitudes.Sort();
			longitudes.Sort();
			List<Angle> latitudeAngles = new List<Angle>();
			List<Angle> longitudeAngles = new List<Angle>();
			foreach (double latitude in latitudes)
			{
				latitudeAngles.Add(new Angle(latitude));
			}
			foreach (double longitude in longitudes)
			{
				longitudeAngles.Add(new Angle(longitude));
			}
			this.createGridLines(latitudeLinePrototype, longitudeLinePrototype, firstCorner, secondCorner, latitudeAngles, longitudeAngles);
		}

        /// <summary>
        /// Derives the grid values from the points' distinct latitudes and longitudes and passes
        /// them to the list overload; an empty list adds nothing.
        /// </summary>
        public void createGridLines(GridLinePresentation3D latitudeLinePrototype, GridLinePresentation3D longitudeLinePrototype, GeoPoint firstCorner, GeoPoint secondCorner, List<GeoPoint> gridPoints)
		{
			if (gridPoints.Count <= 0)
			{
				GC.KeepAlive(this);
				return;
			}
			List<double> latitudes = new List<double>();
			List<double> longitudes = new List<double>();
            global::GeoPointSelector latitudeSelector = new global::GeoPointSelector(global::GeoPointSelector.LatitudeSelect);
            global::GeoPointSelector longitudeSelector = new global::GeoPointSelector(global::GeoPointSelector.LongitudeSelect);
            // Values are compared by exact radians and kept in order of first appearance, without
            // the sort the count overload applies; points (0.1, 0.2) and (0.1, 0.3) give one
            // latitude and two longitudes.
            foreach (GeoPoint geoPoint in gridPoints)
			{
				double latitude = latitudeSelector.select(geoPoint).Radians;
				if (!latitudes.Contains(latitude))
				{
					latitudes.Add(latitude);
				}
				double longitude = longitudeSelector.select(geoPoint).Radians;
				if (!longitudes.Contains(longitude))
				{
					longitudes.Add(longitude);
				}
			}
			List<Angle> latitudeAngles = new List<Angle>();
			List<Angle> longitudeAngles = new List<Angle>();
			foreach (double latitude in latitudes)
			{
				latitudeAngles.Add(new Angle(latitude));
			}
			foreach (double longitude in longitudes)
			{
				longitudeAngles.Add(new Angle(longitude));
			}
			this.createGridLines(latitudeLinePrototype, longitudeLinePrototype, firstCorner, secondCorner, latitudeAngles, longitudeAngles);
		}

		public void removeAllLines()
		{
			this.clear();
		}

		/// <summary>
		/// Rebuilds the grid's area from its lines: the first latitude line found supplies the
		/// longitude span, and the first longitude line found supplies the latitude span. Returns
		/// null unless the layer holds at least one line of each kind.
		/// </summary>
		public GeoExtent Extent
		{
			get
			{
				GeoPoint secondPoint;
				GeoPoint firstPoint;
				bool latitudeLineFound;
				bool longitudeLineFound = false;
				latitudeLineFound = false;
                Angle firstLatitude;
				Angle secondLatitude;
				Angle firstLongitude = null;
				Angle secondLongitude = null;
				secondLongitude = null;
				firstLatitude = null;
				secondLatitude = null;
				var gridLinePresentation = this.enumerator();
				while (gridLinePresentation.MoveNext())
				{
					GridLinePresentation3D gridLinePresentation3D = (GridLinePresentation3D)gridLinePresentation.Current;
					if (!(gridLinePresentation3D is null))
					{
						firstPoint = (GeoPoint)gridLinePresentation3D.FirstPoint;
						secondPoint = (GeoPoint)gridLinePresentation3D.SecondPoint;
						// Both checks run on each line, so a line whose endpoints match in both
						// latitude and longitude can satisfy both at once.
						if (Math.Abs(firstPoint.Latitude.Radians - secondPoint.Latitude.Radians) < 1E-06 && !latitudeLineFound)
						{
							firstLongitude = firstPoint.Longitude;
							secondLongitude = secondPoint.Longitude;
							latitudeLineFound = true;
						}
						if (Math.Abs(firstPoint.Longitude.Radians - secondPoint.Longitude.Radians) < 1E-06 && !longitudeLineFound)
						{
							firstLatitude = firstPoint.Latitude;
							secondLatitude = secondPoint.Latitude;
							longitudeLineFound = true;
						}
					}
					// Scanning stops once both spans are known, so lines after that point do not
					// affect the result.
					if (longitudeLineFound && latitudeLineFound)
					{
						break;
					}
				}
				if (longitudeLineFound && latitudeLineFound)
				{
					var firstCorner = new LatLongPoint(firstLatitude, firstLongitude);
					var secondCorner = new LatLongPoint(secondLatitude, secondLongitude);
					GC.KeepAlive(this);
					return new GeoExtent(firstCorner, secondCorner);
				}
				return null;
			}
		}
		/// <summary>
		/// Collects latitudes from latitude lines and longitudes from longitude lines in child
		/// order, then pairs them by index. When one list is longer, it pairs the extra entries
		/// with the last entry of the shorter list. With two latitudes and three longitudes the
		/// result is (lat0, lon0), (lat1, lon1), (lat1, lon2); if either list is empty, no points
		/// are returned.
		/// </summary>
		public List<GeoPoint> getIntersectionPoints()
		{
            uint numberOfLatitudeLines;
            uint numberOfLongitudeLines;
            uint index;
            List<Angle> longitudes;
			List<Angle> latitudes;
            List<GeoPoint> points = new List<GeoPoint>();
			latitudes = new List<Angle>();
			longitudes = new List<Angle>();
			GridLinePresentation3D gridLinePresentation3D;
			var gridLinePresentation = this.enumerator();
			while (gridLinePresentation.MoveNext())
			{
				gridLinePresentation3D = (GridLinePresentation3D)gridLinePresentation.Current;
				if (!(gridLinePresentation3D is null))
				{
					GeoPoint firstPoint = (GeoPoint)gridLinePresentation3D.FirstPoint;
					GeoPoint secondPoint = (GeoPoint)gridLinePresentation3D.SecondPoint;
					// Here the latitude test wins: a line matching on both coordinates is recorded
					// only as a latitude, unlike in Extent and the count properties.
					if (Math.Abs(firstPoint.Latitude.Radians - secondPoint.Latitude.Radians) < 1E-06)
					{
						latitudes.Add(firstPoint.Latitude);
					}
					else if (Math.Abs(checked(firstPoint.Longitude.Radians - secondPoint.Longitude.Radians)) < 1E-06)
					{
						longitudes.Add(firstPoint.Longitude);
					}
				}
			}
			numberOfLatitudeLines = checked((uint)latitudes.Count);
			numberOfLongitudeLines = checked((uint)longitudes.Count);
			index = 0U;
			if (index < numberOfLatitudeLines)
			{
				// Walks both lists in step until the shorter one runs out, so this loop yields as
				// many points as the shorter list has entries.
				while (index < numberOfLongitudeLines)
				{
					var point = new LatLongPoint();
					point.Latitude = latitudes[checked((int)index)];
					point.Longitude = longitudes[checked((int)index)];
					points.Add(point);
					checked { index += 1U; }
					if (index >= numberOfLatitudeLines)
						break;
				}
			}
			// Extra longitudes are paired with the last latitude; the else branch below does the
			// same for extra latitudes with the last longitude.
			if (numberOfLatitudeLines < numberOfLongitudeLines && numberOfLatitudeLines > 0U)
			{
				uint lastLatitudeIndex = numberOfLatitudeLines - 1U;
				uint longitudeIndex = numberOfLatitudeLines;
				do
				{
					var point = new LatLongPoint();
					point.Latitude = latitudes[(int)lastLatitudeIndex];
					point.Longitude = longitudes[(int)longitudeIndex];
					points.Add(point);
					longitudeIndex += 1U;
				}
				while (longitudeIndex < numberOfLongitudeLines);
			}
			else if (numberOfLatitudeLines > numberOfLongitudeLines && numberOfLongitudeLines > 0U)
			{
				index = numberOfLongitudeLines;
				if (numberOfLongitudeLines < numberOfLatitudeLines)
				{
					uint lastLongitudeIndex = numberOfLongitudeLines - 1U;
					do
					{
						var point = new LatLongPoint();
						point.Latitude = latitudes[(int)index];
						point.Longitude = longitudes[(int)lastLongitudeIndex];
						points.Add(point);
						index += 1U;
					}
					while (index < numberOfLatitudeLines);
				}
			}
			GC.KeepAlive(this);
			return points;
		}
		/// <summary>
		/// Counts lines whose endpoints share a latitude; a line matching on both coordinates is
		/// counted here and also in NumberOfLongitudeLines.
		/// </summary>
		public uint NumberOfLatitudeLines
		{
			get
			{
				GridLinePresentation3D gridLinePresentation3D;
				uint num;
				checked
				{
					var gridLinePresentation = this.enumerator();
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
		/// <summary>
		/// Mirrors NumberOfLatitudeLines, testing the endpoints' longitudes instead.
		/// </summary>
		public uint NumberOfLongitudeLines
		{
			get
			{
				GridLinePresentation3D gridLinePresentation3D;
				uint num;
				checked
				{
					var gridLinePresentation = this.enumerator();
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
		/// Returns each latitude line's latitude in child order with duplicates kept, so its count
		/// matches NumberOfLatitudeLines.
		/// </summary>
		public List<Angle> getLatitudes()
		{
			GridLinePresentation3D gridLinePresentation3D;
            IEnumerator<DisplayObject> children;
			GeoPoint firstPoint;
            List<Angle> list = new List<Angle>();
			children = this.enumerator();
			while (children.MoveNext())
			{
				gridLinePresentation3D = (GridLinePresentation3D)children.Current;
				if (!(gridLinePresentation3D is null))
				{
					firstPoint = (GeoPoint)gridLinePresentation3D.FirstPoint;
					GeoPoint secondPoint = (GeoPoint)gridLinePresentation3D.SecondPoint;
					if (Math.Abs(firstPoint.Latitude.Radians - secondPoint.Latitude.Radians) < 1E-06)
					{
						list.Add(firstPoint.Latitude);
					}
				}
			}
			GC.KeepAlive(this);
			return list;
		}
		/// <summary>
		/// Same walk as getLatitudes, collecting the longitude of each line whose endpoints share a
		/// longitude.
		/// </summary>
		public List<Angle> getLongitudes()
		{
            GridLinePresentation3D gridLinePresentation3D;
            IEnumerator<DisplayObject> children;
			GeoPoint firstPoint;
            List<Angle> list = new List<Angle>();
			children = this.enumerator();
			while (children.MoveNext())
			{
				gridLinePresentation3D = (GridLinePresentation3D)children.Current;
				if (!(gridLinePresentation3D is null))
				{
					firstPoint = (GeoPoint)gridLinePresentation3D.FirstPoint;
					GeoPoint secondPoint = (GeoPoint)gridLinePresentation3D.SecondPoint;
					if (Math.Abs(firstPoint.Longitude.Radians - secondPoint.Longitude.Radians) < 1E-06)
					{
						list.Add(firstPoint.Longitude);
					}
				}
			}
			GC.KeepAlive(this);
			return list;
		}
		/// <summary>
		/// Forwards to the base class; the MarshalAs attributes marshal the bool as a single byte
		/// when it crosses into native code.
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
		/// <summary>
		/// Only read when lines are created, so it must be set before createGridLines is called for
		/// it to affect the new lines.
		/// </summary>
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
		/// Asks each line to refresh its label. The direct cast means every child must be a
		/// GridLinePresentation3D, and the null check only skips null entries.
		/// </summary>
		public void updateGrid()
		{
			var gridLinePresentation = this.enumerator();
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
