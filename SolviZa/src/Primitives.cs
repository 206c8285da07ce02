/*
 * Wraps the map's drawable primitives as classes with no fields of their own. These are geographic
 * lines and markers, screen lines, areas, circles and text, world text, lines and circles, and a
 * draped image. Every property reads or writes a named key on the engine object from
 * getNativeObject, through NorraRia.Native.Get and Set. Subclasses add keys to those of their
 * base, so a ScreenCircle carries both the Area and the Circle keys. Point lists are copied both
 * ways, so a list only changes through its setPoints. The screen classes also compute an Extent
 * from the stored values, and ScreenPolyline reuses ScreenArea.bounds for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolviZa
{
    /// <summary>A line on the earth; its style and width are kept by the engine.</summary>
    public class GeoLine : GeoPrimitive
    {
        /// <summary>
        /// The "Line.Style" and "Line.Width" key names are shared with ScreenLine and
        /// WorldPolyline, so all three address the same engine fields by name.
        /// </summary>
        public unsafe LineStyle Style
        {
            get { return NorraRia.Native.Get<LineStyle>(getNativeObject(), "Line.Style"); }
            set { NorraRia.Native.Set(getNativeObject(), "Line.Style", value); }
        }

        public unsafe uint LineWidth
        {
            // The 1u literal is passed along with the key and also fixes the inferred type
            // argument of Get as uint.
            get { return NorraRia.Native.Get(getNativeObject(), "Line.Width", 1u); }
            set { NorraRia.Native.Set(getNativeObject(), "Line.Width", value); }
        }
    }

    /// <summary>A line through a list of geographic points.</summary>
    public class GeoPolyline : GeoLine
    {
        /// <summary>
        /// The stored value is a new list built from the argument, so later changes the caller
        /// makes to its own list object do not change what was passed here.
        /// </summary>
        public unsafe void setPoints(List<GeoPoint> points)
        {
            NorraRia.Native.Set(getNativeObject(), "Points", new List<GeoPoint>(points));
        }

        /// <summary>
        /// Returns a fresh copy, so adding to or removing from the result changes nothing until it
        /// is handed back through setPoints.
        /// </summary>
        public unsafe List<GeoPoint> getPoints()
        {
            return new List<GeoPoint>(NorraRia.Native.Get(getNativeObject(), "Points", new List<GeoPoint>()));
        }

        /// <summary>
        /// Read, add and write back: each call copies the whole list twice. Appending n points one
        /// at a time therefore copies on the order of n squared elements, while one setPoints call
        /// with a prepared list copies n.
        /// </summary>
        public void append(GeoPoint point)
        {
            var points = getPoints();
            points.Add(point);
            setPoints(points);
        }
    }

    /// <summary>A symbol drawn at a geographic point.</summary>
    public class GeoMarker : GeoPrimitive
    {
        public GeoMarker() { }
        public GeoMarker(GeoPoint point) { Point = point; }
        /// <summary>
        /// Casts the LatLongPoint to GeoPoint and then runs the GeoPoint constructor, which stores
        /// it as the only point.
        /// </summary>
        public GeoMarker(LatLongPoint point) : this((GeoPoint)point) { }

        public unsafe GeoPoint Point
        {
            // A marker keeps its position as the first entry of the same "Points" list a polyline
            // uses. With no points stored this yields the default of GeoPoint.
            get { return getPoints().FirstOrDefault(); }
            // Replaces the whole list, so any extra points set through setPoints are dropped.
            set { setPoints(new List<GeoPoint> { value }); }
        }

        /// <summary>
        /// Same "Points" key and copying rules as GeoPolyline.setPoints; Point reads and writes
        /// through this pair.
        /// </summary>
        public unsafe void setPoints(List<GeoPoint> points)
        {
            NorraRia.Native.Set(getNativeObject(), "Points", new List<GeoPoint>(points));
        }

        public unsafe List<GeoPoint> getPoints()
        {
            return new List<GeoPoint>(NorraRia.Native.Get(getNativeObject(), "Points", new List<GeoPoint>()));
        }

        public unsafe uint SymbolSize
        {
            // No fallback value is passed here, unlike LineWidth, so the explicit type argument
            // uint is needed.
            get { return NorraRia.Native.Get<uint>(getNativeObject(), "Marker.SymbolSize"); }
            set { NorraRia.Native.Set(getNativeObject(), "Marker.SymbolSize", value); }
        }

        public unsafe Symbol MarkerSymbol
        {
            get { return NorraRia.Native.Get<Symbol>(getNativeObject(), "Marker.Symbol"); }
            set { NorraRia.Native.Set(getNativeObject(), "Marker.Symbol", value); }
        }
    }

    /// <summary>A line on the screen.</summary>
    public class ScreenLine : ScreenPrimitive
    {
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

        public override ScreenExtent Extent
        {
            // A plain screen line has no points of its own, so its extent is always an empty
            // ScreenExtent. ScreenPolyline replaces this with the bounds of its points.
            get { return new ScreenExtent(); }
        }
    }

    /// <summary>A line through a list of screen points; its extent bounds the points.</summary>
    public class ScreenPolyline : ScreenLine
    {
        /// <summary>
        /// Same copy-in rule as the geographic polyline: the engine gets a new list, not the
        /// caller's.
        /// </summary>
        public unsafe void setPoints(List<ScreenPoint> points)
        {
            NorraRia.Native.Set(getNativeObject(), "Points", new List<ScreenPoint>(points));
        }

        public unsafe List<ScreenPoint> getPoints()
        {
            return new List<ScreenPoint>(NorraRia.Native.Get(getNativeObject(), "Points", new List<ScreenPoint>()));
        }

        /// <summary>
        /// Costs two full list copies per call, as in GeoPolyline.append.
        /// </summary>
        public void append(ScreenPoint point)
        {
            var points = getPoints();
            points.Add(point);
            setPoints(points);
        }

        public override ScreenExtent Extent
        {
            // Reads the points once and hands the copy to ScreenArea.bounds, so an empty polyline
            // gets an empty extent.
            get { return ScreenArea.bounds(getPoints()); }
        }
    }

    /// <summary>A filled, edged area on the screen between two corners.</summary>
    public class ScreenArea : ScreenPrimitive
    {
        /// <summary>
        /// FirstCorner and SecondCorner are passed to ScreenExtent in this order and are not
        /// reordered here.
        /// </summary>
        public unsafe ScreenPoint FirstCorner
        {
            get { return NorraRia.Native.Get(getNativeObject(), "Area.FirstCorner", new ScreenPoint()); }
            set { NorraRia.Native.Set(getNativeObject(), "Area.FirstCorner", value); }
        }

        public unsafe ScreenPoint SecondCorner
        {
            get { return NorraRia.Native.Get(getNativeObject(), "Area.SecondCorner", new ScreenPoint()); }
            set { NorraRia.Native.Set(getNativeObject(), "Area.SecondCorner", value); }
        }

        public unsafe Color FillColor
        {
            get { return NorraRia.Native.Get<Color>(getNativeObject(), "Area.FillColor"); }
            set { NorraRia.Native.Set(getNativeObject(), "Area.FillColor", value); }
        }

        public unsafe FillStyle Fill
        {
            get { return NorraRia.Native.Get<FillStyle>(getNativeObject(), "Area.Fill"); }
            set { NorraRia.Native.Set(getNativeObject(), "Area.Fill", value); }
        }

        public unsafe LineStyle EdgeStyle
        {
            get { return NorraRia.Native.Get<LineStyle>(getNativeObject(), "Area.EdgeStyle"); }
            set { NorraRia.Native.Set(getNativeObject(), "Area.EdgeStyle", value); }
        }

        public unsafe uint EdgeWidth
        {
            get { return NorraRia.Native.Get(getNativeObject(), "Area.EdgeWidth", 1u); }
            set { NorraRia.Native.Set(getNativeObject(), "Area.EdgeWidth", value); }
        }

        public override ScreenExtent Extent
        {
            // The extent is exactly the two stored corners. EdgeWidth is not added, so a wide edge
            // can reach past it.
            get { return new ScreenExtent(FirstCorner, SecondCorner); }
        }

        /// <summary>
        /// Builds the box from the separate minimum and maximum of X and of Y. For (3,7) and (10,2)
        /// this gives (3,2) to (10,7), whose corners need not be among the input points.
        /// ScreenPolyline uses it for its extent.
        /// </summary>
        internal static ScreenExtent bounds(List<ScreenPoint> points)
        {
            // An empty list has no minimum, and Min would throw on it, so this early return
            // supplies an empty extent instead.
            if (points.Count == 0)
                return new ScreenExtent();
            return new ScreenExtent(new ScreenPoint(points.Min(p => p.X.PixelValue), points.Min(p => p.Y.PixelValue)),
                new ScreenPoint(points.Max(p => p.X.PixelValue), points.Max(p => p.Y.PixelValue)));
        }
    }

    /// <summary>A circle on the screen around a centre.</summary>
    public class ScreenCircle : ScreenArea
    {
        /// <summary>
        /// Stored under "Circle.Center" and "Circle.Radius"; the inherited FirstCorner and
        /// SecondCorner keys are not used by this class's Extent.
        /// </summary>
        public unsafe ScreenPoint Center
        {
            get { return NorraRia.Native.Get(getNativeObject(), "Circle.Center", new ScreenPoint()); }
            set { NorraRia.Native.Set(getNativeObject(), "Circle.Center", value); }
        }

        public unsafe ScreenDistance Radius
        {
            get { return NorraRia.Native.Get(getNativeObject(), "Circle.Radius", new ScreenDistance()); }
            set { NorraRia.Native.Set(getNativeObject(), "Circle.Radius", value); }
        }

        public override ScreenExtent Extent
        {
            get
            {
                // Builds the square around the centre. For centre (100,50) and radius 20 the
                // extent runs from (80,30) to (120,70).
                int r = Radius.PixelValue;
                return new ScreenExtent(new ScreenPoint(Center.X.PixelValue - r, Center.Y.PixelValue - r), new ScreenPoint(Center.X.PixelValue + r, Center.Y.PixelValue + r));
            }
        }
    }

    /// <summary>Text drawn at a screen position.</summary>
    public class ScreenString : ScreenPrimitive
    {
        /// <summary>
        /// The extra names are aliases with the same numeric value, so a value set through
        /// HALIGN_MID or kCenter compares equal to ALIGN_CENTER in Extent.
        /// </summary>
        public enum HorizontalAlignment
        {
            ALIGN_LEFT,
            ALIGN_CENTER,
            ALIGN_RIGHT,
            HALIGN_MID = ALIGN_CENTER,
            kCenter = ALIGN_CENTER
        }

        /// <summary>
        /// alignTop equals ALIGN_TOP and the two MID/kMiddle names equal ALIGN_MIDDLE, so Extent
        /// treats them the same.
        /// </summary>
        public enum VerticalAlignment
        {
            ALIGN_TOP,
            ALIGN_MIDDLE,
            ALIGN_BOTTOM,
            VALIGN_MID = ALIGN_MIDDLE,
            kMiddle = ALIGN_MIDDLE,
            alignTop = ALIGN_TOP
        }

        public ScreenString() { }
        /// <summary>
        /// Text is written to the engine at once; the other keys keep whatever the engine returns
        /// for them.
        /// </summary>
        public ScreenString(string text) { Text = text; }

        public unsafe string Text
        {
            get { return NorraRia.Native.Get<string>(getNativeObject(), "String.Text"); }
            set { NorraRia.Native.Set(getNativeObject(), "String.Text", value); }
        }

        public unsafe ScreenPoint Position
        {
            get { return NorraRia.Native.Get(getNativeObject(), "String.Position", new ScreenPoint()); }
            set { NorraRia.Native.Set(getNativeObject(), "String.Position", value); }
        }

        public unsafe FontStyle Font
        {
            get { return NorraRia.Native.Get<FontStyle>(getNativeObject(), "String.Font"); }
            set { NorraRia.Native.Set(getNativeObject(), "String.Font", value); }
        }

        public unsafe uint FontSize
        {
            // When read through this getter, a string has size 12 unless set otherwise. Extent
            // uses this value for both height and width.
            get { return NorraRia.Native.Get(getNativeObject(), "String.FontSize", 12u); }
            set { NorraRia.Native.Set(getNativeObject(), "String.FontSize", value); }
        }

        public unsafe HorizontalAlignment HAlignment
        {
            get { return NorraRia.Native.Get<HorizontalAlignment>(getNativeObject(), "String.HAlignment"); }
            set { NorraRia.Native.Set(getNativeObject(), "String.HAlignment", value); }
        }

        /// <summary>The width in pixels of the outline drawn around the text.</summary>
        public unsafe uint PrimitiveOutlineSize
        {
            // No fallback value is passed, so the type argument is given explicitly.
            get { return NorraRia.Native.Get<uint>(getNativeObject(), "String.OutlineSize"); }
            set { NorraRia.Native.Set(getNativeObject(), "String.OutlineSize", value); }
        }

        public unsafe VerticalAlignment VAlignment
        {
            get { return NorraRia.Native.Get<VerticalAlignment>(getNativeObject(), "String.VAlignment"); }
            set { NorraRia.Native.Set(getNativeObject(), "String.VAlignment", value); }
        }

        /// <summary>The box the text takes: about 0.6 of the font size wide per character, one size high.</summary>
        public override ScreenExtent Extent
        {
            get
            {
                // Width comes from a length estimate, not measured glyphs, and a null Text counts
                // as zero characters. "Hello" at size 12 gives round(5 × 12 × 0.6) = 36 wide and
                // 12 high. Math.Round rounds halves to even by default.
                int width = (int)Math.Round((Text?.Length ?? 0) * FontSize * 0.6), height = (int)FontSize;
                // Position marks the left edge, the centre or, for any other value, the right
                // edge. With the 36-wide text centred at x = 100, left is 100 − 18 = 82.
                int left = Position.X.PixelValue - (HAlignment == HorizontalAlignment.ALIGN_LEFT ? 0 : HAlignment == HorizontalAlignment.ALIGN_CENTER ? width / 2 : width);
                // Same rule vertically: the top, the middle or, for any other value, the bottom.
                // The 12-high text aligned to the bottom at y = 50 starts at top = 38.
                int top = Position.Y.PixelValue - (VAlignment == VerticalAlignment.ALIGN_TOP ? 0 : VAlignment == VerticalAlignment.ALIGN_MIDDLE ? height / 2 : height);
                return new ScreenExtent(new ScreenPoint(left, top), new ScreenPoint(left + width, top + height));
            }
        }
    }

    /// <summary>Text drawn at a world position, scaled with the map.</summary>
    public class WorldString : WorldPrimitive
    {
        /// <summary>
        /// These enums are separate types from ScreenString's, with their own names, so values do
        /// not carry across between the two classes without a cast.
        /// </summary>
        public enum HorizontalAlignment
        {
            eHorizontalAlignmentLeft,
            eHorizontalAlignmentCenter,
            eHorizontalAlignmentRight,
            HALIGN_MID = eHorizontalAlignmentCenter
        }

        public enum VerticalAlignment
        {
            eVerticalAlignmentTop,
            eVerticalAlignmentCenter,
            eVerticalAlignmentBottom,
            VALIGN_MID = eVerticalAlignmentCenter
        }

        public WorldString() { }
        public WorldString(string text) { Text = text; }

        public unsafe string Text
        {
            get { return NorraRia.Native.Get<string>(getNativeObject(), "String.Text"); }
            set { NorraRia.Native.Set(getNativeObject(), "String.Text", value); }
        }

        public unsafe WorldPoint Position
        {
            get { return NorraRia.Native.Get(getNativeObject(), "String.Position", new WorldPoint()); }
            set { NorraRia.Native.Set(getNativeObject(), "String.Position", value); }
        }

        public unsafe uint Length
        {
            get { return NorraRia.Native.Get<uint>(getNativeObject(), "String.Length"); }
            set { NorraRia.Native.Set(getNativeObject(), "String.Length", value); }
        }

        public unsafe FontStyle Font
        {
            get { return NorraRia.Native.Get<FontStyle>(getNativeObject(), "String.Font"); }
            set { NorraRia.Native.Set(getNativeObject(), "String.Font", value); }
        }

        /// <summary>
        /// Uses the same 12u fallback and "String.FontSize" key as ScreenString.
        /// </summary>
        public unsafe uint FontSize
        {
            get { return NorraRia.Native.Get(getNativeObject(), "String.FontSize", 12u); }
            set { NorraRia.Native.Set(getNativeObject(), "String.FontSize", value); }
        }

        public unsafe HorizontalAlignment HAlignment
        {
            get { return NorraRia.Native.Get<HorizontalAlignment>(getNativeObject(), "String.HAlignment"); }
            set { NorraRia.Native.Set(getNativeObject(), "String.HAlignment", value); }
        }

        public unsafe VerticalAlignment VAlignment
        {
            get { return NorraRia.Native.Get<VerticalAlignment>(getNativeObject(), "String.VAlignment"); }
            set { NorraRia.Native.Set(getNativeObject(), "String.VAlignment", value); }
        }
    }

    /// <summary>A line through world points.</summary>
    public class WorldPolyline : WorldPrimitive
    {
        /// <summary>
        /// This line class holds its points directly and has no append helper or Extent.
        /// </summary>
        public unsafe void setPoints(List<WorldPoint> points)
        {
            NorraRia.Native.Set(getNativeObject(), "Points", new List<WorldPoint>(points));
        }

        public unsafe List<WorldPoint> getPoints()
        {
            return new List<WorldPoint>(NorraRia.Native.Get(getNativeObject(), "Points", new List<WorldPoint>()));
        }

        public unsafe uint LineWidth
        {
            get { return NorraRia.Native.Get(getNativeObject(), "Line.Width", 1u); }
            set { NorraRia.Native.Set(getNativeObject(), "Line.Width", value); }
        }

        public unsafe LineStyle Style
        {
            get { return NorraRia.Native.Get<LineStyle>(getNativeObject(), "Line.Style"); }
            set { NorraRia.Native.Set(getNativeObject(), "Line.Style", value); }
        }
    }

    /// <summary>A circle in world distances around a world centre.</summary>
    public class WorldCircle : WorldPrimitive
    {
        /// <summary>
        /// Uses the same "Circle.*" and "Area.*" key names as ScreenCircle and ScreenArea, but in
        /// world units, without inheriting from them.
        /// </summary>
        public unsafe WorldPoint Center
        {
            get { return NorraRia.Native.Get(getNativeObject(), "Circle.Center", new WorldPoint()); }
            set { NorraRia.Native.Set(getNativeObject(), "Circle.Center", value); }
        }

        public unsafe WorldDistance Radius
        {
            get { return NorraRia.Native.Get(getNativeObject(), "Circle.Radius", new WorldDistance()); }
            set { NorraRia.Native.Set(getNativeObject(), "Circle.Radius", value); }
        }

        public unsafe Color FillColor
        {
            get { return NorraRia.Native.Get<Color>(getNativeObject(), "Area.FillColor"); }
            set { NorraRia.Native.Set(getNativeObject(), "Area.FillColor", value); }
        }

        public unsafe FillStyle Fill
        {
            get { return NorraRia.Native.Get<FillStyle>(getNativeObject(), "Area.Fill"); }
            set { NorraRia.Native.Set(getNativeObject(), "Area.Fill", value); }
        }

        public unsafe LineStyle EdgeStyle
        {
            get { return NorraRia.Native.Get<LineStyle>(getNativeObject(), "Area.EdgeStyle"); }
            set { NorraRia.Native.Set(getNativeObject(), "Area.EdgeStyle", value); }
        }

        public unsafe uint EdgeWidth
        {
            get { return NorraRia.Native.Get(getNativeObject(), "Area.EdgeWidth", 1u); }
            set { NorraRia.Native.Set(getNativeObject(), "Area.EdgeWidth", value); }
        }
    }

    /// <summary>A pie slice of a world circle from StartAngle over DeltaAngle.</summary>
    public class WorldSectorArc : WorldCircle
    {
        /// <summary>
        /// A sector adds two angle keys; centre, radius, fill and edge come from WorldCircle.
        /// </summary>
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
    }
}

namespace SolviZa
{
    /// <summary>A picture draped on the earth between four geographic corners.</summary>
    public class GeoImage : GeoPrimitive
    {
        /// <summary>
        /// The four corners are stored together as one array in the order upper left, upper right,
        /// lower right, lower left.
        /// </summary>
        public unsafe GeoImage(GeoPoint upperLeft, GeoPoint upperRight, GeoPoint lowerRight, GeoPoint lowerLeft)
        {
            NorraRia.Native.Set(getNativeObject(), "GeoImage.Corners", new[] { upperLeft, upperRight, lowerRight, lowerLeft });
        }

        /// <summary>Takes the bitmap's pixels as 32-bit ARGB rows.</summary>
        public unsafe System.Drawing.Bitmap BitmapFromMemory
        {
            // The property is write-only; pixels and size are stored on the engine and cannot be
            // read back through it.
            set
            {
                var rect = new System.Drawing.Rectangle(0, 0, value.Width, value.Height);
                // Asking LockBits for Format32bppArgb has GDI+ hand back four bytes per pixel even
                // if the bitmap is held in another format.
                var data = value.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                try
                {
                    // The buffer is sized by the row stride times the row count. Math.Abs keeps
                    // the size positive where GDI+ reports a negative stride. A 3 × 2 bitmap at
                    // four bytes per pixel needs 12 × 2 = 24 bytes.
                    var pixels = new byte[Math.Abs(data.Stride) * value.Height];
                    System.Runtime.InteropServices.Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
                    NorraRia.Native.Set(getNativeObject(), "GeoImage.Pixels", pixels);
                    // The size is stored as a separate (width, height) tuple, since the flat byte
                    // array alone does not tell the row length.
                    NorraRia.Native.Set(getNativeObject(), "GeoImage.Size", (value.Width, value.Height));
                }
                finally
                {
                    // Unlocking in finally releases the bitmap even when the copy or a Set call
                    // throws; a bitmap left locked cannot be locked again.
                    value.UnlockBits(data);
                }
            }
        }

        public unsafe void unloadImage()
        {
            // The type argument is written out because a null literal gives the compiler no type
            // to infer. Only the pixels are cleared; the stored size stays as it was.
            NorraRia.Native.Set<byte[]>(getNativeObject(), "GeoImage.Pixels", null);
        }
    }
}
