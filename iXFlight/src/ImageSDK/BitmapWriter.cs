using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using P1Infrastructure.Logging;

namespace iXFlight.ImageSDK;

// will only rotate the pixel data in order
// will not rotate exif or other data
// creates bitmap data from pixel data and saves to jpeg file
internal static class BitmapWriter
{

    /// <summary>
    /// Input is tightly packed RGB, 3 bytes per pixel; GDI+ 24bpp wants BGR rows padded to 4 bytes.
    /// </summary>
    public static bool Save(byte[] data, int width, int height, string filename, string lowResFilename, long quality = 50)
    {
        // we need to convert the rgb format to bgr format

        // these are the numbers we are going to loop through, in Bytes
        var stride0 = width * 3;
        // Rounds the row length up to a multiple of 4, e.g. width 5 gives 15 bytes, padded to 16.
        var stride = (width * 3 + 3) & ~3;

        var data2 = new byte[stride * height];

        for (int i = 0; i < height; i++)
        {
            int ix0 = i * stride0;
            int ix = i * stride;
            for (int j = 0; j < width; j++)
            {
                // Channels are swapped so the first byte written is the source blue.
                data2[ix++] = data[ix0 + 2];
                data2[ix++] = data[ix0 + 1];
                data2[ix++] = data[ix0];
                ix0 += 3;
            }
        }

        // Pinned so the Bitmap can point at the buffer without copying; it must stay pinned until
        // both JPEGs are written.
        var pinned = GCHandle.Alloc(data2, GCHandleType.Pinned);
        try
        {
            var pData = pinned.AddrOfPinnedObject();

            var bmp = new Bitmap(width, height, stride, System.Drawing.Imaging.PixelFormat.Format24bppRgb, pData);

            var jpegEncoder = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
            var encoderParams = new EncoderParameters()
            {
                Param = new EncoderParameter[] { new EncoderParameter(Encoder.Quality, quality) }
            };
            bmp.Save(filename, jpegEncoder, encoderParams);
            // The low-res copy is a quarter of each dimension, e.g. 4000x3000 becomes 1000x750.
            SaveLowResPreview(bmp, lowResFilename, 0.25);

            return true;
        }
        catch (Exception)
        {
            // Any encoder or file error is reported only as false, and the exception is dropped.
            return false;
        }
        finally
        {
            // Freed after the Bitmap is last used, since the Bitmap reads straight from this
            // memory.
            pinned.Free();
        }
    }

    // create a low res preview image on disk
    private static void SaveLowResPreview(Bitmap bmpOrig, string path, double scale)
    {
        // determine the size of the image
        var imgWidth = (int)(bmpOrig.Width * scale);
        var imgHeight = (int)(bmpOrig.Height * scale);
        // create a new bitmap as a low-res version for debugging
        var bmpSmall = new Bitmap(bmpOrig, new Size(imgWidth, imgHeight));
        // save it to be reopened
        bmpSmall.Save(path, ImageFormat.Jpeg);
        // dispose of the copy
        bmpSmall.Dispose();
    }
}
