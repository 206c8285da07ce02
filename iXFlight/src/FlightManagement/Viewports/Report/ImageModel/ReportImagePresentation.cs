/*
 * Presentation for one captured image in the report, able to show either a point marker or a
 * geo-referenced thumbnail over its footprint. The constructor chooses the image file and, when
 * footprint corners exist, creates a ReportGeoThumbnailPresentation for it. ShowThumbnail loads
 * the image through that object and adds it here, falling back to the capture polygon when loading
 * fails. HideThumbnail and Dispose release the loaded image, so ShowThumbnail can be called again.
 */
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Viewports.Common.PositionedModels.ImageModel;
using iXFlight.FlightManagement.Viewports.Common.TerralensExtended;
using iXFlight.FlightManagement.Viewports.Report.CaptureModel;
using SolviZa;
using VelvaTo.FlightManagement.Models.ImageModel;
using P1Infrastructure.Logging;
using System.IO;

namespace iXFlight.FlightManagement.Viewports.Report.ImageModel
{
    internal class ReportImagePresentation : BasicImagePresentation
    {
        private bool _disposed;
        /// <summary>
        /// The geo image currently added to this presentation, or null when none is loaded.
        /// </summary>
        private GeoImage _geoImage;
        public ReportImagePresentation(FlightImage flightImage, ViewportSpecificEventGroup viewportSpecificEventGroup) : base(flightImage, viewportSpecificEventGroup)
        {
            // Without footprint corners no thumbnail is created here, and later thumbnail calls
            // only hide the point.
            if (_footPrintCorners != null)
            {
                string imagePath;
                // The first path that exists wins, in this order: low-resolution preview, then
                // original preview, then raw file.
                if (File.Exists(_flightImage.LowResPreviewFilePath))
                {
                    imagePath = _flightImage.LowResPreviewFilePath;
                }
                else if (File.Exists(_flightImage.OriginalPreviewFilePath))
                {
                    imagePath = _flightImage.OriginalPreviewFilePath;
                }
                else if (File.Exists(_flightImage.RawFilePath))
                {
                    imagePath = _flightImage.RawFilePath;
                }
                else
                {
                    P1Infrastructure.Logging.Logger.LogDebug($"ReportImagePresentation: couldn't find either raw or preview files for {_flightImage.LineNumber}:{_flightImage.NumberInLine} {_flightImage.Configuration.Name}");
                    // Returning here leaves the presentation without a thumbnail instead of
                    // throwing, so ReportImageLayer does not count the image as bad.
                    return;
                }

                // Corners are passed in index order 0 to 3 as upper-left, upper-right, lower-right
                // and lower-left, matching the constructor parameters.
                _geoThumbnail = new ReportGeoThumbnailPresentation(imagePath, _footPrintCorners[0], _footPrintCorners[1], _footPrintCorners[2], _footPrintCorners[3])
                {
                    CameraConfiguration = _flightImage.Configuration,
                    IsInROI = _flightImage.IsInROI,
                    ImageID = _flightImage.ImageID
                };
            }

        }

        public void ImagePointVisibility(bool visible)
        {
            MarkerVisibilty = visible;
            if (visible)
            {
                // When the point is shown, the marker goes to the back and the capture-number
                // label to the front, so the label is drawn over the marker.
                sendToBack(_marker);
                BringToFront(_capNumLabel);
            }
        }

        public void ShowThumbnail()
        {
            if (_geoThumbnail != null)
            {
                if (_geoImage != null)
                {
                    // HideThumbnail also hides the capture polygon, so the fallback below starts
                    // from a hidden polygon on each call.
                    HideThumbnail();
                }
                if (_geoThumbnail.TryLoadImage(out _geoImage))
                {
                    // Any earlier image was released above, so only this one is in the
                    // layer.
                    add(_geoImage);
                    this.BringToFront(_geoImage);
                }
                else if (_capturePolygon != null)
                {
                    // When the image cannot be loaded, the footprint polygon is shown in place of
                    // the image.
                    _capturePolygon.Visibility = true;
                    this.BringToFront(_capturePolygon);
                }
            }
            // The point is hidden after every thumbnail request, including when no thumbnail
            // exists.
            ImagePointVisibility(false);
        }

        public void HideThumbnail()
        {
            // Removal and release of the image happen while the viewport lock is held.
            using (new IXViewPortLock())
            {
                if (_geoImage != null)
                {
                    Remove(_geoImage);
                    _geoImage.unloadImage();
                    _geoImage.Dispose();
                    _geoImage = null;
                }
                if (_geoThumbnail != null)
                {
                    // The thumbnail object is kept for the next ShowThumbnail call; only its
                    // loaded image is released.
                    _geoThumbnail.UnloadImage();
                }
                if (_capturePolygon != null)
                {
                    _capturePolygon.Visibility = false;
                }
            }
        }


        protected override void Dispose(bool disposing)
        {
            if (_disposed)
                return;
            if (disposing)
            {
                if (_geoImage != null)
                {
                    Remove(_geoImage);
                    _geoImage.unloadImage();
                    _geoImage.Dispose();
                    _geoImage = null;
                }
                if (_geoThumbnail != null)
                {
                    _geoThumbnail.UnloadImage();
                    // Unlike HideThumbnail, Dispose also disposes the thumbnail object itself and
                    // drops the reference to it.
                    _geoThumbnail.Dispose();
                    _geoThumbnail = null;
                }
            }
            _disposed = true;
            base.Dispose(disposing);
        }

    }
}
