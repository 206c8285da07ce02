/*
 * Base class for map thumbnails that place an image on four geographic corners. The constructor
 * stores the upper-left, upper-right, lower-right and lower-left GeoPoints. Subclasses implement
 * TryLoadImage and call one of the LoadGeoImage overloads, which build a GeoImage from those
 * corners, keep the System.Drawing bitmap in _bitmap, rotate it by CameraConfiguration.Orientation
 * and mark the image visible. UnloadImage, which Dispose also runs, releases that bitmap, so the
 * returned GeoImage's BitmapFromMemory refers to a bitmap this object disposes.
 */
using SolviZa;
using VelvaTo.CameraSystem;
using VelvaTo.FlightManagement.Helpers;
using P1Infrastructure.Logging;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Media.Imaging;

namespace VelvaTo.FlightManagement.Models.ImageModel
{
    public abstract class BaseGeoThumbnailPresentation : BasicPresentation
    {
        public CameraConfiguration CameraConfiguration { get; set; }

        public ulong ImageID { get; set; }
        public bool IsInROI { get; set; }

        /// <summary>
        /// Set only in the constructor; while it is false, both LoadGeoImage overloads return false
        /// without producing a GeoImage.
        /// </summary>
        private bool _initCorners;
        /// <summary>
        /// The bitmap handed to the most recent GeoImage; this object owns it and disposes it in
        /// UnloadImage.
        /// </summary>
        private Bitmap _bitmap;
        protected GeoPoint _imageUpperLeft;
        protected GeoPoint _imageUpperRight;
        protected GeoPoint _imageLowerRight;
        protected GeoPoint _imageLowerLeft;
        

        public BaseGeoThumbnailPresentation(GeoPoint imageUpperLeft, GeoPoint imageUpperRight, GeoPoint imageLowerRight, GeoPoint imageLowerLeft)
        {
            _imageUpperLeft = imageUpperLeft;
            _imageUpperRight = imageUpperRight;
            _imageLowerRight = imageLowerRight;
            _imageLowerLeft = imageLowerLeft;
            
            _initCorners = true;
        }

        /// <summary>
        /// Try to load image. Implement in subclass.
        /// </summary>
        public abstract bool TryLoadImage(out GeoImage geoImage);

        /// <summary>
        /// Disposes and clears the current bitmap. Calling it again does nothing because of the
        /// null check, and any dispose error is logged rather than thrown.
        /// </summary>
        public virtual void UnloadImage()
        {
            try {
                if (_bitmap != null)
                {
                    _bitmap.Dispose();
                    _bitmap = null;
                }
            } catch (Exception ex) {
                Logger.LogDebug("BaseGeoThumbnailPresentation: failed dispose bitmap " + ex.Message);
            }
        }

        /// <summary>
        /// Converts a WPF BitmapSource into a new 24-bit RGB System.Drawing bitmap by copying
        /// pixels straight into its locked buffer of Height × Stride bytes, so the source rows must
        /// fit that layout. Any failure, including a missing CameraConfiguration during rotation,
        /// is logged and returns false.
        /// </summary>
        protected bool LoadGeoImage(BitmapSource bitmapSource, out GeoImage geoImage) 
        {
            geoImage = null;

            if (!_initCorners)
                return false;

            try {
                GeoImage image = new GeoImage(_imageUpperLeft, _imageUpperRight, _imageLowerRight, _imageLowerLeft);

                _bitmap = new Bitmap(bitmapSource.PixelWidth,
                    bitmapSource.PixelHeight, PixelFormat.Format24bppRgb);

                // copy bitmap bits from bitmapsource to bitmap
                BitmapData data = _bitmap.LockBits(new System.Drawing.Rectangle(System.Drawing.Point.Empty, _bitmap.Size), ImageLockMode.WriteOnly, _bitmap.PixelFormat);
                // Int32Rect.Empty copies the whole source. The stride passed is the destination's,
                // so each row lands at its padded offset.
                bitmapSource.CopyPixels(Int32Rect.Empty, data.Scan0, data.Height * data.Stride, data.Stride);
                _bitmap.UnlockBits(data);


                // rotate if need
                RotateIfNeeded();

                bitmapSource.Freeze(); // otherwise crach on dispatcher thread

                image.BitmapFromMemory = _bitmap;

                image.Visibility = true;

                geoImage = image;
                return true;
            } catch (Exception) {
                Logger.LogDebug("BaseGeoThumbnailPresentation: failed loading image");
            }

            return false;
        }

        /// <summary>
        /// Load geoimage from bitmap
        /// </summary>
        protected bool LoadGeoImage(Bitmap bitmap, out GeoImage geoImage, bool automaticRotation = true)
        {
            // The passed bitmap is adopted, not copied: it is rotated in place and later disposed
            // by UnloadImage, so the caller must not dispose or reuse it. When automaticRotation
            // is false, the orientation setting is ignored.
            geoImage = null;

            if (!_initCorners)
                return false;

            try {
                GeoImage image = new GeoImage(_imageUpperLeft, _imageUpperRight, _imageLowerRight, _imageLowerLeft);

                _bitmap = bitmap;

                if (automaticRotation)
                    RotateIfNeeded();

                image.BitmapFromMemory = _bitmap;

                image.Visibility = true;

                geoImage = image;
                return true;
            } catch (Exception) {
                Logger.LogDebug("BaseGeoThumbnailPresentation: failed loading image");
            }

            return false;
        }

        /// <summary>
        /// Rotates _bitmap in place, clockwise, by the configured number of quarter turns; a 90 or
        /// 270 degree rotation swaps width and height. CameraConfiguration must be set first,
        /// otherwise the access throws and the calling LoadGeoImage returns false.
        /// </summary>
        private void RotateIfNeeded()
        {
            if (CameraConfiguration.Orientation != CameraOrientation.None) {
                switch (CameraConfiguration.Orientation) {
                    case CameraOrientation.Rotate90:
                        _bitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);
                        break;
                    case CameraOrientation.Rotate180:
                        _bitmap.RotateFlip(RotateFlipType.Rotate180FlipNone);
                        break;
                    case CameraOrientation.Rotate270:
                        _bitmap.RotateFlip(RotateFlipType.Rotate270FlipNone);
                        break;
                }
            }
        }

        /// <summary>
        /// Releases the bitmap before the base class disposes its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            UnloadImage();

            base.Dispose(disposing);
        }
    }
}
