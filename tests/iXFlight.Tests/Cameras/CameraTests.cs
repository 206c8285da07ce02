/*
 * Tests of camera discovery, exposure settings and capture against the simulated cameras of a
 * shared CameraFixture. Each test connects simulated cameras by spec (serial, optionally a system
 * serial and head number, or a profile), waits until the fixture reports the matching camera
 * opened, changes its settings, and triggers a capture. Captures go into a fresh temporary folder
 * and through a RecordingPipeline, whose Saved task gives the saved path. Multi-head tests check
 * that two heads open as one camera, and that a lone head is only reported.
 */
using AppEngine.Contract;
using CaptureEngine.Contract;
using CaptureEngine.Simulation;
using Xunit;

namespace iXFlight.Tests.Cameras;

/// <summary>
/// The fixture and its simulator are shared across the collection, so cameras connected by one test
/// stay connected; each test picks its camera by its own serial.
/// </summary>
[Collection(CameraFixture.Collection)]
public class CameraTests
{
    private readonly CameraFixture _cameras;

    public CameraTests(CameraFixture cameras) => _cameras = cameras;

    /// <summary>
    /// A fresh folder per capture, so the first capture is always named IMG_0001.
    /// </summary>
    private static string NewFolder() => Directory.CreateTempSubdirectory("ixflight-capture-").FullName;

    [Fact]
    public void FoundCameraOpensAndItsExposureSettingsReadAndChange()
    {
        // Nothing is connected here: camera SIM00001 must already be there when the test starts.
        var camera = _cameras.WaitForOpened(c => c.Serial.Value.Raw == "SIM00001");

        Assert.True(camera.Camera.IsOpened);
        Assert.Equal(100, camera.ISO.Value.Raw);
        Assert.Equal((50.0, 6400.0), (camera.ISO.Values[0].Raw, camera.ISO.Values[^1].Raw));
        Assert.Equal("f/5.6", camera.Aperture.Value.PresentationString);
        Assert.Equal((2.8, 16.0), (camera.Aperture.Values[0].Raw, camera.Aperture.Values[^1].Raw));
        Assert.Equal("1/1000", camera.ShutterSpeed.Value.PresentationString);

        camera.ISO.SelectValue(400);
        camera.Aperture.SelectValue(8);
        // Moves one index on from 1/1000, which the assertion below expects to be 1/500.
        camera.ShutterSpeed.Select(camera.ShutterSpeed.CurrentIndex + 1);

        Assert.Equal("ISO 400", camera.ISO.Value.PresentationString);
        Assert.Equal(8, camera.Aperture.Value.Raw);
        Assert.Equal(1.0 / 500, camera.ShutterSpeed.Value.Raw);
    }

    [Fact]
    public async Task TriggerDeliversOneImageWithTheSettingsAndCountsIt()
    {
        _cameras.Simulator.Connect(new SimulatedCameraSpec("CAP00001"));
        var camera = _cameras.WaitForOpened(c => c.Serial.Value.Raw == "CAP00001");
        camera.ISO.SelectValue(800);
        camera.Aperture.SelectValue(11);
        camera.ShutterSpeed.SelectValue(1.0 / 2000);
        var pipeline = new RecordingPipeline();
        camera.Camera.CaptureFolder = NewFolder();
        camera.Camera.CapturePipelineDelegate = pipeline;

        camera.Camera.TriggerCapture();
        var path = await pipeline.Saved.Task.WaitAsync(TimeSpan.FromSeconds(10));

        var metadata = Assert.Single(pipeline.Processed).Metadata;
        Assert.Equal(800, metadata.Iso);
        // Metadata holds aperture and shutter as exponents: f/11 is √2 raised to about 6.92, and
        // 1/2000 s is 2 raised to about 10.97.
        Assert.Equal(11, Math.Pow(Math.Sqrt(2), metadata.Aperture), 6);
        Assert.Equal(2000, Math.Pow(2, metadata.ShutterSpeed), 6);
        Assert.Equal("CAP00001", metadata.CameraSerialNo);
        Assert.Equal(Path.Combine(camera.Camera.CaptureFolder, "IMG_0001.IIQ"), path);
        Assert.True(File.Exists(path));
        Assert.Equal(1u, camera.CaptureCount.Value.Raw);
        Assert.Equal(1ul, metadata.CaptureNumber);
    }

    [Fact]
    public async Task TwoHeadsOfOneSystemOpenAsOneMultiHeadCameraThatCapturesOnBoth()
    {
        var left = _cameras.Simulator.Connect(new SimulatedCameraSpec("HEAD0001", "MH000001", 1));
        var right = _cameras.Simulator.Connect(new SimulatedCameraSpec("HEAD0002", "MH000001", 2));
        // Found by the id built from the system serial MH000001, not by either head's serial.
        var camera = _cameras.WaitForOpened(c => c.Camera.CameraId == CameraId.Generate(LinkType.Usb3, "MH000001"));

        Assert.True(camera.TryGetMultiHeadCamera(out var multiHead));
        // The heads are not listed as cameras of their own.
        Assert.DoesNotContain(_cameras.Opened, c => c.Camera == left || c.Camera == right);
        camera.ISO.SelectValue(200);
        // One selection on the combined camera reaches both heads.
        Assert.Equal(new[] { 200.0, 200.0 }, new[] { left, right }.Select(IsoOf));
        // An aggregate without a selector (ready for capture) refuses a choice instead of dropping it.
        Assert.Throws<NotSupportedException>(() => camera.ReadyForCapture.Select(0));

        var pipeline = new RecordingPipeline();
        var folder = NewFolder();
        multiHead.CaptureFolder = folder;
        // Both heads write to one folder, next to the compound file IMG_0001.IIQ.
        multiHead.CaptureFolderSlave = folder;
        multiHead.CapturePipelineDelegate = pipeline;
        multiHead.TriggerCapture();
        var path = await pipeline.Saved.Task.WaitAsync(TimeSpan.FromSeconds(10));

        var compound = Assert.Single(pipeline.Processed);
        // The compound image puts the heads side by side, so its width is twice one head's.
        Assert.Equal(2 * left.GetLiveViewConfiguration().FullImageSize.Width, compound.Metadata.Width);
        Assert.Equal(Path.Combine(folder, "IMG_0001.IIQ"), path);
        Assert.True(File.Exists(Path.Combine(folder, "IMG_0001L.IIQ")));
        Assert.True(File.Exists(Path.Combine(folder, "IMG_0001R.IIQ")));
    }

    [Fact]
    public void HeadWithoutItsPartnerIsNotListedAndIsReportedAfterTheTimeout()
    {
        var head = _cameras.Simulator.Connect(new SimulatedCameraSpec("HEAD0009", "MH000009", 1));

        // No partner head ever connects, so only the fixture's message names the system serial.
        var message = _cameras.WaitForMessage(m => m.Contains("MH000009"));
        Assert.Equal("Multi-head camera S/N MH000009 failed to connect. Check left unit.", message);
        Assert.DoesNotContain(_cameras.Opened, c => c.Camera == head);
    }

    [Fact]
    public void CameraWhoseProfileTheFilterRejectsIsNotOpened()
    {
        var camera = _cameras.Simulator.Connect(new SimulatedCameraSpec("STU00001", Profile: "Studio"));

        Assert.False(camera.IsOpened);
        // The rejected camera is neither opened nor kept in the simulator's camera list.
        Assert.DoesNotContain(camera, _cameras.Simulator.Cameras);
    }

    private static double IsoOf(ICamera head)
    {
        var iso = 0.0;
        // Applies the delegate to property id 120; it records the raw value whether the property
        // is plain or selectable, and NotFound throws if the head lacks it.
        head.Properties.Apply(120, new IsoReader(v => iso = v));
        return iso;
    }

    private sealed class IsoReader(Action<double> read) : ICameraPropertyFactoryDelegate<double>
    {
        public void Perform(ICameraProperty<double> property) => read(property.Value.Raw);
        public void Perform(ISelectableCameraProperty<double> property) => read(property.Value.Raw);
        public void NotFound(int id) => throw new KeyNotFoundException($"Property {id}");
    }
}
