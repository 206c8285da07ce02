using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace SolviZa
{
    #region GridLinePresentation3D
    /// <exclude>Excluded</exclude>
    public class GridLinePresentation3D : BasicPresentation3D
    {
        private System.Collections.Generic.List<double> _labelLocationArray;
        private GeoPolyline _line;
        private bool _labelVisibility;
        private Angle _angleInterval;
        private WorldDistance _labelAltitude;
        private bool m_longitudesAsSet;

        /// <param name="rhs">
        ///A reference	to an instance	of the class
        ///</param>
        public GridLinePresentation3D(GridLinePresentation3D rhs)
        {
            // Stays false until the copy has finished, so the finally block disposes a half-built
            // object if any step throws.
            bool _thisIsValid = false;
            try
            {
                _labelVisibility = false;
                
                GeoPolyline    tmp_line;
                LineStyle        rhs_gridLineStyle;
                Color            rhs_gridColor;
                
                    // The polyline is added first so that it comes ahead of the cloned labels in
                    // enumeration order, which placeLabels depends on.
                    tmp_line = new GeoPolyline();
                    this._line = tmp_line;
                    this.add((GeoPolyline)tmp_line);
                    tmp_line.setPoints(new System.Collections.Generic.List<GeoPoint>(rhs._line.getPoints()));
                
                rhs_gridColor = rhs.GridColor;
                
                    // The cast to object forces a reference comparison, avoiding any overloaded
                    // equality on Color. A missing color falls back to white.
                    if( (System.Object) rhs_gridColor != null )
                    this._line.PrimitiveColor = rhs_gridColor;
                    else this._line.PrimitiveColor = new Color( 255, 255, 255 );
                
                    rhs_gridLineStyle = rhs.GridLineStyle;
                    if( (System.Object) rhs_gridLineStyle != null ) this._line.Style = rhs_gridLineStyle;
                    else this._line.Style = new BasicLine();
                
                this.LineWidth = rhs.LineWidth;
                this.m_longitudesAsSet = rhs.LongitudesAsSet;

                // Only children whose exact runtime type is GridLabelString3D are cloned.
                // Subclasses and the polyline are skipped.
                System.Collections.Generic.IEnumerator<DisplayObject> iter = rhs.enumerator();
                if (iter.MoveNext())
                    do
                    {
                            DisplayObject tmp = iter.Current;
                            if (tmp.GetType().Equals(System.Type.GetType("SolviZa.GridLabelString3D")))
                            {
                                GridLabelString3D strtemp = (GridLabelString3D)tmp;
                                this.add(strtemp.clone());
                            }
                    }
                    while (iter.MoveNext());

                
                // The location list is copied, not shared, so adding labels to one line does not
                // move labels on the other. If the source has no list, this copy's list stays
                // null.
                if(rhs.getLabelLocations() != null) this._labelLocationArray = new System.Collections.Generic.List<double>(rhs.getLabelLocations()) ;
                
                this.LabelVisibility = rhs.LabelVisibility;

                this.Visibility = rhs.Visibility;
                
                this.Pickability = rhs.Pickability;
            
                if((System.Object) rhs.IntervalAngle != null) this.IntervalAngle = new Angle(rhs.IntervalAngle.Radians);
                
                // A fresh Meter is made from the source's value, so the two lines never share the
                // altitude object.
                if(((System.Object) rhs.LabelAltitude != null)) this._labelAltitude = new Meter(rhs.LabelAltitude.MeterValue);
                
                System.GC.KeepAlive(this);
                _thisIsValid = true;
            }
            finally
            {
                if (!_thisIsValid) this.Dispose( true );
            }
            
        }// end of copy-constructor
        /// <exclude>Excluded</exclude>
        public GridLinePresentation3D ()
        {
            m_longitudesAsSet = false;
            bool _thisIsValid = false;
            try
            {
                _labelLocationArray       = new System.Collections.Generic.List<double>();
                this._line                       = new GeoPolyline();
                this._labelVisibility           = false;
                // By default setPoints interpolates a point every 1 degree.
                this._angleInterval        = new DegreeAngle(1.0);
                this.add((GeoPolyline)(this._line));
                this.LabelVisibility       = false;
                // Labels are placed 250 km (250000 m) above the surface by default.
                this._labelAltitude        = new Meter(250000);               
                
                _thisIsValid = true;
            }
            finally
            {
                if (!_thisIsValid) this.Dispose( true );
            }
        }
        /// <summary>Sets visibility of grid labels.
        /// Currently the only settable property of a grid label is visibility</summary>
        /// <param name="pYesNo">
        ///The visibility of the labels in this grid
        ///</param>
        public bool LabelVisibility
        {
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                // The polyline's visibility is saved before the label children are changed, then
                // restored afterwards. This keeps only the labels affected by this setter.
                bool old_visibility = this._line.Visibility;
                this._labelVisibility = value;
                Module1.wm(enumerator(), value);
                this._line.Visibility = old_visibility;
                System.GC.KeepAlive(this);
            }
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return _labelVisibility;                
            }
        }
        
        /// <summary>Sets the location(s) for grid labels.</summary>
        /// <param name="labelPrototype">
        ///A template label to be replicated at the specified locations
        ///</param>
        /// <param name="labelLocation">
        ///A vector containing the relative positions along the grid line of the desired
        ///labels. (Relative position 0 is at the first point of the grid line: relative
        ///position 1 is at the second point of the grid line.
        ///</param>
        /// <remarks>
        /// A label located at Relative Position 0.5 will lie midway
        ///between the endpoints of the grid line. The vector of positions is additive - this member
        ///function may be called repeatedly. Positions less than 0.0 or greater than 1.0 are ignored.
        ///</remarks>
        public void addLabelLocations(GridLabelString3D labelPrototype, 
                             System.Collections.Generic.List<double> labelLocation)
        {
            // The locations are appended to the list, and one label clone is added per entry, so
            // the list and the label children keep the same count and order. Values outside 0 to 1
            // are still stored as given.
            _labelLocationArray.AddRange(labelLocation);
            System.Collections.Generic.List<double>.Enumerator each = labelLocation.GetEnumerator();
            if (each.MoveNext())
                do
                {
                    // Only the number of entries matters here. The values are used later by
                    // placeLabels.
                    _ = each.Current;
                    this.add(labelPrototype.clone());
                }
                while (each.MoveNext());
            
            // Re-applies the current setting so the new clones match the visibility of the
            // existing labels.
            LabelVisibility = _labelVisibility;
        }
        ///<summary>Sets the location(s) for grid labels.</summary>
        /// <param name="labelPrototype">
        ///A template label to be replicated at the specified locations
        ///</param>
        /// <param name="numberOfLabels">
        ///The number of labels to be displayed
        ///</param>
        /// <remarks>
        ///This function finds the number of evenly spaced locations at
        ///which labels are to be created along the grid line. For		example, <paramref name="numberOfLabels" /> equal to 1 would create
        ///a label at the midpoint of the line. The spacing calculation does not include the
        ///point at which the grid line terminates, i.e.if 3 labels are
        ///desired, those labels are located at 0.25, 0.5, 0.75.
        ///</remarks>
        public void addLabelLocations(GridLabelString3D labelPrototype, uint numberOfLabels)
        {
                uint i;
                // Dividing by n+1 leaves out both ends of the line. For n = 3 the step is 0.25,
                // giving 0.25, 0.5 and 0.75. For n = 0 nothing is added.
                double labelInc = 1.0 / (numberOfLabels + 1);
                for (i = 1; i <= numberOfLabels; i++)
                {
                    _labelLocationArray.Add(i * labelInc);
                    this.add(labelPrototype.clone());
                }
            
            LabelVisibility = _labelVisibility;
        }
        ///<summary>Retrieves the label positions for this grid line.</summary>
        /// <returns>
        ///A vector containing the relative positions of all labels
        ///that are currently attached this grid line.
        ///</returns>
        /// <remarks>
        ///This includes 
        ///the original <c>labelLocation</c> vector plus those created by the
        ///<c>numberOfLabels</c> argument to the member function <c>addLabelLocations</c>.
        ///</remarks>
        public System.Collections.Generic.List<double> getLabelLocations()
        {
            // Returns the live list, not a copy, so a caller that edits it changes where labels
            // are placed.
            return _labelLocationArray;
        }
        
        ///<summary>Removes all labels from the grid line.</summary>
        ///<remarks>It also clears the label location vector.</remarks>
        public void removeAllLabels() {
            // The polyline is taken out before clear() and put back afterwards, so only the labels
            // are removed and the line stays as child 0.
            this.remove((GeoPolyline)_line);
            _labelLocationArray.Clear();
            this.clear();
            this.add((GeoPolyline)_line);
        }
        
        /// <summary>
        ///Sets the endpoints of the grid line.
        ///</summary>
        /// <param name="firstPoint">
        ///An input parameter set to the first end point of the line
        ///</param>
        /// <param name="secondPoint">
        ///An input parameter set to the second end point of the line
        ///</param>
        /// <remarks>
        ///Interpolated	points will be added every IntervalAngle radians between the supplied
        ///end points as they are set. If the IntervalAngle	is not set or its angle value
        ///is less than 0.00001, then no interpolation will occur.
        ///</remarks>
        public void setPoints(GeoPoint firstPoint, GeoPoint secondPoint)
        {
            Angle latStart;
            Angle lonStart;
            Angle latEnd;
            Angle lonEnd;
            System.Collections.Generic.List<GeoPoint> allPoints = new System.Collections.Generic.List<GeoPoint>();
            allPoints.Add(firstPoint);
            Angle _angleInterval  = this.IntervalAngle;
            // A null interval, or one of 0.00001 radians or less, gives a line with only the two
            // end points.
            if(_angleInterval != null) {
                if(_angleInterval.Radians > 0.00001) {
                    latStart = firstPoint.Latitude;
                    lonStart = firstPoint.Longitude;
                    latEnd = secondPoint.Latitude;
                    lonEnd = secondPoint.Longitude;
                    double lonDif = lonEnd.Radians - lonStart.Radians;
                    double latDif = latEnd.Radians - latStart.Radians;
                    // A change in longitude means a latitude line, which is interpolated along
                    // longitude. Otherwise the line is interpolated along latitude.
                    if (lonDif != 0.0) 
                    {
                        double lonLower = 0.0;
                        double lonUpper = 0.0;
                        double lon = 0.0;
                        if(lonDif > 0.0)
                        {
                            lonLower = lonStart.Radians;
                            lonUpper = lonEnd.Radians;
                        }
                        else
                        {
                            // With LongitudesAsSet, a start east of the end is read as crossing
                            // the dateline, so 2π is added to the end. For example, 3.0 to -3.0
                            // becomes 3.0 to about 3.283. Without it, the two ends are simply
                            // swapped.
                            if(m_longitudesAsSet)
                            {
                                lonLower = lonStart.Radians;
                                lonUpper = lonEnd.Radians + 2.0 * System.Math.PI;
                            }
                            else
                            {
                                lonLower = lonEnd.Radians;
                                lonUpper = lonStart.Radians;
                            }
                        }
                        lon = lonLower;
                        // Points are added from the lower bound, starting at that bound itself, up
                        // to but not including the upper bound. They always run in ascending
                        // order, even when firstPoint is the eastern end.
                        if(lonLower < lonUpper) for(; lon < lonUpper;lon += _angleInterval.Radians) allPoints.Add(new LatLongPoint(latStart, new Angle(lon)));
                    }
                    else
                    {
                        double latLower = 0.0;
                        double latUpper = 0.0;
                        double lat = 0.0;
                        if(latDif > 0.0)
                        {
                            latLower = latStart.Radians;
                            latUpper = latEnd.Radians;
                        }
                        else
                        {
                            latLower = latEnd.Radians;
                            latUpper = latStart.Radians;
                        }
                        lat = latLower;
                        // Runs the same way as the longitude loop: the lower bound is included and
                        // the upper bound is left out.
                        if(latLower < latUpper)
                            do
                            {
                                allPoints.Add(new LatLongPoint(new Angle(lat), lonStart));
                                lat += _angleInterval.Radians;
                            }
                            while(lat < latUpper);
                    }
                }
            }
            // The list always starts with firstPoint and ends with secondPoint, so interpolated
            // points sit between them.
            allPoints.Add(secondPoint);
            this._line.setPoints(allPoints);
            this.placeLabels(firstPoint, secondPoint);
        }// end of setPoints()
        public GeoPoint FirstPoint
        {
            get
            {
                GeoPoint    tmp_firstPt   = null;
                GeoPoint    p1;
                System.Collections.Generic.List<GeoPoint> points = this._line.getPoints();
                // Returns null when the line has fewer than two points, for example before
                // setPoints has been called.
                if(points.Count >= 2) tmp_firstPt = points[0];
                p1 = tmp_firstPt;
                System.GC.KeepAlive(this);
                return p1;
            }
        }// end of ()
        public GeoPoint SecondPoint
        {
            get
            {
                GeoPoint    tmp_secondPt  = null;
                GeoPoint    p2;
                System.Collections.Generic.List<GeoPoint> points = this._line.getPoints();
                // The last stored point is the far end of the line, even when interpolation is on.
                if(points.Count >= 2) tmp_secondPt = points[points.Count - 1];
                p2 = tmp_secondPt;
                System.GC.KeepAlive(this);
                return p2;
            }
        }// end of ()
        public Color GridColor
        {
            set
            {
                this._line.PrimitiveColor = value;
                System.GC.KeepAlive(this);
            }
            get
            {
                Color g = this._line.PrimitiveColor;
                System.GC.KeepAlive(this);
                return g;
            }
        }
        public virtual LineStyle GridLineStyle
        {
            get
            {
                LineStyle l = this._line.Style;
                System.GC.KeepAlive(this);
                return (LineStyle)l;
            }
            set
            {
                this._line.Style = (LineStyle) value;
                System.GC.KeepAlive(this);
            }
        }      
        public virtual uint LineWidth
        { 
            get
            {
                uint l = this._line.LineWidth;
                System.GC.KeepAlive(this);
                return (uint)l;
            }
            set
            {
                this._line.LineWidth = (uint) value;
                System.GC.KeepAlive(this);
            }
        }
        public Angle IntervalAngle
        {
            get
            {
                return _angleInterval;
            }
            set
            {
                _angleInterval = value;
            }
        }// end of ()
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
        }// end of ()
        public WorldDistance LabelAltitude
        {
            get
            {
                return _labelAltitude;
            }
            set
            {
                _labelAltitude = value;
            }
        }// end of ()
        
        public void updateLabel()
        {
            System.Collections.Generic.IEnumerator<DisplayObject> iter = this.enumerator();
            GeoPoint3D temp3DPoint  = new GeoPoint3D();
            GeoPoint tempPoint = this.FirstPoint;
            GeoPoint tempPoint2     = this.SecondPoint;
            Angle tempLong = tempPoint.Longitude;
            Angle tempLong2     = tempPoint2.Longitude;
            bool latLine = true;
            // A line whose two points share a longitude is treated as a longitude line. This flag
            // tells the label which coordinate its text should show.
            if((tempLong2.Radians - tempLong.Radians) == 0) latLine = false;
            if(iter.MoveNext())
            do
            {
                    DisplayObject tmp = iter.Current;
                    if (tmp.GetType().Equals(System.Type.GetType("SolviZa.GridLabelString3D"))) 
                    {
                        GridLabelString3D str = (GridLabelString3D)tmp;
                        // The 2D position is kept and the altitude is replaced, so the label text
                        // is built at LabelAltitude.
                        temp3DPoint = new GeoPoint3D(str.Position.GeoPoint2D, new Meter());
                        temp3DPoint.Altitude = this._labelAltitude;
                        str.generateLabelText(temp3DPoint, latLine);
                    }
            }
            while (iter.MoveNext());

            System.GC.KeepAlive(this);
        }// end of updateLabel()  

        public virtual GridLinePresentation3D clone()
        {
            return new GridLinePresentation3D(this);
        }// end of clone()  


        private void placeLabels(GeoPoint firstPoint, GeoPoint secondPoint)
        {
            Angle lngStart;
            LatLongPoint temp2DPoint    = new LatLongPoint();
            GeoPoint3D temp3DPoint  = new GeoPoint3D();
            
            System.Collections.Generic.IEnumerator<DisplayObject> iter = enumerator();
                
            Angle latStart = firstPoint.Latitude;
            lngStart = firstPoint.Longitude;
            Angle latEnd = secondPoint.Latitude;
            Angle lngEnd = secondPoint.Longitude;
            // The labels are interpolated linearly between the two end points. An offset of 0.5
            // between longitudes 0 and 1 gives 0.5.
            double lonDif = lngEnd.Radians - lngStart.Radians;
            double latDif = latEnd.Radians - latStart.Radians;
            bool latLine = true;
            if(lonDif == 0.0)
            {
                latLine = false;
            }
            else if(this.m_longitudesAsSet == true && lngStart > lngEnd)
            {
                double lngInc = lngEnd.Radians + (2.0*System.Math.PI);
                lonDif = lngInc - lngStart.Radians;
            }
            System.Collections.Generic.List<double>.Enumerator eachOffset = this._labelLocationArray.GetEnumerator();
            if (eachOffset.MoveNext())
                do
                {
                    double offset = eachOffset.Current;
                    // The enumerator advances past any child that is not a label, so each
                    // location lines up with its own label.
                    bool found = false;
                    while (!found && iter.MoveNext())
                        found = iter.Current.GetType().Equals(System.Type.GetType("SolviZa.GridLabelString3D"));
                    if (found) 
                    {
                        GridLabelString3D str = (GridLabelString3D)iter.Current;
                        temp2DPoint.Latitude = new Angle(latStart.Radians + offset*latDif);
                        temp2DPoint.Longitude = new Angle( lngStart.Radians + offset*lonDif);
                        // Position is kept at zero altitude. Only the point passed in for the text
                        // carries LabelAltitude.
                        str.Position = new GeoPoint3D(temp2DPoint, new Meter());
                        temp3DPoint = new GeoPoint3D(temp2DPoint, new Meter());
                        temp3DPoint.Altitude  = this._labelAltitude;
                        str.generateLabelText(temp3DPoint, latLine);
                    }
                }
                while (eachOffset.MoveNext());
            
            System.GC.KeepAlive(this);
        }// end of placeLabels()  

    }// end of GridLinePresentation3D
    #endregion


}
