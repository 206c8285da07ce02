/*
 * Round-trips camera systems through System.Text.Json inside a list, the form the settings store
 * holds them in, and expects malformed input to raise JsonException. After reading, each camera is
 * linked to its system, and the system's next id continues after the ids it read. A last test
 * checks the field of view that a sensor and focal length give.
 */
using System.Text.Json;
using VelvaTo.CameraSystem;
using Xunit;

namespace iXFlight.Tests.VelvaTo;

public class CameraSystemConfigurationTests
{
    // The settings storage keeps the manager's list of systems as one JSON value, so each system's
    // converter reads inside a larger document.
    [Fact]
    public void TwoCameraSystemIsWrittenAndReadBackInTheStoredList()
    {
        var system = new CameraSystemConfiguration { Name = "Rig" };
        var left = system.AddNewCamera();
        left.Name = "L";
        left.Position = CameraPosition.Left;
        left.Yaw = -90;
        // AddNewCamera numbers cameras from 1, so L gets id 1 and N gets id 2.
        var nir = system.AddNewCamera();
        nir.Name = "N";
        nir.ColorType = CameraColor.NIR;
        nir.Orientation = CameraOrientation.Rotate90;
        var sensor = new Sensor(3.76, 43.8566, 32.9, 11664, 8750);
        nir.HwCameraConfiguration = new HwCameraConfiguration("cam", new FieldOfView(sensor, 150.1), sensor, 0, 150.1);

        var json = JsonSerializer.Serialize(new List<CameraSystemConfiguration> { system, new() { Name = "Spare" } });
        var read = JsonSerializer.Deserialize<List<CameraSystemConfiguration>>(json);

        Assert.Equal(new[] { "Rig", "Spare" }, read.Select(s => s.Name));
        var cameras = read[0].Cameras;
        // The read list has N first, so cameras[0] is N and cameras[1] is L.
        Assert.Equal(new[] { "N", "L" }, cameras.Select(c => c.Name));
        Assert.Equal((CameraColor.NIR, CameraOrientation.Rotate90, 11664), (cameras[0].ColorType, cameras[0].Orientation, cameras[0].HwCameraConfiguration.Sensor.PixelsWidth));
        Assert.Equal(nir.HwCameraConfiguration.Fov.WidthDegree, cameras[0].HwCameraConfiguration.Fov.WidthDegree);
        Assert.Equal((CameraPosition.Left, -90.0, 1), (cameras[1].Position, cameras[1].Yaw, cameras[1].Id));
        // Read cameras are linked to their system and the id count continues after them.
        Assert.False(cameras[1].IsValidName("N", out _));
        Assert.Equal(3, read[0].AddNewCamera().Id);
    }

    [Theory]
    [InlineData("{\"Name\":\"Rig\",\"Cameras\":[{\"Id\":1,\"Name\":\"L\",\"Position\":\"Upward\"}]}")]
    [InlineData("[{\"Name\":\"Rig\"}]")]
    public void FileWithBadTokenIsRejected(string json)
    {
        // The first input has a Position value that is not read as a CameraPosition; the second
        // gives an array where one system object is expected.
        Assert.ThrowsAny<JsonException>(() => JsonSerializer.Deserialize<CameraSystemConfiguration>(json));
    }

    [Fact]
    public void FieldOfViewComesFromSensorSizeAndFocalLength()
    {
        var fov = new FieldOfView(new Sensor(3.76, 43.8566, 32.9, 11664, 8750), 150.1);

        // The sensor is 11664 px × 0.00376 mm = 43.86 mm wide, and 2·atan(43.86 / 2 / 150.1) ≈
        // 16.62°. The height check uses the same formula with 8750 px.
        Assert.Equal(16.62, fov.WidthDegree, 2);
        Assert.Equal(2 * Math.Atan(8750 * 0.00376 / 2 / 150.1) * 180 / Math.PI, fov.HeightDegree, 9);
    }
}
