/*
 * Draws a compass ring on screen as a circle, a set of tick segments and cloned labels placed
 * around it. Label angles live in labelLocationSet and are matched in order to the label children.
 * placeLabels runs when Radius is set or update is called; it positions the labels and rebuilds
 * every tick segment from the current radius, intervals and tick sizes. Colour and line width go
 * to both the ring and the ticks, while line style goes only to the ring. Changes to intervals,
 * tick sizes or labels show only after the next Radius set or update.
 */
using System;
using System.Collections.Generic;

namespace SolviZa
{
	public class CompassRingGroup : ScreenGroup
	{
		private List<Angle> labelLocationSet;
		private bool _labelVisibility;
		private ScreenCircle ring;
		private Angle _majorInterval;
		private Angle _minorInterval;
		private ScreenDisjointPolyline tickLines;
		private uint _majorTickSize;
		private uint _minorTickSize;

		public CompassRingGroup(CompassRingGroup rhs)
		{
			ring = new ScreenCircle();
			tickLines = new ScreenDisjointPolyline();
			bool constructed;
			constructed = false;
			try
			{
				add(ring);
				add(tickLines);
				IEnumerator<DisplayObject> sourceChildren;
				Color geoColor;
				geoColor = rhs.GroupColor;
				if (geoColor != null)
				{
					ring.PrimitiveColor = geoColor;
					tickLines.setColor(geoColor);
				}
				else
				{
					Color color;
					color = new Color(255, 255, 255);
					ring.PrimitiveColor = color;
					tickLines.setColor(color);
				}

				LineStyle geoLineStyle;
				geoLineStyle = rhs.GroupLineStyle;
				if (geoLineStyle != null)
					ring.EdgeStyle = geoLineStyle;
				else
				{
					BasicLine basicLine;
					basicLine = new BasicLine();
					ring.EdgeStyle = basicLine;
				}

				ring.EdgeWidth = rhs.LineWidth;
				tickLines.setLineWidth(rhs.LineWidth);
				sourceChildren = rhs.enumerator();
				if (sourceChildren.MoveNext())
				{
					CompassRingLabelString compassRingLabel;
					do
					{
						// Only children whose runtime type is exactly CompassRingLabelString are
						// cloned, since the ring and tick lines were already created above.
						if (sourceChildren.Current.GetType().Equals(Type.GetType("SolviZa.CompassRingLabelString")))
						{
							compassRingLabel = (CompassRingLabelString)(sourceChildren.Current);
							add(compassRingLabel.clone());
						}
					}
					while (sourceChildren.MoveNext());
				}

				// The angle list is copied from the source, so each ring keeps its own list.
				labelLocationSet = new List<Angle>(rhs.getLabelLocations());
				LabelVisibility = rhs.LabelVisibility;
				_minorInterval = rhs.MinorTickInterval;
				_majorInterval = rhs.MajorTickInterval;
				_minorTickSize = rhs.MinorTickSize;
				_majorTickSize = rhs.MajorTickSize;
				// Radius is set last because its setter runs placeLabels, which needs the label
				// list, intervals and tick sizes copied above.
				Radius = rhs.Radius;
				tickLines.Visibility = true;
				GC.KeepAlive(this);
				constructed = true;
			}
			finally
			{
				if (!constructed)
					Dispose(true);
			}
		}

		public CompassRingGroup()
		{
			_labelVisibility = false;
			ring = new ScreenCircle();
			_majorInterval = new Angle(Module1.HalfPi);
			// This is π/4 in radians, giving minor ticks at every eighth of the circle.
			_minorInterval = new Angle(0.7853981633974483);
			tickLines = new ScreenDisjointPolyline();
			_majorTickSize = Module1.MajorTickWidth;
			_minorTickSize = Module1.MinorTickWidth;
			bool constructed;
			constructed = false;
			try
			{
				labelLocationSet = new List<Angle>();
				add(ring);
				add(tickLines);
				constructed = true;
			}
			finally
			{
				if (!constructed)
					Dispose(true);
			}
		}

		public bool LabelVisibility
		{
			set
			{
				if (_labelVisibility != value)
				{
					bool bRingDisplayFlag;
					// The ring's visibility is read before the call and then applied to the ring
					// and tick lines, so whatever the call does to the children, those two end up
					// as the ring was.
					bRingDisplayFlag = ring.Visibility;
					_labelVisibility = value;
					Module1.wj(enumerator(), value);
					ring.Visibility = bRingDisplayFlag;
					tickLines.Visibility = bRingDisplayFlag;
				}

				GC.KeepAlive(this);
			}
			get
			{
				return _labelVisibility;
			}
		}

		public Angle MajorTickInterval
		{
			set
			{
				// Angles outside 0 to TwoPi radians are replaced by a default Angle; an interval
				// whose Radians is not above zero makes placeLabels draw no ticks of that kind.
				if ((value.Radians >= 0.0) && (value.Radians <= Module1.TwoPi))
					_majorInterval = value;
				else
					_majorInterval = new Angle();
			}
			get
			{
				return _majorInterval;
			}
		}

		public uint MajorTickSize
		{
			get
			{
				return _majorTickSize;
			}
			set
			{
				_majorTickSize = value;
			}
		}

		public Angle MinorTickInterval
		{
			set
			{
				if ((value.Radians >= 0.0) && (value.Radians <= Module1.TwoPi))
					_minorInterval = value;
				else
					_minorInterval = new Angle();
			}
			get
			{
				return _minorInterval;
			}
		}

		public uint MinorTickSize
		{
			get
			{
				return _minorTickSize;
			}
			set
			{
				_minorTickSize = value;
			}
		}

		public ScreenDistance Radius
		{
			set
			{
				ring.Radius = value;
				placeLabels(value);
			}
			get
			{
				ScreenDistance ret;
				ret = ring.Radius;
				GC.KeepAlive(this);
				return ret;
			}
		}

		public void addLabelLocation(CompassRingLabelString labelPrototype, Angle interval)
		{
			// The label clone gets no position here; it is placed when placeLabels next runs.
			labelLocationSet.Add(interval);
			add(labelPrototype.clone());
			GC.KeepAlive(this);
		}

		public void addLabelLocations(CompassRingLabelString labelPrototype, List<Angle> labelLocation)
		{
			labelLocationSet.AddRange(labelLocation);
			var locations = labelLocation.GetEnumerator();
			if (locations.MoveNext())
			{
				do
				{
					{
						Angle labelAngle;
						labelAngle = locations.Current;
						add(labelPrototype.clone());
					}
				}
				while (locations.MoveNext());
			}

			GC.KeepAlive(this);
		}

		public List<Angle> getLabelLocations()
		{
			return labelLocationSet;
		}

		/// <summary>
		/// Removes every child, labels included, and clears the angle list, then re-adds only the
		/// tick lines and the ring.
		/// </summary>
		public void removeAllLabels()
		{
			remove(ring);
			remove(tickLines);
			labelLocationSet.Clear();
			clear();
			add(tickLines);
			add(ring);
		}

		public Color GroupColor
		{
			set
			{
				ring.PrimitiveColor = value;
				tickLines.setColor(value);
				GC.KeepAlive(this);
			}
			get
			{
				Color ret;
				ret = ring.PrimitiveColor;
				GC.KeepAlive(this);
				return ret;
			}
		}

		public LineStyle GroupLineStyle
		{
			get
			{
				LineStyle ret;
				ret = ring.EdgeStyle;
				GC.KeepAlive(this);
				return ret;
			}
			set
			{
				ring.EdgeStyle = value;
				GC.KeepAlive(this);
			}
		}

		public uint LineWidth
		{
			set
			{
				ring.EdgeWidth = value;
				tickLines.setLineWidth(value);
				GC.KeepAlive(this);
			}
			get
			{
				uint ret;
				ret = ring.EdgeWidth;
				GC.KeepAlive(this);
				return ret;
			}
		}

		public void update()
		{
			placeLabels(ring.Radius);
			GC.KeepAlive(this);
		}

		public virtual CompassRingGroup clone()
		{
			return new CompassRingGroup(this);
		}

		private void placeLabels(ScreenDistance radius)
		{
			double interval;
			double labelX;
			double labelY;
			double polarX;
			double polarY;
			double adjustedAngle;
			int labelIndex;
			var children = enumerator();
			labelIndex = 0;
			ScreenPoint[] arrayPoints;
			if (children.MoveNext())
			{
				// Walks the children and the angles together: each CompassRingLabelString child
				// takes the next angle in list order, and other children are skipped without using
				// an angle. The loop ends when either the angles or the children run out.
				while (labelIndex < labelLocationSet.Count)
				{
					if (children.Current.GetType().Equals(Type.GetType("SolviZa.CompassRingLabelString")))
					{
						double dWidth;
						Angle labelAngle;
						CompassRingLabelString compassRingLabel;
						labelAngle = labelLocationSet[labelIndex++];
						compassRingLabel = (CompassRingLabelString)(children.Current);
						dWidth = Radius.PixelValue;
						// A label's direction is (cos(HalfPi − angle), −sin(HalfPi − angle)),
						// scaled by the radius plus half the major tick size; with radius 100 and
						// tick size 10 the label sits 105 pixels from the centre.
						polarX = Math.Cos(Module1.HalfPi - labelAngle.Radians) * ((MajorTickSize * 0.5) + dWidth);
						labelY = -Math.Sin(Module1.HalfPi - labelAngle.Radians);
						dWidth = Radius.PixelValue;
						polarY = (MajorTickSize * 0.5 + dWidth) * labelY;
						compassRingLabel.Position = new ScreenPoint((int)(polarX), (int)(polarY));
						compassRingLabel.generateLabelText(labelAngle);
					}

					if (!children.MoveNext())
						break;
				}
			}

			List<ScreenPoint[]> tickPoints;
			tickPoints = new List<ScreenPoint[]>();
			if (_minorTickSize > 0)
			{
				int dRingMinCrdn;
				int dRingMaxCrdn;
				dRingMinCrdn = Radius.PixelValue - (int)_minorTickSize;
				dRingMaxCrdn = Radius.PixelValue + (int)_minorTickSize;
				interval = 0.0;
				// Each minor tick is a two-point segment along the same direction, running from
				// the radius minus the tick size to the radius plus it; radius 100 and size 5 give
				// a segment from 95 to 105 pixels. Angles step by the interval from zero and stop
				// before reaching TwoPi, and the condition keeps a non-positive interval from
				// entering a loop that would not advance.
				while (_minorInterval.Radians > 0.0)
				{
					arrayPoints = new ScreenPoint[2];
					adjustedAngle = (Module1.HalfPi) - interval;
					polarX = Math.Cos(adjustedAngle);
					polarY = -Math.Sin(adjustedAngle);
					labelX = dRingMinCrdn;
					arrayPoints[0] = new ScreenPoint((int)(labelX * polarX), (int)(labelX * polarY));
					labelY = dRingMaxCrdn;
					arrayPoints[1] = new ScreenPoint((int)(labelY * polarX), (int)(labelY * polarY));
					tickPoints.Add(arrayPoints);
					interval = _minorInterval.Radians + interval;
					if (!(interval < (Module1.TwoPi)))
						break;
				}
			}

			if (_majorTickSize > 0)
			{
				int dRingMinCrdn;
				int dRingMaxCrdn;
				dRingMinCrdn = Radius.PixelValue - (int)_majorTickSize;
				dRingMaxCrdn = Radius.PixelValue + (int)_majorTickSize;
				interval = 0.0;
				// Major ticks are built the same way with their own interval and size and are
				// appended after the minor ones, so the two sets overlap where their angles
				// coincide.
				while (_majorInterval.Radians > 0.0)
				{
					arrayPoints = new ScreenPoint[2];
					adjustedAngle = (Module1.HalfPi) - interval;
					polarX = Math.Cos(adjustedAngle);
					polarY = -Math.Sin(adjustedAngle);
					labelX = dRingMinCrdn;
					arrayPoints[0] = new ScreenPoint((int)(labelX * polarX), (int)(labelX * polarY));
					labelY = dRingMaxCrdn;
					arrayPoints[1] = new ScreenPoint((int)(labelY * polarX), (int)(labelY * polarY));
					tickPoints.Add(arrayPoints);
					interval = _majorInterval.Radians + interval;
					if (!(interval < (Module1.TwoPi)))
						break;
				}
			}

			// The whole segment list is handed to the tick lines in one call.
			tickLines.set(tickPoints);
			GC.KeepAlive(this);
		}
	}
}
