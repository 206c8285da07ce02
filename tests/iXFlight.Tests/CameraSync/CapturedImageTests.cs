using CaptureEngine.Simulation;
using iXFlight.ImageSDK;
using iXFlight.ImageSDK.Viewer;
using iXFlight.Tests.Cameras;
using Xunit;

namespace iXFlight.Tests.CameraSync;

[Collection(CameraFixture.Collection)]
public class CapturedImageTests
{
    private readonly CameraFixture _cameras;

    public CapturedImageTests(CameraFixture cameras) => _cameras = cameras;

    // ImageHandler turns each processed capture into an image through Factory.Create.
    [Fact]
    public async Task CaptureBecomesARawImageWhosePreviewGivesHistogramAndExposure()
    {
        _cameras.Simulator.Connect(new SimulatedCameraSpec("IMG00001"));
        var camera = _cameras.WaitForOpened(c => c.Serial.Value.Raw == "IMG00001");
        camera.ISO.SelectValue(400);
        var pipeline = new RecordingPipeline();
        camera.Camera.CaptureFolder = Directory.CreateTempSubdirectory("ixflight-image-").FullName;
        camera.Camera.CapturePipelineDelegate = pipeline;
        camera.Camera.TriggerCapture();
        await pipeline.Saved.Task.WaitAsync(TimeSpan.FromSeconds(10));
        var processed = Assert.Single(pipeline.Processed);
        // Every metadata field is read from the raw file, the (empty) XMP packet too.
        Assert.Equal("", processed.Metadata.Xmp);

        var image = Factory.Create(processed.Metadata, processed.Thumbnail, null, null);

        Assert.IsType<IXImageIIQ>(image);
        Assert.Equal((processed.Metadata.Width, processed.Metadata.Height, 400.0, "IMG00001"), (image.Size.Width, image.Size.Height, (double)image.ISO, image.CameraSerialNo));
        var preview = image.GetPreview();
        var histogram = preview.GetHistogram();
        // The simulated thumbnail is 160x120 of mid grey (128): log2((0.502^1.8 * 255 + 0.5) / 45.9) - 0.3.
        Assert.Equal(160 * 120, histogram[128]);
        Assert.Equal(0.394, image.ExposureDeviation, 3);
    }

    // LiveViewModel shows the live-view frames of ViewerSourceCamera and their histogram.
    [Fact]
    public void LiveViewFrameOfTheCameraComesWithItsHistogram()
    {
        _cameras.Simulator.Connect(new SimulatedCameraSpec("LIV00001"));
        var camera = _cameras.WaitForOpened(c => c.Serial.Value.Raw == "LIV00001");
        using var source = new ViewerSourceCamera(camera.Camera);
        camera.Camera.IsLiveViewEnable = true;
        var frame = new TaskCompletionSource<ViewerBitmap>();

        source.GetBitmap(b => frame.TrySetResult(b), 1, 0, 0, source.Size.Width / 2, source.Size.Height / 2);
        Assert.True(frame.Task.Wait(TimeSpan.FromSeconds(10)));
        camera.Camera.IsLiveViewEnable = false;

        var bitmap = frame.Task.Result;
        var histogram = bitmap.GetHistogram();
        Assert.Equal((1024, 768, source.Size.Width), (bitmap.Size.Width, bitmap.Size.Height, bitmap.ParentSize.Width));
        Assert.False(bitmap.HasAspectRatioError);
        // The frame is a grey ramp across the sensor: 1024 columns over 256 levels, 4 or 5 columns a level.
        Assert.Equal(histogram.Red[128], histogram.Grey[128]);
        Assert.InRange(histogram.Grey[128], 4 * 768, 5 * 768);
    }
}
