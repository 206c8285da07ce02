/*
 * Wraps an SDK raw image as an IRawImage whose conversions give uniform grey RGB bitmaps sized
 * from a configurator. A caller gets a configurator from CreateConvertConfigurator, adjusts its
 * crop and output, then passes it back to Convert, ConvertAsync or GetCanvasDimensions, which read
 * it through the private Configurator type. OutputSize turns crop and output into pixel
 * dimensions. The private Bitmap fills that many pixels with NeutralGrey. The thumbnail is built
 * the same way once and cached until Dispose.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using ImageEngine.Contract;
using P1.ImageSdk;

namespace ImageEngine
{
    /// <summary>
    /// A raw image opened through the raw-image SDK. The SDK stand-in carries no pixel data, so
    /// conversions give a neutral mid-grey bitmap of the requested size.
    /// </summary>
    internal sealed class RawImageFile : IRawImage
    {
        /// <summary>
        /// The one grey level used both to fill every converted pixel and as the only occupied
        /// histogram bin.
        /// </summary>
        private const byte NeutralGrey = 128;
        private IBitmapImage _thumbnail;

        public RawImageFile(RawImage image, string path)
        {
            Metadata = new ImageMetadata(image);
            // The tag wins. Without it the path is used, and with no path either a new GUID in "N"
            // form (32 hex digits, no hyphens) is made, so the id is never null here.
            UniqueId = image.TagExists(TagId.ImageUniqueId) ? image.GetTag(TagId.ImageUniqueId).StringValue : path ?? Guid.NewGuid().ToString("N");
            // Only the path decides this: an image opened from memory with a unique-id tag still
            // counts as unsaved.
            IsSavedToDisk = path != null;
        }

        public RawImageFile(string uniqueId, ImageMetadata metadata)
        {
            UniqueId = uniqueId;
            Metadata = metadata;
        }

        public string UniqueId { get; }

        public ImageMetadata Metadata { get; }

        /// <summary>
        /// Built on first access from a full-frame crop at exactly 160×120, then cached until
        /// Dispose releases it.
        /// </summary>
        public IBitmapImage Thumbnail => _thumbnail ??= Convert(Configure(ConvertOutput.FromSize(new Size(160, 120))));

        public bool IsSavedToDisk { get; set; }

        public object CarryOn { get; set; }

        public IConvertConfigurator CreateConvertConfigurator(ConvertConfig prototype = default)
        {
            return new Configurator(prototype, new Rectangle(0, 0, Metadata.Width, Metadata.Height));
        }

        public IBitmapImage Convert(IConvertConfigurator canvasConfigurator)
        {
            // The casts need a configurator made by CreateConvertConfigurator; any other
            // IConvertConfigurator implementation throws InvalidCastException.
            var (width, height) = OutputSize((Configurator)canvasConfigurator);
            var crop = ((Configurator)canvasConfigurator).Crop;
            return new Bitmap(width, height, new Rect(crop.X, crop.Y, crop.Width, crop.Height));
        }

        public Task<IBitmapImage> ConvertAsync(IConvertConfigurator canvasConfig, ConversionPriority priority, float gainLeft = 0f, float gainRight = 0f)
        {
            // Runs the synchronous Convert on a thread-pool thread and returns its task.
            return Task.Run(() => Convert(canvasConfig));
        }

        public Histogram GetIceHistogramData()
        {
            var bins = new uint[256];
            // Every pixel is the same grey, so the whole pixel count lands in bin 128: a 4000×3000
            // image puts 12,000,000 there and leaves the other 255 bins at zero.
            bins[NeutralGrey] = (uint)(Metadata.Width * Metadata.Height);
            return new Histogram(bins);
        }

        /// <summary>
        /// A neutral grey needs no correction, so every gain is 1.
        /// </summary>
        public (float box, float dock, float right) PickWhiteBalanceGain(IConvertConfigurator configurator, Point2D point2D, int radius)
        {
            return (1f, 1f, 1f);
        }

        public (int width, int height) GetCanvasDimensions(IConvertConfigurator convertConfigurator)
        {
            var crop = ((Configurator)convertConfigurator).Crop;
            // This is the crop size, not the scaled output size that Convert produces.
            return (crop.Width, crop.Height);
        }

        public void Dispose()
        {
            _thumbnail?.Dispose();
        }

        private Configurator Configure(ConvertOutput output)
        {
            var configurator = (Configurator)CreateConvertConfigurator();
            configurator.SetConvertOutput(output);
            return configurator;
        }

        /// <summary>
        /// An exact size wins; otherwise the crop is scaled (a zero scale keeps the crop size).
        /// </summary>
        private static (int width, int height) OutputSize(Configurator c)
        {
            // Both dimensions must be positive for an exact size; with only one set, the scale
            // path below is taken.
            if (c.Output.Width > 0 && c.Output.Height > 0)
                return (c.Output.Width, c.Output.Height);
            var scale = c.Output.Scale > 0 ? c.Output.Scale : 1.0;
            // A 4000×3000 crop at scale 0.25 gives 1000×750, and a width of 333 at 0.5 truncates
            // to 166. A scale small enough to truncate to 0 is raised to 1, so the bitmap is never
            // empty.
            return (Math.Max(1, (int)(c.Crop.Width * scale)), Math.Max(1, (int)(c.Crop.Height * scale)));
        }

        private sealed class Configurator : IConvertConfigurator
        {
            public Configurator(ConvertConfig configuration, Rectangle canvas)
            {
                Configuration = configuration;
                Crop = canvas;
            }

            public ConvertConfig Configuration { get; }

            public Rectangle Crop { get; private set; }

            public ConvertOutput Output { get; private set; }

            public void SetCanvasCrop(Rectangle rect)
            {
                Crop = rect;
            }

            public void SetConvertOutput(ConvertOutput output)
            {
                Output = output;
            }
        }

        private sealed class Bitmap : IBitmapImage
        {
            private readonly byte[] _data;

            public Bitmap(int width, int height, Rect sourceCrop)
            {
                Width = width;
                Height = height;
                SourceCrop = sourceCrop;
                // Rgb24 takes 3 bytes per pixel with no row padding, so a 160×120 thumbnail has a
                // stride of 480 and 57,600 bytes, all NeutralGrey.
                Stride = width * 3;
                _data = new byte[Stride * height];
                Array.Fill(_data, NeutralGrey);
            }

            public BitmapFormat Format => BitmapFormat.Rgb24;
            public int Width { get; }
            public int Height { get; }
            public Rect SourceCrop { get; }
            public int Stride { get; }
            public ReadOnlySpan<byte> Data => _data;

            public void Dispose()
            {
            }
        }
    }
}
