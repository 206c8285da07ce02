// Stands in for the native renderer NorraRia: the member functions of its object types. Setters store, getters read back the stored state.

using System.Collections.Generic;
using NorraRia;

namespace NorraRia;

public unsafe partial struct Color
{
    // GeoSurface.EdgeColor.get (GeoSurface.cs:199)
    public uint makeColor(NorraRia.Color.ColorFormat a1) { return Pack((Color*)Native.Self(ref this), a1); }
    // VectorMap.OutlineColor.get (VectorMap.cs:200)
    public static uint GetColor(void* a0, NorraRia.Color.ColorFormat a1) { return Pack((Color*)a0, a1); }
}

public unsafe partial struct Field
{
    // Field.AsDouble (Field.cs:145)
    public double getAsFloat64() { return System.Convert.ToDouble(Native.Get<object>(Native.Self(ref this), "Field.Value") ?? 0, System.Globalization.CultureInfo.InvariantCulture); }
    // Field.AsInt (Field.cs:135)
    public int getAsInt32() { return System.Convert.ToInt32(Native.Get<object>(Native.Self(ref this), "Field.Value") ?? 0, System.Globalization.CultureInfo.InvariantCulture); }
    // Field.AsString (Field.cs:120)
    public sbyte* getAsString() { void* a0 = Native.Self(ref this); Native.Set(a0, "Field.AsString", System.Convert.ToString(Native.Get<object>(a0, "Field.Value"), System.Globalization.CultureInfo.InvariantCulture)); return Native.AStr(a0, "Field.AsString"); }
    // Field.Description.get (Field.cs:104)
    public sbyte* getFieldDescription() { void* a0 = Native.Self(ref this); return Native.AStr(a0, "Field.FieldDescription"); }
    // Field.Name.get (Field.cs:82)
    public sbyte* getFieldName() { void* a0 = Native.Self(ref this); return Native.AStr(a0, "Field.FieldName"); }
    // Field.Type.get (Field.cs:35)
    public Field.Type getType() { void* a0 = Native.Self(ref this); return getTypeFormat() switch { Format.FORMAT_INT32 or Format.FORMAT_FLOAT64 => Type.NUMERIC_TYPE, Format.FORMAT_UTF8 => Type.STRING_TYPE, _ => Type.EMPTY_TYPE }; }
    // Field.Format.get (Field.cs:57)
    public Field.Format getTypeFormat() { void* a0 = Native.Self(ref this); return Native.Get<object>(a0, "Field.Value") switch { int => Format.FORMAT_INT32, double => Format.FORMAT_FLOAT64, string => Format.FORMAT_UTF8, _ => Format.FORMAT_NULL }; }
}

public unsafe partial struct GeoPresentation3D
{
    // GeoPresentation3D.ScreenBillboardMode.get (GeoPresentation3D.cs:32)
    public NorraRia.ScreenObjectBillboardMode getScreenBillboardMode() { void* a0 = Native.Self(ref this); return Native.Get<NorraRia.ScreenObjectBillboardMode>(a0, "GeoPresentation3D.ScreenBillboardMode"); }
    // GeoPresentation3D.TerrainRelative.get (GeoPresentation3D.cs:15)
    public bool getTerrainRelative() { void* a0 = Native.Self(ref this); return Native.Get<bool>(a0, "GeoPresentation3D.TerrainRelative"); }
    // GeoPresentation3D.ScreenBillboardMode.set (GeoPresentation3D.cs:37)
    public void setBillboardMode(NorraRia.ScreenObjectBillboardMode a1) { void* a0 = Native.Self(ref this); Native.Set(a0, "GeoPresentation3D.ScreenBillboardMode", a1); }
    // GeoPresentation3D.TerrainRelative.set (GeoPresentation3D.cs:22)
    public void setTerrainRelative(bool a1) { void* a0 = Native.Self(ref this); Native.Set(a0, "GeoPresentation3D.TerrainRelative", a1); }
}

public unsafe partial struct LatLongPoint
{
    // LatLongPoint.ctor (LatLongPoint.cs:18)
    public Angle* getNativeLatitude() { return Native.Child<Angle>(Native.Self(ref this), "LatLongPoint.Latitude"); }
    // LatLongPoint.ctor (LatLongPoint.cs:19)
    public Angle* getNativeLongitude() { return Native.Child<Angle>(Native.Self(ref this), "LatLongPoint.Longitude"); }
}

public unsafe partial struct Map
{
    // Map.clear (Map.cs:47)
    public void clear() { Native.List(Native.Self(ref this)).Clear(); }
    // Map.Alpha.get (Map.cs:73)
    public byte getAlpha() { return Native.Get<byte>(Native.Self(ref this), "Map.Alpha", 255); }
    // Map.Brightness.get (Map.cs:118)
    public float getBrightness() { void* a0 = Native.Self(ref this); return Native.Get<float>(a0, "Map.Brightness"); }
    // Map.RasterCompression.get (Map.cs:148)
    public bool getCompression() { void* a0 = Native.Self(ref this); return Native.Get<bool>(a0, "Map.Compression"); }
    // Map.Contrast.get (Map.cs:132)
    public float getContrast() { void* a0 = Native.Self(ref this); return Native.Get<float>(a0, "Map.Contrast"); }
    // Map.Intensity.get (Map.cs:59)
    public uint getIntensity() { void* a0 = Native.Self(ref this); return Native.Get<uint>(a0, "Map.Intensity"); }
    // Map.Pickability.get (Map.cs:164)
    public bool getPickability() { void* a0 = Native.Self(ref this); return Native.Get(a0, "Map.Pickability", true); }
    // Map.Priority.get (Map.cs:179)
    public int getPriority() { void* a0 = Native.Self(ref this); return Native.Get<int>(a0, "Map.Priority"); }
    // Map.Saturation.get (Map.cs:103)
    public float getSaturation() { void* a0 = Native.Self(ref this); return Native.Get<float>(a0, "Map.Saturation"); }
    // Map.restoreColor (Map.cs:89)
    public void restoreRasterColors() { void* a0 = Native.Self(ref this); /* Map.restoreRasterColors */ }
    // Map.Alpha.set (Map.cs:79)
    public void setAlpha(byte a1) { void* a0 = Native.Self(ref this); Native.Set(a0, "Map.Alpha", a1); }
    // Map.Brightness.set (Map.cs:124)
    public void setBrightness(float a1) { void* a0 = Native.Self(ref this); Native.Set(a0, "Map.Brightness", a1); }
    // Map.RasterCompression.set (Map.cs:155)
    public void setCompression(bool a1) { void* a0 = Native.Self(ref this); Native.Set(a0, "Map.Compression", a1); }
    // Map.Contrast.set (Map.cs:138)
    public void setContrast(float a1) { void* a0 = Native.Self(ref this); Native.Set(a0, "Map.Contrast", a1); }
    // Map.Intensity.set (Map.cs:65)
    public void setIntensity(uint a1) { void* a0 = Native.Self(ref this); Native.Set(a0, "Map.Intensity", a1); }
    // Map.Pickability.set (Map.cs:171)
    public void setPickability(bool a1) { void* a0 = Native.Self(ref this); Native.Set(a0, "Map.Pickability", a1); }
    // Map.Priority.set (Map.cs:185)
    public void setPriority(int a1) { void* a0 = Native.Self(ref this); Native.Set(a0, "Map.Priority", a1); }
    // Map.Saturation.set (Map.cs:110)
    public void setSaturation(float a1) { void* a0 = Native.Self(ref this); Native.Set(a0, "Map.Saturation", a1); }
}

public unsafe partial struct MapDataRecord
{
    // MapDataRecord.clearAttributes (MapDataRecord.cs:94)
    public int clearAttributes() { void* a0 = Native.Self(ref this); var l = Native.List(a0, "attributes"); int n = l.Count; l.Clear(); return n; }
    // MapDataRecord.clearPrimitives (MapDataRecord.cs:87)
    public int clearPrimitives() { void* a0 = Native.Self(ref this); var l = Native.List(a0, "primitives"); int n = l.Count; l.Clear(); return n; }
    // MapDataRecord.getFeatureID (MapDataRecord.cs:113)
    public int getFeatureID() { void* a0 = Native.Self(ref this); return Native.Get<int>(a0, "MapDataRecord.FeatureID"); }
    // MapDataRecord.getFeatureName (MapDataRecord.cs:101)
    public sbyte* getFeatureName() { void* a0 = Native.Self(ref this); return Native.AStr(a0, "MapDataRecord.FeatureName"); }
    // MapDataRecord.getID (MapDataRecord.cs:119)
    public int getRecordID() { void* a0 = Native.Self(ref this); return Native.Get<int>(a0, "MapDataRecord.RecordID"); }
    // MapDataRecord.setFeatureID (MapDataRecord.cs:73)
    public bool setFeatureID(uint a1) { Native.Set(Native.Self(ref this), "MapDataRecord.FeatureID", (int)a1); return true; }
    // MapDataRecord.setFeatureName (MapDataRecord.cs:58 MapDataRecord.cs:63)
    public bool setFeatureName(sbyte* a1) { Native.Set(Native.Self(ref this), "MapDataRecord.FeatureName", Native.FromA(a1)); return true; }
    // MapDataRecord.setID (MapDataRecord.cs:44)
    public bool setID(int a1) { Native.Set(Native.Self(ref this), "MapDataRecord.RecordID", a1); return true; }
}

public unsafe partial struct MapGroup
{
    // MapGroup.add (MapGroup.cs:32)
    public void addMap(void* a1) { void* a0 = Native.Self(ref this); Native.List(a0).Add((nint)a1); }
    // MapGroup.add (MapGroup.cs:17)
    public void addMapGroup(void* a1) { void* a0 = Native.Self(ref this); Native.List(a0).Add((nint)a1); }
    // MapGroup.add (MapGroup.cs:23)
    public void addTerrain(void* a1) { void* a0 = Native.Self(ref this); Native.List(a0).Add((nint)a1); }
}

public unsafe partial struct MapLayer
{
    // MapLayer.add (MapLayer.cs:98)
    public void addMap(void* a1) { void* a0 = Native.Self(ref this); Native.List(a0).Add((nint)a1); }
    // MapLayer.add (MapLayer.cs:61)
    public void addMapGroup(void* a1) { void* a0 = Native.Self(ref this); Native.List(a0).Add((nint)a1); }
    // MapLayer.add (MapLayer.cs:33)
    public void addMapLayer(void* a1) { void* a0 = Native.Self(ref this); Native.List(a0).Add((nint)a1); }
    // MapLayer.add (MapLayer.cs:44)
    public void addMapPresentation(void* a1) { void* a0 = Native.Self(ref this); Native.List(a0).Add((nint)a1); }
    // MapLayer.add (MapLayer.cs:76)
    public void addOGC3DTile(void* a1) { void* a0 = Native.Self(ref this); Native.List(a0).Add((nint)a1); }
    // MapLayer.add (MapLayer.cs:87)
    public void addTerrain(void* a1) { void* a0 = Native.Self(ref this); Native.List(a0).Add((nint)a1); }
    // MapLayer.lockData (MapLayer.cs:121)
    public void lockData() { void* a0 = Native.Self(ref this); /* MapLayer.lockData */ }
    // MapLayer.unlockData (MapLayer.cs:130)
    public void unlockData() { void* a0 = Native.Self(ref this); /* MapLayer.unlockData */ }
    // MapLayer.update (MapLayer.cs:110)
    public void update() { void* a0 = Native.Self(ref this); /* MapLayer.update */ }
}

public unsafe partial struct MapPresentation
{
    // MapPresentation.add (MapPresentation.cs:36)
    public void addMap(void* a1) { void* a0 = Native.Self(ref this); Native.List(a0).Add((nint)a1); }
    // MapPresentation.add (MapPresentation.cs:27)
    public void addMapGroup(void* a1) { void* a0 = Native.Self(ref this); Native.List(a0).Add((nint)a1); }
}

public unsafe partial struct Terrain
{
    // Terrain.Source.set (Terrain.cs:22)
    public void setMapSource(void* a1) { void* a0 = Native.Self(ref this); Native.SetPtr(a0, "Terrain.MapSource", a1); }
}

public static unsafe partial class NativeMethods
{
    // GraphicSymbolSet.getCacheSize (SymbolSet.cs:79)
    public static uint iMPHNET_GraphicSymbolSet_getCacheSize(void* a0) { return Native.Get<uint>(a0, "GraphicSymbolSetCacheSize"); }
    // GraphicSymbolSet.getUsedCacheSize (SymbolSet.cs:93): the stand-in draws no symbols, so it caches none.
    public static uint iMPHNET_GraphicSymbolSet_getUsedCacheSize(void* a0) { return Native.Get<uint>(a0, "GraphicSymbolSetUsedCacheSize"); }
    // GraphicSymbolSet.setCacheSize (SymbolSet.cs:65)
    public static void iMPHNET_GraphicSymbolSet_setCacheSize(void* a0, uint a1) { Native.Set(a0, "GraphicSymbolSetCacheSize", a1); }
    // NITFBasicPresentation.Source.set (NITFSource.cs:84)
    public static bool iMPHNET_NITFBasicPresentation_setSource(void* a0, void* a1) { Native.SetPtr(a0, "NITFBasicPresentation.Source", a1); return a1 != null; }
    // NITFSource.FileName.get (NITFSource.cs:41)
    public static sbyte* iMPHNET_NITFSource_getFileName(void* a0) { return Native.AStr(a0, "NITFSource.FileName"); }
    // NITFSource.load (NITFSource.cs:20)
    public static bool iMPHNET_NITFSource_loadFile(void* a0, sbyte* a1) { string path = Native.FromA(a1); Native.Set(a0, "NITFSource.FileName", path); return System.IO.File.Exists(path); }
    // SymbolService.addSymbolSet (SymbolSet.cs:119)
    public static bool iMPHNET_SymbolService_addSymbolSet(void* a0, void* a1) { Native.List(a0).Add((nint)a1); return true; }
    // SymbolSet.getType (SymbolSet.cs:27)
    public static NorraRia.SymbolSet.SymbolSetType iMPHNET_SymbolSet_getType(void* a0) { return Native.Get<NorraRia.SymbolSet.SymbolSetType>(a0, "SymbolSetType"); }
    // StyleSheet.saveToString (StyleSheet.cs:94)
    public static void free(void* a0) { System.Runtime.InteropServices.Marshal.FreeHGlobal((nint)a0); }
    // MapSet.addMap (MapSet.cs:262 MapSet.cs:279)
    public static void MapSet_addMap(void* a0, void* a1, void* a2 = null) { Native.List(a0).Add((nint)a1); }
    // MapSet.startCopy (MapSet.cs:447)
    public static NorraRia.MappingErrorCode MapSet_attachCopyTiledMapSource(void* a0, void* a1, void* a2) { return MapSet_attachCopyTiledMapSource(a0, a1, CopyDirective.OVERWRITE); }
    public static NorraRia.MappingErrorCode MapSet_attachCopyTiledMapSource(void* a0, void* a1, NorraRia.CopyDirective a2) { Native.List(a0).Add((nint)a1); return MappingErrorCode.MAPPING_COPY_SUCCESSFUL; }
    // MapSet.clear (MapSet.cs:520)
    public static void MapSet_clear(void* a0) { Native.List(a0).Clear(); }
    // MapSet.copy (MapSet.cs:377 MapSet.cs:404)
    public static NorraRia.MappingErrorCode MapSet_copyTiledMapSource(void* a0, void* a1, void* a2) { return Native.List(a2).Contains((nint)a1) ? MapSet_copyTiledMapSource(a0, a1, CopyDirective.OVERWRITE) : MappingErrorCode.MAPPING_COPY_FAILED; }
    public static NorraRia.MappingErrorCode MapSet_copyTiledMapSource(void* a0, void* a1, NorraRia.CopyDirective a2) { Native.List(a0).Add((nint)a1); return MappingErrorCode.MAPPING_COPY_SUCCESSFUL; }
    // MapSet.MapsPath.get (MapSet.cs:241)
    public static char* MapSet_getBackgroundLayerPath(void* a0) { return Native.WStr(a0, "MapSet.MapsPath"); }
    // MapSet.CurrentUser.get (MapSet.cs:562)
    public static char* MapSet_getCurrentUser(void* a0) { return Native.WStr(a0, "MapSet.CurrentUser"); }
    // MapSet.getMapCopyPercentComplete (MapSet.cs:494)
    public static double MapSet_getMapCopyPercentComplete(void* a0, void* a1) { return Native.List(a0).Contains((nint)a1) ? 100.0 : 0.0; }
    // MapSet.getMapCopyStatus (MapSet.cs:472)
    public static NorraRia.MappingErrorCode MapSet_getMapCopyStatus(void* a0, void* a1) { return Native.List(a0).Contains((nint)a1) ? MappingErrorCode.MAPPING_COPY_SUCCESSFUL : MappingErrorCode.MAPPING_ERROR_NO_COPY_INITIATED; }
    // MapSet.isEmpty (MapSet.cs:508)
    public static bool MapSet_isEmpty(void* a0) { return Native.List(a0).Count == 0; }
    // MapSet.reloadMap (MapSet.cs:578)
    public static bool MapSet_reloadMap(void* a0, void* a1) { return Native.List(a0).Contains((nint)a1); }
    // MapSet.MapsPath.set (MapSet.cs:220)
    public static bool MapSet_setBackgroundLayerPath(void* a0, sbyte* a1) { Native.Set(a0, "MapSet.MapsPath", Native.FromA(a1)); return true; }
    // MapSet.CurrentUser.set (MapSet.cs:552)
    public static void MapSet_setCurrentUser(void* a0, sbyte* a1) { Native.Set(a0, "MapSet.CurrentUser", Native.FromA(a1)); }
    // MapStyleSheet.add (StyleSheet.cs:237)
    public static void MapStyleSheet_addStyle(void* a0, void* a1) { Native.List(a0).Add((nint)a1); }
    // MapStyleSheet.apply (StyleSheet.cs:157 StyleSheet.cs:160 StyleSheet.cs:177 StyleSheet.cs:180 StyleShe)
    public static void MapStyleSheet_apply(void* a0, void* a1, NorraRia.StyleSheet.ApplyMode a2) { var l = Native.List(a1, "styleSheets"); if (a2 == StyleSheet.ApplyMode.ApplyMode_Replace) l.Clear(); l.Add((nint)a0); }
    // NetCDFMapSource.NetCDFColorMode.get (AMLMapSource.cs:30)
    public static NorraRia.ColorMode NetCDFMapSource_getGreyScaleColorMode(void* a0) { return Native.Get<NorraRia.ColorMode>(a0, "NetCDFMapSource.NetCDFColorMode"); }
    // NetCDFMapSource.Intensity.get (AMLMapSource.cs:64)
    public static int NetCDFMapSource_getIntensity(void* a0) { return Native.Get<int>(a0, "NetCDFMapSource.Intensity"); }
    // NetCDFMapSource.getNoDataValue (AMLMapSource.cs:99)
    public static double NetCDFMapSource_getReplacementValue(void* a0) { return Native.Get<double>(a0, "NetCDFMapSourceNoDataValue"); }
    // NetCDFMapSource.hasNoDataValue (AMLMapSource.cs:89)
    public static bool NetCDFMapSource_getReplacementValueIsEnabled(void* a0) { return Native.Get<bool>(a0, "NetCDFMapSource.hasNoDataValue"); }
    // NetCDFMapSource.setNoDataValue (AMLMapSource.cs:80)
    public static void NetCDFMapSource_setReplacementValueIsEnabled(void* a0, bool a1, double a2) { Native.Set(a0, "NetCDFMapSourceNoDataValue", (a1, a2)); }
    // S57FileInformation.getComment (S57DataSet.cs:44)
    public static sbyte* S57FileInformation_getComment(void* a0) { return Native.AStr(a0, "S57FileInformationComment"); }
    // S57FileInformation.getFileName (S57DataSet.cs:26)
    public static sbyte* S57FileInformation_getFile(void* a0) { return Native.AStr(a0, "S57FileInformationFileName"); }
    // S57FileInformation.getNumberOfMetaDataRecords (S57DataSet.cs:121)
    public static int S57FileInformation_getNumberOfMetaDataRecords(void* a0) { return Native.Get<int>(a0, "S57FileInformationNumberOfMetaDataRecords"); }
    // S57FileInformation.getNavigationalPurposeID (S57DataSet.cs:105)
    public static uint S57FileInformation_getS57NavigationalPurposeId(void* a0) { return Native.Get<uint>(a0, "S57FileInformationNavigationalPurposeID"); }
    // S57FileInformation.getNavigationalPurpose (S57DataSet.cs:82)
    public static sbyte* S57FileInformation_getS57NavigationalPurposeValue(void* a0) { return Native.AStr(a0, "S57FileInformationNavigationalPurpose"); }
    // S57FileInformation.usingS57NavigationalPurpose (S57DataSet.cs:64)
    public static bool S57FileInformation_isS57FileCommentFormat(void* a0) { return Native.Get<bool>(a0, "S57FileInformation.usingS57NavigationalPurpose"); }
    // S63DataSet.getMultipleSAKeys (S57DataSet.cs:346)
    public static bool S63DataSet_getMultipleSAKeys(void* a0) { return Native.Get<bool>(a0, "S63DataSetMultipleSAKeys"); }
    // S63DataSet.setGPSTime (S57DataSet.cs:279)
    public static void S63DataSet_setGPSTime(void* a0, uint a1) { Native.Set(a0, "S63DataSetGPSTime", a1); }
    // S63DataSet.setMultipleSAKeys (S57DataSet.cs:325)
    public static void S63DataSet_setMultipleSAKeys(void* a0, bool a1) { Native.Set(a0, "S63DataSetMultipleSAKeys", a1); }
    // S63FileInformation.validateProductRecord (S57DataSet.cs:403)
    public static int S63FileInformation_validateProductRecord(void* a0) { return 0; }
    // StyleSheet.clear (StyleSheet.cs:60)
    public static void StyleSheet_clear(void* a0) { Native.Set<string>(a0, "StyleSheet.Text", null); Native.List(a0).Clear(); }
    // StyleSheet.loadFromFile (StyleSheet.cs:111)
    public static bool StyleSheet_loadFromFile(void* a0, sbyte* a1) { string path = Native.FromA(a1); if (!System.IO.File.Exists(path)) return false; Native.Set(a0, "StyleSheet.Text", System.IO.File.ReadAllText(path)); return true; }
    // StyleSheet.loadFromString (StyleSheet.cs:76)
    public static bool StyleSheet_loadFromString(void* a0, sbyte* a1) { Native.Set(a0, "StyleSheet.Text", Native.FromA(a1)); return a1 != null; }
    // StyleSheet.saveToFile (StyleSheet.cs:128)
    public static bool StyleSheet_saveToFile(void* a0, sbyte* a1, NorraRia.StyleSheet.FileFormat a2) { System.IO.File.WriteAllText(Native.FromA(a1), Native.Get(a0, "StyleSheet.Text", "")); return true; }
    // StyleSheet.saveToString (StyleSheet.cs:90)
    public static sbyte* StyleSheet_saveToString(void* a0, NorraRia.StyleSheet.FileFormat a1) { return (sbyte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(Native.Get(a0, "StyleSheet.Text", "")); }
    // StyleSheet.Count.get (StyleSheet.cs:49)
    public static int StyleSheet_size(void* a0) { return Native.List(a0).Count; }
    // TerrainSource.getDefaultCacheSize (TerrainSource.cs:49)
    public static uint TerrainSource_getDefaultCacheSize() { return Native.Get<uint>(Native.Root, "TerrainSourceDefaultCacheSize"); }
    // TerrainSource.ThemeName.get (TerrainSource.cs:19)
    public static sbyte* TerrainSource_getThemePath(void* a0) { return Native.AStr(a0, "TerrainSource.ThemeName"); }
    // TerrainSource.setDefaultCacheSize (TerrainSource.cs:39)
    public static void TerrainSource_setDefaultCacheSize(uint a0) { Native.Set(Native.Root, "TerrainSourceDefaultCacheSize", a0); }
}

public unsafe partial struct ADRGMapSource
{
    // ADRGMapSource.ADRGCategory.get (ADRGMapSource.cs:33)
    public static char* ADRGCategoryGet(void* a0) { return Native.WStr(a0, "ADRGMapSource.ADRGCategory"); }
    // ADRGMapSource.ADRGColorMode.get (ADRGMapSource.cs:17)
    public static ColorMode ADRGColorModeGet(void* a0) { return Native.Get<ColorMode>(a0, "ADRGMapSource.ADRGColorMode"); }
    // ADRGMapSource.Intensity.get (ADRGMapSource.cs:42)
    public static int IntensityGet(void* a0) { return Native.Get<int>(a0, "ADRGMapSource.Intensity"); }
}

public unsafe partial struct CADRGMapSource
{
    // CADRGMapSource.CADRGCategory.get (CADRGMapSource.cs:51)
    public static char* CADRGCategoryGet(void* a0) { return Native.WStr(a0, "CADRGMapSource.CADRGCategory"); }
    // CADRGMapSource.CADRGColorMode.get (CADRGMapSource.cs:38)
    public static ColorMode CADRGColorModeGet(void* a0) { return Native.Get<ColorMode>(a0, "CADRGMapSource.CADRGColorMode"); }
}

public unsafe partial struct CIBMapSource
{
    // CIBMapSource.CIBProductLevel.get (CIBMapSource.cs:47)
    public static uint CIBProductLevelGet(void* a0) { return Native.Get<uint>(a0, "CIBMapSource.CIBProductLevel"); }
    // CIBMapSource.DataSetName.get (CIBMapSource.cs:38)
    public static char* DataSetNameGet(void* a0) { return Native.WStr(a0, "CIBMapSource.DataSetName"); }
}

public unsafe partial struct Object
{
}

public unsafe partial struct RPFMapSource
{
    // RPFMapSource.Intensity.get (RPFMapSource.cs:17)
    public static int IntensityGet(void* a0) { return Native.Get<int>(a0, "RPFMapSource.Intensity"); }
}

public unsafe partial struct S57MapGroup
{
    // S57MapGroup.ColorTable.get (S57MapGroup.cs:30)
    public static NorraRia.S57MapLayer.ColorType ColorTableGet(void* a0) { return Native.Get<NorraRia.S57MapLayer.ColorType>(a0, "S57MapGroup.ColorTable"); }
    // S57MapGroup.ColorTable.set (S57MapGroup.cs:48 S57MapGroup.cs:50 S57MapGroup.cs:52)
    public static void ColorTableSet(void* a0, NorraRia.S57MapLayer.ColorType a1) { Native.Set(a0, "S57MapGroup.ColorTable", a1); }
    // S57MapGroup.Fill.get (S57MapGroup.cs:152)
    public static NorraRia.FillStyle* FillGet(void* a0) { return Native.Ptr<NorraRia.FillStyle>(a0, "S57MapGroup.Fill"); }
    // S57MapGroup.Fill.set (S57MapGroup.cs:145)
    public static void FillSet(void* a0, void* a1) { Native.SetPtr(a0, "S57MapGroup.Fill", a1); }
    // S57MapGroup.Font.set (S57MapGroup.cs:180)
    public static void FontSet(void* a0, void* a1) { Native.SetPtr(a0, "S57MapGroup.Font", a1); }
    // S57MapGroup.getS57Map (S57MapGroup.cs:202)
    public static NorraRia.S57VectorMap* GetMapS57(void* a0, void* a1) { return Native.Ptr<NorraRia.S57VectorMap>(a0, "S57MapGroupS57Map"); }
    // S57MapGroup.LineFeaturesStyle.get (S57MapGroup.cs:118)
    public static NorraRia.LineStyle* LineStyleGet(void* a0) { return Native.Ptr<NorraRia.LineStyle>(a0, "S57MapGroup.LineFeaturesStyle"); }
    // S57MapGroup.LineFeaturesStyle.set (S57MapGroup.cs:111)
    public static void LineStyleSet(void* a0, void* a1) { Native.SetPtr(a0, "S57MapGroup.LineFeaturesStyle", a1); }
    // S57MapGroup.LineWidth.get (S57MapGroup.cs:131)
    public static int LineWidthGet(void* a0) { return Native.Get<int>(a0, "S57MapGroup.LineWidth"); }
    // S57MapGroup.LineWidth.set (S57MapGroup.cs:135)
    public static void LineWidthSet(void* a0, int a1) { Native.Set(a0, "S57MapGroup.LineWidth", a1); }
    // S57MapGroup.MapColor.get (S57MapGroup.cs:189)
    public static uint MapColorGet(void* a0) { return Color.Pack(Native.Ptr<Color>(a0, "S57MapGroup.MapColor"), Color.ColorFormat.RGBA); }
    // S57MapGroup.S52VisibilityState.get (S57MapGroup.cs:62)
    public static bool S52VisibilityStateGet(void* a0) { return Native.Get<bool>(a0, "S57MapGroup.S52VisibilityState"); }
    // S57MapGroup.S52VisibilityState.set (S57MapGroup.cs:66)
    public static void S52VisibilityStateSet(void* a0, bool a1) { Native.Set(a0, "S57MapGroup.S52VisibilityState", a1); }
    // S57MapGroup.setMapSource (S57MapGroup.cs:19)
    public static void SetMapSource(void* a0, void* a1) { Native.Set(a0, "S57MapGroupMapSource", (nint)a1); }
    // S57MapGroup.PointSymbol.get (S57MapGroup.cs:84)
    public static NorraRia.Symbol* SymbolGet(void* a0) { return Native.Ptr<NorraRia.Symbol>(a0, "S57MapGroup.PointSymbol"); }
    // S57MapGroup.PointSymbol.set (S57MapGroup.cs:77)
    public static void SymbolSet(void* a0, void* a1) { Native.SetPtr(a0, "S57MapGroup.PointSymbol", a1); }
    // S57MapGroup.SymbolSize.get (S57MapGroup.cs:97)
    public static int SymbolSizeGet(void* a0) { return Native.Get<int>(a0, "S57MapGroup.SymbolSize"); }
    // S57MapGroup.SymbolSize.set (S57MapGroup.cs:101)
    public static void SymbolSizeSet(void* a0, int a1) { Native.Set(a0, "S57MapGroup.SymbolSize", a1); }
    // S57MapGroup.TextSize.get (S57MapGroup.cs:165)
    public static int TextSizeGet(void* a0) { return Native.Get<int>(a0, "S57MapGroup.TextSize"); }
    // S57MapGroup.TextSize.set (S57MapGroup.cs:169)
    public static void TextSizeSet(void* a0, int a1) { Native.Set(a0, "S57MapGroup.TextSize", a1); }
}

public unsafe partial struct S57MapSourceGroup
{
    // S57MapSourceGroup.ColorType.get (S57MapSourceGroup.cs:129)
    public static S57MapLayer.ColorType ColorTypeGet(void* a0) { return Native.Get<S57MapLayer.ColorType>(a0, "S57MapSourceGroup.ColorType"); }
    // S57MapSourceGroup.Coverage.get (S57MapSourceGroup.cs:149)
    public static char* CoverageGet(void* a0) { return Native.WStr(a0, "S57MapSourceGroup.Coverage"); }
    // S57MapSourceGroup.DatabaseName.get (S57MapSourceGroup.cs:109)
    public static char* DatabaseNameGet(void* a0) { return Native.WStr(a0, "S57MapSourceGroup.DatabaseName"); }
    // S57MapSourceGroup.Expression.get (S57MapSourceGroup.cs:182)
    public static char* ExpressionGet(void* a0) { return Native.WStr(a0, "S57MapSourceGroup.Expression"); }
    // S57MapSourceGroup.Expression.set (S57MapSourceGroup.cs:164)
    public static bool ExpressionSet(void* a0, sbyte* a1) { Native.Set(a0, "S57MapSourceGroup.Expression", Native.FromA(a1)); return true; }
    // S57MapSourceGroup.FeatureClass.get (S57MapSourceGroup.cs:193)
    public static char* FeatureClassGet(void* a0) { return Native.WStr(a0, "S57MapSourceGroup.FeatureClass"); }
    // S57MapSourceGroup.FeatureCode.get (S57MapSourceGroup.cs:203)
    public static uint FeatureCodeGet(void* a0) { return Native.Get<uint>(a0, "S57MapSourceGroup.FeatureCode"); }
    // S57MapSourceGroup.FeatureType.get (S57MapSourceGroup.cs:88)
    public static S57FeatureType FeatureTypeGet(void* a0) { return Native.Get<S57FeatureType>(a0, "S57MapSourceGroup.FeatureType"); }
    // S57MapSourceGroup.FontSize.get (S57MapSourceGroup.cs:211)
    public static uint FontSizeGet(void* a0) { return Native.Get<uint>(a0, "S57MapSourceGroup.FontSize"); }
    // S57MapSourceGroup.getAvailableAttributesList (S57MapSourceGroup.cs:250)
    public static void* GetAvailableAttributes(void* a0) { return Native.Child<Object>(a0, "S57MapSourceGroup.Attributes"); }
    // S57MapSourceGroup.Library.get (S57MapSourceGroup.cs:221)
    public static char* LibraryGet(void* a0) { return Native.WStr(a0, "S57MapSourceGroup.Library"); }
    // S57MapSourceGroup.LineWidth.get (S57MapSourceGroup.cs:231)
    public static uint LineWidthGet(void* a0) { return Native.Get<uint>(a0, "S57MapSourceGroup.LineWidth"); }
    // S57MapSourceGroup.MapFillStyle.get (S57MapSourceGroup.cs:48)
    public static NorraRia.FillStyle* MapFillStyleGet(void* a0) { return Native.Ptr<NorraRia.FillStyle>(a0, "S57MapSourceGroup.MapFillStyle"); }
    // S57MapSourceGroup.MapLineStyle.get (S57MapSourceGroup.cs:33)
    public static NorraRia.LineStyle* MapLineStyleGet(void* a0) { return Native.Ptr<NorraRia.LineStyle>(a0, "S57MapSourceGroup.MapLineStyle"); }
    // S57MapSourceGroup.MapSymbol.get (S57MapSourceGroup.cs:63)
    public static NorraRia.Symbol* MapSymbolGet(void* a0) { return Native.Ptr<NorraRia.Symbol>(a0, "S57MapSourceGroup.MapSymbol"); }
    // S57MapSourceGroup.S52VisibilityState.get (S57MapSourceGroup.cs:239)
    public static bool S52VisibilityStateGet(void* a0) { return Native.Get<bool>(a0, "S57MapSourceGroup.S52VisibilityState"); }
    // S57MapSourceGroup.SymbolSize.get (S57MapSourceGroup.cs:76)
    public static uint SymbolSizeGet(void* a0) { return Native.Get<uint>(a0, "S57MapSourceGroup.SymbolSize"); }
    // S57MapSourceGroup.updateDefaultS57Attributes (S57MapSourceGroup.cs:24)
    public static bool UpdateDefaultS57Attributes(void* a0, void* a1) { Native.SetPtr(a0, "S57MapSourceGroup.DefaultAttributes", a1); return true; }
}

public unsafe partial struct S57VectorMap
{
    // S57VectorMap.ColorTable.get (S57VectorMap.cs:43)
    public static NorraRia.S57MapLayer.ColorType ColorTableGet(void* a0) { return Native.Get<NorraRia.S57MapLayer.ColorType>(a0, "S57VectorMap.ColorTable"); }
    // S57VectorMap.ColorTable.set (S57VectorMap.cs:62 S57VectorMap.cs:64 S57VectorMap.cs:66)
    public static void ColorTableSet(void* a0, NorraRia.S57MapLayer.ColorType a1) { Native.Set(a0, "S57VectorMap.ColorTable", a1); }
    // S57VectorMap.MapName.get (S57VectorMap.cs:105)
    public static sbyte* MapNameGet(void* a0) { return Native.AStr(a0, "S57VectorMap.MapName"); }
    // S57VectorMap.MapName.set (S57VectorMap.cs:94)
    public static void MapNameSet(void* a0, sbyte* a1) { Native.Set(a0, "S57VectorMap.MapName", Native.FromA(a1)); }
    // S57VectorMap.S52VisibilityState.get (S57VectorMap.cs:77)
    public static bool S52VisibilityStateGet(void* a0) { return Native.Get<bool>(a0, "S57VectorMap.S52VisibilityState"); }
    // S57VectorMap.S52VisibilityState.set (S57VectorMap.cs:81)
    public static void S52VisibilityStateSet(void* a0, bool a1) { Native.Set(a0, "S57VectorMap.S52VisibilityState", a1); }
    // S57VectorMap.setMapSource (S57VectorMap.cs:23 S57VectorMap.cs:32)
    public static void SetMapSource(void* a0, void* a1) { Native.Set(a0, "S57VectorMapMapSource", (nint)a1); }
}

public unsafe partial struct VectorMap
{
    // VectorMap.Fill.get (VectorMap.cs:121)
    public static NorraRia.FillStyle* FillGet(void* a0) { return Native.Ptr<NorraRia.FillStyle>(a0, "VectorMap.Fill"); }
    // VectorMap.Fill.set (VectorMap.cs:114)
    public static void FillSet(void* a0, void* a1) { Native.SetPtr(a0, "VectorMap.Fill", a1); }
    // VectorMap.Font.get (VectorMap.cs:156)
    public static NorraRia.FontStyle* FontGet(void* a0) { return Native.Ptr<NorraRia.FontStyle>(a0, "VectorMap.Font"); }
    // VectorMap.Font.set (VectorMap.cs:149)
    public static void FontSet(void* a0, void* a1) { Native.SetPtr(a0, "VectorMap.Font", a1); }
    // VectorMap.LineFeaturesStyle.get (VectorMap.cs:86)
    public static NorraRia.LineStyle* LineStyleGet(void* a0) { return Native.Ptr<NorraRia.LineStyle>(a0, "VectorMap.LineFeaturesStyle"); }
    // VectorMap.LineFeaturesStyle.set (VectorMap.cs:79)
    public static void LineStyleSet(void* a0, void* a1) { Native.SetPtr(a0, "VectorMap.LineFeaturesStyle", a1); }
    // VectorMap.LineWidth.get (VectorMap.cs:99)
    public static int LineWidthGet(void* a0) { return Native.Get<int>(a0, "VectorMap.LineWidth"); }
    // VectorMap.LineWidth.set (VectorMap.cs:103)
    public static void LineWidthSet(void* a0, int a1) { Native.Set(a0, "VectorMap.LineWidth", a1); }
    // VectorMap.OutlineColor.get (VectorMap.cs:197)
    public static NorraRia.Color* OutlineColorGet(void* a0) { return Native.Ptr<NorraRia.Color>(a0, "VectorMap.OutlineColor"); }
    // VectorMap.OutlineFade.get (VectorMap.cs:182)
    public static float OutlineFadeGet(void* a0) { return Native.Get<float>(a0, "VectorMap.OutlineFade"); }
    // VectorMap.OutlineFade.set (VectorMap.cs:186)
    public static void OutlineFadeSet(void* a0, float a1) { Native.Set(a0, "VectorMap.OutlineFade", a1); }
    // VectorMap.OutlineSize.get (VectorMap.cs:171)
    public static uint OutlineSizeGet(void* a0) { return Native.Get<uint>(a0, "VectorMap.OutlineSize"); }
    // VectorMap.OutlineSize.set (VectorMap.cs:175)
    public static void OutlineSizeSet(void* a0, uint a1) { Native.Set(a0, "VectorMap.OutlineSize", a1); }
    // VectorMap.PointSymbol.get (VectorMap.cs:47)
    public static NorraRia.Symbol* SymbolGet(void* a0) { return Native.Ptr<NorraRia.Symbol>(a0, "VectorMap.PointSymbol"); }
    // VectorMap.PointSymbol.set (VectorMap.cs:36)
    public static void SymbolSet(void* a0, void* a1) { Native.SetPtr(a0, "VectorMap.PointSymbol", a1); }
    // VectorMap.SymbolSize.get (VectorMap.cs:62)
    public static int SymbolSizeGet(void* a0) { return Native.Get<int>(a0, "VectorMap.SymbolSize"); }
    // VectorMap.SymbolSize.set (VectorMap.cs:68)
    public static void SymbolSizeSet(void* a0, int a1) { Native.Set(a0, "VectorMap.SymbolSize", a1); }
    // VectorMap.TextAlignment.set (VectorMap.cs:219 VectorMap.cs:220 VectorMap.cs:221 VectorMap.cs:222 VectorMap.cs)
    public static void TextAlignmentSet(void* a0, NorraRia.VectorMap.HorizontalAlignment a1, NorraRia.VectorMap.VerticalAlignment a2) { Native.Set(a0, "VectorMap.TextAlignment", (a1, a2)); }
    // VectorMap.TextFormat.get (VectorMap.cs:255)
    public static char* TextFormatGet(void* a0) { return Native.WStr(a0, "VectorMap.TextFormat"); }
    // VectorMap.TextOffset.set (VectorMap.cs:242)
    public static void TextOffsetSet(void* a0, int a1, int a2) { Native.Set(a0, "VectorMap.TextOffset", (a1, a2)); }
    // VectorMap.TextSize.get (VectorMap.cs:134)
    public static int TextSizeGet(void* a0) { return Native.Get<int>(a0, "VectorMap.TextSize"); }
    // VectorMap.TextSize.set (VectorMap.cs:138)
    public static void TextSizeSet(void* a0, int a1) { Native.Set(a0, "VectorMap.TextSize", a1); }
}

