// Stands in for a camera (a device). Its property table uses the property codes of the camera
// family AppEngine routes by model id 0x110 (AppCamera.PropertyCodes.cs, CamProps.Ixm); values change as set.
// A trigger runs the capture pipeline: it writes the raw file (P1.ImageSdk stand-in format) with
// the current settings into the capture folder, then calls IterationStarted, ProcessImageAsync,
// GetImageFileName, NotifyImageSaved and IterationDone. While live view is on it sends about ten
// frames a second to the live-view pipeline: a grey ramp across the sensor, cut to the crop.
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using CaptureEngine.Contract;
using EngineUtils;
using ImageEngine.Contract;
using P1.ImageSdk;

namespace CaptureEngine.Simulation;

public sealed class SimulatedCamera : ICamera
{
    private const int SensorWidth = 14204;
    private const int SensorHeight = 10652;
    private const float PixelSizeUm = 3.76f;
    private static readonly CultureInfo C = CultureInfo.InvariantCulture;

    private readonly SimulatedCameraManager _manager;
    private readonly SimulatedSelectableProperty<double> _iso;
    private readonly SimulatedSelectableProperty<double> _aperture;
    private readonly SimulatedSelectableProperty<double> _shutterSpeed;
    private readonly SimulatedSelectableProperty<double> _exposureComp;
    private readonly SimulatedSelectableProperty<bool> _readyForCapture;
    private readonly SimulatedProperty<uint> _captureCount;
    private readonly SimulatedProperty<double> _focalLength;
    private readonly SimulatedProperty<double> _sensorTemperature;
    private readonly SimulatedProperty<string> _lensModel;
    private readonly SimulatedProperty<string> _firmware;
    private readonly object _sync = new object();
    private CancellationTokenSource _closing = new CancellationTokenSource();
    private int _iteration;
    private int _transfers;
    private bool _isOpened;
    private bool _isLiveViewEnable;
    private string _captureFolder;
    private LiveViewConfiguration _liveView;
    private CancellationTokenSource _liveViewStop;

    internal SimulatedCamera(SimulatedCameraManager manager, SimulatedCameraSpec spec)
    {
        _manager = manager;
        Spec = spec;
        CameraId = Contract.CameraId.Generate(LinkType, spec.Serial);
        _iso = Selectable(120, "ISO", 100.0, v => $"ISO {v}", 50, 64, 100, 200, 400, 800, 1600, 3200, 6400);
        _aperture = Selectable(1003, "Aperture", 5.6, v => $"f/{v.ToString(C)}", 2.8, 4, 5.6, 8, 11, 16);
        _shutterSpeed = Selectable(1002, "ShutterSpeed", 1.0 / 1000, v => $"1/{Math.Round(1 / v)}", 1.0 / 4000, 1.0 / 2000, 1.0 / 1000, 1.0 / 500, 1.0 / 250, 1.0 / 125);
        _exposureComp = Selectable(1004, "ExposureComp", 0.0, v => v.ToString("+0.0;-0.0;0", C), -1, -0.7, -0.3, 0, 0.3, 0.7, 1);
        _readyForCapture = new SimulatedSelectableProperty<bool>(1201, "ReadyForCapture",
            new[] { new NamedValue<bool>(false, "Not ready"), new NamedValue<bool>(true, "Ready") }, false, isReadOnly: true);
        // The capture count starts at 0 for each new simulated camera and rises by one a capture
        // in RunPipelineAsync, while a physical camera keeps its count in the device across
        // sessions.
        _captureCount = new SimulatedProperty<uint>(200, "CaptureCount", 0, true);
        _focalLength = new SimulatedProperty<double>(1160, "FocalLength", 50, true);
        // The sensor temperature stays at 30 in this stub, since nothing here updates it, while a
        // physical sensor's temperature changes as the camera runs.
        _sensorTemperature = new SimulatedProperty<double>(203, "SensorTemperature", 30, true);
        _lensModel = new SimulatedProperty<string>(1151, "LensModel", "SIM 50mm", true);
        _firmware = new SimulatedProperty<string>(4, "Firmware", "1.0.0", true);
        var properties = new ICanBeVisited<ICameraPropertyAllTypesDelegate>[]
        {
            new SimulatedProperty<string>(1, "Manufacturer", "Simulated", true),
            new SimulatedProperty<string>(2, "Model", spec.Model, true),
            new SimulatedProperty<string>(3, "Serial", spec.Serial, true),
            _firmware,
            new SimulatedProperty<uint>(10, "ModelId", spec.ModelId, true),
            new SimulatedProperty<string>(12, "SystemSerialNumber", spec.SystemSerialNumber, true),
            new SimulatedProperty<uint>(13, "UnitNumber", spec.UnitNumber, true),
            new SimulatedProperty<string>(18, "Profile", spec.Profile, true),
            _iso, _captureCount,
            _sensorTemperature,
            new SimulatedSelectableProperty<long>(1000, "ExposureProgram",
                new[] { new NamedValue<long>(0, "Manual"), new NamedValue<long>(4, "Auto") }, 0),
            _shutterSpeed, _aperture, _exposureComp, _lensModel, _focalLength,
            new SimulatedProperty<uint>(1200, "UnsavedImages", 0, true),
            _readyForCapture,
            new SimulatedProperty<string>(1206, "Message", string.Empty, true),
        };
        Properties = new SimulatedPropertyTable(properties.ToDictionary(p => ((ICameraProperty)p).PropertyId));
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public SimulatedCameraSpec Spec { get; }
    public string CameraId { get; }
    public LinkType LinkType => LinkType.Usb3;
    public ICameraPropertyFactory Properties { get; }
    public ICapturePipelineDelegate CapturePipelineDelegate { get; set; }
    public ILiveViewPipelineDelegate LiveViewPipelineDelegate { get; set; }
    /// <summary>The host's free disk space last sent to the camera.</summary>
    public ulong HostDiskFreeSpace { get; private set; }

    public bool IsOpened
    {
        get => _isOpened;
        private set => Set(ref _isOpened, value);
    }

    public bool IsImageTransferInProgress => _transfers > 0;

    /// <summary>Live view starts and stops the live-view pipeline and its frames.</summary>
    public bool IsLiveViewEnable
    {
        get => _isLiveViewEnable;
        set
        {
            if (!Set(ref _isLiveViewEnable, value))
                return;
            _liveViewStop?.Cancel();
            if (value)
            {
                LiveViewPipelineDelegate?.PipelineStarted();
                _liveViewStop = new CancellationTokenSource();
                var stop = _liveViewStop.Token;
                Task.Run(() => RunLiveViewAsync(stop));
            }
            else
                LiveViewPipelineDelegate?.PipelineStopped();
        }
    }

    public string CaptureFolder
    {
        get => _captureFolder;
        set => Set(ref _captureFolder, value);
    }

    public Task Open()
    {
        if (!IsOpened)
        {
            _closing = new CancellationTokenSource();
            IsOpened = true;
            _readyForCapture.Update(1);
        }
        return Task.CompletedTask;
    }

    public async Task CloseAsync()
    {
        if (!IsOpened)
            return;
        _closing.Cancel();
        IsLiveViewEnable = false;
        _readyForCapture.Update(0);
        IsOpened = false;
        var closing = CapturePipelineDelegate?.NotifyPipelineClosing();
        if (closing != null)
            await closing.ConfigureAwait(false);
    }

    public void TriggerCapture()
    {
        if (!IsOpened)
        {
            _manager.Logger?.LogError("Simulated camera {0}: trigger ignored, the camera is closed.", CameraId);
            return;
        }
        _manager.Trigger(this);
    }

    public ILiveViewConfiguration GetLiveViewConfiguration() => _liveView ??= new LiveViewConfiguration
    {
        FullImageSize = new Size(SensorWidth, SensorHeight),
        Crop = new Rectangle(0, 0, SensorWidth, SensorHeight),
        PreferredMaxDimension = 1024,
    };

    public bool IsMyCamera(ICamera camera) => ReferenceEquals(this, camera);

    public void SendDiskFreeSpace() => HostDiskFreeSpace = CapturePipelineDelegate?.GetDiskFreeSpace(CaptureFolder) ?? 0;

    internal void Capture(int gpsEventId, DateTime time) => Task.Run(() => RunPipelineAsync(gpsEventId, time));

    private async Task RunPipelineAsync(int gpsEventId, DateTime time)
    {
        var pipeline = CapturePipelineDelegate;
        int counter;
        uint count;
        lock (_sync)
        {
            counter = ++_iteration;
            count = _captureCount.Value.Raw + 1;
            _captureCount.Update(count);
        }
        Transfer(+1);
        pipeline?.IterationStarted(counter);
        try
        {
            var folder = string.IsNullOrEmpty(CaptureFolder) ? Path.GetTempPath() : CaptureFolder;
            Directory.CreateDirectory(folder);
            var transferPath = Path.Combine(folder, $"{Spec.Serial}_{count:D6}.transfer");
            RawOfCurrentSettings(gpsEventId, time, count).Save(transferPath);
            var image = ImageEngine.Contract.EntryPoint.CreateImage(new RawImage(transferPath));
            if (pipeline != null)
                await pipeline.ProcessImageAsync(counter, image, _closing.Token).ConfigureAwait(false);
            var name = pipeline == null ? null : await pipeline.GetImageFileName(counter, image).ConfigureAwait(false);
            var path = Path.Combine(folder, (string.IsNullOrEmpty(name) ? $"{Spec.Serial}_{count:D6}" : name) + ".IIQ");
            File.Move(transferPath, path, true);
            image.IsSavedToDisk = true;
            var saved = pipeline?.NotifyImageSaved(counter, image, path, true);
            if (saved != null)
                await saved.ConfigureAwait(false);
            pipeline?.IterationDone(counter);
        }
        catch (Exception e)
        {
            _manager.Logger?.LogError(e, "Simulated camera {0}: capture {1} failed.", CameraId, counter);
            pipeline?.IterationFailed(counter);
        }
        finally
        {
            Transfer(-1);
        }
    }

    /// <summary>
    /// The raw file of a capture: EXIF exposure tags in APEX units (aperture 2·log2 N, shutter
    /// −log2 t), the unique id (24 characters of serial, then the capture number in hex), the
    /// capture time stamps (milliseconds of the day), the sensor temperature and the GPS event id
    /// of the trigger, and an empty XMP packet. No GPS receiver is simulated, so there is no GPS block.
    /// </summary>
    private RawImage RawOfCurrentSettings(int gpsEventId, DateTime time, uint count)
    {
        var raw = new RawImage(SensorWidth, SensorHeight) { GpsEventId = gpsEventId };
        raw.SetTag(TagId.IsoSpeedRatings, ((int)_iso.Value.Raw).ToString(C));
        raw.SetTag(TagId.ApertureValue, (2 * Math.Log2(_aperture.Value.Raw)).ToString("R", C));
        raw.SetTag(TagId.ShutterSpeedValue, (-Math.Log2(_shutterSpeed.Value.Raw)).ToString("R", C));
        raw.SetTag(TagId.ExposureBias, _exposureComp.Value.Raw.ToString("R", C));
        raw.SetTag(TagId.Model, Spec.Model);
        raw.SetTag(TagId.SerialNumber, Spec.Serial);
        raw.SetTag(TagId.ImageUniqueId, Spec.Serial.PadRight(24, '0').Substring(0, 24) + count.ToString("X8"));
        raw.SetTag(TagId.FocalLength, _focalLength.Value.Raw.ToString("R", C));
        raw.SetTag(TagId.Orientation, "0");
        raw.SetTag(TagId.LensName, _lensModel.Value.Raw);
        raw.SetTag(TagId.XmpPacket, "");
        raw.SetTag(new TagId(TagType.Exif, 36867, default), time.ToLocalTime().ToString("yyyy:MM:dd HH:mm:ss", C));
        raw.SetTag(new TagId(TagType.RawCapture, 559, default), BitConverter.GetBytes(PixelSizeUm));
        var stamp = ((uint)time.TimeOfDay.TotalMilliseconds).ToString(C);
        raw.SetTag(new TagId(TagType.RawCapture, 274, default), stamp);
        raw.SetTag(new TagId(TagType.RawCapture, 530, default), stamp);
        var temperature = _sensorTemperature.Value.Raw.ToString("R", C);
        foreach (var id in new[] { 0x210, 0x211, 0x257 })
            raw.SetTag(new TagId(TagType.RawCapture, id, default), temperature);
        raw.SetTag(new TagId(TagType.RawCapture, 769, default), _firmware.Value.Raw);
        return raw;
    }

    private async Task RunLiveViewAsync(CancellationToken stop)
    {
        var config = GetLiveViewConfiguration();
        while (!stop.IsCancellationRequested)
        {
            LiveViewPipelineDelegate?.ImageReady(new LiveViewImage(config.Crop, config.PreferredMaxDimension));
            try
            {
                await Task.Delay(100, stop).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
            }
        }
    }

    /// <summary>While a transfer runs the camera is not ready for the next capture.</summary>
    private void Transfer(int delta)
    {
        bool busy;
        lock (_sync)
        {
            _transfers += delta;
            busy = _transfers > 0;
        }
        _readyForCapture.Update(busy || !IsOpened ? 0 : 1);
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsImageTransferInProgress)));
    }

    private static SimulatedSelectableProperty<double> Selectable(int id, string name, double value, Func<double, string> present, params double[] values) =>
        new SimulatedSelectableProperty<double>(id, name, values.Select(v => new NamedValue<double>(v, present(v))).ToList(), value);

    private bool Set<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string name = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
            return false;
        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        return true;
    }

    private sealed class LiveViewConfiguration : ILiveViewConfiguration
    {
        public int PreferredMaxDimension { get; set; }
        public Size FullImageSize { get; init; }
        public Rectangle Crop { get; set; }
    }

    /// <summary>
    /// A frame of the crop, scaled so its longer side is at most the preferred dimension, packed
    /// RGB (3 bytes a pixel); each pixel is grey, brighter towards the right edge of the sensor.
    /// </summary>
    private sealed class LiveViewImage : ILiveViewImage
    {
        private readonly byte[] _data;

        public LiveViewImage(Rectangle crop, int maxDimension)
        {
            RequestedCrop = crop;
            var scale = Math.Min(1.0, (double)maxDimension / Math.Max(1, Math.Max(crop.Width, crop.Height)));
            Width = Math.Max(1, (int)Math.Round(crop.Width * scale));
            Height = Math.Max(1, (int)Math.Round(crop.Height * scale));
            _data = new byte[Width * Height * PixelSize];
            for (var x = 0; x < Width; x++)
            {
                var grey = (byte)Math.Clamp(255.0 * (crop.X + x / scale) / SensorWidth, 0, 255);
                for (var y = 0; y < Height; y++)
                {
                    var i = (y * Width + x) * (int)PixelSize;
                    _data[i] = _data[i + 1] = _data[i + 2] = grey;
                }
            }
        }

        public int Width { get; }
        public int Height { get; }
        public uint PixelSize => 3;
        public Rectangle RequestedCrop { get; }
        public ReadOnlyMemory<byte> GetData() => _data;
    }
}
