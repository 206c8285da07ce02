/*
 * Holds an image as packed 3-byte pixels in R, G, B order, tied to the IXImage it belongs to and
 * to the region of that image it covers. Pixels come from a caller's buffer or from a file decoded
 * by BitmapReader, and Save hands them to BitmapWriter to write a full JPEG plus a low-res copy.
 * The fill, histogram and exposure methods all walk Data row by row with Stride, so Data must hold
 * at least width*height*3 bytes.
 */
using iXFlight.FlightManagement.Common;
using VelvaTo.CameraSystem;
using VelvaTo.FlightManagement.Helpers;
using System;
using System.Linq;
using ABGR = System.ValueTuple<byte, byte, byte>;

namespace iXFlight.ImageSDK;

/// <summary>
/// Wraps a 3-band raw bitmap in RGB order.
/// </summary>
internal class IXBitmap
{

    public IXBitmap(IXImage parent, int width, int height, byte[] data, PixelFormat format, BitsPerPixel bitsPerPixel)
    {
        Parent = parent;
        Size = new Size<int>(width, height);
        Data = data;
        PixelFormat = format;
        BitsPerPixel = bitsPerPixel;
        ParentPos = new Point<int>(0, 0);
        // With no region given, the bitmap counts as covering the whole parent from the origin,
        // using the parent's size at construction time.
        ParentSize = new Size<int>(Parent.Size.Width, Parent.Size.Height);
    }

    public IXBitmap(IXImage parent, int width, int height, byte[] data, PixelFormat format, BitsPerPixel bitsPerPixel,
        int px0, int py0, int pWidth, int pHeight)
    {
        Parent = parent;
        Size = new Size<int>(width, height);
        Data = data;
        PixelFormat = format;
        BitsPerPixel = bitsPerPixel;
        // The region is stored as given; nothing checks it against Size or the parent's bounds.
        ParentPos = new Point<int>(px0, py0);
        ParentSize = new Size<int>(pWidth, pHeight);
    }

    // create in-memory version from a bitmap image
    public IXBitmap(IXImage parent, string filename)
    {
        Parent = parent;
        // Size starts at 0x0 and Data stays null unless the load succeeds, so IsValid is false
        // after a missing or undecodable file.
        Size = new Size<int>(0, 0);
        ParentPos = new Point<int>(0, 0);
        ParentSize = new Size<int>(Parent.Size.Width, Parent.Size.Height);
        PixelFormat = PixelFormat.RGB;
        BitsPerPixel = BitsPerPixel.Bpp8;

        if (BitmapReader.Load(filename,
            out var data, out var x1, out var y1))
        {
            Data = data;
            // Size is updated in place, so Size<int> must be a mutable reference type.
            Size.Width = x1;
            Size.Height = y1;
        }
    }


    public IXImage Parent { get; }
    public byte[]? Data { get; }
    public Size<int> Size { get; }
    /// <summary>
    /// Rows are packed with no padding, e.g. width 5 gives 15 bytes per row.
    /// </summary>
    public int Stride => Size.Width * 3;
    public PixelFormat PixelFormat { get; }
    public BitsPerPixel BitsPerPixel { get; }

    // where the bitmap was cut out of the parent bitmap
    public Point<int> ParentPos { get; }
    public Size<int> ParentSize { get; }

    // success flag
    public bool IsValid => Data != null && Size.Width > 0 && Size.Height > 0;

    public bool Save(string filename, string lowResFilename)
    {
        // Passes quality 85 rather than the writer's default of 50.
        return BitmapWriter.Save(Data, Size.Width, Size.Height, filename,lowResFilename, 85);
    }

    /// <summary>
    /// Returns null rather than an invalid object when the file is missing, fails to decode or has
    /// a zero dimension.
    /// </summary>
    public static IXBitmap Load(IXImage parent, string filename)
    {
        var image = new IXBitmap(parent, filename);
        if (!image.IsValid)
            return null;
        return image;
    }


    public void FillGarbage(int seed = 0)
    {
        // A fixed seed gives the same bytes on each call, and the whole Data array is overwritten.
        var rng = new Random(seed);
        rng.NextBytes(Data);
    }

    public void FillColour(byte red, byte green, byte blue)
    {
        var ix = 0;
        for (var y = 0; y < Size.Height; y++)
            for (var x = 0; x < Size.Width; x++)
            {
                Data[ix++] = red;
                Data[ix++] = green;
                Data[ix++] = blue;
            }
    }

    public int[] GetHistogram()
    {
        var result = new int[256];
        for (var iy = 0; iy < Size.Height; iy++)
        {
            var ix = iy * Stride;
            for (var x = 0; x < Size.Width; x++)
            {
                // Plain average of the three bytes, e.g. (255, 0, 0) gives 85.
                var luminance = (Data[ix] + Data[ix + 1] + Data[ix + 2]) / 3;
                result[luminance]++;
                ix += 3;
            }
        }

        return result;
    }

    public void GetHistogramRGB(
        out int[] r,
        out int[] g,
        out int[] b)
    {
        r = new int[256];
        g = new int[256];
        b = new int[256];

        for (var iy = 0; iy < Size.Height; iy++)
        {
            var ix = iy * Stride;
            for (var x = 0; x < Size.Width; x++)
            {
                // Each channel is counted separately, so each array sums to the pixel count.
                r[Data[ix]]++;
                g[Data[ix + 1]]++;
                b[Data[ix + 2]]++;
                ix += 3;
            }
        }
    }

    public float GetExposureDeviation()
    {
        var histogram = new float[256];

        var data = Data;
        var width = Size.Width;
        var height = Size.Height;

        var vignette = new float[width];

        float k0 = 0, k1 = 0;
        // The weight is 1 - ((cos(2πx/w)/2 + 1/2)^3): 0 at the left edge and 1 at the centre, so
        // edge pixels count less.
        for (var ix = 0; ix < width; ix++)
            vignette[ix] = 1f - (float)Math.Pow(Math.Cos(ix / (float)width * 2 * (float)Math.PI) * 0.5 + 0.5, 3);

        for (var iy = 0; iy < height; iy++)
        {
            var ix1 = iy * width * 3;
            // The rows get the same falloff, and a pixel's weight is column weight times row
            // weight.
            var yScale = 1f - (float)Math.Pow(Math.Cos(iy / (float)height * 2 * (float)Math.PI) * 0.5 + 0.5, 3);

            for (var ix = 0; ix < width; ix++)
            {
                // substitute in RGB since we don't really get any closer in grayscale
                // this should be fast
                var luminance = (int)(data[ix1++] * 0.299f + data[ix1++] * 0.587f + data[ix1++] * 0.114f);

                // The clamp keeps float rounding of a white pixel from indexing past 255.
                histogram[luminance > 255 ? 255 : luminance] += vignette[ix] * yScale;
            }
        }

        // k1 is the weighted sum of levels and k0 is the total weight.
        for (var i = 0; i <= 255; i++)
        {
            k1 += histogram[i] * i;
            k0 += histogram[i];
        }

        // k0 is zero for an empty image or a 1-pixel dimension, where every weight is 0.
        if (k0 == 0)
            return 0;
        // k is the weighted mean level scaled to 0..1.
        var k = k1 / k0 / 255;

        // For example, k = 0.5 gives 0.5^1.8*255 + 0.5 ≈ 73.7, then log2(73.7/45.9) ≈ 0.68, minus
        // 0.3 ≈ 0.38.
        return (float)(Math.Log(((float)Math.Pow(k, 1.8f) * 255f + 0.5f) / 45.9f) / Math.Log(2)) - 0.3f;
    }
}
