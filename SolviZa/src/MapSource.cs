/*
 * Builds map sources from files on disk and reads shapefiles into data records at construction
 * time. The constructor picks the data type from the file's existence and extension. For
 * shapefiles, readShapefile walks every feature, turns its geometry into primitives through
 * toPrimitives and its attributes into fields, and grows one envelope into the source's single
 * extent. queryDataRecords then hands out copies of the stored record list. The enums tie the
 * managed data types to the eDataType numbering.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NetTopologySuite.Geometries;

namespace SolviZa
{
    /// <summary>The kinds of map data, numbered as eDataType.</summary>
    public enum eDataType
    {
        _eUndefinedData,
        _eVectorData,
        _eImageData,
        _eDTMData,
        _eDSMData,
        _eSurfaceData
    }

    /// <summary>Options of a data-record query; the default takes every record.</summary>
    public class ExtractionParams
    {
    }

    /// <summary>What a map source holds: its title, kind of data and extents.</summary>
    public class MapSourceInfo : IDisposable
    {
        public enum MapDataType
        {
            MapDataType_Undefined = eDataType._eUndefinedData,
            Vector = eDataType._eVectorData,
            Image = eDataType._eImageData,
            DTM = eDataType._eDTMData,
            DSM = eDataType._eDSMData,
            Surface = eDataType._eSurfaceData,
            /// <summary>
            /// Has no eDataType counterpart; it follows Surface (5) and so takes the value 6.
            /// </summary>
            Unknown
        }

        public string Title { get; internal set; }
        public MapDataType DataType { get; internal set; }
        /// <summary>
        /// Filled only by readShapefile, with at most one extent; every other source leaves it
        /// empty.
        /// </summary>
        public List<GeoExtent> Extents { get; } = new List<GeoExtent>();

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A source of map data on disk. A shapefile is read when the source is made: each feature
    /// becomes a data record with its geometry as primitives (lines, polygons, markers) and its
    /// attribute table row as fields.
    /// </summary>
    public class MapSource : BaseObject
    {
        private readonly List<MapDataRecord> _records = new List<MapDataRecord>();

        protected MapSource()
        {
            SourceInformation = new MapSourceInfo();
        }

        public MapSource(string path) : this()
        {
            Path = path;
            SourceInformation.Title = System.IO.Path.GetFileNameWithoutExtension(path);
            // Lower-cased so ".SHP" and ".shp" are treated alike.
            string extension = System.IO.Path.GetExtension(path).ToLowerInvariant();
            // A missing file leaves the type Undefined and the source without records.
            if (!File.Exists(path))
            {
                SourceInformation.DataType = MapSourceInfo.MapDataType.MapDataType_Undefined;
            }
            else if (extension == ".shp" || extension == ".shx" || extension == ".dbf")
            {
                // Any of the three shapefile parts is accepted, and the reader is always pointed
                // at the .shp file beside it. Only the given path is checked for existence.
                readShapefile(System.IO.Path.ChangeExtension(path, ".shp"));
            }
            else if (extension == ".tif" || extension == ".tiff" || extension == ".jpg" || extension == ".png")
            {
                // Image files only get their type set; no records are read for them.
                SourceInformation.DataType = MapSourceInfo.MapDataType.Image;
            }
            else
            {
                SourceInformation.DataType = MapSourceInfo.MapDataType.Unknown;
            }
        }

        public string Path { get; }

        public MapSourceInfo SourceInformation { get; }

        public List<MapDataRecord> queryDataRecords()
        {
            return queryDataRecords(new ExtractionParams());
        }

        public List<MapDataRecord> queryDataRecords(ExtractionParams extractionParams)
        {
            // A new list on each call, so callers cannot add or remove stored records, though the
            // records themselves are shared.
            return new List<MapDataRecord>(_records);
        }

        private void readShapefile(string shpPath)
        {
            SourceInformation.DataType = MapSourceInfo.MapDataType.Vector;
            var features = NetTopologySuite.IO.Esri.Shapefile.ReadAllFeatures(shpPath);
            // A new envelope stays null until it first includes a geometry.
            var envelope = new Envelope();
            int id = 0;
            foreach (var feature in features)
            {
                var record = new MapDataRecord();
                // IDs run from 0 in the order the features are read.
                record.setID(id++);
                foreach (var primitive in toPrimitives(feature.Geometry))
                    record.addPrimitive(primitive);
                if (feature.Attributes != null)
                {
                    // One field per attribute name, holding that attribute's value.
                    foreach (string name in feature.Attributes.GetNames())
                        record.addAttribute(Field.create(name, feature.Attributes[name]));
                }
                if (feature.Geometry != null)
                    envelope.ExpandToInclude(feature.Geometry.EnvelopeInternal);
                _records.Add(record);
            }
            // Features without geometry add nothing to the envelope, so a file with no geometry
            // adds no extent. Envelope Y is latitude and X is longitude, giving a lower-left of
            // (MinY, MinX) and an upper-right of (MaxY, MaxX).
            if (!envelope.IsNull)
                SourceInformation.Extents.Add(new GeoExtent(toGeoPoint(envelope.MinY, envelope.MinX), toGeoPoint(envelope.MaxY, envelope.MaxX)));
        }

        private static LatLongPoint toGeoPoint(double latitude, double longitude)
        {
            // Takes latitude first, so callers pass Y before X.
            return new LatLongPoint(new DegreeAngle(latitude), new DegreeAngle(longitude));
        }

        private static List<GeoPoint> toGeoPoints(IEnumerable<Coordinate> coordinates)
        {
            return coordinates.Select(c => (GeoPoint)toGeoPoint(c.Y, c.X)).ToList();
        }

        /// <summary>Shapefile coordinates are taken as longitude (X) and latitude (Y) in degrees.</summary>
        private static IEnumerable<Primitive> toPrimitives(Geometry geometry)
        {
            switch (geometry)
            {
                case null:
                    yield break;
                // Points become markers and line strings become polylines; rings are line strings,
                // so they become polylines too.
                case Point point:
                    yield return new GeoMarker(toGeoPoint(point.Y, point.X));
                    break;
                case LineString line:
                    var polyline = new GeoPolyline();
                    polyline.setPoints(toGeoPoints(line.Coordinates));
                    yield return polyline;
                    break;
                case Polygon polygon:
                    // A polygon yields one GeoPolygon from its exterior ring; its interior rings
                    // yield nothing.
                    yield return new GeoPolygon(toGeoPoints(polygon.ExteriorRing.Coordinates));
                    break;
                // Multi-geometries derive from GeometryCollection, so each part is converted
                // recursively and flattened into one sequence. Geometry types that match no case
                // yield nothing.
                case GeometryCollection collection:
                    foreach (var part in collection.Geometries)
                        foreach (var primitive in toPrimitives(part))
                            yield return primitive;
                    break;
            }
        }

        public unsafe new NorraRia.MapSource* getNativeObject()
        {
            return (NorraRia.MapSource*)base.getNativeObject();
        }
    }

    /// <summary>A tiled raster or chart map source.</summary>
    public class TiledMapSource : MapSource
    {
        public enum MapType
        {
            ADRGMap,
            CADRGMap,
            CIBMap,
            RPFMap,
            NetCDFMap,
            AMLMap,
            S57Map
        }

        protected TiledMapSource()
        {
        }

        public virtual MapType TypeOfMap
        {
            // Every tiled source reports RPFMap unless a subclass overrides this.
            get { return MapType.RPFMap; }
        }

        public string MapName
        {
            get { return SourceInformation.Title; }
        }

        public unsafe new NorraRia.TiledMapSource* getNativeObject()
        {
            return (NorraRia.TiledMapSource*)base.getNativeObject();
        }
    }
}
