using System;

namespace SolviZa {
    /// <summary>
    /// Holds latitude and longitude as Angle values and formats or parses them as DDMMSSN/DDDMMSSW
    /// text, for example "453015N/0750000W".
    /// </summary>
    public class LatLongPoint : GeoPoint {
        internal String _latLongString;


        /// <summary>
        /// Internal method to convert from native LatLongPoint
        /// </summary>
        internal unsafe LatLongPoint(NorraRia.LatLongPoint* point) {
            // Copies the angles out of the native point, so this object holds no native pointer
            // after construction.
            _latitude = new Angle(point->getNativeLatitude());
            _longitude = new Angle(point->getNativeLongitude());
            GC.KeepAlive(this);
        }


        /// <summary>
        /// Convert a Geopoint3D into a LatLongPoint
        /// </summary>
        /// <param name="source"></param>
        public LatLongPoint(GeoPoint3D source) {
            _latitude = source.Latitude;
            _longitude = source.Longitude;
            GC.KeepAlive(this);
        }


        /// <summary>
        /// Construct a latlong point from a geopoint
        /// </summary>
        /// <param name="source"></param>
        public LatLongPoint(GeoPoint source) {
            _latitude = source.Latitude;
            _longitude = source.Longitude;
            GC.KeepAlive(this);
        }


        /// <summary>
        /// Construct a new LatLongPoint
        /// </summary>
        /// <param name="latitude"></param>
        /// <param name="longitude"></param>
        public LatLongPoint(Angle latitude, Angle longitude) {
            _latitude = latitude;
            _longitude = longitude;
        }


        /// <summary>
        /// Default constructor, this location is at latitude 0, longitude 0
        /// </summary>
        public LatLongPoint() {
            _latitude = new Angle(0.0);
            _longitude = new Angle(0.0);
        }


        /// <summary>
        /// Get/set the latitude of the point.  The value is normalized
        /// and if the setting gives a latitude beyond the pole, the
        /// longitude will be set appropriately.
        /// </summary>
        public Angle Latitude {
            get { return _latitude; }

            set {
                _latitude = value;
                normalize(value);

                // Past the south pole, -100 degrees reflects to -80 degrees and the longitude
                // turns by 180 degrees to stay on the same meridian line.
                if (_latitude.Radians < -Module1.HalfPi) {
                    _latitude = new Angle(-Math.PI) - _latitude;
                    Angle newLongitude = _longitude + new Angle(Math.PI);
                    _longitude = newLongitude;
                    LatLongPoint.normalize(newLongitude);
                }
                else if (_latitude.Radians > Module1.HalfPi) {
                    // Past the north pole, 100 degrees reflects to 80 degrees and the longitude
                    // moves 180 degrees to the opposite meridian.
                    _latitude = new Angle(Math.PI) - _latitude;
                    Angle newLongitude = _longitude + new Angle(Math.PI);
                    _longitude = newLongitude;
                    LatLongPoint.normalize(newLongitude);
                }
                GC.KeepAlive(this);
            }
        }


        /// <summary>
        /// Get/set the longitude of the point.  The value is noramlized.
        /// </summary>
        public Angle Longitude {
            get { return _longitude; }

            set {
                // The value is stored as given and normalize then rewrites the Radians of that
                // same Angle instance, so the caller's Angle object is changed too.
                _longitude = value;
                normalize(value);
                GC.KeepAlive(this);
            }
        }


        /// <summary>
        /// Get/set the latitude and longitude as a DDMMSSN/DDDMMSSW formatted string.
        /// </summary>
        public String StringValue {
            set {
                // A null value throws here, before any of the silent early returns below.
                int length = value.Length;
                // remove any white spaces from the string
                value = value.Replace(" ", "");

                // split between the lat and long portions of the string
                int oblique = value.IndexOf("/");
                // Malformed input returns without changing the point; no exception is thrown for a
                // missing separator or designator.
                if (oblique == -1) {
                    GC.KeepAlive(this);
                    return;
                }

                String latString = value.Substring(0, oblique);
                if (String.IsNullOrEmpty(latString)) {
                    GC.KeepAlive(this);
                    return;
                }

                // check the N/S designator on the lat string
                bool latIsPositive;
                if (latString.EndsWith("N") || latString.EndsWith("n")) {
                    latIsPositive = true;
                }
                else if (latString.EndsWith("S") || latString.EndsWith("s")) {
                    latIsPositive = false;
                }
                else {
                    GC.KeepAlive(this);
                    return;
                }

                // remove the N/S designator from the latString, and convert the remaining
                // string into a radians value
                latString = latString.Substring(0, oblique - 1);
                if (String.IsNullOrEmpty(latString)) {
                    GC.KeepAlive(this);
                    return;
                }
                if (latString.Length == 1) {
                    // A single digit such as "5" pads left to "000005", which reads as 5 seconds
                    // rather than 5 degrees.
                    latString = latString.PadLeft(6, '0');                       // add zero padding on the left
                }
                // Right padding turns "45" into "450000", which reads as 45 degrees 0 minutes 0
                // seconds.
                latString = latString.PadRight(6, '0');                          // add zero padding on the right
                double newLat = LatLongPoint.convertStrFormatToRadians(latString);

                if (newLat > Math.PI / 2) {
                    newLat = Math.PI / 2;
                }
                else if (newLat < -Math.PI / 2) {
                    newLat = -Math.PI / 2;
                }

                if (latIsPositive == false) {
                    newLat = newLat * -1;
                }

                // extract the longitude string
                String lonString = value.Substring(oblique + 1);
                // check the E/W designator
                bool lonIsPositive;
                // W sets lonIsPositive, and the value is negated further down, so west longitudes
                // end up negative.
                if (lonString.EndsWith("W") || lonString.EndsWith("w")) {
                    lonIsPositive = true;
                }
                else if (lonString.EndsWith("E") || lonString.EndsWith("e")) {
                    lonIsPositive = false;
                }
                else {
                    GC.KeepAlive(this);
                    return;
                }
                // remove the E/W designator from the lonString, and convert the remaining
                // string into a radians value
                lonString = lonString.Substring(0, lonString.Length - 1);
                if (String.IsNullOrEmpty(lonString)) {
                    GC.KeepAlive(this);
                    return;
                }
                // Short longitudes pad to seven digits: "75" becomes "075" and then "0750000",
                // which is 75 degrees.
                if (lonString.Length < 3) {
                    lonString = lonString.PadLeft(3, '0');                       // add zero padding on the left
                    lonString = lonString.PadRight(7, '0');
                }
                else {
                    lonString = lonString.PadRight(6, '0');                          // add zero padding on the right
                }
                double newLon = LatLongPoint.convertStrFormatToRadians(lonString);

                if (newLon > Math.PI) {
                    newLon = Math.PI;
                }
                else if (newLon < -Math.PI) {
                    newLon = -Math.PI;
                }

                // West is stored as a negative longitude, matching the W direction that the getter
                // prints for negative degrees.
                if (lonIsPositive == true) {
                    newLon = newLon * -1;
                }

                _longitude = new Angle(newLon);
                _latitude = new Angle(newLat);
                LatLongPoint.normalize(_longitude);
                LatLongPoint.normalize(_latitude);
                GC.KeepAlive(this);
            }

            get {
                double latDegrees = _latitude.Degrees;
                double lonDegrees = _longitude.Degrees;

                String latDirection;
                if (latDegrees < 0.0) {
                    latDirection = "S";
                    latDegrees = -latDegrees;
                }
                else {
                    latDirection = "N";
                }
                String lonDirection;
                if (lonDegrees < 0.0) {
                    lonDirection = "W";
                    lonDegrees = -lonDegrees;
                }
                else {
                    lonDirection = "E";
                }

                int latD = (int)Math.Floor(latDegrees);

                // The value is cast to float after each step, so seconds are rounded from single
                // precision.
                latDegrees = (float)((latDegrees - latD) * 60);
                int latM = (int)Math.Floor(latDegrees);

                latDegrees = (float)((latDegrees - latM) * 60);
                int latS;
                if (latDegrees < 0.0) {
                    latS = (int)(latDegrees - 0.5);
                }
                else {
                    latS = (int)(latDegrees + 0.5);
                }

                // fix instances which might round second or minutes to 60
                if (latS > 59) {
                    latS = 0;
                    latM = latM + 1;
                }

                if (latM > 59) {
                    latM = 0;
                    latD = latD + 1;
                }

                // A carry can push degrees past 90, so the value is capped to keep the output in
                // range.
                if (latD > 90) {
                    latD = 90;
                }

                int lonD = (int)Math.Floor(lonDegrees);

                lonDegrees = (float)((lonDegrees - lonD) * 60);
                int lonM = (int)Math.Floor(lonDegrees);

                lonDegrees = (float)((lonDegrees - lonM) * 60);
                int lonS;
                if (lonDegrees < 0.0) {
                    lonS = (int)(lonDegrees - 0.5);
                }
                else {
                    lonS = (int)(lonDegrees + 0.5);
                }

                // fix instances which might round second or minutes to 60
                if (lonS > 59) {
                    lonS = 0;
                    lonM = lonM + 1;
                }

                if (lonM > 59) {
                    lonM = 0;
                    lonD = lonD + 1;
                }

                // Longitude degrees are capped at 180 in the same way after any carry.
                if (lonD > 180) {
                    lonD = 180;
                }


                // get the string representation of each portion
                String m = String.Format("{0:G}", latM);
                m = m.PadLeft(2, '0');
                String s = String.Format("{0:G}", latS);
                s = s.PadLeft(2, '0');
                string d = String.Format("{0:G}", latD);
                d = d.PadLeft(2, '0');
                string e = String.Format("{0:G}", lonM);
                e = e.PadLeft(2, '0');
                String f = String.Format("{0:G}", lonS);
                f = f.PadLeft(2, '0');
                string gh = String.Format("{0:G}", lonD);
                gh = gh.PadLeft(3, '0');

                // join the lat and lon portions together
                _latLongString = String.Format("{0,2:G}{1:2}{2:2}{3:1}/{4:3}{5:2}{6:2}{7:1}", d, m, s, latDirection, gh, e, f, lonDirection);
                GC.KeepAlive(this);
                return _latLongString;
            }
        }

        #region Overrides


        /// <summary>
        /// Gets the formatted string of this LatLongPoint as the result of
        /// this object's ToString() method. The StringValue property can also be directly
        /// accessed for convenience. 
        /// </summary>
        public override String ToString() {
            return StringValue;
        }


        #endregion


        #region Helper methods


        /// <summary>
        /// Keeps the angle within -180.0 to 180.0 degrees (could also use a LongitudeAngle class)
        /// </summary>
        internal static void normalize(Angle angleValue) {
            // Works in place on the Angle it is given; callers rely on that instance being shared
            // with the field they pass in.
            double radianValue = angleValue.Radians;

            // The C# % operator keeps the sign of the dividend, so -7 radians becomes about -0.717
            // and 7 becomes about 0.717.
            double modRadianValue = radianValue % (Math.PI * 2);

            // After the modulo the value lies in (-2π, 2π); adding or removing one full turn
            // brings it into about [-π, π].
            if (modRadianValue < -3.141592653589794) {
                modRadianValue = modRadianValue + (Math.PI * 2);
            }
            else if (modRadianValue > 3.141592653589794) {
                modRadianValue = modRadianValue - (Math.PI * 2);
            }

            else if (modRadianValue < -Math.PI) {
                modRadianValue = -Math.PI;
            }
            else if (modRadianValue > Math.PI) {
                modRadianValue = Math.PI;
            }
            angleValue.Radians = modRadianValue;
        }


        /// <summary>
        /// Takes a DDDMMSS formatted latitude or longitude string and converts
        /// it into a floating-point equivalent in radians.
        /// </summary>
        internal static double convertStrFormatToRadians(string @string) {
            // A null string returns 0 radians; a non-numeric string makes Int32.Parse throw.
            double radians = 0.0;

            if (@string != null) {
                int @int = Int32.Parse(@string);

                // Splits DDDMMSS by powers of 100, for example 0753015 gives 15 seconds, 30
                // minutes and 75 degrees.
                int seconds = @int - (@int / 100) * 100;
                @int = (@int - seconds) / 100;

                int minutes = @int - (@int / 100) * 100;

                int degrees = (@int - minutes) / 100;

                // Minutes and seconds are not range-checked here, so a minutes value above 59
                // still adds to the degrees.
                double dMinutes = (double)minutes + ((double)seconds / 60.0);
                double dDegrees = (double)degrees + (dMinutes / 60.0);

                radians = dDegrees * Math.PI / 180;

            }
            return radians;
        }


        #endregion
    }
}
