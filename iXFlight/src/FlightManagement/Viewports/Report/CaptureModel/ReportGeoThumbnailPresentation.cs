/*
 * Loads the thumbnail for one report footprint from a file on disk and passes it, with the four
 * corner points given to the constructor, to the base class's LoadGeoImage. IIQ files go through
 * the image engine, and their embedded thumbnail is rebuilt as a 24-bit RGB bitmap. JPEG files are
 * opened directly. A missing file or any other extension yields false.
 */
using SolviZa;
using VelvaTo.FlightManagement.Models.ImageModel;
using System;
using System.IO;

namespace iXFlight.FlightManagement.Viewports.Report.CaptureModel
{
    internal class ReportGeoThumbnailPresentation : BaseGeoThumbnailPresentation
    {
        string _path;
        public ReportGeoThumbnailPresentation(
            string path,
            GeoPoint imageUpperLeft,
            GeoPoint imageUpperRight,
            GeoPoint imageLowerRight,
            GeoPoint imageLowerLeft) : base(imageUpperLeft, imageUpperRight, imageLowerRight, imageLowerLeft)
        {
            _path = path;
        }

        public override bool TryLoadImage(out GeoImage geoImage)
        {
            // Set first so that the out value is null on every path that never reaches
            // LoadGeoImage, such as a missing file or an unsupported extension.
            geoImage = null;
            try
            {
                if (File.Exists(_path))
                {
                    var extension = Path.GetExtension(_path);
                    bool loaded = false;
                    // The extension match is case-sensitive: only ".iiq" or ".IIQ" here, and only
                    // lowercase ".jpeg" or ".jpg" below. A file named x.Jpg falls through with
                    // loaded still false.
                    if (extension == ".iiq" || extension == ".IIQ")
                    {
                        var basicImage = ImageEngine.Contract.EntryPoint.CreateImage(_path);
                        var thumbnail = basicImage.Thumbnail;
                        var newData = new byte[thumbnail.Data.Length];
                        int i = 0;
                        int j = 0;
                        // Copies the thumbnail bytes in groups of three, one Rgb24 pixel per
                        // group, keeping their order, so newData has the same length and layout as
                        // thumbnail.Data.
                        while (j < thumbnail.Data.Length)
                        {
                            newData[j++] = thumbnail.Data[i];
                            newData[j++] = thumbnail.Data[i+1];
                            newData[j++] = thumbnail.Data[i+2];
                            i += 3;
                        }
                        var bmp = System.Windows.Media.Imaging.BitmapSource.Create(thumbnail.Width, thumbnail.Height, 96, 96,
                            System.Windows.Media.PixelFormats.Rgb24, null, newData, thumbnail.Stride);
                        loaded = LoadGeoImage(bmp, out geoImage);
                        // The engine image is disposed only after the bitmap and the geo image
                        // have been built from its thumbnail.
                        basicImage.Dispose();
                    }
                    else if (extension == ".jpeg" || extension == ".jpg")
                    {
                        var bmp = new System.Drawing.Bitmap(_path);
                        loaded = LoadGeoImage(bmp, out geoImage, true);
                    }
                    return loaded;
                }
            }
            catch (Exception)
            {

                // An exception from the engine, from bitmap creation or from LoadGeoImage is
                // logged here, and the method then falls through to return false.
                P1Infrastructure.Logging.Logger.LogDebug("ReportGeoThumbnailPresentation: can't create image geo thumbnail " + _path);
            }

            return false;
        }
    }
}
