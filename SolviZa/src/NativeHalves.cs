/*
 * Implements the private native entry points of several wrapper classes as reads and writes of
 * named values on the native object passed as a0, through NorraRia.Native. Each Set entry writes
 * under the key its Get entry reads, so a value set through one is what the other returns.
 * Pointer-valued members go through Ptr and SetPtr instead of Get and Set.
 * WorldImage_BitmapFromMemory is the one entry with logic of its own: it checks its arguments and
 * copies the pixel buffer into the native object.
 */
using System;

// The halves of the partial wrappers that hold their native entry points. Each entry point hands
// its value to the native object (setters) or reads it back (getters).
namespace SolviZa
{
    public partial class GeoLine3D
    {
        /// <summary>
        /// The line style is held as a pointer, read through Ptr and written through SetPtr under
        /// one key.
        /// </summary>
        private static unsafe NorraRia.LineStyle* GeoLine3D_GetLineStyle(void* a0) { return NorraRia.Native.Ptr<NorraRia.LineStyle>(a0, "GeoLine3D.Style"); }
        private static unsafe uint GeoLine3D_GetLineWidth(void* a0) { return NorraRia.Native.Get<uint>(a0, "GeoLine3D.LineWidth"); }
        private static unsafe void GeoLine3D_SetLineStyle(void* a0, void* a1) { NorraRia.Native.SetPtr(a0, "GeoLine3D.Style", a1); }
        private static unsafe void GeoLine3D_SetLineWidth(void* a0, uint a1) { NorraRia.Native.Set(a0, "GeoLine3D.LineWidth", a1); }
    }

    public partial class GeoMarker3D
    {
        private static unsafe NorraRia.Symbol* GeoMarker3D_GetSymbol(void* a0) { return NorraRia.Native.Ptr<NorraRia.Symbol>(a0, "GeoMarker3D.MarkerSymbol"); }
        private static unsafe uint GeoMarker3D_GetSymbolSize(void* a0) { return NorraRia.Native.Get<uint>(a0, "GeoMarker3D.SymbolSize"); }
        private static unsafe bool GeoMarker3D_IsTerrainRelative(void* a0) { return NorraRia.Native.Get<bool>(a0, "GeoMarker3D.TerrainRelative"); }
        private static unsafe void GeoMarker3D_SetSymbol(void* a0, void* a1) { NorraRia.Native.SetPtr(a0, "GeoMarker3D.MarkerSymbol", a1); }
        private static unsafe void GeoMarker3D_SetSymbolSize(void* a0, uint a1) { NorraRia.Native.Set(a0, "GeoMarker3D.SymbolSize", a1); }
        private static unsafe void GeoMarker3D_SetTerrainRelative(void* a0, bool a1) { NorraRia.Native.Set(a0, "GeoMarker3D.TerrainRelative", a1); }
    }

    public partial class GeoSurface
    {
        private static unsafe NorraRia.Color* GeoSurface_GetLinePolygonBorderColor(void* a0) { return NorraRia.Native.Ptr<NorraRia.Color>(a0, "GeoSurface.EdgeColor"); }
        /// <summary>
        /// The border width is read and written as a ushort under the EdgeLineSize key, matching
        /// its setter below.
        /// </summary>
        private static unsafe ushort GeoSurface_GetLinePolygonBorderWidth(void* a0) { return NorraRia.Native.Get<ushort>(a0, "GeoSurface.EdgeLineSize"); }
        private static unsafe NorraRia.GeoSurface.GeoSurfaceType GeoSurface_GetSurfaceType(void* a0) { return NorraRia.Native.Get<NorraRia.GeoSurface.GeoSurfaceType>(a0, "GeoSurface.SurfaceType"); }
        private static unsafe bool GeoSurface_GetSurfaceWireframe(void* a0) { return NorraRia.Native.Get<bool>(a0, "GeoSurface.Wireframe"); }
        private static unsafe bool GeoSurface_IsDoubleSidedMode(void* a0) { return NorraRia.Native.Get<bool>(a0, "GeoSurface.DoubleSidedMode"); }
        private static unsafe bool GeoSurface_IsEdgeLineEnabled(void* a0) { return NorraRia.Native.Get<bool>(a0, "GeoSurface.EdgeLine"); }
        private static unsafe void GeoSurface_SetDoubleSidedMode(void* a0, bool a1) { NorraRia.Native.Set(a0, "GeoSurface.DoubleSidedMode", a1); }
        private static unsafe void GeoSurface_SetEdgeLine(void* a0, bool a1) { NorraRia.Native.Set(a0, "GeoSurface.EdgeLine", a1); }
        private static unsafe void GeoSurface_SetLinePolygonBorderWidth(void* a0, ushort a1) { NorraRia.Native.Set(a0, "GeoSurface.EdgeLineSize", a1); }
        private static unsafe void GeoSurface_SetSurfaceMaterial(void* a0, void* a1) { NorraRia.Native.SetPtr(a0, "GeoSurface.SurfaceMaterial", a1); }
        private static unsafe void GeoSurface_SetSurfaceType(void* a0, NorraRia.GeoSurface.GeoSurfaceType a1) { NorraRia.Native.Set(a0, "GeoSurface.SurfaceType", a1); }
        private static unsafe void GeoSurface_SetSurfaceWireframe(void* a0, bool a1) { NorraRia.Native.Set(a0, "GeoSurface.Wireframe", a1); }
    }

    public abstract partial class WorldArea
    {
        /// <summary>
        /// Reads the native fill colour and packs it into the requested format with
        /// NorraRia.Color.Pack, so one stored colour serves every format.
        /// </summary>
        private static unsafe uint WorldArea_GetFillColor(void* a0, NorraRia.Color.ColorFormat a1) { return NorraRia.Color.Pack(NorraRia.Native.Ptr<NorraRia.Color>(a0, "WorldArea.FillColor"), a1); }
    }

    public partial class WorldImage
    {
        private static unsafe NorraRia.ImageStruct.Error WorldImage_BitmapFromMemory(void* a0, int width, int height, sbyte* pixels, NorraRia.Color.ColorFormat format)
        {
            // Non-positive sizes and a null pointer fail before anything is written. Fixed on a
            // null or empty array yields a null pointer, so those fail too.
            if (width <= 0 || height <= 0 || pixels == null) return NorraRia.ImageStruct.Error.Failure;
            // Size, format and pixels are all rewritten on each load, so none of them is left over
            // from an earlier image.
            NorraRia.Native.Set(a0, "WorldImage.Width", width);
            NorraRia.Native.Set(a0, "WorldImage.Height", height);
            NorraRia.Native.Set(a0, "WorldImage.RawDataFormat", format);
            // Copies exactly width × height × 4 bytes, so the array must hold at least that many;
            // a 2×3 image needs 24. The copy means the native object does not keep the pinned
            // array.
            NorraRia.Native.Set(a0, "WorldImage.Pixels", new ReadOnlySpan<byte>(pixels, width * height * 4).ToArray());
            return NorraRia.ImageStruct.Error.OK;
        }
        /// <summary>
        /// 255 is passed as the default for the read.
        /// </summary>
        private static unsafe byte WorldImage_GetAlpha(void* a0) { return NorraRia.Native.Get<byte>(a0, "WorldImage.Alpha", 255); }
        /// <summary>
        /// The file name comes back as a pointer to a wide-character string.
        /// </summary>
        private static unsafe char* WorldImage_GetImageFilename(void* a0) { return NorraRia.Native.WStr(a0, "WorldImage.FileName"); }
        private static unsafe byte WorldImage_GetIntensity(void* a0) { return NorraRia.Native.Get<byte>(a0, "WorldImage.Intensity", 255); }
        private static unsafe NorraRia.Color.ColorFormat WorldImage_GetRawDataFormat(void* a0) { return NorraRia.Native.Get<NorraRia.Color.ColorFormat>(a0, "WorldImage.RawDataFormat"); }
        private static unsafe bool WorldImage_IsAlphaPremultiplied(void* a0) { return NorraRia.Native.Get<bool>(a0, "WorldImage.PremultiplyAlpha"); }
        private static unsafe void WorldImage_PremultiplyAlpha(void* a0, bool a1) { NorraRia.Native.Set(a0, "WorldImage.PremultiplyAlpha", a1); }
        /// <summary>
        /// Clears both transparency settings, the transparent colour and the pixel-as-transparent
        /// value, in one call.
        /// </summary>
        private static unsafe void WorldImage_ResetTransparency(void* a0) { NorraRia.Native.Set<object>(a0, "WorldImage.TransparentColor", null); NorraRia.Native.Set<object>(a0, "WorldImage.PixelAsTransparent", null); }
        /// <summary>
        /// Clears the alpha and intensity values, after which their getters read with 255 passed as
        /// the default.
        /// </summary>
        private static unsafe void WorldImage_RestoreColor(void* a0) { NorraRia.Native.Set<object>(a0, "WorldImage.Alpha", null); NorraRia.Native.Set<object>(a0, "WorldImage.Intensity", null); }
        private static unsafe void WorldImage_SetAlpha(void* a0, byte a1) { NorraRia.Native.Set(a0, "WorldImage.Alpha", a1); }
        private static unsafe void WorldImage_SetIntensity(void* a0, byte a1) { NorraRia.Native.Set(a0, "WorldImage.Intensity", a1); }
        private static unsafe void WorldImage_SetPXLTransparent(void* a0, uint a1) { NorraRia.Native.Set(a0, "WorldImage.PixelAsTransparent", a1); }
        private static unsafe void WorldImage_SetTransparentColor(void* a0, uint a1) { NorraRia.Native.Set(a0, "WorldImage.TransparentColor", a1); }
        /// <summary>
        /// Drops only the pixels; the width, height and format stay stored.
        /// </summary>
        private static unsafe void WorldImage_UnloadImage(void* a0) { NorraRia.Native.Set<byte[]>(a0, "WorldImage.Pixels", null); }
    }

    public partial class WorldMarker
    {
        private static unsafe NorraRia.Symbol* WorldMarker_GetSymbol(void* a0) { return NorraRia.Native.Ptr<NorraRia.Symbol>(a0, "WorldMarker.MarkerSymbol"); }
        private static unsafe uint WorldMarker_GetSymbolSize(void* a0) { return NorraRia.Native.Get<uint>(a0, "WorldMarker.SymbolSize"); }
        private static unsafe void WorldMarker_SetSymbol(void* a0, void* a1) { NorraRia.Native.SetPtr(a0, "WorldMarker.MarkerSymbol", a1); }
        private static unsafe void WorldMarker_SetSymbolSize(void* a0, uint a1) { NorraRia.Native.Set(a0, "WorldMarker.SymbolSize", a1); }
    }
}
