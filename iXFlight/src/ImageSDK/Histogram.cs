using System;

namespace iXFlight.ImageSDK;

/// <summary>
/// Per-channel 256-bin counts from packed RGB, plus a grey bin that is the mean of the three
/// smoothed channels.
/// </summary>
public class Histogram
{

    // helpers to calculate the histogram for RGB or Grayscale
    public Histogram(byte[] rgb,
        int width,
        int height,
        int smooth = 1)
    {

        // stride of RGB sample
        var len = width * 3;

        // create the uncalibrated histograms
        for (var i = 0; i < height; i++)
        {
            // Rows are unpadded, width * 3 bytes each.
            var ix0 = i * len;
            for (var j = 0; j < width; j++)
            {
                Red[rgb[ix0++]]++;
                Green[rgb[ix0++]]++;
                Blue[rgb[ix0++]]++;
            }
        }

        // smooth the histogram
        Red = Smooth(Red, smooth);
        Green = Smooth(Green, smooth);
        Blue = Smooth(Blue, smooth);

        // calculate a greyscale one
        for (var i = 0; i < 256; i++)
            Grey[i] = (Red[i] + Green[i] + Blue[i]) / 3;
    }

    public int[] Red { get; } = new int[256];
    public int[] Green { get; } = new int[256];
    public int[] Blue { get; } = new int[256];
    public int[] Grey { get; } = new int[256];

    // smooth an array
    static int[] Smooth(int[] channel, int smooth)
    {
        // Window of smooth bins around i; for even widths it reaches one bin further left, e.g.
        // smooth 4 covers i-2 to i+1.
        var n1 = (smooth - 1) / 2;  // before
        var n0 = -smooth + n1 + 1;  // start

        var output = new int[256];

        for (int i = 0; i < 256; i++)
        {
            for (var j = n0; j <= n1; j++)
                output[i] += channel[Math.Clamp(i + j, 0, 255)];
            // Integer division truncates; a smooth value of 0 divides by zero.
            output[i] /= smooth;
        }
        return output;
    }
}
