/*
 * Holds a 2D earth position as latitude and longitude angles and moves it by a planar offset. Both
 * move methods use PolarPoint to turn the offset into a bearing and a range in meters. move then
 * projects along a great circle and moveAlongRhumbline along a constant-bearing line, both using
 * the spheroid constants that getSpheroidParameters reports. Each returns a new LatLongPoint and
 * leaves this point unchanged.
 */
using System;
using NorraRia;

namespace SolviZa
{
    public partial class GeoPoint
    {
        internal SolviZa.Angle _latitude;
        internal SolviZa.Angle _longitude;

        /// <summary>
        /// Copies the latitude and longitude out of the native point through getLatitude and
        /// getLongitude; the pointer itself is not stored.
        /// </summary>
        public unsafe GeoPoint(NorraRia.GeoPoint* point)
        {
            _latitude = new SolviZa.Angle(getLatitude(point));
            _longitude = new SolviZa.Angle(getLongitude(point));
            GC.KeepAlive(this);
        }

        public GeoPoint()
        {
            _latitude = new SolviZa.Angle(0.0);
            _longitude = new SolviZa.Angle(0.0);
        }

        public virtual Angle Latitude
        {
            get { return _latitude; }
        }

        public virtual Angle Longitude
        {
            get { return _longitude; }
        }

        public GeoPoint move(WorldPoint offset)
        {
            double cos_current_lat, sin_current_lat, cos_bearing, arc_length, cos_arc_length, sin_arc_length;
            LatLongPoint newPoint = new LatLongPoint();

            double currentLatRad, bearingRad, currentLongRad;
            currentLatRad = _latitude.Radians;
            currentLongRad = _longitude.Radians;
            Angle tempAngle = new Angle();
            WorldDistance tempDist = new WorldDistance();

            // The azimuth serves as the bearing in radians, and the meter value of the range is
            // the distance to travel.
            PolarPoint polarOffset = new PolarPoint(offset);
            tempAngle = polarOffset.Azimuth;
            tempDist = polarOffset.Range;
            bearingRad = tempAngle.Radians;
            double lengthOfArc = tempDist._meterValue;

            if (lengthOfArc == 0.0)
            {
                newPoint.Latitude.Radians = _latitude.Radians;
                newPoint.Longitude.Radians = _longitude.Radians;
                GC.KeepAlive(this);
                return newPoint;
            }
            cos_current_lat = Math.Cos(currentLatRad);
            sin_current_lat = Math.Sin(currentLatRad);
            cos_bearing = Math.Cos(bearingRad);
            // Dividing by the major axis gives the angular distance in radians; for example,
            // 6378145 m gives exactly 1 rad.
            arc_length = lengthOfArc / 6378145.0;
            cos_arc_length = Math.Cos(arc_length);
            sin_arc_length = Math.Sin(arc_length);

            // The bound is π/2 minus 1e-6, so a point within a millionth of a radian of either
            // pole is returned unchanged, whatever the offset.
            if ((currentLatRad > 1.5707953267948966) || (currentLatRad < -1.5707953267948966))
            {
                newPoint.Latitude.Radians = _latitude.Radians;
                newPoint.Longitude.Radians = _longitude.Radians;
            }
            else
            {
                // Example: from latitude 0 and longitude 0, with bearing 0 and an arc of 1 rad,
                // latitude becomes asin(sin 1) = 1 rad and the atan2 term is atan2(0, cos 1) = 0.
                // Longitude is not wrapped into any range.
                newPoint.Latitude.Radians = Math.Asin(sin_arc_length * cos_current_lat * cos_bearing + cos_arc_length * sin_current_lat);
                newPoint.Longitude.Radians = (Math.Atan2(Math.Sin(bearingRad) * sin_arc_length, cos_arc_length * cos_current_lat - sin_arc_length * sin_current_lat * cos_bearing) + currentLongRad);
            }
            GC.KeepAlive(this);
            return newPoint;
        }

        public GeoPoint moveAlongRhumbline(WorldPoint offset)
        {
            LatLongPoint newPoint = new LatLongPoint();

            double currentLatRad, bearingRad, currentLongRad;
            currentLatRad = _latitude.Radians;
            currentLongRad = _longitude.Radians;
            Angle tempAngle = new Angle();
            WorldDistance tempDist = new WorldDistance();

            PolarPoint polarOffset = new PolarPoint(offset);
            tempAngle = polarOffset.Azimuth;
            tempDist = polarOffset.Range;
            bearingRad = tempAngle.Radians;
            double lengthOfArc = tempDist._meterValue;

            if (lengthOfArc == 0.0)
            {
                newPoint.Latitude.Radians = _latitude.Radians;
                newPoint.Longitude.Radians = _longitude.Radians;
                GC.KeepAlive(this);
                return newPoint;
            }

            double newLatRad;
            double newLongRad;
            bool northcrossing = false;

            // Adds Module1.TwoPi once to a negative bearing, so the quadrant tests below need only
            // positive bounds.
            if (bearingRad < 0.0)
            {
                bearingRad = bearingRad + Module1.TwoPi;
            }
            // Near this pole, a bearing from 0 to π/2 or from 3π/2 (4.71238898038469) upward has a
            // non-negative cosine and would raise the latitude further, so the point comes back
            // unchanged.
            if (currentLatRad > 1.5707953267948966)
            {
                if ((bearingRad <= (Math.PI / 2.0)) || (bearingRad >= 4.71238898038469))
                {
                    newPoint.Latitude.Radians = _latitude.Radians;
                    newPoint.Longitude.Radians = _longitude.Radians;
                    GC.KeepAlive(this);
                    return newPoint;
                }
            }
            else if (currentLatRad < -1.5707953267948966)
            {
                // This is the mirror case: bearings from π/2 to 3π/2 have a non-positive cosine
                // and would lower the latitude further.
                if ((bearingRad >= (Math.PI / 2.0)) && (bearingRad <= 4.71238898038469))
                {
                    newPoint.Latitude.Radians = _latitude.Radians;
                    newPoint.Longitude.Radians = _longitude.Radians;
                    GC.KeepAlive(this);
                    return newPoint;
                }
            }

            double InverseRadius = lengthOfArc / 6378145.0;
            double cos_Azimuth = Math.Cos(bearingRad);

            // Bearings whose cosine lies within 1e-6 of zero would make tan(bearing) in the
            // longitude step blow up, so they take the else branch instead.
            if (cos_Azimuth <= -1e-06 || cos_Azimuth >= 1e-06)
            {
                double temp_sine, temp_cos;

                // Latitude changes by the arc times cos(bearing), with no spheroid correction.
                newLatRad = InverseRadius * cos_Azimuth + currentLatRad;


                // Adjust if we have passed a pole
                if (newLatRad > Math.PI)
                {

                    do
                    {
                        newLatRad = newLatRad - Module1.TwoPi;
                    } while (newLatRad > Math.PI);
                }

                if (newLatRad <= -Math.PI)
                {
                    do
                    {
                        newLatRad = newLatRad + Module1.TwoPi;
                    } while (newLatRad <= -Math.PI);
                }

                // Example of folding past a pole: from latitude 1.5 with bearing 0 and an arc of
                // 0.2 rad, newLatRad is 1.7. It becomes π − 1.7 ≈ 1.4416 and sets northcrossing.
                // The fold at −π/2 sets the same flag.
                if (newLatRad > (Math.PI / 2.0))
                {
                    newLatRad = Math.PI - newLatRad;
                    northcrossing = true;
                }

                if (newLatRad < -(Math.PI / 2.0))
                {
                    newLatRad = -Math.PI - newLatRad;
                    northcrossing = true;
                }
                // 0.00669451896 is the eccentricity squared from getSpheroidParameters;
                // 0.00334725948 below is exactly half of it.
                temp_sine = Math.Sin(newLatRad) * 0.00669451896;
                temp_cos = Math.Sin(currentLatRad) * 0.00669451896;

                // The longitude shift is tan(bearing) times the difference between the new and
                // current latitudes of ln tan(π/4 + φ/2) plus a spheroid correction. In the 1.7
                // example tan(0) is 0, so only the π added after a fold moves the longitude.
                newLongRad = (Math.Log(Math.Tan((newLatRad + (Math.PI / 2.0)) * 0.5)) + Math.Log((1.0 - temp_sine) / (temp_sine + 1.0)) * 0.00334725948 -
                    (Math.Log(Math.Tan((currentLatRad + (Math.PI / 2.0)) * 0.5)) + Math.Log((1.0 - temp_cos) / (temp_cos + 1.0)) * 0.00334725948)) *
                    Math.Tan(bearingRad) + currentLongRad;

                if (northcrossing == true)
                {
                    newLongRad = newLongRad + Math.PI;
                }
            }
            else
            {
                // Latitude is kept and the arc is stretched by 1/cos(latitude). At latitude 0 with
                // 0.1 rad of arc, longitude grows by 0.1 rad, or shrinks by 0.1 rad for a bearing
                // of π or more.
                double cos_Latitude = Math.Cos(currentLatRad);
                if (bearingRad < Math.PI)
                {
                    newLongRad = (InverseRadius / cos_Latitude) + currentLongRad;
                }
                else
                {
                    newLongRad = currentLongRad - (InverseRadius / cos_Latitude);
                }

                newLatRad = currentLatRad;
            }

            newPoint.Latitude.Radians = newLatRad;
            newPoint.Longitude.Radians = newLongRad;

            GC.KeepAlive(this);
            return newPoint;
        }

        /// <summary>
        /// Two nulls are equal and a single null is never equal. Otherwise both angles must match
        /// under Angle's ==. The casts to object keep the null tests from recursing into this
        /// operator.
        /// </summary>
        public static bool operator ==(GeoPoint first, GeoPoint second)
        {
            if ((object)first == null)
            {
                if ((object)second == null)
                {
                    return true;
                }
            }
            else if ((object)second != null)
                if (first.Latitude == second.Latitude && first.Longitude == second.Longitude)
                    return true;
            return false;
        }

        public static bool operator !=(GeoPoint first, GeoPoint second)
        {
            return !(first == second);
        }

        /// <summary>
        /// Writes through the three pointers a major axis of 6378145 m and an eccentricity squared
        /// of 0.00669451896, then derives the minor axis as sqrt(1 − e²) times the major axis.
        /// </summary>
        internal static unsafe void getSpheroidParameters(double* majorAxis, double* minorAxis, double* eccentSquared)
        {
            *majorAxis = 6378145.0;
            *eccentSquared = 0.00669451896;
            *minorAxis = Math.Sqrt(1.0 - *eccentSquared) * *majorAxis;
        }

    }
}
