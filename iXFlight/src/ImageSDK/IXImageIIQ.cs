/*
 * Wraps a raw image file at Path, read through EntryPoint, as an IXImage whose capture metadata is
 * copied from ImageMetadata at construction. Pixel regions are converted on demand by the image
 * SDK. Previews come from memory, a preview file or the raw file's embedded thumbnail. Every
 * instance that produces a preview joins a static list kept in most-recently-used order under a
 * lock. A background dispatcher timer started by SetupPreviewCache trims that list to 60 entries
 * by dropping the oldest previews. Weak references to the previews are only used to log how many
 * of them are still alive.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Windows;
using ImageEngine.Contract;
using VelvaTo.CameraSystem;
using VelvaTo.FlightManagement.Helpers;
using PixelFormat = iXFlight.ImageSDK.PixelFormat;
using iXFlight.FlightManagement.Common.PositionedModels.CaptureModel;
using iXFlight.Utils;

namespace iXFlight.ImageSDK
{
    class IXImageIIQ : IXImage
    {
        /// <summary>
        /// One weak reference is added each time an instance enters the cache while absent, so the
        /// count grows with re-insertions and not just with distinct images.
        /// </summary>
        public static List<WeakReference> PreviewReferences = new List<WeakReference>();

        private static DispatcherTimer _cacheTimer;
        /// <summary>
        /// Ordered oldest first; InsertMeInCache moves an instance to the end and FlushCache drops
        /// from the front, and both hold this list's lock.
        /// </summary>
        private static List<IXImageIIQ> _cache = new List<IXImageIIQ>();
        /// <summary>
        /// Remembers the last logged alive count, so the log line is written only when that count
        /// changes.
        /// </summary>
        private static int _lastNoOfAlivePreviews = 0;

        public IXImageIIQ() : base(null, null) { }

        public IXImageIIQ(ImageMetadata imageData, IBitmapImage thumbnail, Capture parent, CameraConfiguration cameraConfiguration) : base(parent, cameraConfiguration)
        {
            Size.Width = imageData.Width;
            Size.Height = imageData.Height;
            ISO = imageData.Iso;
            Shutter = imageData.ShutterSpeed;
            Aperture = imageData.Aperture;
            EV = imageData.ExposureBias;
            CameraModel = imageData.Model;
            FocalLength = imageData.FocalLength;
            CameraName = imageData.CameraName;
            CameraTime = imageData.DateTimeOriginal;
            GpsTimeStampUTC = imageData.GpsTimeStampUTC;
            CameraSerialNo = imageData.CameraSerialNo;
            SoftwareVersion = SemanticVersion.Version.ToString();
            Position p = new Position()
            {
                Latitude = imageData.Latitude,
                Longitude = imageData.Longitude,
                Altitude = imageData.Altitude,
                Roll = imageData.Roll,
                Pitch = imageData.Pitch,
                Yaw = imageData.Yaw
            };
            GPSPosition = p;
            YawRef = imageData.YawRef == P1.ImageSdk.YawReference.True ? "T" : "U";
            GPSEventId = imageData.GpsEventId;
            ImageNumber = imageData.CaptureNumber;
            PixelSizeUm = imageData.PixelSizeUm;
            Orientation = imageData.Orientation;
            ImageFrameTemperature = imageData.ImageFrameTemperature;
            ShutterTemperature = imageData.ShutterTemperature;

            PostInit();

            // Builds the in-memory preview from the embedded thumbnail as 8-bit RGB, then
            // registers it in the cache so the timer can later release it.
            _preview = new IXBitmap(this, thumbnail.Width, thumbnail.Height, thumbnail.Data.ToArray(), PixelFormat.RGB, BitsPerPixel.Bpp8);

            InsertMeInCache();

            // use smaller preview to calculate 
            ExposureDeviation = _preview.GetExposureDeviation();
        }

        public override bool HasImage()
        {
            return Path != null && EntryPoint.ImageExists(Path);
        }

        public override bool HasPreview()
        {
            // A raw file counts as a preview source because GetPreview can take the embedded
            // thumbnail from it.
            return _preview != null || PreviewPath != null || HasImage();
        }

        public override IXBitmap GetPreview()
        {
            // The lookup order is the in-memory preview, then the PreviewPath file, then the
            // thumbnail inside the raw file.
            if (_preview == null)
            {
                if (PreviewPath != null)
                {
                    _preview = IXBitmap.Load(this, PreviewPath);
                    if (_preview != null)
                    {
                        InsertMeInCache();
                        return _preview;
                    }
                }

                if (Path == null)
                    return null;

                try
                {
                    using (var rawImage = EntryPoint.CreateImage(Path))
                    {
                        if (rawImage != null)
                        {
                            var t = (rawImage as IHaveAuxAndMetaDataOfImage).Thumbnail;
                            _preview = new IXBitmap(this, t.Width, t.Height, t.Data.ToArray(), PixelFormat.RGB, BitsPerPixel.Bpp8);
                        }
                    }
                }
                catch (Exception)
                {
                    // Any failure while opening or reading the raw file yields null rather than an
                    // exception.
                    return null;
                }
            }
            // Reached on every successful path, so each request marks this image as most recently
            // used and keeps the preview from being the first one flushed.
            InsertMeInCache();
            return _preview;
        }
        /* use preview as low resolution preview */
        public IXBitmap GetLowResPreview ()
        {
            // The low-res preview is never entered in the cache, so FlushCache does not release
            // it; when it is missing, the cached preview is used instead.
            if (_lowResPreview != null)
                return _lowResPreview;

            if (LowResPreviewPath != null)
            {
                _lowResPreview = IXBitmap.Load(this, LowResPreviewPath);
                if (_lowResPreview != null)
                    return _lowResPreview;
            }

            return GetPreview();
        }

        public override IXBitmap GetBitmap(int level)
        {
            // Each level halves both sides; a 10000-pixel width at level 2 gives 2500. The
            // returned buffer is zero-filled, 3 bytes per pixel.
            var width  = Size.Width  >> level;
            var height = Size.Height >> level;
            var buffer = new byte[width * height * 3];

            return new IXBitmap(this, width, height, buffer, PixelFormat.RGB, BitsPerPixel.Bpp8);
        }

        public override IXBitmap GetBitmap(int level, int x0, int y0, int width, int height)
        {
            if (Path == null)
                return null;

            using (var iiqImage = EntryPoint.CreateImage(Path))
            {
                if (iiqImage == null)
                    return null;

                var convertConfig = iiqImage.CreateConvertConfigurator(new P1.ImageSdk.ConvertConfig());
                // x0, y0, width and height are in level coordinates and are scaled back to full
                // resolution for the crop. At level 2, x0 = 100 and width = 256 give a crop at 400
                // that is 1024 wide, which the SDK reduces to 256 pixels of output.
                convertConfig.SetCanvasCrop(new System.Drawing.Rectangle(x0 << level, y0 << level, width << level, height << level));
                convertConfig.SetConvertOutput(ConvertOutput.FromSize(new System.Drawing.Size(width, height)));

                try
                {
                    var bitmap = iiqImage.Convert(convertConfig);
                    // The SDK's SourceCrop is passed along so the bitmap knows where it sits in
                    // the full image.
                    var xbitmap = new IXBitmap(this, bitmap.Width, bitmap.Height, bitmap.Data.ToArray(), PixelFormat.RGB, BitsPerPixel.Bpp8, bitmap.SourceCrop.X, bitmap.SourceCrop.Y, bitmap.SourceCrop.Width, bitmap.SourceCrop.Height);
                    // The pixel data has already been copied with ToArray, so the SDK bitmap can
                    // be released here; the raw image itself is released by the using block.
                    bitmap.Dispose();
                    return xbitmap;
                }
                catch (System.Exception)
                {
                    return null;
                }
            }
        }
        public override bool FileIsValid ()
        {
            long inValidFileMaxSize = 5 * 1024; //5KB

            if (Path == null)
                return false;
            // Path may hold several files joined by '|', and every one of them must pass. An empty
            // Path splits to one empty name, which does not exist, so the result is false.
            var paths = Path.Split('|');
            foreach (var path in paths)
            {
                // A file under 5120 bytes counts as invalid.
                if ((!File.Exists(path)) || ((new FileInfo(path)).Length < inValidFileMaxSize))
                {
                    return false;
                }
            }
            return true;
        }
        public static void SetupPreviewCache()
        {
            // Only the first call creates the timer. It needs Application.Current, and until it
            // runs nothing trims the cache.
            if (_cacheTimer == null)
            {
                _cacheTimer = new DispatcherTimer(DispatcherPriority.Background, System.Windows.Application.Current.Dispatcher)
                {
                    Interval = new TimeSpan(0, 0, 0, 10, 0)
                };
                _cacheTimer.Start();
                _cacheTimer.Tick += (s, e) => FlushCache();
            }
        }

        private void InsertMeInCache()
        {
            lock (_cache)
            {
                // A re-insert only moves the instance to the newest end; a weak reference is added
                // only when the instance was absent, including after an earlier flush removed it.
                if (_cache.Contains(this))
                {
                    _cache.Remove(this);
                }
                else
                {
                    PreviewReferences.Add(new WeakReference(_preview));
                }
                _cache.Add(this);
            }
        }

        private static void FlushCache()
        {
            const int maxNumberOfPreviews = 60;

            lock (_cache)
            {
                // With 75 cached instances, the 15 oldest lose their preview and leave the list.
                var spillOver = _cache.Count - maxNumberOfPreviews;
                while (spillOver > 0)
                {
                    spillOver--;
                    // Clearing the field lets the bitmap be collected unless something else still
                    // holds it, which PreviewReferences then shows in the log.
                    _cache[0]._preview = null;
                    _cache.RemoveAt(0);
                }
            }

            PrintPreviewInMemoryStatus();
        }

        private static void PrintPreviewInMemoryStatus()
        {
            try
            {
                // The same lock covers PreviewReferences, because InsertMeInCache adds to it while
                // holding the lock.
                lock (_cache)
                {
                    var counter = 0;

                    foreach (var reference in PreviewReferences)
                    {
                        if (reference.IsAlive)
                        {
                            counter++;
                        }
                    }

                    if (counter != _lastNoOfAlivePreviews)
                    {
                        P1Infrastructure.Logging.Logger.LogDebug($"{counter} out of {PreviewReferences.Count} is alive");
                        _lastNoOfAlivePreviews = counter;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
