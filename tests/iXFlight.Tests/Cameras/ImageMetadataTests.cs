/*
 * Checks how ImageMetadata reads a RawImage's tags and GPS data, and how the Utils gain and
 * polynomial-split helpers split values between two halves.
 */
using EngineUtils;
using ImageEngine;
using ImageEngine.Contract;
using P1.ImageSdk;
using Xunit;

namespace iXFlight.Tests.Cameras;

using Utils = ImageEngine.Contract.Utils;

public class ImageMetadataTests
{
    [Fact]
    public void MetadataReadsTagsGpsTimeAndFallsBackForMissingTags()
    {
        var gpsTime = new DateTime(2026, 1, 2, 3, 4, 5, 500, DateTimeKind.Utc);
        // The timestamp is flagged as GPS time, which is why the expected UTC value below
        // subtracts the leap seconds.
        var raw = new RawImage(100, 50) { GpsEventId = 7, Gps = new GpsData(47.5, 8.25, 410, new GpsDateTimeComponents(gpsTime, isGpsTime: true)) };
        raw.SetTag(TagId.IsoSpeedRatings, "400");
        raw.SetTag(TagId.Orientation, "2");
        // The test expects the trailing eight characters to be read as hex: 0000002A gives capture
        // number 42.
        raw.SetTag(TagId.ImageUniqueId, new string('A', 24) + "0000002A");

        var metadata = new ImageMetadata(raw);

        Assert.Equal((100, 50, 400, 7u), (metadata.Width, metadata.Height, metadata.Iso, metadata.GpsEventId));
        Assert.Equal(RawRotationAngle.RRA270, metadata.Orientation);
        Assert.Equal(42ul, metadata.CaptureNumber);
        Assert.Equal(gpsTime.AddSeconds(-DateTimeExtensions.GpsLeapSeconds), metadata.GpsTimeStampUTC);
        // None of these three tags is set, so each is expected at its fallback: pixel size 4.6,
        // temperature 0 and a null model.
        Assert.Equal((4.6, 0.0, null), (metadata.PixelSizeUm, metadata.ShutterTemperature, metadata.Model));
    }

    [Fact]
    public void GainsRaiseTheDarkerHalfAndTheGainPolynomialSplitsOverTheOverlap()
    {
        // The darker side is raised by the ratio of the two values (100 / 80 = 1.25) and the
        // brighter side stays at 1, whichever argument is darker.
        Assert.Equal((1.25f, 1f), Utils.CalculateGain(80, 100));
        Assert.Equal((1f, 1.25f), Utils.CalculateGain(100, 80));

        var config = new ConvertConfig();
        config.SetPolynomialTransformationNormalized_EndPipeline(0, 0.5f, 1, 0, 0.2f, 0.9f);
        ConvertConfig master = default, slave = default;
        Utils.SplitPolynomial(config, ref master, ref slave, 20, 100);
        Assert.Equal(new[] { 0, 0.2f, 0.9f, 0, -0.3f, 1.3f }, master.PolynomialTransform, new FloatComparer());
        Assert.Equal(new[] { 0, -0.2f, 1.1f, 0, 0.3f, 1.2f }, slave.PolynomialTransform, new FloatComparer());

        // A non-zero first coefficient is expected to leave both outputs untouched, so their
        // polynomial stays null.
        config.SetPolynomialTransformationNormalized_EndPipeline(0.1f, 0.5f, 1, 0, 0.2f, 0.9f);
        ConvertConfig untouched = default;
        Utils.SplitPolynomial(config, ref untouched, ref untouched, 20, 100);
        Assert.Null(untouched.PolynomialTransform);
    }

    private sealed class FloatComparer : IEqualityComparer<float>
    {
        /// <summary>
        /// A tolerance is needed because the split values come from float arithmetic; the constant
        /// hash is harmless because sequence equality here only calls Equals.
        /// </summary>
        public bool Equals(float x, float y) => Math.Abs(x - y) < 1e-5f;
        public int GetHashCode(float obj) => 0;
    }
}
