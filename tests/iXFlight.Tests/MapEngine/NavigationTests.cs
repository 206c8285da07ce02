/*
 * Tests great-circle, geodesic and rhumb-line navigation. Two tests move from a point by a range
 * and bearing and measure back to it, and one compares a geodesic result with Vincenty's worked
 * example on the WGS84 axes.
 */
using SolviZa;
using Xunit;

namespace iXFlight.Tests.MapEngine;

public class NavigationTests
{
    [Fact]
    public void GreatCircleMoveIsUndoneByRangeAndBearing()
    {
        var start = new LatLongPoint(new DegreeAngle(48.0), new DegreeAngle(11.0));

        // Moving 100 km on bearing 60 and measuring back must give 100000 m to three decimals, a
        // millimetre, and 60 degrees to six decimals.
        GeoPoint end = start.move(new PolarPoint(new DegreeAngle(60.0), new Meter(100000.0)));
        var back = new PolarPoint(start.getRangeAndBearing(end));

        Assert.Equal(100000.0, back.Range.MeterValue, 3);
        Assert.Equal(60.0, back.Azimuth.Degrees, 6);
    }

    [Fact]
    public void GeodesicRangeAndBearingMatchTheVincentyReference()
    {
        // Flinders Peak to Buninyong, the worked example of Vincenty's inverse formula on WGS84 axes.
        var flinders = new GeoPoint3D(new DegreeAngle(-(37 + 57 / 60.0 + 3.72030 / 3600)), new DegreeAngle(144 + 25 / 60.0 + 29.52440 / 3600), new Meter());
        var buninyong = new GeoPoint3D(new DegreeAngle(-(37 + 39 / 60.0 + 10.15610 / 3600)), new DegreeAngle(143 + 55 / 60.0 + 35.38390 / 3600), new Meter());

        PolarPoint3D result = Navigation.getRangeAndBearing(flinders, buninyong, Navigation.TravelPath.Geodesic);

        // Precision 0 rounds to whole metres, so the range must round to the same value as
        // 54972.271. The azimuth of 306°52'5.37" is checked to three decimal places of a degree.
        Assert.Equal(54972.271, result.Range.MeterValue, 0);
        Assert.Equal(306 + 52 / 60.0 + 5.37 / 3600, result.Azimuth.Degrees, 3);
    }

    [Fact]
    public void RhumbLineOffsetIsUndoneByRangeAndBearing()
    {
        var origin = new GeoPoint3D(new DegreeAngle(50.0), new DegreeAngle(8.0), new Meter());

        GeoPoint3D target = Navigation.getOffset(origin, new PolarPoint(new DegreeAngle(45.0), new Meter(20000.0)), Navigation.TravelPath.RhumbLine);
        PolarPoint3D back = Navigation.getRangeAndBearing(origin, target, Navigation.TravelPath.RhumbLine);

        // In the rhumb-line round trip, 20 km on 45 degrees must come back to the whole metre and
        // to 0.001 degree.
        Assert.Equal(20000.0, back.Range.MeterValue, 0);
        Assert.Equal(45.0, back.Azimuth.Degrees, 3);
    }
}
