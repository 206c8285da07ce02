using System;
using System.IO;
using EngineUtils;
using P1.ImageSdk;

namespace ImageEngine.Contract
{
    /// <summary>
    /// Entry to the image engine: opens raw images through the raw-image SDK and joins the two
    /// halves of a multi-head capture.
    /// </summary>
    public static class EntryPoint
    {
        public static void SetLogger(ILogger logger)
        {
            Logger.SetLogger(logger);
        }

        public static IRawImage CreateImage(string path)
        {
            return new RawImageFile(new RawImage(path), path);
        }

        public static IRawImage CreateImage(RawImage image)
        {
            return new RawImageFile(image, null);
        }

        /// <summary>
        /// True when the file exists and the SDK can read it as a raw image.
        /// </summary>
        public static bool ImageExists(string path)
        {
            if (!File.Exists(path))
                return false;
            try
            {
                new RawImage(path);
                return true;
            }
            catch (Exception e)
            {
                Logger.LogError(e, $"Can't read image {path}.");
                return false;
            }
        }

        /// <summary>
        /// The master (left) and slave (right) halves side by side: the compound takes the master's
        /// capture data, the summed width and the taller height.
        /// </summary>
        public static IRawImage CreateCompoundImage(IHaveAuxAndMetaDataOfImage master, IHaveAuxAndMetaDataOfImage slave)
        {
            var m = master.Metadata;
            var s = slave.Metadata;
            var metadata = new ImageMetadata(m, m.Width + s.Width, Math.Max(m.Height, s.Height), m.Orientation, m.CameraSerialNo);
            return new RawImageFile(master.UniqueId, metadata);
        }

        /// <summary>
        /// The path both head files share: the master's folder and extension with the common start
        /// of both names, e.g. "A_0001L.IIQ" and "A_0001R.IIQ" give "A_0001.IIQ".
        /// </summary>
        public static string CreateCompoundImagePath(string masterPath, string slavePath)
        {
            var m = Path.GetFileNameWithoutExtension(masterPath);
            var s = Path.GetFileNameWithoutExtension(slavePath);
            var length = 0;
            while (length < m.Length && length < s.Length && m[length] == s[length])
                ++length;
            return Path.Combine(Path.GetDirectoryName(masterPath) ?? string.Empty, m.Substring(0, length) + Path.GetExtension(masterPath));
        }
    }
}
