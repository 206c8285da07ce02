using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SolviZa
{
    public enum S57FeatureType
    {
        S57NoFeature,
        S57Point,
        S57Line,
        S57Area,
        S57PointText,
        S57LineText,
        S57AreaText,
        S57Point3D
    }

    /// <summary>The outcome of an advanced-mapping call (copies, server and native data access).</summary>
    public enum AdvancedMappingReturnCode
    {
        NoError,
        CopySuccessful,
        CopyFailed,
        CopyInProgress,
        CopyNotAllowed,
        CopyOutOfMemory,
        CopyStopped,
        NoCopyInitiated,
        InvalidInputParameters,
        NoServerAccessInitiated,
        ServerAccessSuccessful,
        ServerAccessFailed,
        ServerAccessInProgress,
        UnableToConnectToServer,
        NativeDataAccessSuccessful,
        NativeDataAccessFailed,
        NativeDataAccessInProgress
    }

    /// <summary>The nine anchor points of a text box.</summary>
    public enum Alignment
    {
        TopLeft,
        TopCenter,
        TopRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        BottomLeft,
        BottomCenter,
        BottomRight
    }

    /// <summary>An attribute (name and value) that vector features can be styled by.</summary>
    public class VectorAttribute
    {
        public VectorAttribute(string name, string value) { Name = name; Value = value; }

        public string Name { get; }
        public string Value { get; }
    }

    internal static class TypeConvert
    {
        /// <summary>The attributes kept in a native attribute list as name/value pairs.</summary>
        internal static unsafe List<VectorAttribute> toVectorAttributeslist(void* nativeList)
        {
            var pairs = NorraRia.Native.Get(nativeList, "attributes", new List<KeyValuePair<string, string>>());
            return pairs.Select(p => new VectorAttribute(p.Key, p.Value)).ToList();
        }
    }

    /// <summary>The S-57 feature a source describes.</summary>
    public class S57FeatureSource
    {
        public int getFeatureCode() { return FeatureCode; }
        public string getFeatureName() { return FeatureName; }
        public S57FeatureType getFeatureType() { return FeatureType; }
        public string getDatabaseName() { return DatabaseName; }
        public MapExtent getExtent() { return Extent; }
        public uint getNavigationalPurposeID() { return NavigationalPurposeID; }
        public uint getDisplayPriority() { return DisplayPriority; }

        public int FeatureCode { get; set; }
        public string FeatureName { get; set; }
        public S57FeatureType FeatureType { get; set; }
        public string DatabaseName { get; set; }
        public MapExtent Extent { get; set; }
        public uint NavigationalPurposeID { get; set; }
        public uint DisplayPriority { get; set; }
    }

    public class S57FeatureRecord
    {
        public S57Information S57Info { get; set; }
    }

    public class S57Feature
    {
        public S57Information S57Info { get; set; }
    }

    /// <summary>A metadata record of an S-57 file, found by its tag.</summary>
    public class S57MetaDataRecord
    {
        private readonly string _tag;

        public S57MetaDataRecord(string tag) { _tag = tag; }

        public string getRecordTag() { return _tag; }
    }

    /// <summary>A set of S-57 chart files.</summary>
    public class S57DataSet : BaseObject
    {
        protected readonly List<string> _files = new List<string>();

        /// <summary>Takes one chart file; false if it does not exist.</summary>
        public virtual bool setFileName(string fileName)
        {
            _files.Clear();
            if (!File.Exists(fileName))
                return false;
            _files.Add(fileName);
            return true;
        }

        /// <summary>Takes the chart files; returns those that do not exist.</summary>
        public virtual List<string> setFileList(List<string> strFiles)
        {
            _files.Clear();
            _files.AddRange(strFiles.Where(File.Exists));
            return strFiles.Where(f => !File.Exists(f)).ToList();
        }

        public unsafe new NorraRia.Object* getNativeObject()
        {
            return base.getNativeObject();
        }
    }

    public partial class S57FileInformation
    {
        /// <summary>Reads the file's metadata records: the record tags listed in the native object.</summary>
        private unsafe void getMetaDataRecords()
        {
            foreach (string tag in NorraRia.Native.Get(getNativeObject(), "S57FileInformation.RecordTags", new List<string>()))
                recordList.Add(new S57MetaDataRecord(tag));
        }
    }

    public partial class S63DataSet
    {
        /// <summary>S-63 error codes and their text.</summary>
        private static readonly Dictionary<int, string> errorStrings = new Dictionary<int, string>
        {
            { 0, "No error" },
            { 1, "File not found" },
            { 2, "Cell permit not found" },
        };

        public bool setFileName(string fileName, int navigationalPurposeID)
        {
            return base.setFileName(fileName);
        }

        public List<string> setFileList(List<string> strFiles, int navigationalPurposeID)
        {
            return base.setFileList(strFiles);
        }

        /// <summary>Reads a cell permit file: each line that does not start with ':' is a permit.</summary>
        public List<KeyValuePair<int, string>> addCellPermitFile(string filename, bool overwrite)
        {
            var result = new List<KeyValuePair<int, string>>();
            if (!File.Exists(filename))
            {
                result.Add(new KeyValuePair<int, string>(1, filename));
                return result;
            }
            foreach (string line in File.ReadAllLines(filename).Where(l => l.Length > 0 && !l.StartsWith(":")))
                result.Add(new KeyValuePair<int, string>(0, line));
            return result;
        }

        public string getSAPublicKey(string fileName)
        {
            string file = getSAPublicKeyFile(fileName);
            return file != null && File.Exists(file) ? File.ReadAllText(file) : null;
        }

        public string getSAPublicKeyFile(string fileName)
        {
            return fileName ?? _files.Select(f => Path.Combine(Path.GetDirectoryName(f) ?? "", "IHO.PUB")).FirstOrDefault();
        }

        public static string getErrorString(int errorCode, string language)
        {
            return errorStrings.TryGetValue(errorCode, out var text) ? text : "Unknown error " + errorCode;
        }

        private unsafe int copyS63FileInformationList(List<S63FileInformation> s63FileInfoList, MapExtent areaOfInterest, int navigationalPurposeID)
        {
            foreach (string file in _files)
            {
                var info = NorraRia.Native.Create<NorraRia.S63FileInformation>();
                NorraRia.Native.Set(info, "S57FileInformationFileName", file);
                s63FileInfoList.Add(new S63FileInformation(info));
            }
            return s63FileInfoList.Count;
        }
    }

    /// <summary>A layer of S-57 chart data and its colour tables.</summary>
    public class S57MapLayer
    {
        public enum ColorType
        {
            DAY,
            DUSK,
            NIGHT,
            CUSTOM
        }
    }

    public partial class MapSet
    {
        /// <summary>Rebuilds the managed list of the set's tiled maps from the maps the engine holds.</summary>
        private unsafe void updateTiledMapReferences()
        {
            tiledMapReferences = new List<TiledMapSource>();
            foreach (nint map in NorraRia.Native.List(getNativeObject()))
            {
                if (IVCCLIFactory.GetCLIObject((NorraRia.Object*)map) is TiledMapSource tiled)
                    tiledMapReferences.Add(tiled);
            }
            GC.KeepAlive(this);
        }
    }

    /// <summary>Map styles applied through a style sheet.</summary>
    public class MapStyle : BaseObject
    {
        public unsafe new NorraRia.Object* getNativeObject()
        {
            return base.getNativeObject();
        }
    }

    /// <summary>A WMTS layer of a web map service.</summary>
    public class WMTSLayer : Container
    {
        public unsafe new NorraRia.WMTSLayer* getNativeObject()
        {
            return (NorraRia.WMTSLayer*)base.getNativeObject();
        }
    }

    /// <summary>An OGC 3D tile set added to a map layer.</summary>
    public class OGC3DTile : DisplayObject
    {
        public unsafe new NorraRia.Object* getNativeObject()
        {
            return (NorraRia.Object*)base.getNativeObject();
        }
    }

    /// <summary>The native receiver of map-set events (copy progress and confirmations).</summary>
    public struct NativeEventForwarder
    {
        private long _block;
    }

    /// <summary>Raised when the engine refuses an image.</summary>
    public class ImageException : Exception
    {
        public ImageException(string message) : base(message) { }

        internal static void ThrowImageError(NorraRia.ImageStruct.Error error)
        {
            throw new ImageException(error == NorraRia.ImageStruct.Error.UNKNOWN_IMAGE_TYPE ? "Unknown image type" : "The image could not be loaded");
        }
    }
}
