/*
 * Builds a map thumbnail for one image of a capture, placed on four corner points. TryLoadImage
 * picks the image by ImageCollectionsIndex and ImagesIndex and takes its low-resolution preview.
 * It reverses the byte order of each three-byte pixel into an Rgb24 bitmap and passes that bitmap
 * to the inherited LoadGeoImage. Any exception is logged at debug level and reported as false,
 * with geoImage left null.
 */
using System.Windows.Media.Imaging;
using iXFlight.FlightManagement.Common.PositionedModels.CaptureModel;
using VelvaTo.FlightManagement.Models.ImageModel;
using SolviZa;
using P1Infrastructure.Logging;
using iXFlight.ImageSDK;

namespace iXFlight.FlightManagement.Viewports.EventDriven.Common.ImageModel
{
    internal class EventsGeoThumbnailPresentation : BaseGeoThumbnailPresentation
    {
        private Capture _capture;

        public EventsGeoThumbnailPresentation(Capture capture, GeoPoint imageUpperLeft, GeoPoint imageUpperRight,
            GeoPoint imageLowerRight, GeoPoint imageLowerLeft) : base(imageUpperLeft, imageUpperRight, imageLowerRight,
            imageLowerLeft)
        {
            _capture = capture;
        }

        public override bool TryLoadImage(out GeoImage geoImage)
        {
            geoImage = null;

            try
            {
                IXImageIIQ image;
                // The capture's image collections are read under the capture's own lock. Only the
                // lookup happens inside it; the preview is read after the lock is released.
                lock (_capture.ImageCollectionsLock)
                {
                    image = _capture.ImageCollections[ImageCollectionsIndex].GetImageAtIndex(ImagesIndex);
                }
                IXBitmap imagePreview = image.GetLowResPreview();
                byte[] imageData = new byte[imagePreview.Data.Length];

                int imageDataIndex = 0;
                int imagePreviewDataIndex = 0;
                // Swaps the first and third byte of each three-byte pixel, so preview bytes 10,
                // 20, 30 are written as 30, 20, 10 for the Rgb24 format.
                while (imageDataIndex < imagePreview.Data.Length)
                {
                    imageData[imageDataIndex++] = imagePreview.Data[imagePreviewDataIndex + 2];
                    imageData[imageDataIndex++] = imagePreview.Data[imagePreviewDataIndex + 1];
                    imageData[imageDataIndex++] = imagePreview.Data[imagePreviewDataIndex];
                    imagePreviewDataIndex += 3;
                }

                // Uses 96 dpi on both axes with the preview's own stride; Rgb24 needs no palette,
                // so null is passed.
                BitmapSource frame = BitmapSource.Create(imagePreview.Size.Width, imagePreview.Size.Height,
                    96, 96, System.Windows.Media.PixelFormats.Rgb24, null, imageData, imagePreview.Stride);

                return LoadGeoImage(frame, out geoImage);
            }
            catch (System.Exception)
            {
                Logger.LogDebug("GeoThumbnailPresentation: Failed loading thumbnail");
            }
            return false;
        }

        protected override void Dispose(bool disposing)
        {
            _capture = null;
            base.Dispose(disposing);
        }

        public int ImageCollectionsIndex { get; set; }
        public int ImagesIndex { get; set; }
    }
}
