/*
 * Builds a layer of latitude and longitude grid lines and answers questions about the lines it
 * holds. The count-based and point-based createGridLines overloads reduce their input to lists of
 * angles and pass them to the list overload. That overload clones a prototype per angle, gives the
 * clone endpoints spanning the two corners and adds it to the layer. The query members walk the
 * layer's children and sort each line by its endpoints: latitudes within 1e-6 radians mark a
 * latitude line, and longitudes within 1e-6 radians mark a longitude line. The LongitudesAsSet
 * flag is passed to every line created and decides whether corner longitudes keep their given
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace SolviZa
{
    #region GridPresentationLayer
    /// <exclude>Excluded</exclude>
    public class GridPresentationLayer : PresentationLayer2D
    {
        /// <summary>
        /// Read on each createGridLines call and copied onto every line that call creates, so
        /// changing it later leaves lines already in the layer as they were; the constructor starts
        /// it at false.
        /// </summary>
        private bool m_longitudesAsSet;

        public GridPresentationLayer()
        {
            m_longitudesAsSet = false;
        }
        ///<exclude/>
        ///<summary>Builds a grid from a list of corner points</summary>
        public void createGridLines(GridLinePresentation latitudeLinePrototype, 
                GridLinePresentation longitudeLinePrototype, 
                GeoPoint firstCorner, 
                GeoPoint secondCorner, 
                System.Collections.Generic.List<Angle> latitudeVector, 
                System.Collections.Generic.List<Angle> longitudeVector)
        {
              LatLongPoint secondPoint;
              LatLongPoint firstPoint;
              GridLinePresentation newLatLine;
              
              Angle lat1 = firstCorner.Latitude;
              Angle lon1 = firstCorner.Longitude;
              Angle lat2 = secondCorner.Latitude;
              Angle lon2 = secondCorner.Longitude;
            // These two point objects are not created per line; they are reassigned and passed to
            // setPoints for every line in both loops below.
            firstPoint       = new LatLongPoint();
            secondPoint      = new LatLongPoint();

            // Adds one line per entry of latitudeVector, in the given order; an empty vector adds
            // no latitude lines. Each line keeps its latitude constant and runs from lonStart to
            // lonEnd.
            for(uint latIndex = 0; latIndex < latitudeVector.Count; latIndex++)
            {
                Angle lat = latitudeVector[(int)latIndex];
                Angle lonStart = lon1;
                Angle lonEnd = lon2;

                // Without the flag the corner longitudes are put in ascending order, so corners at
                // 30 and -10 degrees give a line from -10 to 30. With the flag the corner order is
                // kept, so the same corners give a line from 30 to -10, and the line is given the
                // flag to interpret that order.
                if(!m_longitudesAsSet)
                {
                            Angle tmpLonStart;
                            if(lon1.Radians < lon2.Radians)
                            {
                                tmpLonStart = lon1;
                            }
                            else
                            {
                                tmpLonStart = lon2;
                            }
                            lonStart = tmpLonStart;
                            Angle tmpLonEnd;
                            if(lon1.Radians > lon2.Radians)
                            {
                                tmpLonEnd = lon1;
                            }
                            else
                            {
                                tmpLonEnd = lon2;
                            }
                            lonEnd = tmpLonEnd;
                    
                }
                // Each line is a fresh clone of the prototype, so the prototype itself is never
                // added to the layer; a null clone is skipped and no line is added for that
                // latitude.
                newLatLine = latitudeLinePrototype.clone();
                if( (System.Object) newLatLine != null )
                {
                    // Set before setPoints so the line already carries the layer's flag when it
                    // receives its endpoints.
                    newLatLine.LongitudesAsSet = m_longitudesAsSet;
                    firstPoint.Latitude = lat;
                    secondPoint.Latitude = lat;
                    firstPoint.Longitude = lonStart;
                    secondPoint.Longitude = lonEnd;

                    newLatLine.setPoints(firstPoint, secondPoint);

                    this.add(newLatLine);
                }
            }// end of for(latitudeVector
		
            // Longitude lines always run from the lower to the upper corner latitude, whatever the
            // corner order or the flag: corners at latitudes 40 and 10 give every meridian the
            // endpoints 10 and 40. These bounds are the same for every entry but are recomputed on
            // each pass.
            for(uint lonIndex = 0; lonIndex < longitudeVector.Count; lonIndex++)
            {
                Angle lon = longitudeVector[(int)lonIndex];
                Angle latLower;
                Angle latUpper;
                if(lat1.Radians < lat2.Radians)
                {
                    latLower = lat1;
                }
                else
                {
                    latLower = lat2;
                }
                if(lat1.Radians > lat2.Radians)
                {
                    latUpper = lat1;
                }
                else
                {
                    latUpper = lat2;
                }
                GridLinePresentation newLine;
                firstPoint.Latitude = latLower;
                secondPoint.Latitude = latUpper;
                firstPoint.Longitude = lon;
                secondPoint.Longitude = lon;
                newLine = longitudeLinePrototype.clone();
                if( (System.Object) newLine != null )
                {
                     newLine.LongitudesAsSet = m_longitudesAsSet;

                   newLine.setPoints(firstPoint, secondPoint);

                   this.add(newLine);
                }
            }// end of for(longitudeVector
        }// end of createGridLines()
        ///<exclude/>
        ///<summary>Builds a grid from a bounding box</summary>
        public void createGridLines(GridLinePresentation latitudeLinePrototype, 
                GridLinePresentation longitudeLinePrototype, 
                GeoPoint firstCorner, 
                GeoPoint secondCorner, 
                uint numberOfLatitudeLines, 
                uint numberOfLongitudeLines)
        {
              double latitudeInterval;
              double tempLatitude;
            double longitudeInterval;
              double tempLongitude;
            System.Collections.Generic.List<Double> latitudeList = new System.Collections.Generic.List<double>();
            System.Collections.Generic.List<Double> longitudeList = new System.Collections.Generic.List<double>();
              Angle flat;
              Angle flong;
              Angle llat;
              Angle llong;
            flat     = firstCorner.Latitude;
            flong    = firstCorner.Longitude;
            llat     = secondCorner.Latitude;
            llong    = secondCorner.Longitude;

            // A count n greater than 1 spaces the lines evenly with both corner latitudes
            // included, interval = (llat - flat) / (n - 1). For flat 0.0, llat 0.3 rad and n = 4
            // the interval is 0.1 and the lines fall at 0.0, 0.1, 0.2 and 0.3. A count of 0 adds
            // no latitudes at all.
            if(numberOfLatitudeLines > 0)
            {
                if(numberOfLatitudeLines > 1)
                {
                      double latRad;
                           latitudeInterval = (llat.Radians - flat.Radians) / (numberOfLatitudeLines - 1);
                        uint index;
                        for(index = 0; index < numberOfLatitudeLines; index++)
                        {
                                tempLatitude = index * latitudeInterval;
                                // The duplicate check compares exact doubles, so only identical
                                // results collapse; when both corners share a latitude the
                                // interval is 0, every index yields the same value and a single
                                // line remains.
                                latRad = flat.Radians + tempLatitude;
                            // Ensure no duplicates.
                            if(!latitudeList.Contains(latRad))
                            {
                                            latitudeList.Add(latRad);
                            }
                        }
                }
                else
                { 
                    // A single line goes midway between the corners: flat 0.2 and llat 0.6 rad
                    // give 0.4.
                    if(numberOfLatitudeLines == 1)
                    {
                        latitudeInterval = (llat.Radians - flat.Radians) / 2;
                        if(!latitudeList.Contains(flat.Radians + latitudeInterval))
                        {
                            latitudeList.Add(flat.Radians + latitudeInterval);
                        }
                    }
                }// end of if(numberOfLatitudeLines > 1)
            }// end of if(numberOfLatitudeLines > 0)

            if(numberOfLongitudeLines > 0)
            {
                if(numberOfLongitudeLines > 1)
                {
                    // With the flag set and the first corner longitude greater than the second,
                    // the span is taken to wrap by adding 2π to the end. For flong 3.0 and llong
                    // -3.0 rad the end becomes about 3.283, so n = 2 gives longitudes 3.0 and
                    // about 3.283; values past π are left as computed, not brought back into
                    // range.
                    if( (bool) this.m_longitudesAsSet == true &&  flong > llong)
                    {
                        tempLongitude = llong.Radians + (2.0*System.Math.PI);
                        longitudeInterval = (tempLongitude - flong.Radians) / (numberOfLongitudeLines - 1);
                    }
                    else
                    {
                        // Otherwise the signed difference is used as is, so corners given from
                        // larger to smaller longitude step downward: flong 0.5, llong 0.1 and n =
                        // 3 give an interval of -0.2 and longitudes 0.5, 0.3 and 0.1.
                        longitudeInterval = (llong.Radians - flong.Radians) / (numberOfLongitudeLines - 1);
                    }

                      for(uint lonIndex = 0; lonIndex < numberOfLongitudeLines; lonIndex++)
                      {
                            // Each longitude is flong plus a whole multiple of the interval, so
                            // the last index lands on the end corner, or on the wrapped end when
                            // 2π was added.
                            tempLongitude = lonIndex * longitudeInterval;
                            // Ensure no duplicates.
                            if(!longitudeList.Contains(flong.Radians + tempLongitude))
                            {
                            longitudeList.Add(flong.Radians + tempLongitude);
                            }
                      }
                }
                else
                { 
                    if(numberOfLongitudeLines == 1)
                    {
                        // The same wrap rule applies to a single line, which goes midway: flong
                        // 3.0 and llong -3.0 rad with the flag set give about 3.1416, while
                        // without the flag they give 0.0.
                        if( (bool) this.m_longitudesAsSet == true &&  flong > llong)
                        {
                            tempLongitude = llong.Radians + (2.0*System.Math.PI);
                            longitudeInterval = (tempLongitude - flong.Radians) / 2;
                        }
                        else
                        {
                            longitudeInterval = (llong.Radians - flong.Radians) / 2;
                        }
                        if(!longitudeList.Contains(flong.Radians + longitudeInterval))
                        {
                            longitudeList.Add(flong.Radians + longitudeInterval);
                        }
                    }
                }
            }
            // Sorting puts both lists in ascending order before conversion, so lines are added in
            // increasing order whatever the corner order; in the 705 example the longitudes become
            // 0.1, 0.3 and 0.5.
            latitudeList.Sort();
            longitudeList.Sort();
            System.Collections.Generic.List<Angle>   convLatitudeList = new System.Collections.Generic.List<Angle>();
            System.Collections.Generic.List<Angle>   convLongitudeList = new System.Collections.Generic.List<Angle>();
            // Each radian value becomes an Angle built from radians, the element type the list
            // overload takes.
            System.Collections.Generic.List<double>.Enumerator eachLatitude = latitudeList.GetEnumerator();
            if (eachLatitude.MoveNext())
                do
                {
                    double latitude = eachLatitude.Current;
                    convLatitudeList.Add(new Angle(latitude));
                }
                while (eachLatitude.MoveNext());
            
            System.Collections.Generic.List<double>.Enumerator eachLongitude = longitudeList.GetEnumerator();
            if (eachLongitude.MoveNext())
                do
                {
                    double longitude = eachLongitude.Current;
                    convLongitudeList.Add(new Angle(longitude));
                }
                while (eachLongitude.MoveNext());
            
            // The angle lists go to the list overload together with the original corners, which
            // still fix the extent of every line.
            createGridLines(latitudeLinePrototype, 
                        longitudeLinePrototype, 
                        firstCorner, 
                        secondCorner, 
                        convLatitudeList, 
                        convLongitudeList);
        }// end of createGridLines()

        ///<exclude/>
        ///<summary>Builds a grid from given points, NOT NECCESSARILY in the correct order.</summary>
        /// <exclude/>
        public void createGridLines(GridLinePresentation latitudeLinePrototype, 
                GridLinePresentation longitudeLinePrototype, 
                GeoPoint firstCorner, 
                GeoPoint secondCorner, 
                System.Collections.Generic.List<GeoPoint> gridPoints)
        {
            // An empty point list returns before anything is added to the layer.
            if (gridPoints.Count <= 0)
            {
                System.GC.KeepAlive(this);
                return;
            }
                System.Collections.Generic.List<double> latitudeList = new System.Collections.Generic.List<double>();
                System.Collections.Generic.List<double> longitudeList = new System.Collections.Generic.List<double>();
            double tempLatitude;
            double tempLongitude;
            // One selector per axis pulls the matching angle from each point.
            GeoPointSelector latitudeGetter = new GeoPointSelector(GeoPointSelector.LatitudeSelect);
            GeoPointSelector longitudeGetter = new GeoPointSelector(GeoPointSelector.LongitudeSelect);
            System.Collections.Generic.List<GeoPoint>.Enumerator eachPoint = gridPoints.GetEnumerator();
            if (eachPoint.MoveNext())
                do
                {
                    GeoPoint point = eachPoint.Current;
                    // Each distinct latitude and each distinct longitude among the points becomes
                    // one grid line. Values are matched by exact double equality and kept in
                    // first-seen order, not sorted as in the count-based overload. Points (10, 5),
                    // (10, 15) and (20, 5) in degrees give latitudes 10 and 20 and longitudes 5
                    // and 15, so two lines on each axis.
                    tempLatitude = latitudeGetter.select(point).Radians;
                    // Insures no duplicates
                    if(!latitudeList.Contains(tempLatitude))
                    {
                            latitudeList.Add(tempLatitude);
                    }
                    tempLongitude = longitudeGetter.select(point).Radians;
                    // Insures no duplicates
                    if(!longitudeList.Contains(tempLongitude))
                    {
                            longitudeList.Add(tempLongitude);
                    }
                }
                while (eachPoint.MoveNext());
            
            System.Collections.Generic.List<Angle>   convLatitudeList = new System.Collections.Generic.List<Angle>();
            System.Collections.Generic.List<Angle>   convLongitudeList = new System.Collections.Generic.List<Angle>();
            System.Collections.Generic.List<double>.Enumerator eachLatitude = latitudeList.GetEnumerator();
            if (eachLatitude.MoveNext())
                do
                {
                    double latitude = eachLatitude.Current;
                    convLatitudeList.Add(new Angle(latitude));
                }
                while (eachLatitude.MoveNext());
            
            System.Collections.Generic.List<double>.Enumerator eachLongitude = longitudeList.GetEnumerator();
            if (eachLongitude.MoveNext())
                do
                {
                    double longitude = eachLongitude.Current;
                    convLongitudeList.Add(new Angle(longitude));
                }
                while (eachLongitude.MoveNext());
            
            // The points only choose which latitudes and longitudes get lines; the lines
            // themselves still stretch between firstCorner and secondCorner, not between the
            // points.
            createGridLines(latitudeLinePrototype, 
                        longitudeLinePrototype, 
                        firstCorner, 
                        secondCorner, 
                        convLatitudeList, 
                        convLongitudeList);
        }
        ///<summary>Removes all the grid lines from this layer.</summary>
        public void removeAllLines()
        {
            // Removes every child of the layer, not just the lines that createGridLines added.
            this.clear();
        }// end of removeAllLines()
        
        ///<summary>Used to get the bounding box.</summary>
        public GeoExtent Extent
        {
            get
            {
                GeoPoint    firstPt,
                        secondPt;
                GridLinePresentation LatGLP;
                System.Collections.Generic.IEnumerator<DisplayObject> iter;
                Angle latFirst      = null;
                Angle lonFirst      = null;
                Angle latLast       = null;
                Angle lonLast       = null;
                bool    haveLatPt   = false;
                bool    haveLonPt   = false;

                // Walks the children until both a latitude line and a longitude line have been
                // seen or the children run out; an empty layer skips the loop entirely. Each child
                // must be a GridLinePresentation, since the explicit cast throws for any other
                // type and the null check only passes over null entries.
                iter = enumerator();
                if (iter.MoveNext())
                    while ((haveLatPt != true) || (haveLonPt != true))
                    {
                            LatGLP = (GridLinePresentation) iter.Current;
                            if((System.Object) LatGLP != null )
                            {
                                firstPt = LatGLP.FirstPoint;
                                secondPt = LatGLP.SecondPoint;
                                // A line whose endpoint latitudes agree within 1e-6 radians is a
                                // latitude line and supplies the longitude span; one whose
                                // endpoint longitudes agree supplies the latitude span. Only the
                                // first line of each kind is used, so later lines never widen the
                                // extent.
                                if((System.Math.Abs(firstPt.Latitude .Radians - secondPt.Latitude .Radians) < .000001) && (haveLonPt != true))
                                {
                                    lonFirst = firstPt.Longitude;
                                    lonLast = secondPt.Longitude;
                                    haveLonPt = true;
                                }
                                if((System.Math.Abs(firstPt.Longitude .Radians - secondPt.Longitude .Radians) < .000001) && (haveLatPt != true))
                                {
                                    latFirst = firstPt.Latitude;
                                    latLast = secondPt.Latitude;
                                    haveLatPt = true;

                                }

                            }
                            if (!iter.MoveNext())
                                break;
                    }
                
                // If either kind of line is missing the extent is null. Otherwise the first corner
                // combines the first endpoints of the two chosen lines and the second corner their
                // second endpoints, so corner order follows endpoint order in those lines.
                if(haveLatPt && haveLonPt)
                {
                    LatLongPoint p1 = new LatLongPoint( latFirst, lonFirst );
                    LatLongPoint p2 = new LatLongPoint( latLast, lonLast );
                    System.GC.KeepAlive(this);
                    return new GeoExtent(p1, p2);
                }
                return null;
            }
        }// end of ()
        
        ///<summary>Returns a list of intersection points where all the lines in this layer intersect with a line that is orthagonal to it.</summary>
        public System.Collections.Generic.List<GeoPoint> getIntersectionPoints()
        {
              uint i;
              uint j;
              uint numOfLats;
              uint numOfLons;
            System.Collections.Generic.List<GeoPoint>   vretval  = new System.Collections.Generic.List<GeoPoint>();
             uint      endIndex;
            System.Collections.Generic.List<Angle>   latList = new System.Collections.Generic.List<Angle>();
            System.Collections.Generic.List<Angle>   lonList = new System.Collections.Generic.List<Angle>();
               
               
               j = 0;
               
                // Sorts lines into latitudes and longitudes with the same 1e-6 radian test,
                // checking latitude first, so a line whose endpoints agree in both coordinates is
                // listed only as a latitude. Both lists follow the order of the children.
                System.Collections.Generic.IEnumerator<DisplayObject> iter = enumerator();
                if (iter.MoveNext())
                    do
                    {
                            GridLinePresentation tmpGLP = (GridLinePresentation) iter.Current;
                            if((System.Object) tmpGLP != null )
                            {

                                GeoPoint firstPt = tmpGLP.FirstPoint;
                                GeoPoint secondPt = tmpGLP.SecondPoint;
                                if(System.Math.Abs(firstPt.Latitude.Radians - secondPt.Latitude.Radians) < .000001)
                                {
                                    latList.Add(firstPt.Latitude);
                                }
                                else if(System.Math.Abs(firstPt.Longitude.Radians - secondPt.Longitude.Radians) < .000001)
                                {
                                    lonList.Add(firstPt.Longitude);
                                }
                            }
                    }
                    while (iter.MoveNext());
                
                   numOfLats  = (uint) latList.Count;
                   numOfLons  = (uint) lonList.Count;
                    
                   // The result has as many points as the longer list, not one per crossing: index
                   // i pairs latitude i with longitude i, and the shorter list's last value is
                   // repeated for the rest. Latitudes 10, 20, 30 and longitudes 5, 15 give (10,
                   // 5), (20, 15) and (30, 15).
                   if(numOfLats <= numOfLons) endIndex = numOfLats;
                   else                       endIndex = numOfLons;


                   for(i = 0; i < endIndex; i++)
                {
                        
                    if(i >= numOfLats) break;
                    LatLongPoint pt    = new LatLongPoint();
                    pt.Latitude        = latList[(int)i];
                    pt.Longitude    = lonList[(int)i];
                    vretval.Add(pt);
                }
                
                if(numOfLats < numOfLons)
                {
                    for(j =  endIndex; j < numOfLons; j++)
                    {
                        LatLongPoint pt        = new LatLongPoint();
                        // With no latitude lines at all, the latitude stays as a new LatLongPoint
                        // sets it; the longitude branch below does the same when no longitude
                        // lines exist.
                        if(numOfLats > 0) pt.Latitude = latList[(int)numOfLats - 1];
                        pt.Longitude            = lonList[(int)j];
                        vretval.Add(pt);
                        
                    }
                }
                else if(numOfLats > numOfLons)
                {
                    for(j = endIndex; j < numOfLats; j++)
                    {
                        LatLongPoint pt    = new LatLongPoint();
                        pt.Latitude        = latList[(int)j];
                        if(numOfLons > 0) pt.Longitude = lonList[(int)numOfLons - 1];
                        vretval.Add(pt);
                    }
                }
            System.GC.KeepAlive(this);
            return vretval;
        }// end of getintersectionPoints()
        
        ///<summary>Gets the number of latitude lines in this layer.</summary>
        public uint NumberOfLatitudeLines
        {
            get
            {

                GridLinePresentation tmpGLP;
                System.Collections.Generic.IEnumerator<DisplayObject> iter;
                GeoPoint firstPt;
                uint numOfLats;

                iter = enumerator();
                numOfLats = 0;


                    // Each child is cast to GridLinePresentation, so the layer must hold only grid
                    // lines; an empty layer gives 0.
                    if (iter.MoveNext())
                        do
                        {
                            tmpGLP = (GridLinePresentation) iter.Current;
                            if((System.Object) tmpGLP != null )
                            {

                                firstPt = tmpGLP.FirstPoint;
                                GeoPoint secondPt = tmpGLP.SecondPoint;
                                // Uses the same 1e-6 radian test but with no else branch, so
                                // unlike getIntersectionPoints a line whose endpoints agree in
                                // both coordinates is counted here and also by
                                // NumberOfLongitudeLines.
                                if(System.Math.Abs(firstPt.Latitude.Radians - secondPt.Latitude.Radians) < .000001)
                                {
                                    numOfLats++;
                                }
                            }

                        }
                        while (iter.MoveNext());
                    
                
                System.GC.KeepAlive(this);
                return numOfLats;
            }
        }

        ///<summary>Gets the number of longitude lines in this layer.</summary>
        public uint NumberOfLongitudeLines
        {
            get
            {

                GridLinePresentation tmpGLP;
                System.Collections.Generic.IEnumerator<DisplayObject> iter;
                GeoPoint firstPt;
                uint numOfLons;

                iter = enumerator();
                numOfLons = 0;


                    if (iter.MoveNext())
                        do
                        {
                            tmpGLP = (GridLinePresentation) iter.Current;
                            if((System.Object) tmpGLP != null )
                            {

                                firstPt = tmpGLP.FirstPoint;
                                GeoPoint secondPt = tmpGLP.SecondPoint;
                                // Counts lines whose endpoint longitudes agree within 1e-6
                                // radians, independently of the latitude count.
                                if(System.Math.Abs(firstPt.Longitude.Radians - secondPt.Longitude.Radians) < .000001)
                                {
                                    numOfLons++;
                                }
                            }

                        }
                        while (iter.MoveNext());
                    
                
                System.GC.KeepAlive(this);
                return numOfLons;
            }
        }
        
        
        ///<summary>Returns a list of all the latitudes in this layer.</summary>
        public System.Collections.Generic.List<Angle> getLatitudes()
        {
                GeoPoint firstPt;
                GridLinePresentation tmpGLP;
                System.Collections.Generic.IEnumerator<DisplayObject> iter;
                System.Collections.Generic.List<Angle> latList;

                latList = new System.Collections.Generic.List<Angle>();

                // Builds a new list on each call holding the first-endpoint latitude of every
                // latitude line, in child order and with duplicates kept.
                iter = enumerator();

                if (iter.MoveNext())
                    do
                    {
                        tmpGLP = (GridLinePresentation) iter.Current;
                        if((System.Object) tmpGLP != null )
                        {

                            firstPt = tmpGLP.FirstPoint;
                            GeoPoint secondPt = tmpGLP.SecondPoint;
                            if(System.Math.Abs(firstPt.Latitude.Radians - secondPt.Latitude.Radians) < .000001)
                            {
                                latList.Add(firstPt.Latitude);
                            }
                        }

                    }
                    while (iter.MoveNext());
                
            System.GC.KeepAlive(this);
            return latList;
        }
        
        ///<summary>Gets a list of all the longitudes contained in this layer.</summary>
        public System.Collections.Generic.List<Angle> getLongitudes()
        {
                GeoPoint firstPt;
                GridLinePresentation tmpGLP;
                System.Collections.Generic.IEnumerator<DisplayObject> iter;
                System.Collections.Generic.List<Angle> lonList;

                lonList = new System.Collections.Generic.List<Angle>();

                // Mirrors getLatitudes for longitude lines, returning a new list in child order
                // with duplicates kept.
                iter = enumerator();

                    if (iter.MoveNext())
                        do
                        {
                            tmpGLP = (GridLinePresentation) iter.Current;
                            if((System.Object) tmpGLP != null )
                            {

                                firstPt = tmpGLP.FirstPoint;
                                GeoPoint secondPt = tmpGLP.SecondPoint;
                            if(System.Math.Abs(firstPt.Longitude.Radians - secondPt.Longitude.Radians) < .000001)
                                {
                                    lonList.Add(firstPt.Longitude);
                                }
                            }

                        }
                        while (iter.MoveNext());
                    
            
            System.GC.KeepAlive(this);
            return lonList;
        }
        
        ///<summary>Sets the visibility of this layers.</summary>
        public bool Visibility
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // Both accessors only forward to the base class property; the MarshalAs attributes
                // marshal the bool as a single byte.
                return (bool)base.Visibility;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                base.Visibility = value;
            }
        }// end of ()
        /// <exclude>Excluded</exclude>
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
                // Only later createGridLines calls read this value; lines already in the layer
                // keep the flag they were given.
                m_longitudesAsSet = value;
            }
        }// end of ()

        ///<summary>Updates the labels on this layer.  To be used when something has changed.</summary>
        public void updateGrid()
        {
              GridLinePresentation glp;
             glp = null;

            // Asks every child line to regenerate its labels; each child must be a
            // GridLinePresentation, or the cast throws before later children are reached.
            System.Collections.Generic.IEnumerator<DisplayObject> iter = enumerator();
            if (iter.MoveNext())
                do
                {
                        glp = (GridLinePresentation) iter.Current;
                        if((System.Object) glp != null)
                        {
                            glp.updateLabel();
                        }
                }
                while (iter.MoveNext());
            
            System.GC.KeepAlive(this);
        }
    }// end of GridPresentationLayer
    #endregion



}
