/*
 * Checks MathExtended from a start at 47°N 8°E. A displaced point comes back at the given distance
 * and bearing and matches the map engine's own move. The along-heading and across-line distances
 * match plane trigonometry.
 */
using SolviZa;
using VelvaTo.FlightManagement.Helpers;
using VelvaTo.Utils;
using Xunit;

namespace iXFlight.Tests.VelvaTo;

public class MathExtendedTests
{
    private static readonly Position Start = new() { Latitude = 47, Longitude = 8, Altitude = 500 };

    [Fact]
    public void DisplacedPointLiesAtTheDistanceAndBearingGiven()
    {
        var moved = MathExtended.CalculatePointWithDisplacement(Start, 30, 1000);

        Assert.Equal(1000, MathExtended.FindDistanceBetweenPositions(Start, moved), 6);
        Assert.Equal(30, MathExtended.CalculateBearing(Start, moved), 6);
        Assert.Equal(500, moved.Altitude);
        // The same move on the map engine's sphere lands on the same point.
        var onMap = Start.PositionToGeoPoint().move(new PolarPoint(new DegreeAngle(30), new Meter(1000))).GeoPointToPosition();
        Assert.Equal(moved.Latitude, onMap.Latitude, 9);
        Assert.Equal(moved.Longitude, onMap.Longitude, 9);
    }

    // The trigger measures along the heading; the deviation display measures across the line.
    [Fact]
    public void DistancesAlongTheHeadingAndAcrossTheLine()
    {
        var target = MathExtended.CalculatePointWithDisplacement(Start, 90, 100);
        var (ahead, angle) = MathExtended.GetDistanceToClosestPointOnLine(Start, target, 60);
        // The target is 100 m due east and the heading is 60°, so the angle between them is 30°
        // and the distance along the heading is 100 × cos 30° ≈ 86.603 m.
        Assert.Equal((86.603, 30.0), (Math.Round(ahead, 3), Math.Round(angle, 6)));

        var captures = new[] { target, MathExtended.CalculatePointWithDisplacement(target, 0, 300) };
        var extension = MathExtended.CalculatePointWithDisplacement(target, 180, 300);
        // The two captures and the point 300 m south of the first lie on a north–south line
        // through the target, 100 m east of Start. The nearest point on that line therefore lies
        // due east at 100 m.
        var distance = MathExtended.FindDistanceBetweenLineAndPosition(2, extension, Position.Unknown, Start, i => captures[i], out var closest);
        Assert.Equal(100, distance, 1);
        Assert.Equal(90, MathExtended.CalculateBearing(Start, closest), 1);
    }
}
