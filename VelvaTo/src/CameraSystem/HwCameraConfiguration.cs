/*
 * Hardware description of a camera: model, field of view, sensor, orientation and focal length,
 * plus a shutter-speed bias that defaults to 2000. The private write-only ShutterSpeed setter
 * turns a "1/N" string into that bias.
 */
using System;
using VelvaTo.JsonConverters;
using P1Infrastructure.Logging;
using System.Text.Json.Serialization;

namespace VelvaTo.CameraSystem;

[JsonConverter(typeof(HwCameraConfigurationJsonConverter))]
public class HwCameraConfiguration
{
    private const int ShutterSpeedBiasDefaultValue = 2000;

    public int ShutterSpeedBias { get; set; } = ShutterSpeedBiasDefaultValue;

    public HwCameraConfiguration()
    {
    }

    public HwCameraConfiguration(string cameraName, FieldOfView fov, Sensor sensor, double orientation,
        double focalLength)
    {
        CameraModel = cameraName;
        Fov = fov;
        Sensor = sensor;
        Orientation = orientation;
        FocalLength = focalLength;
    }

    private string ShutterSpeed
    {
        set
        {
            if (value.Contains("/"))
            {
                // Takes the text after the first slash, so "1/1600" gives 1600; int.Parse throws
                // if that part is not an integer, as in "1/2.5".
                ShutterSpeedBias = int.Parse(value.Split("/")[1]);
                Logger.LogDebug(
                    $"HwCameraConfiguration: shutter speed value:{value} bias:{ShutterSpeedBias}");
            }
            else
            {
                // A string without a slash, such as whole seconds, resets the bias to 2000 and
                // does not keep the previous value.
                ShutterSpeedBias = ShutterSpeedBiasDefaultValue;
                Logger.LogDebug(
                    "HwCameraConfiguration: shutter speed is slower than accepted for flying. shutter speed value:" + value);
            }
        }
    }

    public string CameraId { get; set; }
    public string CameraModel { get; set; }
    public FieldOfView Fov { get; set; }
    public Sensor Sensor { get; set; }
    public double Orientation { get; set; }
    public double FocalLength { get; set; }
}
