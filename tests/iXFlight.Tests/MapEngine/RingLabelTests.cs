/*
 * Checks that labels aligned outside on the compass ring and on the range ring choose their
 * horizontal and vertical alignment by quadrant. The compass ring uses the label's bearing, and
 * the range ring uses the label's position relative to the origin.
 */
using SolviZa;
using Xunit;

namespace iXFlight.Tests.MapEngine;

public class RingLabelTests
{
    // Outside a ring, a label grows away from the centre: rightwards in the east, upwards in the north.
    [Fact]
    public void LabelsAlignedOutsideGrowAwayFromTheRingInEveryQuadrant()
    {
        var compass = new CompassRingLabelString { AutoAlignment = CompassRingLabelString.LabelAlignment.AutoAlignmentOutside };
        var range = new RingLabelString { AutoAlignment = RingLabelString.LabelAlignment.AutoAlignmentOutside };
        // One bearing in each quadrant; for example 135 lies east and south, so it gets left
        // alignment and top alignment.
        foreach (var (bearing, east, north) in new[] { (45, true, true), (135, true, false), (225, false, false), (315, false, true) })
        {
            compass.generateLabelText(new DegreeAngle(bearing));
            Assert.Equal(east ? ScreenString.HorizontalAlignment.ALIGN_LEFT : ScreenString.HorizontalAlignment.ALIGN_RIGHT, compass.HAlignment);
            Assert.Equal(north ? ScreenString.VerticalAlignment.ALIGN_BOTTOM : ScreenString.VerticalAlignment.ALIGN_TOP, compass.VAlignment);

            // The first offset component goes east and the third goes north, with ±100 m placing
            // the label in the same quadrant as the bearing.
            range.Position = new WorldPoint() + new WorldPoint3D(new WorldDistance(east ? 100 : -100), new WorldDistance(), new WorldDistance(north ? 100 : -100));
            // 141 is about 100·√2, the radius out to the point (±100, ±100).
            range.generateLabelText(new WorldDistance(141));
            Assert.Equal(east ? WorldString.HorizontalAlignment.eHorizontalAlignmentLeft : WorldString.HorizontalAlignment.eHorizontalAlignmentRight, range.HAlignment);
            Assert.Equal(north ? WorldString.VerticalAlignment.eVerticalAlignmentBottom : WorldString.VerticalAlignment.eVerticalAlignmentTop, range.VAlignment);
        }
    }
}
