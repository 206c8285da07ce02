/*
 * Draws one grid line of latitude or longitude as a GeoPolyline child, plus GridLabelString
 * children placed at fractions along the line. setPoints builds the polyline between two points,
 * adding vertices every IntervalAngle along whichever coordinate changes. It then calls
 * placeLabels to move each label to its fraction and write its text. labelLocationArray and the
 * label children must stay in step: each add call appends one fraction and one cloned label, and
 * placeLabels walks both in order. LongitudesAsSet decides whether a second longitude below the
 * first means running east across the wrap or running west.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SolviZa
{
    public partial class GridLinePresentation : BasicPresentation
    {
        /// <summary>
        /// One fraction from 0 to 1 per label child, in the order the labels were added;
        /// placeLabels pairs them up by position.
        /// </summary>
        private List<double>? labelLocationArray;
        private GeoPolyline? line;
        private bool _labelVisibility = false;
        /// <summary>
        /// Spacing between added vertices in setPoints; at or below 0.00001 radians no vertices are
        /// added. The default constructor sets one degree.
        /// </summary>
        private Angle angleInterval;
        /// <summary>
        /// When true, a second longitude smaller than the first is read as lying east of it across
        /// the 2π wrap.
        /// </summary>
        private bool m_longitudesAsSet = false;

        public GridLinePresentation(GridLinePresentation rhs)
            : base()
        {
            bool constructionSucceeded = false;
            
            try
            {
                _labelVisibility = false;
                IEnumerator<DisplayObject>? iter;
                
                // The copy gets its own new polyline, and the source's points are not carried
                // over.
                line = new GeoPolyline();
                add(line);
                Color? gridColor = rhs.GridColor;
                if (gridColor != null)
                {
                    ((Primitive)line).PrimitiveColor = gridColor;
                }
                else
                {
                    Color defaultColor = new Color(255, 255, 255);
                    ((Primitive)line).PrimitiveColor = defaultColor;
                }
                LineStyle? style = rhs.GridLineStyle;
                if (style != null)
                {
                    ((GeoLine)line).Style = style;
                }
                else
                {
                    ((GeoLine)line).Style = new BasicLine();
                }
                LineWidth = rhs.LineWidth;
                GridLabelString aLabel;
                // Only children whose exact type is GridLabelString are cloned, which skips the
                // source's polyline. The clones keep their source order, so they still line up
                // with the copied fractions.
                iter = rhs.enumerator();
                while (iter.MoveNext())
                {
                    if (iter.Current.GetType().Equals(Type.GetType("SolviZa.GridLabelString")))
                    {
                        aLabel = (GridLabelString)iter.Current;
                        add(aLabel.clone());
                    }
                }
                
                if (rhs.getLabelLocations() != null)
                {
                    // The fractions are copied into a new list, so later changes to one object's
                    // list do not reach the other. A null list on the source leaves the copy's
                    // list null.
                    labelLocationArray = new List<double>(rhs.getLabelLocations()!);
                }
                
                LabelVisibility = rhs.LabelVisibility;
                Visibility = rhs.Visibility;
                this.Pickability = rhs.Pickability;
                m_longitudesAsSet = rhs.LongitudesAsSet;
                
                if (rhs.IntervalAngle != null)
                {
                    // Built anew from radians so the two objects do not share one Angle instance.
                    IntervalAngle = new Angle(rhs.IntervalAngle.Radians);
                }
                
                GC.KeepAlive(this);
                constructionSucceeded = true;
            }
            finally
            {
                if (!constructionSucceeded)
                    Dispose(true);
            }
        }
        public GridLinePresentation() : base()
        {
            bool constructionSucceeded = false;
            
            try
            {
                labelLocationArray = new List<double>();
                line = new GeoPolyline();
                _labelVisibility = false;
                angleInterval = new DegreeAngle(1.0);
                add(line);
                LabelVisibility = false;
                constructionSucceeded = true;
            }
            finally
            {
                if (!constructionSucceeded)
                    Dispose(true);
            }
        }

        public bool LabelVisibility
        {
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                // The polyline's visibility is saved and restored around setGLabelVisibility, so
                // the line ends with the visibility it had before.
                bool lineVisibility = line.Visibility;
                _labelVisibility = value;
                setGLabelVisibility(enumerator(), value);
                line.Visibility = lineVisibility;
                GC.KeepAlive(this);
            }
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return _labelVisibility;
            }
        }

        public void addLabelLocations(GridLabelString labelPrototype, List<double> labelLocations)
        {
            // Adds one fraction and one prototype clone per entry, and duplicates give two labels
            // at the same spot. This class positions the new labels only on the next setPoints.
            labelLocationArray.AddRange(labelLocations);
            
            foreach(double location in labelLocations)
            {
                add(labelPrototype.clone());
            }
            // Reapplies the current label visibility so the new clones follow it.
            this.LabelVisibility = _labelVisibility;
        }

        public void addLabelLocations(GridLabelString labelPrototype, uint numberOfLabels)
        {
            uint idx;
            // Spreads the labels evenly without touching the ends: 3 labels give an interval of
            // 1/4, so fractions 0.25, 0.5 and 0.75. Zero labels add nothing.
            double interval = 1.0 / (numberOfLabels + 1);
            
            for (idx = 1;idx <= numberOfLabels;idx++)
            {
                labelLocationArray.Add(idx * interval);
                add(labelPrototype.clone());
            }
            this.LabelVisibility = _labelVisibility;
        }

        public List<double>? getLabelLocations()
        {
            return labelLocationArray;
        }

        public void removeAllLabels()
        {
            // The polyline is removed before clear and added back after it, so it survives while
            // every label and fraction is dropped.
            remove(line);
            labelLocationArray.Clear();
            clear();
            add(line);
        }

        public void setPoints(GeoPoint firstPoint, GeoPoint secondPoint)
        {
            // Vertices are the first point, any densifying points, then the second point, in that
            // order.
            List<GeoPoint> tPoints = new List<GeoPoint>();
            tPoints.Add(firstPoint);

            Angle angleInterval = this.angleInterval;
            
            // Densifying only happens with a set interval above 0.00001 radians; otherwise the
            // line is just the two endpoints.
            if (angleInterval != null && angleInterval.Radians > 0.00001)
            {
                Angle fpLat, fpLong;
                fpLat = firstPoint.Latitude;
                fpLong = firstPoint.Longitude;
                Angle spLat, spLong;
                spLat = secondPoint.Latitude;
                spLong = secondPoint.Longitude;
                double lonDiff = spLong.Radians - fpLong.Radians;
                double latDiff = spLat.Radians - fpLat.Radians;
                
                // Different longitudes are treated as a parallel: added vertices keep the first
                // point's latitude and step in longitude. Equal longitudes go to the else branch,
                // a meridian stepping in latitude.
                if (lonDiff != 0f)
                {
                    double arcLength;
                    double arcStop;
                    if (lonDiff > 0)
                    {
                        arcLength = fpLong.Radians;
                        arcStop = spLong.Radians;
                    }
                    else
                    {
                        // In the westward case, with longitudes as a set, the stop moves up by 2π,
                        // so 350° to 10° runs east through 360°. Otherwise the endpoints are
                        // swapped and the result is reversed after the loop.
                        if (m_longitudesAsSet)
                        {
                            arcLength = fpLong.Radians;
                            arcStop = spLong.Radians + 2 * Math.PI;
                        }
                        else
                        {
                            arcLength = spLong.Radians;
                            arcStop = fpLong.Radians;
                        }
                    }
                    // The loop starts on the lower endpoint itself, so the first added vertex
                    // repeats that coordinate. From 10° to 13° with a 1° step, the added
                    // longitudes are about 10°, 11° and 12°.
                    double arcStart = arcLength;
                    if (arcLength < arcStop)
                    {
                        // The intermediate points are made in increasing angle, starting on the
                        // lower endpoint, and are turned round when the line runs westwards, so
                        // they always lead from the first point to the second.
                        do
                        {
                            tPoints.Add(new LatLongPoint(fpLat, new Angle(arcStart)));
                            arcStart = angleInterval.Radians + arcStart;
                        }
                        while (arcStart < arcStop);
                        // Index 0 holds firstPoint and is left out of the reverse.
                        if (lonDiff < 0 && !m_longitudesAsSet)
                            tPoints.Reverse(1, tPoints.Count - 1);
                       }
               }
                else
                {
                    double arcLength;
                    double arcStop;
                    if (latDiff > 0)
                    {
                        arcLength = fpLat.Radians;
                        arcStop = spLat.Radians;
                    }
                    else
                    {
                        // Southward lines are generated upward from the second point's latitude
                        // and reversed below. Equal latitudes skip the loop and leave only the two
                        // endpoints.
                        arcLength = spLat.Radians;
                        arcStop = fpLat.Radians;
                    }
                    double arcStart = arcLength;
                    if (arcLength < arcStop)
                    {
                        do
                        {
                            tPoints.Add(new LatLongPoint(new Angle(arcStart), fpLong));
                            arcStart = angleInterval.Radians + arcStart;
                        }
                        while (arcStart < arcStop);
                        if (latDiff < 0)
                            tPoints.Reverse(1, tPoints.Count - 1);
                    }
                }
            }
            tPoints.Add(secondPoint);
            line.setPoints(tPoints);
            // Labels are placed by straight interpolation between the two endpoints, not along the
            // added vertices.
            placeLabels(firstPoint, secondPoint);
        }
        /// <summary>
        /// Returns the first stored vertex, and null when the line has fewer than two vertices.
        /// SecondPoint is the last stored vertex, the end point even after densifying.
        /// </summary>
        public GeoPoint? FirstPoint
        {
            get
            {
                GeoPoint? retval = null;
                List<GeoPoint>? value = line.getPoints();
                if (value.Count >= 2)
                {
                    retval = value[0];
                }
                GC.KeepAlive(this);
                return retval;
            }
        }

        public GeoPoint? SecondPoint
        {
            get
            {
                GeoPoint? retval = null;
                List<GeoPoint>? value = line.getPoints();
                if (value.Count >= 2)
                {
                    retval = value[value.Count - 1];
                }
                GC.KeepAlive(this);
                return retval;
            }
        }

        public Color GridColor
        {
            set
            {
                ((Primitive)line).PrimitiveColor = value;
                GC.KeepAlive(this);
            }
            get
            {
                Color color = ((Primitive)line).PrimitiveColor;
                GC.KeepAlive(this);
                return color;
            }
        }

        public virtual LineStyle GridLineStyle
        {
            get
            {
                LineStyle retval = ((GeoLine)line).Style;
                GC.KeepAlive(this);
                return retval;
            }
            set
            {
                ((GeoLine)line).Style = value;
                GC.KeepAlive(this);
            }
        }
        public virtual uint LineWidth
        {
            get
            {
                uint retval = ((GeoLine)line).LineWidth;
                GC.KeepAlive(this);
                return retval;
            }
            set
            {
                ((GeoLine)line).LineWidth = value;
                GC.KeepAlive(this);
            }
        }
        
        /// <summary>
        /// Read only when setPoints runs, so a new value shows on the next setPoints call;
        /// LongitudesAsSet behaves the same way.
        /// </summary>
        public Angle IntervalAngle
        {
            get
            {
                return angleInterval;
            }
            set
            {
                angleInterval = value;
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

        public void updateLabel()
        {
            IEnumerator<DisplayObject>? iter = enumerator();
            
                Angle labelStartLon, labelStopLon;
                // Needs setPoints to have run: with fewer than two vertices FirstPoint is null,
                // and reading its Longitude throws.
                GeoPoint startPoint = FirstPoint;
                labelStartLon = startPoint.Longitude;
                GeoPoint stopPoint = SecondPoint;
                labelStopLon = stopPoint.Longitude;
                
                // The second argument of generateLabelText selects latitude. A line with equal
                // longitudes is a meridian and its labels show longitude; any other line shows
                // latitude.
                bool mvTxtLeft = true;
                if (labelStopLon.Radians - labelStartLon.Radians == 0)
                {
                   mvTxtLeft = false;
                }
                while (iter.MoveNext())
                {
                   if (iter.Current.GetType().Equals(Type.GetType("SolviZa.GridLabelString")))
                    {
                        GridLabelString aLabel = (GridLabelString)iter.Current;
                        GeoPoint aPosition = aLabel.Position;
                        aLabel.generateLabelText(aPosition, mvTxtLeft);
                    }
                }
          
                
                GC.KeepAlive(this);
        }

        public virtual GridLinePresentation clone()
        {
            return new GridLinePresentation(this);
        }

        private void placeLabels(GeoPoint firstPoint, GeoPoint secondPoint)
        {
            IEnumerator<DisplayObject>? iter = enumerator();
            // Starts on the first child. The loop below skips children that are not exactly
            // GridLabelString, such as the polyline.
            iter.MoveNext();
            Angle fpLat, fpLong;
            LatLongPoint aPosition = new LatLongPoint();
            double lonDiff;
            Angle spLat, spLong;
            fpLat = firstPoint.Latitude;
            fpLong = firstPoint.Longitude;
            spLat = secondPoint.Latitude;
            spLong = secondPoint.Longitude;
            lonDiff = spLong.Radians - fpLong.Radians;
            double latDiff = spLat.Radians - fpLat.Radians;
            GridLabelString aLabel;
            bool mvTxtLeft = true;
            if (lonDiff == 0)
            {
                mvTxtLeft = false;
            }
            else
            {
                if (m_longitudesAsSet)
                {
                       // With longitudes as a set and the line crossing the wrap, lonDiff becomes
                       // the eastward span: 350° to 10° gives 20°, so fraction 0.5 lands at 360°.
                       if (fpLong > spLong)
                       {
                          double longitudeDegrees = spLong.Radians + 2 * Math.PI;
                          lonDiff = longitudeDegrees - fpLong.Radians;
                       }
                }
            }
            // Each fraction takes the next label child in order, so there must be at least as many
            // labels as fractions.
            foreach(double x in labelLocationArray)
            {
                while (!iter.Current.GetType().Equals(Type.GetType("SolviZa.GridLabelString")))
                {
                    iter.MoveNext();
                }
                aLabel = (GridLabelString)iter.Current;
                // Latitude and longitude are interpolated separately: fraction 0.25 between 10°
                // and 30° gives 15°.
                aPosition.Latitude = new Angle(fpLat.Radians + x * latDiff);
                aPosition.Longitude = new Angle(fpLong.Radians + x * lonDiff);
                aLabel.Position = aPosition;
                aLabel.generateLabelText(aPosition, mvTxtLeft);
                iter.MoveNext();
            }
            GC.KeepAlive(this);
        }
    }
}
