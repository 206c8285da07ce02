using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace iXFlight.ImageSDK;

// class that will open and keep the bitmap until done
// should not be used for preview screens
internal static class BitmapReader
{
    // helpers for loading standard image types
    public static bool Load(string? filename,
        out byte[]? data,
        out int width,
        out int height)
    {

        // check the file exists
        if (!File.Exists(filename))
        {
            // A missing file or null name yields no data and zero size, which callers treat as
            // invalid.
            data = null;
            width = height = 0;
            return false;
        }

        // call one of the standard methods
        BitmapSource img;
        try
        {
            // The path must be absolute; a relative one makes the Uri constructor throw, which
            // ends up as false here.
            img = new BitmapImage(new Uri(filename!, UriKind.Absolute));
        }
        catch (Exception)
        {
            data = null;
            width = height = 0;
            return false;
        }

        width = img.PixelWidth;
        height = img.PixelHeight;
        // Output is packed RGB, 3 bytes per pixel with no row padding.
        var area = width * height;
        var len2 = area * 3;
        data = new byte[len2];

        // allocated the source to match width and height, each pixel will be 4 bytes
        var data2 = new byte[area * 4];

        // internal conversion to ABGR format
        if (img.Format != PixelFormats.Bgra32)
            img = new FormatConvertedBitmap(img, PixelFormats.Bgra32, null, 0);
        img.CopyPixels(new System.Windows.Int32Rect(0, 0,
            width, height), data2, width * 4, 0);

        // remove the A byte
        var ix0 = 0;
        // CopyPixels fills 4 bytes per pixel; bytes 2, 1 and 0 of each are written out in that
        // order and the fourth is dropped.
        for (int i = 0; i < len2;)
        {
            data[i++] = data2[ix0 + 2];
            data[i++] = data2[ix0 + 1];
            data[i++] = data2[ix0];
            ix0 += 4;
        }

        return true;
    }
}
