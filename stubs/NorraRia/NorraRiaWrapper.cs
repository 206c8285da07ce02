// Stands in for the native renderer NorraRia: the entry points SolviZa calls as NorraRiaWrapper. Setters store, getters read back the stored state.

using System.Collections.Generic;
using NorraRia;

public static unsafe partial class NorraRiaWrapper
{
    // Camera2D.CameraProjection.set (Camera2D.cs:44)
    public static void camera2DSetCameraProjection(void* a0, void* a1) { Native.SetPtr(a0, "Camera2D.CameraProjection", a1); }
    // Camera2D.Zoom.set (Camera2D.cs:22)
    public static void camera2DSetCameraZoom(void* a0, double a1) { Native.Set(a0, "Camera2D.Zoom", a1); }
    // Camera2D.setFixedProjection (Camera2D.cs:32)
    public static void camera2DSetFixedProjection(void* a0, void* a1, bool a2) { Native.Set(a0, "Camera2DFixedProjection", ((nint)a1, a2)); }
    // Camera2D.update (Camera2D.cs:52)
    public static void camera2DUpdate(void* a0) { /* Camera2D.update */ }
    // Camera3D.scaleAltitude (Camera3D.cs:37)
    public static void camera3DScaleAltitude(void* a0, double a1) { Native.Set(a0, "Camera3D.scaleAltitude", a1); }
    // Camera3D.update (Camera3D.cs:28)
    public static void camera3DUpdate(void* a0) { /* Camera3D.update */ }
    // GeoidModel.op!= (NorraRia_EGM96.cs:74 NorraRia_EGM96.cs:89)
    public static bool geoidModelEqualTo(void* a0, void* a1) { return geoidModelGetType(a0) == geoidModelGetType(a1); }
    // GeoidModel.Type.get (NorraRia_EGM96.cs:105)
    public static NorraRia.GeoidModel.GeoidModelType geoidModelGetType(void* a0) { return Native.Get<NorraRia.GeoidModel.GeoidModelType>(a0, "GeoidModel.Type"); }
    // Viewport2D.add (Viewport2D.cs:52 Viewport2D.cs:59)
    public static void viewport2DAddDisplayElement(void* a0, void* a1) { Native.List(a0).Add((nint)a1); }
    // Viewport2D.Camera.set (Viewport2D.cs:31)
    public static void viewport2DSetCamera(void* a0, void* a1) { Native.SetPtr(a0, "Viewport2D.Camera", a1); }
    // Viewport2D.snapShot (Viewport2D.cs:68)
    public static void viewport2DSnapShot(void* a0, int a1) { /* the stand-in draws nothing into the bitmap */ }
    // Viewport3D.add (Viewport3D.cs:116 Viewport3D.cs:123)
    public static void viewport3DAddDisplayElement(void* a0, void* a1) { Native.List(a0).Add((nint)a1); }
    // Viewport3D.Camera.get (Viewport3D.cs:69)
    public static System.IntPtr viewport3DCameraGet(void* a0) { return Native.Get<System.IntPtr>(a0, "Viewport3D.Camera"); }
    // Viewport3D.Camera2D.get (Viewport3D.cs:96)
    public static System.IntPtr viewport3DCameraGet2D(void* a0) { return Native.Get<System.IntPtr>(a0, "Viewport3D.Camera2D"); }
    // Viewport3D.Camera.set (Viewport3D.cs:59)
    public static void viewport3DCameraSet(void* a0, void* a1) { Native.SetPtr(a0, "Viewport3D.Camera", a1); }
    // Viewport3D.Camera2D.set (Viewport3D.cs:87)
    public static void viewport3DCameraSet2D(void* a0, void* a1) { Native.SetPtr(a0, "Viewport3D.Camera2D", a1); }
    // Viewport3D.Options.get (Viewport3D.cs:184)
    public static uint viewport3DGetOptions(void* a0) { return Native.Get<uint>(a0, "Viewport3D.Options"); }
    // Viewport3D.TerrainMeshSize.get (Viewport3D.cs:214)
    public static int viewport3DGetTerrainMeshSize(void* a0) { return Native.Get<int>(a0, "Viewport3D.TerrainMeshSize"); }
    // Viewport3D.WaterVisibility.get (Viewport3D.cs:198)
    public static bool viewport3DGetWaterVisibility(void* a0) { return Native.Get<bool>(a0, "Viewport3D.WaterVisibility"); }
    // Viewport3D.invalidate (Viewport3D.cs:165)
    public static void viewport3DInvalidate(void* a0) { /* Viewport3D.invalidate */ }
    // Viewport3D.Options.set (Viewport3D.cs:179)
    public static void viewport3DSetOptions(void* a0, uint a1) { Native.Set(a0, "Viewport3D.Options", a1); }
    // Viewport3D.CurrentTerrain.set (Viewport3D.cs:153)
    public static void viewport3DSetTerrain(void* a0, void* a1) { Native.SetPtr(a0, "Viewport3D.CurrentTerrain", a1); }
    // Viewport3D.TerrainMeshSize.set (Viewport3D.cs:210)
    public static void viewport3DSetTerrainMeshSize(void* a0, int a1) { Native.Set(a0, "Viewport3D.TerrainMeshSize", a1); }
    // Viewport3D.WaterVisibility.set (Viewport3D.cs:195)
    public static void viewport3DSetWaterVisibility(void* a0, bool a1) { Native.Set(a0, "Viewport3D.WaterVisibility", a1); }
    // WebTerrainLayer.add (NorraRia_WebTerrainService.cs:54)
    public static void webTerrainLayerAdd(void* a0, void* a1) { Native.List(a0).Add((nint)a1); }
    // WebTerrainLayer.getTitle (NorraRia_WebTerrainService.cs:36)
    public static sbyte* webTerrainLayerGetTitle(void* a0) { return Native.AStr(a0, "WebTerrainLayerTitle"); }
    // WebTerrainService.add (NorraRia_WebTerrainService.cs:95)
    public static void webTerrainServiceAdd(void* a0, void* a1) { Native.List(a0).Add((nint)a1); }
    // WebVectorLayer.add (NorraRia_WebVectorService.cs:54 NorraRia_WebVectorService.cs:62 NorraRia_WebVect)
    public static void webVectorLayerAdd(void* a0, void* a1) { Native.List(a0).Add((nint)a1); }
    // WebVectorLayer.getTitle (NorraRia_WebVectorService.cs:36)
    public static sbyte* webVectorLayerGetTitle(void* a0) { return Native.AStr(a0, "WebVectorLayerTitle"); }
    // WebVectorService.add (NorraRia_WebVectorService.cs:105)
    public static void webVectorServiceAdd(void* a0, void* a1) { Native.List(a0).Add((nint)a1); }
    // WMTSService.add (WMTSService.cs:68)
    public static void wmtsServiceAdd(void* a0, void* a1) { Native.List(a0).Add((nint)a1); }
    // WorldPresentation3D.ScreenBillboardMode.get (NorraRia_WorldPresentation.cs:52)
    public static NorraRia.ScreenObjectBillboardMode worldPresentation3DGetScreenBillboardMode(void* a0) { return Native.Get<NorraRia.ScreenObjectBillboardMode>(a0, "WorldPresentation3D.ScreenBillboardMode"); }
    // WorldPresentation3D.ScreenBillboardMode.set (NorraRia_WorldPresentation.cs:48)
    public static void worldPresentation3DSetScreenBillboardMode(void* a0, NorraRia.ScreenObjectBillboardMode a1) { Native.Set(a0, "WorldPresentation3D.ScreenBillboardMode", a1); }
    // WorldPresentation.add (NorraRia_WorldPresentation.cs:17 NorraRia_WorldPresentation.cs:29)
    public static void worldPresentationAdd(void* a0, void* a1) { Native.List(a0).Add((nint)a1); }
}
