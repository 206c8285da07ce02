/*
 * Computes a camera's angular field of view in degrees from the sensor's pixel counts and pixel
 * size and from the focal length, or holds values set through the parameterless constructor.
 */
using System;
using VelvaTo.JsonConverters;
using VelvaTo.Utils;
using System.Text.Json.Serialization;

namespace VelvaTo.CameraSystem;

[JsonConverter(typeof(FieldOfViewJsonConverter))]
public class FieldOfView
{
    public FieldOfView()
    {
    }

    public FieldOfView(Sensor sensor, double focalLength)
    {
        // 1000·f/pixelSize gives the focal length in pixels, with f in mm and the pixel size in
        // µm; the angle is 2·atan(half the pixels / that value). For the default camera,
        // 1000·150.1/3.76 ≈ 39920, and 5832/39920 gives a width of about 16.6°.
        DiagonalDegree = MathExtended.ConvertToDegrees(2 *
                                                       Math.Atan(sensor.PixelsDiagonal / 2 / (1000 *
                                                           (focalLength / sensor.PixelSizeUm))));

        // The int pixel count is halved with integer division, so 8750 gives 4375 and an odd count
        // drops the half; the diagonal is a double and keeps its half.
        HeightDegree = MathExtended.ConvertToDegrees(2 *
                                                     Math.Atan(sensor.PixelsHeight / 2 / (1000 *
                                                         (focalLength / sensor.PixelSizeUm))));


        WidthDegree = MathExtended.ConvertToDegrees(2 *
                                                    Math.Atan(sensor.PixelsWidth / 2 / (1000 *
                                                        (focalLength / sensor.PixelSizeUm))));
    }

    public double WidthDegree { get; set; }
    public double HeightDegree { get; set; }
    public double DiagonalDegree { get; set; }
}
