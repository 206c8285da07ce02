/*
 * Completes partial wrapper classes around engine objects. Most members are properties that read
 * and write named values on the object's native counterpart through NorraRia.Native, and
 * constructors fill those values through the same setters. List-valued data such as polygon points
 * is copied on the way in and out, so the native store never shares a caller's list. A few members
 * compute in managed code instead: great-circle range and bearing, a polygon's bounding extent,
 * and the mapping of native mesh-group lists to managed peers. ScreenImage and WorldImage load
 * pixel buffers by pinning the caller's array for the native call and throwing on a failed result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

// The missing halves of partial classes and the member forms their callers use.
namespace SolviZa
{
    public partial class GeoExtent
    {
        public GeoExtent()
        {
            // Both corners start as default points; the set flags stay unset until the two-corner
            // constructor marks them.
            lowerLeft = new LatLongPoint();
            upperRight = new LatLongPoint();
        }

        public GeoExtent(GeoPoint firstCorner, GeoPoint secondCorner) : this()
        {
            setCorners(firstCorner, secondCorner);
            // Both flags count as set only once setCorners has run.
            lowerLeftSet = upperRightSet = true;
        }

        /// <summary>An extent from the engine's south-west and north-east corners (radians).</summary>
        internal unsafe GeoExtent(NorraRia.GeoExtent* nativeExtent)
            : this(new LatLongPoint(new Angle(NorraRia.Native.Get<double>(nativeExtent, "South")), new Angle(NorraRia.Native.Get<double>(nativeExtent, "West"))),
                   new LatLongPoint(new Angle(NorraRia.Native.Get<double>(nativeExtent, "North")), new Angle(NorraRia.Native.Get<double>(nativeExtent, "East"))))
        {
        }
    }

    public partial class GeoPoint
    {
        private const double SphereRadius = 6378145.0;

        private static unsafe double getLatitude(NorraRia.GeoPoint* point) { return NorraRia.Native.Get<double>(point, "GeoPoint.Latitude"); }
        private static unsafe double getLongitude(NorraRia.GeoPoint* point) { return NorraRia.Native.Get<double>(point, "GeoPoint.Longitude"); }

        /// <summary>
        /// The great-circle range and initial bearing to a destination on the sphere that move
        /// uses (radius 6378145 m): the inverse of move, as a polar offset.
        /// </summary>
        public PolarPoint getRangeAndBearing(GeoPoint destination)
        {
            // The φ values are the two latitudes and Δλ is the longitude difference, all in
            // radians.
            double φ1 = Latitude.Radians, φ2 = destination.Latitude.Radians, Δλ = destination.Longitude.Radians - Longitude.Radians;
            // The haversine term: for two points on the equator one degree of longitude apart, h =
            // sin²(0.5°) ≈ 7.6e-5.
            double h = Math.Pow(Math.Sin((φ2 - φ1) / 2), 2) + Math.Cos(φ1) * Math.Cos(φ2) * Math.Pow(Math.Sin(Δλ / 2), 2);
            // Rounding can push sqrt(h) just above 1 for antipodal points, which would make Asin
            // return NaN, so it is clamped. In the example, 2 × 6378145 × asin(0.008727) gives
            // about 111.3 km.
            double range = 2 * SphereRadius * Math.Asin(Math.Min(1.0, Math.Sqrt(h)));
            // Atan2 gives a bearing in (−π, π] measured clockwise from north. In the example it is
            // atan2(positive, 0) = π/2, due east.
            double bearing = Math.Atan2(Math.Sin(Δλ) * Math.Cos(φ2), Math.Cos(φ1) * Math.Sin(φ2) - Math.Sin(φ1) * Math.Cos(φ2) * Math.Cos(Δλ));
            GC.KeepAlive(this);
            // Negative bearings are shifted by 2π, so the returned angle always lies in [0, 2π).
            return new PolarPoint(new Angle(bearing < 0 ? bearing + 2 * Math.PI : bearing), new Meter(range));
        }
    }

    public partial class GeoPolygon
    {
        public GeoPolygon()
        {
        }

        public GeoPolygon(List<GeoPoint> points)
        {
            setPoints(points);
        }

        public unsafe void setPoints(List<GeoPoint> points)
        {
            // Stores a copy, so later changes to the caller's list do not reach the polygon.
            NorraRia.Native.Set(getNativeObject(), "Points", new List<GeoPoint>(points));
        }

        public unsafe List<GeoPoint> getPoints()
        {
            // An empty list is passed for a polygon with no stored points. The result is a copy,
            // so editing it changes nothing until it goes back through setPoints.
            return new List<GeoPoint>(NorraRia.Native.Get(getNativeObject(), "Points", new List<GeoPoint>()));
        }

        public void append(GeoPoint point)
        {
            // Read, add, write back: the whole point list is copied twice for every appended
            // point.
            var points = getPoints();
            points.Add(point);
            setPoints(points);
        }

        /// <summary>The smallest extent holding every vertex.</summary>
        public GeoExtent Extent
        {
            get
            {
                var points = getPoints();
                // With no vertices the extent is the default one, whose corners are unset.
                if (points.Count == 0)
                    return new GeoExtent();
                // Latitude and longitude are minimised and maximised separately. Vertices at (10°,
                // 20°) and (−5°, 40°) give a lower-left of (−5°, 20°) and an upper-right of (10°,
                // 40°).
                return new GeoExtent(new LatLongPoint(new Angle(points.Min(p => p.Latitude.Radians)), new Angle(points.Min(p => p.Longitude.Radians))),
                    new LatLongPoint(new Angle(points.Max(p => p.Latitude.Radians)), new Angle(points.Max(p => p.Longitude.Radians))));
            }
        }

        public unsafe FillStyle Fill
        {
            get { return NorraRia.Native.Get<FillStyle>(getNativeObject(), "Area.Fill"); }
            set { NorraRia.Native.Set(getNativeObject(), "Area.Fill", value); }
        }

        public unsafe uint EdgeWidth
        {
            // 1 is passed as the default width for the read.
            get { return NorraRia.Native.Get(getNativeObject(), "Area.EdgeWidth", 1u); }
            set { NorraRia.Native.Set(getNativeObject(), "Area.EdgeWidth", value); }
        }
    }

    public partial class GeoGroup
    {
        /// <summary>The geographic anchor the group's world primitives are placed around.</summary>
        public unsafe GeoPoint Position
        {
            // A default LatLongPoint is passed as the default for the read.
            get { return NorraRia.Native.Get<GeoPoint>(getNativeObject(), "Group.Position", new LatLongPoint()); }
            set { NorraRia.Native.Set(getNativeObject(), "Group.Position", value); }
        }
    }

    public partial class GeoGroup3D
    {
        public unsafe GeoPoint3D Position
        {
            get { return NorraRia.Native.Get(getNativeObject(), "Group.Position", new GeoPoint3D()); }
            set { NorraRia.Native.Set(getNativeObject(), "Group.Position", value); }
        }
    }

    public partial class GeoPresentation
    {
        /// <summary>The geographic anchor of the presentation's world primitives.</summary>
        public unsafe GeoPoint Position
        {
            get { return NorraRia.Native.Get<GeoPoint>(getNativeObject(), "Presentation.Position", new LatLongPoint()); }
            set { NorraRia.Native.Set(getNativeObject(), "Presentation.Position", value); }
        }
    }

    public partial class Camera2D
    {
        /// <summary>The map's rotation on the screen.</summary>
        public unsafe Angle Orientation
        {
            get { return NorraRia.Native.Get(getNativeObject(), "Camera2D.Orientation", new Angle()); }
            set { NorraRia.Native.Set(getNativeObject(), "Camera2D.Orientation", value); }
        }
    }

    public partial class GeoidModel
    {
        protected GeoidModel()
        {
        }
    }

    public partial class S57FileInformation
    {
        protected S57FileInformation()
        {
            // Starts with an empty record list, so the list is never null.
            recordList = new List<S57MetaDataRecord>();
        }
    }

    public partial class TerrainSource
    {
        public TerrainSource(string path) : base(path)
        {
        }
    }

    public partial class WorldMarker
    {
        /// <summary>The world point the marker stands at.</summary>
        public unsafe WorldPoint Point
        {
            get { return NorraRia.Native.Get(getNativeObject(), "WorldMarker.Point", new WorldPoint()); }
            set { NorraRia.Native.Set(getNativeObject(), "WorldMarker.Point", value); }
        }
    }

    public partial class ScreenImage
    {
        /// <summary>Loads raw pixels (4 bytes each) given in a colour format.</summary>
        public unsafe void setByteArrayFromMemory(int width, int height, byte[] imageData, Color.ColorFormat format)
        {
            NorraRia.ImageStruct.Error error;
            // The array is pinned so the native call gets a stable pointer for its whole duration.
            fixed (byte* pixels = imageData)
                error = Module1.fwh(getNativeObject(), width, height, (sbyte*)pixels, (NorraRia.Color.ColorFormat)format);
            // Any result other than success is turned into an exception by
            // ImageException.ThrowImageError.
            if (error != NorraRia.ImageStruct.Error.SUCCESS)
                ImageException.ThrowImageError(error);
            // Keeps this wrapper reachable until after the native call, so it cannot be collected
            // while its native object is in use.
            GC.KeepAlive(this);
        }
    }

    public partial class ScreenImage
    {
        public ScreenImage()
        {
        }

        /// <summary>An image stretched over four corners around the anchor.</summary>
        public ScreenImage(ScreenPoint first, ScreenPoint second, ScreenPoint third, ScreenPoint fourth)
        {
            setCorners(first, second, third, fourth);
        }

        public unsafe void setCorners(ScreenPoint first, ScreenPoint second, ScreenPoint third, ScreenPoint fourth)
        {
            // The four corners are stored together as one array, in the order given.
            NorraRia.Native.Set(getNativeObject(), "ScreenImage.Corners", new[] { first, second, third, fourth });
        }

        /// <summary>The image's rotation on the screen.</summary>
        public unsafe Angle Orientation
        {
            get { return NorraRia.Native.Get(getNativeObject(), "ScreenImage.Orientation", new Angle()); }
            set { NorraRia.Native.Set(getNativeObject(), "ScreenImage.Orientation", value); }
        }
    }

    public partial class WorldArc
    {
        public WorldArc()
        {
        }

        /// <summary>An arc around a world centre from a start angle over a delta angle.</summary>
        public WorldArc(Angle startAngle, Angle deltaAngle, WorldDistance radius, WorldPoint center)
        {
            // Each assignment goes through a property setter, so the values are written straight
            // to the native object.
            StartAngle = startAngle;
            DeltaAngle = deltaAngle;
            Radius = radius;
            Center = center;
        }

        public unsafe Angle StartAngle
        {
            get { return NorraRia.Native.Get(getNativeObject(), "Arc.StartAngle", new Angle()); }
            set { NorraRia.Native.Set(getNativeObject(), "Arc.StartAngle", value); }
        }

        public unsafe Angle DeltaAngle
        {
            get { return NorraRia.Native.Get(getNativeObject(), "Arc.DeltaAngle", new Angle()); }
            set { NorraRia.Native.Set(getNativeObject(), "Arc.DeltaAngle", value); }
        }

        public unsafe WorldDistance Radius
        {
            get { return NorraRia.Native.Get(getNativeObject(), "Arc.Radius", new WorldDistance()); }
            set { NorraRia.Native.Set(getNativeObject(), "Arc.Radius", value); }
        }

        public unsafe WorldPoint Center
        {
            get { return NorraRia.Native.Get(getNativeObject(), "Arc.Center", new WorldPoint()); }
            set { NorraRia.Native.Set(getNativeObject(), "Arc.Center", value); }
        }

        public unsafe LineStyle Style
        {
            get { return NorraRia.Native.Get<LineStyle>(getNativeObject(), "Line.Style"); }
            set { NorraRia.Native.Set(getNativeObject(), "Line.Style", value); }
        }

        public unsafe uint LineWidth
        {
            get { return NorraRia.Native.Get(getNativeObject(), "Line.Width", 1u); }
            set { NorraRia.Native.Set(getNativeObject(), "Line.Width", value); }
        }
    }

    public partial class WorldImage
    {
        public unsafe void setByteArrayFromMemory(int width, int height, byte[] imageData, Color.ColorFormat format)
        {
            NorraRia.ImageStruct.Error error;
            fixed (byte* pixels = imageData)
                error = WorldImage_BitmapFromMemory(getNativeObject(), width, height, (sbyte*)pixels, (NorraRia.Color.ColorFormat)format);
            if (error != NorraRia.ImageStruct.Error.OK)
                ImageException.ThrowImageError(error);
            GC.KeepAlive(this);
        }
    }

    /// <summary>A symbol drawn by the engine's own basic shapes.</summary>
    public class BasicSymbol : Symbol
    {
        public BasicSymbol() : base(SymbolType.SymbolGraphic)
        {
        }
    }

    /// <summary>The managed halves of the engine's mesh-group lists.</summary>
    internal static class MeshGroupLists
    {
        /// <summary>
        /// A C# extension block: the static members below are called as Module1.dho and
        /// Module1.djf.
        /// </summary>
        extension(Module1)
        {
            /// <summary>The mesh groups of a native mesh-group list, through their managed peers.</summary>
            internal static unsafe List<MeshGroup> dho(void* nativeList)
            {
                var groups = new List<MeshGroup>();
                // Each entry is a native object pointer whose managed peer is looked up through
                // IVCCLIFactory.
                foreach (nint p in NorraRia.Native.List(nativeList))
                {
                    // Entries without a MeshGroup peer are skipped, so the result can be shorter
                    // than the native list; the list order is kept.
                    if (IVCCLIFactory.GetCLIObject((NorraRia.Object*)p) is MeshGroup group)
                        groups.Add(group);
                }
                return groups;
            }

            internal static unsafe List<MeshGroup> djf(void* nativeList)
            {
                // Gives the same result as dho for the same list.
                return Module1.dho(nativeList);
            }
        }
    }
}

namespace SolviZa
{
    public partial class MapLayer
    {
        public MapLayer()
        {
        }

        /// <summary>A layer that shows the data of a map source: one map over that source.</summary>
        public MapLayer(MapSource source)
        {
            // One VectorMap over the source, added as the layer's only content.
            add(new VectorMap { Source = source });
        }
    }
}
