using System;
using NorraRia;

namespace SolviZa
{
    /// <summary>
    /// A 3D earth coordinate based on latitude, longitude and altitude. Longitude
    /// and latitude are expressed in Angle. Altitude is provided with a
    /// WorldDistance.
    /// </summary>
    public class GeoPoint3D
    {
        // These hold the current state
        internal SolviZa.Angle _latitude;
        internal SolviZa.Angle _longitude;
        internal SolviZa.WorldDistance _altitude;

        /// <summary>
        /// Stores the Angle and WorldDistance references as given and does not copy them. A null
        /// position throws.
        /// </summary>
        public GeoPoint3D(GeoPoint position, WorldDistance altitude)
        {
            _latitude = position.Latitude;
            _longitude = position.Longitude;
            _altitude = altitude;
        }

        public GeoPoint3D(Angle latitude, Angle longitude, WorldDistance altitude)
        {
            _latitude = latitude;
            _longitude = longitude;
            _altitude = altitude;
        }

        /// <summary>
        /// The default is latitude 0, longitude 0, with a default-constructed altitude.
        /// </summary>
        public GeoPoint3D()
        {
            _latitude = new SolviZa.Angle(0.0);
            _longitude = new SolviZa.Angle(0.0);
            _altitude = new SolviZa.WorldDistance();
        }
        /// <summary>
        /// Access to lattitude
        /// </summary>
        public SolviZa.Angle Latitude
        {
            get { return _latitude; }

            set { _latitude = value; }
        }

        /// <summary>
        /// Access to longitude
        /// </summary>
        public SolviZa.Angle Longitude
        {
            get { return _longitude; }

            set { _longitude = value; }
        }

        public SolviZa.WorldDistance Altitude
        {
            get { return _altitude; }
            set { _altitude = value; }
        }


        /// <summary>
        /// Access to 3D GeoPoint as a 2D GeoPoint.
        /// </summary>
        public GeoPoint GeoPoint2D
        {
            get { return new LatLongPoint(_latitude, _longitude); }
        }

        /// <summary>
        /// Given another GeoPoint3D, return the range and bearing to that point in a WorldPoint3D. 
        /// The bearing is the 3D bearing from this GeoPoint3D to the destination.
        /// 
        /// NaN in the result WorldPoint3D means the computation has failed.
        /// </summary>
        public WorldPoint3D getRangeAndBearing(GeoPoint3D destination)
        {
            // The horizontal part is the 2D range and bearing between the lat/long points. The
            // vertical part is the destination altitude minus this altitude. For example, from 100
            // m up to 350 m gives +250 m.
            double rawAlt;
            WorldDistance alt;
            Angle destLat, destLong;
            destLong = destination._longitude;
            destLat = destination._latitude;
            LatLongPoint origin = new LatLongPoint(_latitude, _longitude);
            WorldPoint r = origin.getRangeAndBearing(new LatLongPoint(destLat, destLong));
            rawAlt = destination._altitude._meterValue;
            rawAlt -= _altitude._meterValue;
            alt = new WorldDistance(rawAlt);
            WorldPoint3D wp = new WorldPoint3D(r, alt);
            GC.KeepAlive(this);
            return wp;
        }

        /// <summary>
        /// Perform a 3D move given a WorldPoint3D.
        /// The Y component in the WorldPoint3D is used to increase (positive) or 
        /// decrease (negative) the altitude from the current value.
        /// </summary>
        public GeoPoint3D move(WorldPoint3D offset)
        {
            // X and Z of the offset drive the horizontal move. Y is added to the altitude. For
            // example, 100 m plus Y = -30 m gives 70 m.
            CartesianPoint cp;
            double moveAlt;
            GeoPoint3D result;
            double curAlt = _altitude._meterValue;
            moveAlt = offset.Y._meterValue;
            LatLongPoint origin = new LatLongPoint(_latitude, _longitude);
            // Only the great-circle move is used here, not the rhumb-line move.
            cp = new CartesianPoint(offset);
            result = new GeoPoint3D(origin.move(cp), new WorldDistance(moveAlt + curAlt));
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// Two nulls are equal and one null is not equal. Otherwise latitude, longitude and
        /// altitude must all match.
        /// </summary>
        public static bool operator ==(GeoPoint3D first, GeoPoint3D second)
        {
            if ((object)first == null)
            {
                if ((object)second == null)
                {
                    // both null
                    return true;
                }
            }
            else if ((object)second != null)
            {
                if (first._latitude == second._latitude && first._longitude == second._longitude && first._altitude == second._altitude)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Compares only latitude and longitude, so altitude is ignored. There is no null check, so
        /// a null argument throws.
        /// </summary>
        public static bool operator ==(GeoPoint3D first, GeoPoint second)
        {
            if (first._latitude == second.Latitude && first._longitude == second.Longitude)
            {
                return true;
            }
            return false;
        }

        public static bool operator !=(GeoPoint3D first, GeoPoint3D second)
        {
            return !(first == second);
        }

        public static bool operator !=(GeoPoint3D first, GeoPoint second)
        {
            return !(first == second);
        }
    }
}
