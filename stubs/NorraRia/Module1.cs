// Stands in for the native renderer NorraRia: the entry points SolviZa calls as Module1. Setters store, getters read back the stored state.

using System.Collections.Generic;
using NorraRia;

public static unsafe partial class Module1
{
    // PickResult.PickedPresentation.get (SolviZa.cs:1246 SolviZa.cs:1280 SolviZa.cs:1282 SolviZa.cs:1306 SolviZa.cs:1308)
    public static void* dob(void* a0, NorraRia.Object.PeerReference a1) { return Object.getPeer((Object*)a0, a1); }
    // ScreenImage.BitmapFromMemory.set (ScreenImage.cs:70)
    public static void dok(void* a0) { System.Runtime.InteropServices.NativeMemory.Free(a0); }
    // ScreenImage.BitmapFromMemory.set (ScreenImage.cs:56)
    public static byte* dom(ulong a0) { return (byte*)System.Runtime.InteropServices.NativeMemory.Alloc((nuint)a0); }
    // GeoCorridor.EdgeColor.get (GeoString.cs:249 SolviZa.cs:632 SolviZa.cs:776 SolviZa.cs:945 WorldVolume.cs:75 )
    public static uint dpv(void* a0, NorraRia.Color.ColorFormat a1) { return Color.Pack((Color*)a0, a1); }
    // MarkerFill.op== (markerFill.cs:37)
    public static bool dqx(void* a0, void* a1) { return Native.Get<int>(a0, "FillStyle.Type") == Native.Get<int>(a1, "FillStyle.Type"); }
    // MarkerLine.op== (markerLine.cs:37)
    public static bool dqz(void* a0, void* a1) { return Native.Get<int>(a0, "LineStyle.Type") == Native.Get<int>(a1, "LineStyle.Type"); }
    // ScreenGroupSymbol.setScreenGroup (screenGroupSymbol.cs:33)
    public static void drm(void* a0, void* a1) { Native.Set(a0, "ScreenGroupSymbolScreenGroup", (nint)a1); }
    // ScreenGroupSymbol.SymbolID.set (screenGroupSymbol.cs:46)
    public static void drn(void* a0, sbyte* a1) { Native.Set(a0, "ScreenGroupSymbol.SymbolID", Native.FromA(a1)); }
    // ScreenGroupSymbol.SymbolID.get (screenGroupSymbol.cs:52)
    public static sbyte* dro(void* a0) { return Native.AStr(a0, "ScreenGroupSymbol.SymbolID"); }
    // ScreenGroupSymbol.SymbolSize.get (screenGroupSymbol.cs:63)
    public static uint drq(void* a0) { return Native.Get<uint>(a0, "ScreenGroupSymbol.SymbolSize"); }
    // BasicGroup.add (basicGroup.cs:19 basicGroup.cs:25 basicGroup.cs:31 basicGroup.cs:37 basicGroup.c)
    public static void dsi(void* a0, void* a1) { Native.List(a0).Add((nint)a1); }
    // Container.moveAhead (container.cs:27)
    public static void dsp(void* a0, void* a1, void* a2) { var l = Native.List(a0); if (l.Remove((nint)a2)) l.Insert(System.Math.Max(0, l.IndexOf((nint)a1)) + (l.Contains((nint)a1) ? 1 : 0), (nint)a2); }
    // Container.moveBehind (container.cs:35)
    public static void dsq(void* a0, void* a1, void* a2) { var l = Native.List(a0); if (l.Remove((nint)a2)) l.Insert(System.Math.Max(0, l.IndexOf((nint)a1)), (nint)a2); }
    // Container.bringToFront (container.cs:43)
    public static void dsr(void* a0, void* a1) { var l = Native.List(a0); if (l.Remove((nint)a1)) l.Add((nint)a1); }
    // Container.sendToBack (container.cs:51)
    public static void dss(void* a0, void* a1) { var l = Native.List(a0); if (l.Remove((nint)a1)) l.Insert(0, (nint)a1); }
    // Container.raise (container.cs:59)
    public static void dst(void* a0, void* a1) { var l = Native.List(a0); int i = l.IndexOf((nint)a1); if (i >= 0 && i < l.Count - 1) { l[i] = l[i + 1]; l[i + 1] = (nint)a1; } }
    // Container.lower (container.cs:67)
    public static void dsu(void* a0, void* a1) { var l = Native.List(a0); int i = l.IndexOf((nint)a1); if (i > 0) { l[i] = l[i - 1]; l[i - 1] = (nint)a1; } }
    // Container.remove (container.cs:80)
    public static void dsv(void* a0, void* a1) { Native.List(a0).Remove((nint)a1); }
    // Container.getFront (container.cs:104)
    public static DisplayObject* dsw(void* a0) { var l = Native.List(a0); return l.Count == 0 ? null : (DisplayObject*)l[l.Count - 1]; }
    // Container.getBack (container.cs:128)
    public static DisplayObject* dsy(void* a0) { var l = Native.List(a0); return l.Count == 0 ? null : (DisplayObject*)l[0]; }
    // Container.clear (container.cs:143)
    public static void dta(void* a0) { Native.List(a0).Clear(); }
    // Container.enumerator (container.cs:118 container.cs:159 container.cs:217 container.cs:94)
    public static int dtb(void* a0) { return Native.List(a0).Count; }
    // Container.isEmpty (container.cs:172)
    public static bool dtc(void* a0) { return Native.List(a0).Count == 0; }
    // Container.AutoControls.set (container.cs:205)
    public static void dtd(void* a0, uint a1) { Native.Set(a0, "Container.AutoControls", a1); }
    // Container.AutoControls.get (container.cs:194)
    public static uint dte(void* a0) { return Native.Get<uint>(a0, "Container.AutoControls"); }
    // PrimitiveGroup.add (primitiveGroup.cs:20 primitiveGroup.cs:27)
    public static void dvh(void* a0, void* a1) { Native.List(a0).Add((nint)a1); }
    // PrimitiveGroup.Scale.get (primitiveGroup.cs:57)
    public static double dvi(void* a0) { return Native.Get(a0, "PrimitiveGroup.Scale", 1.0); }
    // PrimitiveGroup.Orientation.set (primitiveGroup.cs:71)
    public static void dvj(void* a0, float a1) { Native.Set(a0, "PrimitiveGroup.Orientation", a1); }
    // PrimitiveGroup.Orientation.get (primitiveGroup.cs:76)
    public static float dvk(void* a0) { return Native.Get<float>(a0, "PrimitiveGroup.Orientation"); }
    // ScreenFloatDistance.Release (ScreenFloatDistance.cs:18)
    public static void ech(void* a0) { /* ScreenFloatDistance.Release */ }
    // Viewport.update (SolviZa.cs:1057)
    public static void ecx(void* a0) { Native.Signal(a0); }
    // Viewport.updateRender (SolviZa.cs:1069)
    public static void ecy(void* a0) { /* Viewport.updateRender */ }
    // Viewport.onSize (SolviZa.cs:1081 SolviZa.cs:1088)
    public static void edb(void* a0, int a1, int a2, float a3) { Native.Set(a0, "Viewport.Width", a1); Native.Set(a0, "Viewport.Height", a2); Native.Set(a0, "Viewport.Scale", a3); }
    public static void edb(void* a0) { }
    // Viewport.PickAperture.set (SolviZa.cs:1107)
    public static void edi(void* a0, uint a1) { Native.Set(a0, "Viewport.PickAperture", a1); }
    // Viewport.PickAperture.get (SolviZa.cs:1101)
    public static uint edj(void* a0) { return Native.Get<uint>(a0, "Viewport.PickAperture"); }
    // Viewport.updateAutoPositioning (SolviZa.cs:1115)
    public static void edm(void* a0) { /* Viewport.updateAutoPositioning */ }
    // Viewport.getSystemWindow (SolviZa.cs:1122)
    public static void* edn(void* a0) { return null; }
    // Viewport.getDisplay (SolviZa.cs:1130)
    public static void* edo(void* a0) { return null; }
    // Viewport.lockData (SolviZa.cs:1164)
    public static void edp(void* a0) { /* Viewport.lockData */ }
    // Viewport.unlockData (SolviZa.cs:1173)
    public static void edq(void* a0) { /* Viewport.unlockData */ }
    // Viewport.snapShotToFile (SolviZa.cs:1187)
    public static int eds(void* a0, void* a1, NorraRia.Viewport.ImageFormat a2) { return 0; }
    // Viewport.isMapLoadingComplete (SolviZa.cs:1138)
    public static bool edt(void* a0) { return true; }
    // Viewport.setMapLoadingTracked (SolviZa.cs:1146)
    public static void edu(void* a0, bool a1) { Native.Set(a0, "Viewport.setMapLoadingTracked", a1); }
    // Viewport.getMapLoadingTracked (SolviZa.cs:1153)
    public static bool edv(void* a0) { return Native.Get<bool>(a0, "Viewport.setMapLoadingTracked"); }
    // Angle.ctor (angle.cs:20)
    public static double edz(void* a0) { return Native.Get<double>(a0, "Angle.Radians"); }
    // Record.Count.get (SolviZa.cs:1226)
    public static int env(void* a0) { return Native.List(a0, "fields").Count; }
    // Record.Parent.get (SolviZa.cs:1246)
    public static NorraRia.Object* enx(void* a0) { return Native.Ptr<NorraRia.Object>(a0, "Record.Parent"); }
    // MeshGroup.GroupType.set (SolviZa.cs:323)
    public static void fhe(void* a0, NorraRia.MeshGroup.MeshGroupType a1) { Native.Set(a0, "MeshGroup.GroupType", a1); }
    // MeshGroup.GroupType.get (SolviZa.cs:246)
    public static NorraRia.MeshGroup.MeshGroupType fhf(void* a0) { return Native.Get<NorraRia.MeshGroup.MeshGroupType>(a0, "MeshGroup.GroupType"); }
    // MeshGroupRange.StartIndex.set (SolviZa.cs:485)
    public static void fhk(void* a0, uint a1) { Native.Set(a0, "MeshGroupRange.StartIndex", a1); }
    // MeshGroupRange.NumberOfVertices.set (SolviZa.cs:500)
    public static void fhl(void* a0, uint a1) { Native.Set(a0, "MeshGroupRange.NumberOfVertices", a1); }
    // MeshGroupRange.StartIndex.get (SolviZa.cs:479)
    public static uint fhm(void* a0) { return Native.Get<uint>(a0, "MeshGroupRange.StartIndex"); }
    // MeshGroupRange.NumberOfVertices.get (SolviZa.cs:494)
    public static uint fhn(void* a0) { return Native.Get<uint>(a0, "MeshGroupRange.NumberOfVertices"); }
    // PickResult.PickedPrimitive.get (SolviZa.cs:1275)
    public static Primitive* fhu(void* a0) { return Native.Ptr<Primitive>(a0, "PickResult.Primitive"); }
    // PickResult.PickedPresentation.get (SolviZa.cs:1303)
    public static Presentation* fhv(void* a0) { return Native.Ptr<Presentation>(a0, "PickResult.Presentation"); }
    // PickResult.PickedIndex.get (SolviZa.cs:1330)
    public static int fhw(void* a0) { return Native.Get<int>(a0, "PickResult.PickedIndex"); }
    // GeoArea.FillColor.get (SolviZa.cs:1004)
    public static uint fjt(void* a0, NorraRia.Color.ColorFormat a1) { return Color.Pack(Native.Ptr<Color>(a0, "GeoArea.FillColor"), a1); }
    // GeoCorridor.setMaxRadialResolution (SolviZa.cs:695)
    public static void fld(void* a0, int a1) { Native.Set(a0, "GeoCorridorMaxRadialResolution", a1); }
    // GeoCorridor.getMaxRadialResolution (SolviZa.cs:706)
    public static System.ValueType fle(void* a0) { return Native.Get<System.ValueType>(a0, "GeoCorridorMaxRadialResolution"); }
    // GeoCorridor.setRadialResolution (SolviZa.cs:718)
    public static void flf(void* a0, int a1) { Native.Set(a0, "GeoCorridorRadialResolution", a1); }
    // GeoCorridor.getRadialResolution (SolviZa.cs:728)
    public static System.ValueType flg(void* a0) { return Native.Get<System.ValueType>(a0, "GeoCorridorRadialResolution"); }
    // GeoCorridor.MeshMaterial.set (SolviZa.cs:741)
    public static void fll(void* a0, void* a1) { Native.SetPtr(a0, "GeoCorridor.MeshMaterial", a1); }
    // GeoCorridor.EdgeLine.set (SolviZa.cs:760)
    public static void fln(void* a0, bool a1) { Native.Set(a0, "GeoCorridor.EdgeLine", a1); }
    // GeoCorridor.EdgeLine.get (SolviZa.cs:754)
    public static bool flo(void* a0) { return Native.Get<bool>(a0, "GeoCorridor.EdgeLine"); }
    // GeoCorridor.EdgeColor.get (SolviZa.cs:773)
    public static Color* flq(void* a0) { return Native.Ptr<Color>(a0, "GeoCorridor.EdgeColor"); }
    // GeoCorridor.EdgeLineSize.set (SolviZa.cs:800)
    public static void flr(void* a0, ushort a1) { Native.Set(a0, "GeoCorridor.EdgeLineSize", a1); }
    // GeoCorridor.EdgeLineSize.get (SolviZa.cs:794)
    public static ushort fls(void* a0) { return Native.Get<ushort>(a0, "GeoCorridor.EdgeLineSize"); }
    // GeoMesh.getMeshGroups (SolviZa.cs:541)
    public static void* fpp(void* a0) { return Native.Child<Object>(a0, "GeoMesh.meshGroups"); }
    // GeoMesh.MeshMaterial.set (SolviZa.cs:555)
    public static void fpq(void* a0, void* a1) { Native.SetPtr(a0, "GeoMesh.MeshMaterial", a1); }
    // GeoMesh.Wireframe.set (SolviZa.cs:574)
    public static void fps(void* a0, bool a1) { Native.Set(a0, "GeoMesh.Wireframe", a1); }
    // GeoMesh.Wireframe.get (SolviZa.cs:568)
    public static bool fpt(void* a0) { return Native.Get<bool>(a0, "GeoMesh.Wireframe"); }
    // GeoMesh.DoubleSidedMode.set (SolviZa.cs:593)
    public static void fpu(void* a0, bool a1) { Native.Set(a0, "GeoMesh.DoubleSidedMode", a1); }
    // GeoMesh.DoubleSidedMode.get (SolviZa.cs:587)
    public static bool fpv(void* a0) { return Native.Get<bool>(a0, "GeoMesh.DoubleSidedMode"); }
    // GeoMesh.EdgeLine.set (SolviZa.cs:612)
    public static void fpw(void* a0, bool a1) { Native.Set(a0, "GeoMesh.EdgeLine", a1); }
    // GeoMesh.EdgeLine.get (SolviZa.cs:606)
    public static bool fpx(void* a0) { return Native.Get<bool>(a0, "GeoMesh.EdgeLine"); }
    // GeoMesh.EdgeColor.get (SolviZa.cs:625)
    public static Color* fpz(void* a0) { return Native.Ptr<Color>(a0, "GeoMesh.EdgeColor"); }
    // GeoMesh.EdgeLineSize.set (SolviZa.cs:656)
    public static void fqa(void* a0, ushort a1) { Native.Set(a0, "GeoMesh.EdgeLineSize", a1); }
    // GeoMesh.EdgeLineSize.get (SolviZa.cs:650)
    public static ushort fqb(void* a0) { return Native.Get<ushort>(a0, "GeoMesh.EdgeLineSize"); }
    // GeoString.Text.get (GeoString.cs:19)
    public static char* frr(void* a0) { return Native.WStr(a0, "GeoString.Text"); }
    // GeoString.Length.set (GeoString.cs:43)
    public static void frs(void* a0, uint a1) { Native.Set(a0, "GeoString.Length", a1); }
    // GeoString.Length.get (GeoString.cs:37)
    public static uint frt(void* a0) { return Native.Get<uint>(a0, "GeoString.Length"); }
    // GeoString.BearingAxis.set (GeoString.cs:76 GeoString.cs:78)
    public static void fry(void* a0, NorraRia.GeoString.Axis a1) { Native.Set(a0, "GeoString.BearingAxis", a1); }
    // GeoString.BearingAxis.get (GeoString.cs:60)
    public static int frz(void* a0) { return (int)Native.Get<GeoString.Axis>(a0, "GeoString.BearingAxis"); }
    // GeoString.Font.set (GeoString.cs:92)
    public static void fsa(void* a0, void* a1) { Native.SetPtr(a0, "GeoString.Font", a1); }
    // GeoString.Font.get (GeoString.cs:100)
    public static NorraRia.FontStyle* fsb(void* a0) { return Native.Ptr<NorraRia.FontStyle>(a0, "GeoString.Font"); }
    // GeoString.FontSize.set (GeoString.cs:125)
    public static void fsc(void* a0, uint a1) { Native.Set(a0, "GeoString.FontSize", a1); }
    // GeoString.FontSize.get (GeoString.cs:119)
    public static uint fsd(void* a0) { return Native.Get<uint>(a0, "GeoString.FontSize"); }
    // GeoString.HAlignment.set (GeoString.cs:167 GeoString.cs:170 GeoString.cs:173)
    public static void fse(void* a0, NorraRia.GeoString.HorizontalAlignment a1) { Native.Set(a0, "GeoString.HAlignment", a1); }
    // GeoString.HAlignment.get (GeoString.cs:143)
    public static NorraRia.GeoString.HorizontalAlignment fsf(void* a0) { return Native.Get<NorraRia.GeoString.HorizontalAlignment>(a0, "GeoString.HAlignment"); }
    // GeoString.VAlignment.set (GeoString.cs:215 GeoString.cs:218 GeoString.cs:221)
    public static void fsg(void* a0, NorraRia.GeoString.VerticalAlignment a1) { Native.Set(a0, "GeoString.VAlignment", a1); }
    // GeoString.VAlignment.get (GeoString.cs:194)
    public static NorraRia.GeoString.VerticalAlignment fsh(void* a0) { return Native.Get<NorraRia.GeoString.VerticalAlignment>(a0, "GeoString.VAlignment"); }
    // GeoString.isUnicodeString (GeoString.cs:229)
    public static bool fsi(void* a0) { var t = Native.Get<string>(a0, "GeoString.Text"); return t != null && System.Linq.Enumerable.Any(t, c => c > 127); }
    // GeoString.BackgroundColor.get (GeoString.cs:245)
    public static NorraRia.Color* fsk(void* a0) { return Native.Ptr<NorraRia.Color>(a0, "GeoString.BackgroundColor"); }
    // GeoVideo.Projector.set (GeoVideo.cs:26)
    public static void fts(void* a0, void* a1) { Native.SetPtr(a0, "GeoVideo.Projector", a1); }
    // GeoVideo.Height.set (GeoVideo.cs:66)
    public static void ftt(void* a0, int a1) { Native.Set(a0, "GeoVideo.Height", a1); }
    // GeoVideo.Height.get (GeoVideo.cs:60)
    public static int ftu(void* a0) { return Native.Get<int>(a0, "GeoVideo.Height"); }
    // GeoVideo.Width.set (GeoVideo.cs:50)
    public static void ftv(void* a0, int a1) { Native.Set(a0, "GeoVideo.Width", a1); }
    // GeoVideo.Width.get (GeoVideo.cs:44)
    public static int ftw(void* a0) { return Native.Get<int>(a0, "GeoVideo.Width"); }
    // GeoVideo.PreMultiplyAlpha.set (GeoVideo.cs:125)
    public static void ftz(void* a0, bool a1) { Native.Set(a0, "GeoVideo.PreMultiplyAlpha", a1); }
    // GeoVideo.PreMultiplyAlpha.get (GeoVideo.cs:119)
    public static bool fua(void* a0) { return Native.Get<bool>(a0, "GeoVideo.PreMultiplyAlpha"); }
    // GeoVideo.Intensity.set (GeoVideo.cs:85)
    public static void fub(void* a0, byte a1) { Native.Set(a0, "GeoVideo.Intensity", a1); }
    // GeoVideo.Intensity.get (GeoVideo.cs:79)
    public static byte fuc(void* a0) { return Native.Get<byte>(a0, "GeoVideo.Intensity", 255); }
    // GeoVideo.Alpha.set (GeoVideo.cs:100)
    public static void fud(void* a0, byte a1) { Native.Set(a0, "GeoVideo.Alpha", a1); }
    // GeoVideo.Alpha.get (GeoVideo.cs:94)
    public static byte fue(void* a0) { return Native.Get<byte>(a0, "GeoVideo.Alpha", 255); }
    // GeoVideo.ColorKey.set (GeoVideo.cs:110)
    public static void fuf(void* a0, uint a1) { Native.SetPtr(a0, "GeoVideo.ColorKey", Color.Create(a1)); }
    // Primitive.PrimitiveColor.set (primitive.cs:25 primitive.cs:30)
    public static void fuh(void* a0, uint a1, NorraRia.Color.ColorFormat a2) { Native.SetPtr(a0, "Primitive.PrimitiveColor", Color.Create(Color.Unpack(a1, a2))); }
    public static void fuh(void* a0, void* a1) { Native.SetPtr(a0, "Primitive.PrimitiveColor", a1); }
    // Primitive.PrimitiveColor.get (primitive.cs:47)
    public static uint fui(void* a0, NorraRia.Color.ColorFormat a1) { return Color.Pack(Native.Ptr<Color>(a0, "Primitive.PrimitiveColor"), a1); }
    // Primitive.PrimitiveOutlineFade.set (primitive.cs:68)
    public static void fuj(void* a0, float a1) { Native.Set(a0, "Primitive.PrimitiveOutlineFade", a1); }
    // Primitive.PrimitiveOutlineFade.get (primitive.cs:62)
    public static float fuk(void* a0) { return Native.Get<float>(a0, "Primitive.PrimitiveOutlineFade"); }
    // Primitive.PrimitiveOutlineColor.get (primitive.cs:89)
    public static NorraRia.Color* fum(void* a0) { return Native.Ptr<NorraRia.Color>(a0, "Primitive.PrimitiveOutlineColor"); }
    // ScreenCGM.GraphicExtentIsSet.get (ScreenCGM.cs:14)
    public static bool fvb(void* a0) { return Native.Get<bool>(a0, "ScreenCGM.GraphicExtentIsSet"); }
    // ScreenCGM.FileName.get (ScreenCGM.cs:26)
    public static char* fvd(void* a0) { return Native.WStr(a0, "ScreenCGM.FileName"); }
    // ScreenImage.FileName.get (ScreenImage.cs:17)
    public static char* fwg(void* a0) { return Native.WStr(a0, "ScreenImage.FileName"); }
    // ScreenImage.BitmapFromMemory.set (ScreenImage.cs:65)
    public static NorraRia.ImageStruct.Error fwh(void* a0, int a1, int a2, sbyte* a3, NorraRia.Color.ColorFormat a4) { if (a1 <= 0 || a2 <= 0 || a3 == null) return ImageStruct.Error.Failure; Native.Set(a0, "ScreenImage.Width", a1); Native.Set(a0, "ScreenImage.Height", a2); Native.Set(a0, "ScreenImage.RawDataFormat", a4); Native.Set(a0, "ScreenImage.Pixels", new System.ReadOnlySpan<byte>(a3, a1 * a2 * 4).ToArray()); return ImageStruct.Error.SUCCESS; }
    // ScreenImage.getRawDataFormat (ScreenImage.cs:98)
    public static NorraRia.Color.ColorFormat fwj(void* a0) { return Native.Get<NorraRia.Color.ColorFormat>(a0, "ScreenImage.RawDataFormat"); }
    // ScreenImage.unloadImage (ScreenImage.cs:124)
    public static void fwk(void* a0) { Native.Set<byte[]>(a0, "ScreenImage.Pixels", null); }
    // ScreenImage.TransparentColor.set (ScreenImage.cs:132)
    public static void fwl(void* a0, uint a1) { Native.SetPtr(a0, "ScreenImage.TransparentColor", Color.Create(a1)); }
    // ScreenImage.PixelAsTransparent.set (ScreenImage.cs:144)
    public static void fwn(void* a0, uint a1) { Native.Set(a0, "ScreenImage.PixelAsTransparent", a1); }
    // ScreenImage.resetTransparency (ScreenImage.cs:151)
    public static void fwp(void* a0) { Native.Set<object>(a0, "ScreenImage.TransparentColor", null); Native.Set<object>(a0, "ScreenImage.PixelAsTransparent", null); }
    // ScreenImage.PremultiplyAlpha.set (ScreenImage.cs:195)
    public static void fwq(void* a0, bool a1) { Native.Set(a0, "ScreenImage.PremultiplyAlpha", a1); }
    // ScreenImage.PremultiplyAlpha.get (ScreenImage.cs:189)
    public static bool fwr(void* a0) { return Native.Get<bool>(a0, "ScreenImage.PremultiplyAlpha"); }
    // ScreenImage.Intensity.set (ScreenImage.cs:165)
    public static void fws(void* a0, byte a1) { Native.Set(a0, "ScreenImage.Intensity", a1); }
    // ScreenImage.Intensity.get (ScreenImage.cs:159)
    public static byte fwt(void* a0) { return Native.Get<byte>(a0, "ScreenImage.Intensity", 255); }
    // ScreenImage.Alpha.set (ScreenImage.cs:180)
    public static void fwu(void* a0, byte a1) { Native.Set(a0, "ScreenImage.Alpha", a1); }
    // ScreenImage.Alpha.get (ScreenImage.cs:174)
    public static byte fwv(void* a0) { return Native.Get<byte>(a0, "ScreenImage.Alpha", 255); }
    // ScreenImage.restoreColor (ScreenImage.cs:203)
    public static void fww(void* a0) { Native.Set<object>(a0, "ScreenImage.Alpha", null); Native.Set<object>(a0, "ScreenImage.Intensity", null); }
    // ScreenMarker.MarkerSymbol.set (screenMarker.cs:24)
    public static void fxm(void* a0, void* a1) { Native.SetPtr(a0, "ScreenMarker.MarkerSymbol", a1); }
    // ScreenMarker.MarkerSymbol.get (screenMarker.cs:33 screenMarker.cs:53)
    public static NorraRia.Symbol* fxn(void* a0) { return Native.Ptr<NorraRia.Symbol>(a0, "ScreenMarker.MarkerSymbol"); }
    // ScreenMarker.SymbolSize.set (screenMarker.cs:67)
    public static void fxo(void* a0, uint a1) { Native.Set(a0, "ScreenMarker.SymbolSize", a1); }
    // ScreenMarker.SymbolSize.get (screenMarker.cs:47 screenMarker.cs:49 screenMarker.cs:55)
    public static uint fxp(void* a0) { return Native.Get<uint>(a0, "ScreenMarker.SymbolSize"); }
    // WorldMesh.getMeshGroups (SolviZa.cs:840)
    public static void* ggv(void* a0) { return Native.Child<Object>(a0, "WorldMesh.meshGroups"); }
    // WorldMesh.MeshMaterial.set (SolviZa.cs:853)
    public static void ggy(void* a0, void* a1) { Native.SetPtr(a0, "WorldMesh.MeshMaterial", a1); }
    // WorldMesh.Wireframe.set (SolviZa.cs:872)
    public static void gha(void* a0, bool a1) { Native.Set(a0, "WorldMesh.Wireframe", a1); }
    // WorldMesh.Wireframe.get (SolviZa.cs:866)
    public static bool ghb(void* a0) { return Native.Get<bool>(a0, "WorldMesh.Wireframe"); }
    // WorldMesh.DoubleSidedMode.set (SolviZa.cs:891)
    public static void ghc(void* a0, bool a1) { Native.Set(a0, "WorldMesh.DoubleSidedMode", a1); }
    // WorldMesh.DoubleSidedMode.get (SolviZa.cs:885)
    public static bool ghd(void* a0) { return Native.Get<bool>(a0, "WorldMesh.DoubleSidedMode"); }
    // WorldMesh.Scale.set (SolviZa.cs:910)
    public static void ghg(void* a0, double a1) { Native.Set(a0, "WorldMesh.Scale", a1); }
    // WorldMesh.Scale.get (SolviZa.cs:904)
    public static double ghh(void* a0) { return Native.Get(a0, "WorldMesh.Scale", 1.0); }
    // WorldMesh.EdgeLine.set (SolviZa.cs:929)
    public static void ghi(void* a0, bool a1) { Native.Set(a0, "WorldMesh.EdgeLine", a1); }
    // WorldMesh.EdgeLine.get (SolviZa.cs:923)
    public static bool ghj(void* a0) { return Native.Get<bool>(a0, "WorldMesh.EdgeLine"); }
    // WorldMesh.EdgeColor.get (SolviZa.cs:942)
    public static Color* ghl(void* a0) { return Native.Ptr<Color>(a0, "WorldMesh.EdgeColor"); }
    // WorldMesh.EdgeLineSize.set (SolviZa.cs:969)
    public static void ghm(void* a0, ushort a1) { Native.Set(a0, "WorldMesh.EdgeLineSize", a1); }
    // WorldMesh.EdgeLineSize.get (SolviZa.cs:963)
    public static ushort ghn(void* a0) { return Native.Get<ushort>(a0, "WorldMesh.EdgeLineSize"); }
    // WorldVolume.DoubleSidedMode.set (WorldVolume.cs:45)
    public static void glc(void* a0, bool a1) { Native.Set(a0, "WorldVolume.DoubleSidedMode", a1); }
    // WorldVolume.DoubleSidedMode.get (WorldVolume.cs:39)
    public static bool gld(void* a0) { return Native.Get<bool>(a0, "WorldVolume.DoubleSidedMode"); }
    // WorldVolume.ShapeMaterial.set (WorldVolume.cs:16)
    public static void gnp(void* a0, void* a1) { Native.SetPtr(a0, "WorldVolume.ShapeMaterial", a1); }
    // WorldVolume.Wireframe.set (WorldVolume.cs:31)
    public static void gnr(void* a0, bool a1) { Native.Set(a0, "WorldVolume.Wireframe", a1); }
    // WorldVolume.Wireframe.get (WorldVolume.cs:25)
    public static bool gns(void* a0) { return Native.Get<bool>(a0, "WorldVolume.Wireframe"); }
    // WorldVolume.EdgeLine.set (WorldVolume.cs:60)
    public static void gnv(void* a0, bool a1) { Native.Set(a0, "WorldVolume.EdgeLine", a1); }
    // WorldVolume.EdgeLine.get (WorldVolume.cs:54)
    public static bool gnw(void* a0) { return Native.Get<bool>(a0, "WorldVolume.EdgeLine"); }
    // WorldVolume.EdgeColor.get (WorldVolume.cs:72)
    public static NorraRia.Color* gny(void* a0) { return Native.Ptr<NorraRia.Color>(a0, "WorldVolume.EdgeColor"); }
    // WorldVolume.EdgeLineSize.set (WorldVolume.cs:97)
    public static void gnz(void* a0, ushort a1) { Native.Set(a0, "WorldVolume.EdgeLineSize", a1); }
    // WorldVolume.EdgeLineSize.get (WorldVolume.cs:91)
    public static ushort goa(void* a0) { return Native.Get<ushort>(a0, "WorldVolume.EdgeLineSize"); }
}
