using System;

namespace SolviZa {
    /// <summary>
    /// A geographic point seen in the Universal Transverse Mercator grid; UTMZone names its grid
    /// zone as the zone number and the latitude band letter, for example "33U".
    /// </summary>
    public class UTMPoint : GeoPoint {
        private const string kLatitudeBands = "CDEFGHJKLMNPQRSTUVWX";

        public UTMPoint(GeoPoint source) {
            _latitude = source.Latitude;
            _longitude = source.Longitude;
        }

        /// <summary>
        /// Zones are 6 degrees of longitude wide from 180W; south-west Norway (32V) and Svalbard
        /// (31X to 37X) keep the grid's irregular zones. Bands are 8 degrees of latitude from 80S,
        /// the last one (X) reaching 84N.
        /// </summary>
        public string UTMZone {
            get {
                double lat = Latitude.Degrees;
                double lon = Longitude.Degrees;
                int zone = (int)Math.Floor((lon + 180.0) / 6.0) % 60 + 1;

                if (lat >= 56.0 && lat < 64.0 && lon >= 3.0 && lon < 12.0)
                    zone = 32;
                if (lat >= 72.0 && lat < 84.0 && lon >= 0.0 && lon < 42.0)
                    zone = lon < 9.0 ? 31 : lon < 21.0 ? 33 : lon < 33.0 ? 35 : 37;

                int band = (int)Math.Floor((lat + 80.0) / 8.0);
                band = Math.Max(0, Math.Min(kLatitudeBands.Length - 1, band));
                return $"{zone}{kLatitudeBands[band]}";
            }
        }
    }
}
