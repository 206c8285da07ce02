using iXFlight.SunAngle;
using Xunit;

namespace iXFlight.Tests.SunAngle;

public class SunAngleCalculatorTests
{
    [Fact]
    public void SunPositionAtNoonInDenmarkMatchesTheAlmanac()
    {
        // 55°N 12°E on 1 April 2020 at 12:00 UTC: the sun stands about 38.9° high, at azimuth
        // about 194° (just west of south), per the NOAA solar position equations.
        SunAngleCalculator.GetSunPosition(12, 0, 0, 2020, 4, 1, 55, 12, out var altitude, out var azimuth);

        Assert.InRange(altitude, 38.3, 39.4);
        Assert.InRange(azimuth, 193.5, 194.7);
    }
}
