/*
 * Sensor geometry in pixel pitch, physical size and resolution, with the two diagonals derived
 * from these.
 */
using System;
using System.Text.Json.Serialization;
using VelvaTo.JsonConverters;

namespace VelvaTo.CameraSystem;

[JsonConverter(typeof(SensorJsonConverter))]
public class Sensor
{
    public Sensor()
    {
    }

    public Sensor(double pixelSize, double width, double height, int pixelsWidth, int pixelsHeight)
    {
        PixelSizeUm = pixelSize;
        WidthMm = width;
        HeightMm = height;
        PixelsWidth = pixelsWidth;
        PixelsHeight = pixelsHeight;
    }

    public double PixelSizeUm { get; set; }
    public double WidthMm { get; set; }
    public double HeightMm { get; set; }
    public int PixelsWidth { get; set; }
    public int PixelsHeight { get; set; }

    /// <summary>
    /// Squares are summed as int before conversion; 11664 by 8750 gives 212,611,396 and a diagonal
    /// of about 14581.2.
    /// </summary>
    public double PixelsDiagonal =>
        Math.Sqrt(PixelsWidth * PixelsWidth + PixelsHeight * PixelsHeight);

    /// <summary>
    /// The diagonal of one square pixel, pitch times √2, so 3.76 gives about 5.32.
    /// </summary>
    public double PixelsSizeDiagonal => Math.Sqrt(2 * PixelSizeUm * PixelSizeUm);
}
