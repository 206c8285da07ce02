/*
 * Wraps geographic extents, S-57 feature descriptions, map sections and tile and rasterizer layers
 * for managed callers. GeoExtent keeps its rectangle as two LatLongPoint corners and offers
 * containment, intersection and union tests on the two stored corners. S57Information holds
 * feature attributes, each paired with a flag that records whether the attribute holds a valid
 * value, and builds instances from native structs, other wrappers or lists. MapSection, TileSource
 * and RasterizerLayer read their data through a native pointer that their base class holds. Most
 * members call GC.KeepAlive(this) after their last use of the instance, so the object is not
 * collected while its data is still being read.
 */
using System;

namespace SolviZa 
{
    #region Extent

    public partial class GeoExtent : Extent
    {
        /// <summary>
        /// Orders the two points into a lower-left and upper-right corner, each axis sorted on its
        /// own. Example: first corner (lat 50, lon 30) and second corner (lat 40, lon 10) give
        /// lowerLeft (40, 10) and upperRight (50, 30).
        /// </summary>
        public void setCorners(GeoPoint firstCorner, GeoPoint secondCorner)
        {
            //Move corners of extent to correct positions via comparisons of passed points
            Angle latBottomExtent = firstCorner.Latitude;
            // All four values are read into locals before any corner is written, because the
            // corner setters pass lowerLeft or upperRight itself as one of the arguments, and
            // writing first would change a value not yet read.
            Angle lonLeftExtent = firstCorner.Longitude;
            Angle latTopExtent = secondCorner.Latitude;
            Angle lonRightExtent = secondCorner.Longitude;
            // Equal longitudes take this branch, giving a zero-width extent.
            if (lonLeftExtent <= lonRightExtent)
            {
                lowerLeft.Longitude = lonLeftExtent;
                upperRight.Longitude = lonRightExtent;
            }
            else
            {
                lowerLeft.Longitude = lonRightExtent;
                upperRight.Longitude = lonLeftExtent;
            }
            if (latBottomExtent <= latTopExtent)
            {
                upperRight.Latitude = latTopExtent;
                lowerLeft.Latitude = latBottomExtent;
            }
            else
            {
                upperRight.Latitude = latBottomExtent;
                lowerLeft.Latitude = latTopExtent;
            }

            // Keeps the instance reachable until the corners are written.
            GC.KeepAlive(this);
        }

        //Setters
        public GeoPoint FirstCorner
        {
            // When upperRight has been set already, both corners are reordered through setCorners,
            // so after this call the getter may return the other point's coordinates. Otherwise
            // the value is stored as given, without ordering.
            set
            {
                //Call setCorners with first and only corner if other corner has been set already.
                if (upperRightSet)
                {
                    setCorners(value, upperRight);	//First and second corners are passed in respective order
                    lowerLeftSet = true;
                }
                else
                {
                    //Set corner
                    lowerLeft.Latitude = value.Latitude;
                    lowerLeft.Longitude = value.Longitude;
                    lowerLeftSet = true;
                }
            }
            //Getter
            get
            {
                // Returns the stored point object, not a new one, so changing its coordinates
                // changes this extent.
                return lowerLeft;
            }
        }

        public GeoPoint SecondCorner
        {
            // Mirrors FirstCorner: ordering happens only once lowerLeft has been set.
            set
            {
                //Call function setCorners with first and seconds corners.
                if (lowerLeftSet)
                {
                    // The stored lowerLeft goes in as the first corner, and setCorners may move
                    // its values into upperRight.
                    setCorners(lowerLeft, value);
                    upperRightSet = true;
                }
                else
                {
                    //Set corner
                    upperRight.Latitude = value.Latitude;
                    upperRight.Longitude = value.Longitude;
                    upperRightSet = true;
                }
            }
            get
            {
                // Returns the stored point object, so changes to it change this extent.
                return upperRight;
            }
        }


        //A read-only geographic point that is the center of the map extent.  It is the 
        //mean of the latitude and longitude values.
        public GeoPoint Center
        {
            get
            {
                // Each coordinate is the plain arithmetic mean of the two corners, for example
                // latitudes 40 and 50 give 45. A new point is returned each time.
                LatLongPoint point = new LatLongPoint((this.lowerLeft.Latitude + this.upperRight.Latitude) / 2, (this.lowerLeft.Longitude + this.upperRight.Longitude) / 2);
                GC.KeepAlive(this);
                return point;
            }
        }

        //Checks whether given geopoint is within extent.
        public bool isPointContained(GeoPoint point)
        {
            //coordinate point contained in map extent
            bool bResult = ((point.Longitude <= this.upperRight.Longitude)
                        && (point.Longitude >= this.lowerLeft.Longitude)
                        && (point.Latitude >= this.lowerLeft.Latitude)
                        && (point.Latitude <= this.upperRight.Latitude));
            // All four bounds are inclusive, so a point on an edge or a corner counts as
            // contained.
            GC.KeepAlive(this);
            return bResult;

        }

        /// <summary>
        /// Returns the overlapping rectangle, made of the larger of the two lower bounds and the
        /// smaller of the two upper bounds on each axis.
        /// </summary>
        public GeoExtent getIntersection(GeoExtent source)
        {
            // Overlap is checked first because, for disjoint extents, the max-of-mins and
            // min-of-maxes would form an inverted rectangle.
            if (isIntersecting(source))
            {
                //Find corners of the intersection of extents
                //Find max of minimums and min of maximums
                Angle maxLat, maxLon, minLat, minLon;
                // Example: this longitude 10..30 and source 20..40 give minLon 20, and the next
                // test gives maxLon 30.
                if (this.lowerLeft.Longitude < source.lowerLeft.Longitude)
                    minLon = source.lowerLeft.Longitude;
                else
                    minLon = this.lowerLeft.Longitude;
                if (this.upperRight.Longitude > source.upperRight.Longitude)
                    maxLon = source.upperRight.Longitude;
                else
                    maxLon = this.upperRight.Longitude;
                if (this.lowerLeft.Latitude < source.lowerLeft.Latitude)
                    minLat = source.lowerLeft.Latitude;
                else
                    minLat = this.lowerLeft.Latitude;
                if (this.upperRight.Latitude > source.upperRight.Latitude)
                    maxLat = source.upperRight.Latitude;
                else
                    maxLat = this.upperRight.Latitude;

                GC.KeepAlive(this);

                //Return new extent built from intersecting corners
                return(new GeoExtent(new LatLongPoint(minLat, minLon), new LatLongPoint(maxLat, maxLon)));
            }
            // Disjoint extents give a default-constructed extent, not null, so callers cannot test
            // the result against null to detect no overlap.
            return new GeoExtent();//Return default extent otherwise.
        }
        /// <summary>
        /// Returns the smallest rectangle that covers both extents, made of the smaller lower bound
        /// and the larger upper bound on each axis. No overlap is needed, so two disjoint extents
        /// give a box that also spans the gap between them. Example: longitudes 10..20 and 30..40
        /// give 10..40.
        /// </summary>
        public GeoExtent getUnion(GeoExtent source)
        {
            //Find corners of the union of extents
            //Find min of minimums and max of maximums
            Angle maxLat, maxLon, minLat, minLon;
            // On equal bounds either branch gives the same value.
            if (this.lowerLeft.Longitude > source.lowerLeft.Longitude)
                minLon = source.lowerLeft.Longitude;
            else
                minLon = this.lowerLeft.Longitude;
            if (this.upperRight.Longitude > source.upperRight.Longitude)
                maxLon = this.upperRight.Longitude;
            else
                maxLon = source.upperRight.Longitude;
            if (this.lowerLeft.Latitude < source.lowerLeft.Latitude)
                minLat = this.lowerLeft.Latitude;
            else
                minLat = source.lowerLeft.Latitude;
            if (this.upperRight.Latitude < source.upperRight.Latitude)
                maxLat = source.upperRight.Latitude;
            else
                maxLat = this.upperRight.Latitude;

            GC.KeepAlive(this);

            //Return new extent built from union corners
            return(new GeoExtent(new LatLongPoint(minLat, minLon), new LatLongPoint(maxLat, maxLon)));
        }

        /// <summary>
        /// Tests each axis on its own, and the extents intersect only when both axes overlap.
        /// Shared edges count as overlap because the tests use &lt;= and &gt;=.
        /// </summary>
        public bool isIntersecting(GeoExtent source)
        {
            // Starting from the extent with the smaller left longitude, the axes overlap when that
            // extent reaches at least to the other's left edge. Example: this 10..20 and source
            // 20..30 overlap because 20 >= 20.
            bool bLon = (this.lowerLeft.Longitude <= source.lowerLeft.Longitude) ? (this.upperRight.Longitude >= source.lowerLeft.Longitude) :
                                                                              (source.upperRight.Longitude >= this.lowerLeft.Longitude);
            // The latitude test works from the top: the extent with the higher top overlaps when
            // its bottom is at or below the other's top.
            bool bLat = (this.upperRight.Latitude >= source.upperRight.Latitude) ? (this.lowerLeft.Latitude <= source.upperRight.Latitude) :
                                                                              (source.lowerLeft.Latitude <= this.upperRight.Latitude);
            GC.KeepAlive(this);

            return( bLon && bLat);
        }
        //Determines whether or not the given extent is completely inside this extent
        public bool isContaining(GeoExtent source)
        {
            GC.KeepAlive(this);
            // Bounds are inclusive, so an extent contains itself and an equal extent.
            return((this.lowerLeft.Longitude <= source.lowerLeft.Longitude) && (this.upperRight.Longitude >= source.upperRight.Longitude)&&
                    (this.lowerLeft.Latitude <= source.lowerLeft.Latitude) && (this.upperRight.Latitude >= source.upperRight.Latitude));
        }
        /// <summary>
        /// Mirror of isContaining with the roles swapped: true when this extent lies inside source,
        /// edges included.
        /// </summary>
        public bool isContained(GeoExtent source)
        {
            GC.KeepAlive(this);
            return( (this.lowerLeft.Longitude >= source.lowerLeft.Longitude) && (this.upperRight.Longitude <= source.upperRight.Longitude)
                    && (this.lowerLeft.Latitude >= source.lowerLeft.Latitude) && (this.upperRight.Latitude <= source.upperRight.Latitude));
        }

        /// <summary>
        /// Casting to object avoids calling this operator again. Two nulls are equal, and one null
        /// is unequal.
        /// </summary>
        public static bool operator == (GeoExtent first, GeoExtent second)
        {
            if (((object)first == null) && ((object)second == null))
            {
                return true;
            }
            else if ((((object)first == null) && ((object)second != null)) || ((object)first != null) && ((object)second == null))
            {
                return false;
            }
            else
            {
                // Only the four corner coordinates are compared. The corner-set flags are ignored.
                return((first.lowerLeft.Longitude == second.lowerLeft.Longitude) && (first.upperRight.Longitude == second.upperRight.Longitude)
                    && (first.lowerLeft.Latitude == second.lowerLeft.Latitude) && (first.upperRight.Latitude == second.upperRight.Latitude));
            }
        }
    
        /// <summary>
        /// Defined as the negation of ==, so null handling matches it.
        /// </summary>
        public static bool operator != (GeoExtent first, GeoExtent second)
        {
            return !(first == second);
        }

        /// <summary>
        /// Writes the four corners of the rectangle into point objects the caller supplies, so all
        /// four must be existing instances. Upper corners take the top latitude, and left corners
        /// take the left longitude.
        /// </summary>
        public void extentToPoints(LatLongPoint extentUpperLeft, LatLongPoint extentUpperRight, LatLongPoint extentLowerLeft, LatLongPoint extentLowerRight)
        {
            extentUpperLeft.Latitude = this.upperRight.Latitude;
            extentUpperLeft.Longitude = this.lowerLeft.Longitude;
            extentUpperRight.Latitude = this.upperRight.Latitude;
            extentUpperRight.Longitude = this.upperRight.Longitude;
            extentLowerLeft.Latitude = this.lowerLeft.Latitude;
            extentLowerLeft.Longitude = this.lowerLeft.Longitude;
            extentLowerRight.Latitude = this.lowerLeft.Latitude;
            extentLowerRight.Longitude = this.upperRight.Longitude;
            GC.KeepAlive(this);

        }

        /// <summary>
        /// Should hold the lower bounds on both axes once setCorners has run. A corner written
        /// alone through a setter is stored without ordering.
        /// </summary>
        private LatLongPoint lowerLeft;//lower left corner of extent
        private LatLongPoint upperRight;//upper right corner of extent
        /// <summary>
        /// These flags record which corner a setter has assigned. A corner setter reorders both
        /// corners only when the opposite flag is already set.
        /// </summary>
        private bool lowerLeftSet;
        private bool upperRightSet;

    }
	#endregion

    #region Map Information

    /// <summary>
    /// Holds the attributes that identify and rank an S-57 chart feature. Each attribute has a flag
    /// that is true only while it holds a valid value, and empty() is true only when every flag is
    /// false.
    /// </summary>
    public class S57Information
    {
        /// <summary>
        /// END_OF_LIST follows the last real tag, so its underlying value equals the number of tags
        /// before it.
        /// </summary>
        public enum S52DataTag
        {
            SAFETY_DEPTH,
            SHALLOW_CONTOUR,
            SAFETY_CONTOUR,
            DEEP_CONTOUR,

            TWO_SHADES,
            SHALLOW_PATTERN,
            SHIPS_OUTLINE,

            DISTANCE_TAGS,
            TIME_TAGS,

            FULL_SECTORS,
            SCALE_SECTORS,

            PREFIX_VISIBILITY,
            SIMPLIFIED_SYMBOL,

            VISIBILITY_SHALLOW_SOUNDING,
            VISIBILITY_DEEP_SOUNDING,
            VISIBILITY_TEXT_INFORMATION,

            END_OF_LIST

        };

        /// <summary>
        /// ColorTable_None follows the named tables as a separate member.
        /// </summary>
        public enum ColorTableType
        {
            ColorTable_DAY,
            ColorTable_NIGHT,
            ColorTable_DUSK,
            ColorTable_CUSTOM,
            ColorTable_None
        };

        /// <summary>
        /// Starts from a cleared state, so only the name flag can end up set, and only when the
        /// name is not empty.
        /// </summary>
        public S57Information(string strFeatureName)
        {
            clear();
            FeatureName = strFeatureName;
        }
        //Constructor with S57FeatureSource
        public S57Information(S57FeatureSource s57FeatureSource)
        {
            // Clearing is done inside copyS57FeatureSource, so a null source also leaves a cleared
            // object.
            copyS57FeatureSource(s57FeatureSource);
        }
        //Constructor with S57FeatureRecord
        public S57Information(S57FeatureRecord s57FeatureRecord)
        {
            // With a null record op_Assign is not called, so every set flag keeps its default of
            // false and the object counts as empty.
            if (s57FeatureRecord != null)
                op_Assign(s57FeatureRecord.S57Info);
            GC.KeepAlive(this);
        }
        public S57Information(S57Feature s57Feature)
        {
            if (s57Feature != null)
                op_Assign(s57Feature.S57Info);
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Builds the wrapper from a native struct that the pointer must reference. Every value
        /// goes through the property setters, so out-of-range values leave their flag unset.
        /// </summary>
        public unsafe S57Information(NorraRia.S57Information* source)
        {
            clear();
            //Set passed components
            FeatureID = source->featureID;
            // A null native name leaves the cleared name in place, so the name flag stays false.
            if (source->featureName != null)
                FeatureName = new string(source->featureName);

            // Maps each native feature type to the managed type of the same name.
            switch (source->featureType)
            {
                case NorraRia.S57FeatureType.S57Point:
                    FeatureType = S57FeatureType.S57Point;
                    break;
                case NorraRia.S57FeatureType.S57Line:
                    FeatureType = S57FeatureType.S57Line;
                    break;
                case NorraRia.S57FeatureType.S57Area:
                    FeatureType = S57FeatureType.S57Area;
                    break;
                case NorraRia.S57FeatureType.S57PointText:
                    FeatureType = S57FeatureType.S57PointText;
                    break;
                case NorraRia.S57FeatureType.S57LineText:
                    FeatureType = S57FeatureType.S57LineText;
                    break;
                case NorraRia.S57FeatureType.S57AreaText:
                    FeatureType = S57FeatureType.S57AreaText;
                    break;
                case NorraRia.S57FeatureType.S57Point3D:
                    FeatureType = S57FeatureType.S57Point3D;
                    break;
                // Any other native value maps to S57NoFeature, which leaves the type flag false.
                default:
                    FeatureType = S57FeatureType.S57NoFeature;
                    break;
            }

            if (source->databaseName != null)
                DatabaseName = new string(source->databaseName);

            // Wraps the native extent in a new MapExtent, so the result is a separate managed
            // object.
            Extent = new MapExtent(source->extent);

            // Values above 6 go through the setter and leave the purpose unset.
            NavigationalPurposeID = source->navigationalPurpose;
            // If the cast gives a negative value, the setter leaves the priority unset at 0.
            DisplayPriority = (int)source->displayPriority;

            System.GC.KeepAlive(this);
        }


		//copy constructor
		public S57Information(S57Information source)
		{
			// op_Assign clears first and copies nothing from a null source, so this acts as a copy
			// constructor that also accepts null.
			op_Assign(source);
			System.GC.KeepAlive(this);
		}
		/// <summary>
		/// Gives an empty object: no set flags, feature ID and navigational purpose at -1, priority
		/// 0.
		/// </summary>
		public S57Information()
        {
            clear();
        }

        //Convert list
        public static System.Collections.Generic.List<String> convertList(System.Collections.Generic.List<S57Information> sourceList)
        {
            if (sourceList == null)
                return null;

            // The result can be shorter than the source, because null elements and elements with a
            // null name are skipped.
            System.Collections.Generic.List<String> result = new System.Collections.Generic.List<String>(sourceList.Count);
            foreach (var element in sourceList)
            {
                if (element != null)
                {
                    string strFeatureName = element._strFeatureName;
                    if (strFeatureName != null)
                        result.Add(strFeatureName);
                }
            }
            return result;
        }
        /// <summary>
        /// Builds one S57Information per non-null name, each a copy of the template with only the
        /// name replaced. A null template gives objects that carry only the name.
        /// </summary>
        public static System.Collections.Generic.List<S57Information> convertList(System.Collections.Generic.List<String> sourceList, S57Information s57InfoTemplate)
        {
            if (sourceList == null)
                return null;

            System.Collections.Generic.List<S57Information> result = new System.Collections.Generic.List<S57Information>(sourceList.Count);
            //Clone template for each string then set
            foreach (var element in sourceList)
            {
                if (element != null)
                {
                    // A new object is made for each element. Only the extent reference is shared
                    // with the template, since op_Assign does not copy the extent object.
                    S57Information newInfo = new S57Information(s57InfoTemplate);
                    newInfo.FeatureName = element;
                    result.Add(newInfo);
                }
            }
            return result;
        }
        /// <summary>
        /// Same as the string overload but sets the feature ID. No element is skipped, and a
        /// negative ID leaves that object's ID unset at -1.
        /// </summary>
        public static System.Collections.Generic.List<S57Information> convertList(System.Collections.Generic.List<int> sourceList, S57Information s57InfoTemplate)
        {
            if (sourceList == null)
                return null;

            System.Collections.Generic.List<S57Information> result = new System.Collections.Generic.List<S57Information>(sourceList.Count);
            //Clone template for each string then set
            foreach (var element in sourceList)
            {
                S57Information newInfo = new S57Information(s57InfoTemplate);
                newInfo.FeatureID = element;
                result.Add(newInfo);
            }
            return result;
        }

        /// <summary>
        /// Clears this object and then copies source through the property setters, so every flag is
        /// worked out again from its value rather than copied. Visibility is not copied and stays
        /// cleared. Returns this, so calls can be chained.
        /// </summary>
        public S57Information op_Assign(S57Information source)
        {
            clear();
            if (source != null)
            {
                //Copy components
                FeatureID = source._nFeatureID;
                // The setters recompute the flags, so an empty name copied here leaves the name
                // flag false even though the string is stored.
                FeatureName = source._strFeatureName;
                FeatureType = source._s57FeatureType;
                DatabaseName = source._strDatabaseName;
                // Assigns the same MapExtent reference, so both objects share one extent instance.
                Extent = source._mapExtent;
                // An unset purpose is stored as -1, and the cast turns it into 4294967295, which
                // is above 6, so the setter marks the copy unset as well.
                NavigationalPurposeID = (uint)source._navPurposeID;
                DisplayPriority = (int)source._displayPriority;
            }
            return this;
        }

        /// <summary>
        /// Two empty objects are equal, and an empty and a non-empty object are never equal.
        /// Otherwise the operator compares ID, name, type, database name, extent corners,
        /// navigational purpose and priority, but never visibility.
        /// </summary>
        public static bool operator == (S57Information first, S57Information second)
        {
            if (((object)first == null) && ((object)second == null))
            {
                return true;
            }
            else if ((((object)first == null) && ((object)second != null)) || ((object)first != null) && ((object)second == null))
            {
                return false;
            }
            else
            {
                //Both non-null - continue with non-null checks as necessary
                if(first.empty() && second.empty())
                    return true;
                // Both objects have at least one flag set, so their fields are compared one by
                // one.
                if (!first.empty() && !second.empty())
                {
                    if (first._nFeatureID != second._nFeatureID)
                        return false;
                    string strFeatureName = second._strFeatureName;
                    if (first._strFeatureName != strFeatureName)
                        return false;
                    if (first._s57FeatureType != second._s57FeatureType)
                        return false;
                    string strDatabaseName = second._strDatabaseName;
                    if (first._strDatabaseName != strDatabaseName)
                        return false;
                    MapExtent mapExtent = second._mapExtent;
                    if (first._mapExtent != mapExtent)
                        return false;
                    // An unset purpose counts as 0 here, so an unset purpose and a purpose of 0
                    // compare equal.
                    int navPurposeIDa = (first._bNavPurposeIDSet == true ? first._navPurposeID : 0);
                    int navPurposeIDb = (second._bNavPurposeIDSet == true ? second._navPurposeID : 0);
                    if (navPurposeIDa != navPurposeIDb)
                        return false;
                    if (first._displayPriority != second._displayPriority)
                        return false;

                    return true;
                }
                // Reached only when exactly one object is empty.
                return false;
            }
        }
    
        public static bool operator != (S57Information first, S57Information second)
        {
            return !(first == second);
        }

        /// <summary>
        /// Includes the visibility flag, so an object with only visibility assigned is not empty.
        /// </summary>
        public bool empty()
        {
            return(!_bFeatureIDSet && !_bFeatureNameSet && !_b57FeatureTypeSet && !_bDatabaseNameSet
                    && !_bMapExtentSet && !_bDisplayPrioritySet && !_bNavPurposeIDSet && !_bVisibilitySet);
        }
        //Method to clear the values of the object.
        public void clear()
        {
            // Unset values are sentinels: -1 for the feature ID and navigational purpose, 0 for
            // display priority, and null for the strings and extent.
            _bFeatureIDSet = false;
            _nFeatureID = -1;

            _bFeatureNameSet = false;
            _strFeatureName = null;

            _b57FeatureTypeSet = false;
            _s57FeatureType = S57FeatureType.S57NoFeature;

            _bDatabaseNameSet = false;
            _strDatabaseName = null;

            _bMapExtentSet = false;
            _mapExtent = null;

            _bNavPurposeIDSet = false;
            _navPurposeID = -1;

            _bDisplayPrioritySet = false;
            _displayPriority = 0;

            _bVisibilitySet = false;
            _visibility = false;
        }

        /// <summary>
        /// Fills the object from the source's getters after clearing it. A null source leaves it
        /// cleared.
        /// </summary>
        public void copyS57FeatureSource(S57FeatureSource s57FeatureSource)
        {
            clear();
            if (s57FeatureSource != null)
            {
                //Copy components
                FeatureID = s57FeatureSource.getFeatureCode();
                FeatureName = s57FeatureSource.getFeatureName();
                FeatureType = s57FeatureSource.getFeatureType();
                DatabaseName = s57FeatureSource.getDatabaseName();
                Extent = s57FeatureSource.getExtent();
                NavigationalPurposeID = s57FeatureSource.getNavigationalPurposeID();
                DisplayPriority = (int)s57FeatureSource.getDisplayPriority();
            }
            System.GC.KeepAlive(this);
        }

        public int FeatureID
        {
            // Accepts only non-negative IDs. A negative value resets the ID to -1 and the flag to
            // false, so the getter returns -1 for an unset ID.
            set {
                    //If value is non-negative, set flag and value; 
                    if(value >= 0)
                    {
                        _bFeatureIDSet = true;
                        _nFeatureID = value;
                    }
                    else//Reset flag and value.
                    {
                        _bFeatureIDSet = false;
                        _nFeatureID = -1;
                    }
                }
            get{return(_nFeatureID);}
        }

        public string FeatureName
        {
            set {
                    // The string is stored even when empty. Only the flag tells a usable name from
                    // an empty one.
                    _strFeatureName = value;
                    //If value is non-null and of length > 0, set flag as valid; 
                    if((value != null) && (_strFeatureName.Length > 0))
                    {
                        _bFeatureNameSet = true;
                    }
                    else//Reset flag.
                        _bFeatureNameSet = false;
                }
            get{return(_strFeatureName);}
        }

        public S57FeatureType FeatureType
        {
            set {
                    // Assigning S57NoFeature stores it and clears the flag, which is the same
                    // state clear() leaves.
                    _s57FeatureType = value;

                    //If value is valid, set flag; 
                    if(value != S57FeatureType.S57NoFeature)
                        _b57FeatureTypeSet = true;
                    else//Reset flag.
                        _b57FeatureTypeSet = false;
                }
            get{return(_s57FeatureType);}
        }

        public string DatabaseName
        {
            set {
                    // As with FeatureName, an empty string is stored but leaves the flag false.
                    _strDatabaseName = value;
                    //If value is non-null and of length > 0, set flag as valid; 
                    if((value != null) && (_strDatabaseName.Length > 0))
                    {
                        _bDatabaseNameSet = true;
                    }
                    else//Reset flag.
                        _bDatabaseNameSet = false;
                }
            get{return(_strDatabaseName);}
        }

        public MapExtent Extent
        {
            get { return _mapExtent; }
            set {
                    // The extent reference is stored as given. A null value clears the flag.
                    _mapExtent = value;
                    //If value is non-null, set flag; 
                    if(value != null)
                        _bMapExtentSet = true;
                    else//Reset flag.
                        _bMapExtentSet = false;
                }
        }

        //Uint32 navigational purpose ID; valid range is 0 to 6, or -1 to indicate unset.
        public uint NavigationalPurposeID
        {
            // Accepts 0 through 6. Any larger value stores -1 with the flag false, for example 7
            // leaves the purpose unset.
            set {
                    //If value is within range, set flag and value; 
                    if(value <= 6)
                    {
                        _bNavPurposeIDSet = true;
                        _navPurposeID = (int)value;
                    }
                    else//Reset flag and value.
                    {
                        _bNavPurposeIDSet = false;
                        _navPurposeID = -1;
                    }
                }
            // Returns 0 when unset, so this getter cannot tell an unset purpose from a purpose of
            // 0. Use the flag to tell them apart.
            get{ return (_bNavPurposeIDSet ? (uint)_navPurposeID : 0); }
        }

        public int DisplayPriority
        {
            // A negative value resets the priority to 0 with the flag false, so the getter returns
            // 0 for both an unset priority and a priority of 0.
            set {
                    //If value is non-negative, set flag and value;
                    if(value >= 0)
                    {
                        _bDisplayPrioritySet = true;
                        _displayPriority = value;
                    }
                    else//Reset flag and value.
                    {
                        _bDisplayPrioritySet = false;
                        _displayPriority = 0;
                    }
                }
            get{return(_displayPriority);}
        }

        public bool visibility
        {
            get {return _visibility;}
            // Any assignment, false included, marks visibility as set. Only clear() resets the
            // flag.
            set { 
                    _bVisibilitySet = true;
                    _visibility = value;
                }
        }

        /// <summary>
        /// Internal so the operators, op_Assign and convertList can read values and flags without
        /// going through the property getters.
        /// </summary>
        internal bool _bFeatureIDSet;
        internal int _nFeatureID;
        internal bool _bFeatureNameSet;
        internal string _strFeatureName;
        internal bool _b57FeatureTypeSet;
        internal S57FeatureType _s57FeatureType;
        internal bool _bDatabaseNameSet;
        internal string _strDatabaseName;
        internal bool _bMapExtentSet;
        internal MapExtent _mapExtent;
        internal bool _bNavPurposeIDSet;
        internal int _navPurposeID;
        internal bool _bDisplayPrioritySet;
        internal int _displayPriority;
        internal bool _bVisibilitySet;
        internal bool _visibility;
    }

    /// <summary>
    /// Gives read access to a native map section's metadata through the pointer held by BaseObject.
    /// Each property reads the native field again on every call.
    /// </summary>
    public class MapSection : BaseObject
    {
        internal unsafe MapSection(NorraRia.MapSection* mapSection)
        {
            // Starts true, so any exception thrown while the native object is being attached
            // disposes this wrapper in the finally block before the exception moves on.
            bool exceptionRaised = true;
            try
            {
                //Set native object. A reference is kept.
                setNativeObject((NorraRia.Object*)mapSection);
                exceptionRaised = false;
            }
            finally
            {
                if (exceptionRaised)
                    Dispose(true);
            }
        }


        // Get functions
        public unsafe string Producer
        {
            //Get producer
            get
            {
                // Each call builds a new managed string from the native field.
                string result = new string(getNativeObject()->Producer);
                GC.KeepAlive(this);
                return result;
            }
        }
        public unsafe string Version
        {
            //Get map series version
            get
            {
                string result = new string(getNativeObject()->Version);
                GC.KeepAlive(this);
                return result;
            }
        }

        public unsafe string VolumeName
        {
            //Get disc name
            get
            {
                string result = new string(getNativeObject()->VolumeName);
                GC.KeepAlive(this);
                return result;
            }
        }
        public unsafe string FileSystemName
        {
            //Get File system
            get
            {
                string result = new string(getNativeObject()->FileSystemName);
                GC.KeepAlive(this);
                return result;
            }
        }
        public unsafe string VolumeSerialNumber
        {
            //Get disc serial number
            get
            {
                string result = new string(getNativeObject()->VolumeSerialNumber);
                GC.KeepAlive(this);
                return result;
            }
        }

        /// <summary>
        /// Returns the native value unchanged, without converting it to a date type.
        /// </summary>
        public unsafe long CreatedDate
        {
            //Get creation date
            get
            {
                long result = getNativeObject()->CreatedDate;
                GC.KeepAlive(this);
                return result;
            }
        }
        public unsafe long ModifiedDate
        {
            //Get last date of modification
            get
            {
                long result = getNativeObject()->ModifiedDate;
                GC.KeepAlive(this);
                return result;
            }
        }
        public unsafe string ModifiedBy
        {
            //Get last user who modified this section
            get
            {
                string result = new string(getNativeObject()->ModifiedBy);
                GC.KeepAlive(this);
                return result;
            }
        }

        // Comparison operators
        public static unsafe bool operator == (MapSection first, MapSection second)
        {
            // Two wrappers are equal when they hold the same native pointer, even if they are
            // different managed objects. Two nulls are equal, and one null is unequal.
            if (((object)first == null) && ((object)second == null))
            {
                return true;
            }
            else if ((((object)first == null) && ((object)second != null)) || (((object)first != null) && ((object)second == null)))
            {
                return false;
            }
            //compare underlying native objects; not this object.
            else if (first.getNativeObject() == second.getNativeObject())
            {
                return true;
            }
            return false;   
        }

        public static unsafe bool operator != (MapSection first, MapSection second)
        {
            // Repeats the tests of == with the results inverted, so the two operators must be
            // changed together.
            if (((object)first == null) && ((object)second == null))
            {
                return false;
            }
            else if ((((object)first == null) && ((object)second != null)) || (((object)first != null) && ((object)second == null)))
            {
                return true;
            }
            //compare underlying native objects; not this object.
            else if (first.getNativeObject()== second.getNativeObject())
            {
                return false;
            }
            return true; 
        }

        /// <summary>
        /// Left empty, so this class adds no cleanup of its own.
        /// </summary>
        override protected void cleanUp()
        {
        }

        /// <summary>
        /// Hides the base accessor and casts the stored pointer to the MapSection type. The cast
        /// assumes the pointer came from the constructor above.
        /// </summary>
        public new unsafe NorraRia.MapSection *getNativeObject()
        {
            return((NorraRia.MapSection*)base.getNativeObject());
        }
    };
    public class TileSource : MapSource
    {

        public unsafe string ThemeName
        {
            //Get the theme's name of the source.
            get
            {
                // Builds a new managed string from the native theme name on each read.
                string strResult = new string(getNativeObject()->ThemeName);
                GC.KeepAlive(this);
                return strResult;
            }
        }



        /// <summary>
        /// Hides the base accessor and returns the same pointer typed as a TileSource.
        /// </summary>
        public new unsafe NorraRia.TileSource *getNativeObject()
        {
            return((NorraRia.TileSource*)base.getNativeObject());
        }

        }

    #endregion



    /// <summary>
    /// Adds nothing to GeoExtent. Each constructor forwards to the matching base constructor.
    /// </summary>
    public class MapExtent : GeoExtent
    {
        public unsafe MapExtent(NorraRia.GeoExtent* nativeGeoExtent) : base(nativeGeoExtent) { }
        public MapExtent(GeoPoint firstCorner, GeoPoint secondCorner) : base(firstCorner, secondCorner) { }
        public MapExtent() : base() { }
	}

	#region Layer - RasterizerLayer
	public class RasterizerLayer : WMTSLayer
	{
		/// <summary>
		/// Casts the base class's pointer to the RasterizerLayer type. The cast itself does not
		/// check what the pointer refers to.
		/// </summary>
		public new unsafe NorraRia.RasterizerLayer * getNativeObject()
		{
			return((NorraRia.RasterizerLayer*)base.getNativeObject());
		}
	}

	#endregion
}
/*namespace SolviZa*/
