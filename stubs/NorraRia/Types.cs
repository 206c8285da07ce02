// Stands in for the native renderer NorraRia: its object types. Each is an opaque native block whose
// state lives in Native (keyed by the block's address); the nested enums are the renderer's value sets.
namespace NorraRia;

public partial struct ADRGMapSource
{
    private long _block;
}
public partial struct Angle
{
    private long _block;
}
public partial struct BaseMaterial
{
    private long _block;
}
public partial struct BasicGroup
{
    private long _block;
}
public partial struct BasicGroup3D
{
    private long _block;
}
public partial struct BasicMapSet
{
    private long _block;
}
public partial struct BasicPresentation
{
    private long _block;
}
public partial struct BasicPresentation3D
{
    private long _block;
}
public partial struct CADRGMapSource
{
    private long _block;
}
public partial struct CIBMapSource
{
    private long _block;
}
public partial struct Camera
{
    private long _block;
}
public partial struct Camera2D
{
    private long _block;
}
public partial struct Camera3D
{
    private long _block;
}
public partial struct Color
{
    private long _block;
    public enum ColorFormat { RGBA, ARGB, RGBAHex, RGB, BGR, BGRA, ColorARGB }
}
public partial struct Container
{
    private long _block;
}
public partial struct DisplayObject
{
    private long _block;
}
public partial struct EGM96
{
    private long _block;
}
public partial struct Field
{
    private long _block;
    public enum Format { FORMAT_NULL, FORMAT_INT32, FORMAT_FLOAT64, FORMAT_UTF8 }
    public enum Type { EMPTY_TYPE, NUMERIC_TYPE, STRING_TYPE }
}
public partial struct FillStyle
{
    private long _block;
}
public partial struct FontStyle
{
    private long _block;
}
public partial struct GeoArea
{
    private long _block;
}
public partial struct GeoCorridor
{
    private long _block;
}
public partial struct GeoExtent
{
    private long _block;
}
public partial struct GeoGroup
{
    private long _block;
}
public partial struct GeoGroup3D
{
    private long _block;
}
public partial struct GeoLine3D
{
    private long _block;
}
public partial struct GeoMarker3D
{
    private long _block;
}
public partial struct GeoMesh
{
    private long _block;
}
public partial struct GeoPoint
{
    private long _block;
}
public partial struct GeoPolygon
{
    private long _block;
}
public partial struct GeoPresentation
{
    private long _block;
}
public partial struct GeoPresentation3D
{
    private long _block;
}
public partial struct GeoPrimitive
{
    private long _block;
}
public partial struct GeoPrimitive3D
{
    private long _block;
}
public partial struct GeoString
{
    private long _block;
    public enum Axis { XAxis, YAxis }
    public enum HorizontalAlignment { Left, Center, Right }
    public enum VerticalAlignment { Top, Middle, Bottom }
}
public partial struct GeoSurface
{
    private long _block;
    public enum GeoSurfaceType { GeoSurfaceLines, GeoSurfaceLineStrip, GeoSurfaceLineLoop, GeoSurfaceTriangles, GeoSurfaceTriangleStrip, GeoSurfaceTriangleFan, GeoSurfaceQuads, GeoSurfaceQuadStrip, GeoSurfacePolygon }
}
public partial struct GeoTriangleMesh
{
    private long _block;
}
public partial struct GeoVideo
{
    private long _block;
}
public partial struct GeoidModel
{
    private long _block;
    public enum GeoidModelType { EGM96 }
}
public partial struct GraphicSymbolSet
{
    private long _block;
}
public partial struct ImageStruct
{
    private long _block;
    public enum Error { OK = 0, SUCCESS = 0, Failure = 1, UNKNOWN_IMAGE_TYPE = 2 }
}
public partial struct LatLongPoint
{
    private long _block;
}
public partial struct LineStyle
{
    private long _block;
}
public partial struct Map
{
    private long _block;
}
public partial struct MapDataRecord
{
    private long _block;
}
public partial struct MapGroup
{
    private long _block;
}
public partial struct MapLayer
{
    private long _block;
}
public partial struct MapPresentation
{
    private long _block;
}
public partial struct MapSection
{
    private long _block;
}
public partial struct MapSet
{
    private long _block;
}
public partial struct MapSource
{
    private long _block;
}
public partial struct MapStyleSheet
{
    private long _block;
}
public partial struct MarkerFill
{
    private long _block;
}
public partial struct MarkerLine
{
    private long _block;
}
public partial struct MeshGroup
{
    private long _block;
    public enum MeshGroupType { MeshGroupTriangles, MeshGroupTriangleStrip, MeshGroupTriangleFan, MeshGroupQuads, MeshGroupQuadStrip }
}
public partial struct MeshGroupIndices
{
    private long _block;
}
public partial struct MeshGroupRange
{
    private long _block;
}
public partial struct NITFBasicPresentation
{
    private long _block;
}
public partial struct NITFSource
{
    private long _block;
}
public partial struct NetCDFMapSource
{
    private long _block;
}
public partial struct Object
{
    private long _block;
    public enum PeerReference { HandlePtr }
}
public partial struct PickResult
{
    private long _block;
}
public partial struct Presentation
{
    private long _block;
}
public partial struct Presentation2D
{
    private long _block;
}
public partial struct Presentation3D
{
    private long _block;
}
public partial struct Primitive
{
    private long _block;
}
public partial struct Primitive2D
{
    private long _block;
}
public partial struct Primitive3D
{
    private long _block;
}
public partial struct PrimitiveGroup
{
    private long _block;
}
public partial struct PrimitiveGroup3D
{
    private long _block;
}
public partial struct RPFMapSource
{
    private long _block;
}
public partial struct RasterizerLayer
{
    private long _block;
}
public partial struct Record
{
    private long _block;
}
public partial struct Renderer
{
    private long _block;
}
public partial struct S57FileInformation
{
    private long _block;
}
public partial struct S57Information
{
    private long _block;
}
public partial struct S57MapGroup
{
    private long _block;
}
public partial struct S57MapLayer
{
    private long _block;
    public enum ColorType { Day, Dusk, Night, Custom }
}
public partial struct S57MapSourceGroup
{
    private long _block;
}
public partial struct S57VectorMap
{
    private long _block;
}
public partial struct S63DataSet
{
    private long _block;
}
public partial struct S63FileInformation
{
    private long _block;
}
public partial struct ScreenArc
{
    private long _block;
}
public partial struct ScreenCGM
{
    private long _block;
}
public partial struct ScreenChordArc
{
    private long _block;
}
public partial struct ScreenEllipse
{
    private long _block;
}
public partial struct ScreenGroup
{
    private long _block;
}
public partial struct ScreenGroupSymbol
{
    private long _block;
}
public partial struct ScreenImage
{
    private long _block;
}
public partial struct ScreenMarker
{
    private long _block;
}
public partial struct ScreenPresentation
{
    private long _block;
}
public partial struct ScreenPrimitive
{
    private long _block;
}
public partial struct ScreenRectangle
{
    private long _block;
}
public partial struct ScreenSectorArc
{
    private long _block;
}
public partial struct StyleSheet
{
    private long _block;
    public enum ApplyMode { ApplyMode_Append, ApplyMode_Replace }
    public enum FileFormat { Format_None }
}
public partial struct Symbol
{
    private long _block;
}
public partial struct SymbolService
{
    private long _block;
}
public partial struct SymbolSet
{
    private long _block;
    public enum SymbolSetType { eInvalid, eGraphicSymbolSet }
}
public partial struct Terrain
{
    private long _block;
}
public partial struct TileSource
{
    private long _block;
}
public partial struct TiledMapSource
{
    private long _block;
}
public partial struct VectorMap
{
    private long _block;
    public enum HorizontalAlignment { Left, Center, Right }
    public enum VerticalAlignment { Top, Middle, Bottom }
}
public partial struct Viewport
{
    private long _block;
    public enum ImageFormat { imageformat_bmp, imageformat_jpg, imageformat_png }
}
public partial struct Viewport2D
{
    private long _block;
}
public partial struct Viewport3D
{
    private long _block;
}
public partial struct WMTSLayer
{
    private long _block;
}
public partial struct WMTSService
{
    private long _block;
}
public partial struct WebService
{
    private long _block;
    public enum Protocol { HTTP }
}
public partial struct WebTerrainLayer
{
    private long _block;
}
public partial struct WebTerrainService
{
    private long _block;
}
public partial struct WebVectorLayer
{
    private long _block;
}
public partial struct WebVectorService
{
    private long _block;
}
public partial struct WorldArc
{
    private long _block;
}
public partial struct WorldArea
{
    private long _block;
}
public partial struct WorldChordArc
{
    private long _block;
}
public partial struct WorldGroup
{
    private long _block;
}
public partial struct WorldImage
{
    private long _block;
}
public partial struct WorldLine
{
    private long _block;
}
public partial struct WorldMarker
{
    private long _block;
}
public partial struct WorldMesh
{
    private long _block;
}
public partial struct WorldPolygon
{
    private long _block;
}
public partial struct WorldPresentation
{
    private long _block;
}
public partial struct WorldPresentation3D
{
    private long _block;
}
public partial struct WorldPrimitive
{
    private long _block;
}
public partial struct WorldPrimitive3D
{
    private long _block;
}
public partial struct WorldVolume
{
    private long _block;
}

public enum ColorMode { Monochrome, Color, DEFAULT_COLOR_GREYSCALE, DEFAULT_COLOR_HEAT }
public enum CopyDirective { OVERWRITE, COPY_NEWEST, CONFIRM_COPY }
public enum ScreenObjectBillboardMode { None, Billboard }
public enum S57FeatureType { S57NoFeature, S57Point, S57Line, S57Area, S57PointText, S57LineText, S57AreaText, S57Point3D, Point = S57Point, Line = S57Line, Area = S57Area, PointText = S57PointText, LineText = S57LineText, AreaText = S57AreaText, P3D = S57Point3D }
public enum MappingErrorCode { MAPPING_COPY_SUCCESSFUL, MAPPING_COPY_FAILED, MAPPING_COPY_IN_PROGRESS, MAPPING_COPY_NOT_ALLOWED, MAPPING_COPY_OUT_OF_MEMORY, MAPPING_COPY_STOPPED, MAPPING_ERROR_INVALID_INPUT_PARAMETERS, MAPPING_ERROR_NO_COPY_INITIATED, MAPPING_ERROR_NO_SERVER_ATTACH_INITIATED, MAPPING_ERROR_SERVER_ATTACH_FAILED, MAPPING_ERROR_SERVER_ATTACH_IN_PROGRESS, MAPPING_ERROR_UNABLE_TO_CONNECT_TO_SERVER, MAPPING_NATIVE_DATA_ATTACH_FAILED, MAPPING_NATIVE_DATA_ATTACH_IN_PROGRESS, MAPPING_NATIVE_DATA_ATTACH_SUCCESSFUL, MAPPING_SERVER_ATTACH_SUCCESSFUL }

// The fields the managed side reads straight from native records.
public unsafe partial struct S57Information
{
    public int featureID => Native.Get<int>(Native.Self(ref this), "featureID");
    public char* featureName => Native.WStr(Native.Self(ref this), "featureName");
    public S57FeatureType featureType => Native.Get<S57FeatureType>(Native.Self(ref this), "featureType");
    public char* databaseName => Native.WStr(Native.Self(ref this), "databaseName");
    public GeoExtent* extent => Native.Child<GeoExtent>(Native.Self(ref this), "extent");
    public uint navigationalPurpose => Native.Get<uint>(Native.Self(ref this), "navigationalPurpose");
    public uint displayPriority => Native.Get<uint>(Native.Self(ref this), "displayPriority");
}

public unsafe partial struct MapSection
{
    public char* Producer => Native.WStr(Native.Self(ref this), "Producer");
    public char* Version => Native.WStr(Native.Self(ref this), "Version");
    public char* VolumeName => Native.WStr(Native.Self(ref this), "VolumeName");
    public char* FileSystemName => Native.WStr(Native.Self(ref this), "FileSystemName");
    public char* VolumeSerialNumber => Native.WStr(Native.Self(ref this), "VolumeSerialNumber");
    public long CreatedDate => Native.Get<long>(Native.Self(ref this), "CreatedDate");
    public long ModifiedDate => Native.Get<long>(Native.Self(ref this), "ModifiedDate");
    public char* ModifiedBy => Native.WStr(Native.Self(ref this), "ModifiedBy");
}

public unsafe partial struct TileSource
{
    public char* ThemeName => Native.WStr(Native.Self(ref this), "ThemeName");
}
