/*
 * Checks FootPrintCalculator.Instance on a camera at pitch 90, 1000 m above a point. It expects
 * four corners at the distance that altitude and field of view give, opposite corners on opposite
 * bearings and a centre close under the camera. It also runs region-of-interest checks before and
 * after a square is added. The instance is shared, so the square is cleared in finally for later
 * tests.
 */
using SolviZa;
using VelvaTo.CameraSystem;
using VelvaTo.FlightManagement.Helpers;
using VelvaTo.FlightManagement.TerralensExtension;
using VelvaTo.Utils;
using Xunit;

namespace iXFlight.Tests.VelvaTo;

public class FootPrintTests
{
    [Fact]
    public void NadirImageCornersLieAroundTheNadirAtTheDistancesAltitudeAndFieldOfViewGive()
    {
        var sensor = new Sensor(3.76, 43.8566, 32.9, 11664, 8750);
        var fov = new FieldOfView(sensor, 150.1);
        var camera = new CameraConfiguration { Pitch = 90, HwCameraConfiguration = new HwCameraConfiguration("cam", fov, sensor, 0, 150.1) };
        var position = new Position { Latitude = 47, Longitude = 8, Altitude = 1000 };
        GeoPoint center = null;

        var corners = FootPrintCalculator.Instance.CalcFootprintCorners(position, camera, ref center, out var inRoi);

        // Each half side is altitude × tan(half angle): 1000 × tan(8.31°) ≈ 146.1 m and 1000 ×
        // tan(6.26°) ≈ 109.6 m. Each corner is therefore about 182.6 m away, checked to within ±1
        // m.
        double halfWidth = 1000 * Math.Tan(fov.WidthDegree * Math.PI / 360), halfHeight = 1000 * Math.Tan(fov.HeightDegree * Math.PI / 360);
        double cornerDistance = Math.Sqrt(halfWidth * halfWidth + halfHeight * halfHeight);
        Assert.Equal(4, corners.Count);
        Assert.All(corners, c => Assert.InRange(MathExtended.FindDistanceBetweenPositions(position, c.GeoPointToPosition()), cornerDistance - 1, cornerDistance + 1));
        var bearings = corners.Select(c => MathExtended.CalculateBearing(position, c.GeoPointToPosition())).ToList();
        Assert.InRange(Math.Abs(bearings[0] - bearings[2]), 179.5, 180.5);
        // The centre pick uses integer halves of the sensor size, so it sits a few metres off nadir.
        Assert.InRange(MathExtended.FindDistanceBetweenPositions(position, center.GeoPointToPosition()), 0, 5);
        // No region has been added at this point in the test, and inRoi comes back false.
        Assert.False(inRoi);

        // With a region of interest under the image, the outline is in it; moved 5 km north it is not.
        FootPrintCalculator.Instance.AddRoiPolygon(new GeoPolygon(new[] { 45, 135, 225, 315 }
            .Select(b => MathExtended.CalculatePointWithDisplacement(position, b, 50).PositionToGeoPoint()).ToList()));
        try
        {
            // The corners of the square lie 50 m out, well inside the corners of the footprint at
            // 182.6 m, so the footprint encloses the square.
            FootPrintCalculator.Instance.CheckIfIsInRoi(corners, out inRoi);
            Assert.True(inRoi);
            FootPrintCalculator.Instance.CheckIfIsInRoi(corners.Select(c => MathExtended.CalculatePointWithDisplacement(c.GeoPointToPosition(), 0, 5000).PositionToGeoPoint()).ToList(), out inRoi);
            Assert.False(inRoi);
        }
        finally
        {
            FootPrintCalculator.Instance.ClearRoiPolygons();
        }
    }
}
