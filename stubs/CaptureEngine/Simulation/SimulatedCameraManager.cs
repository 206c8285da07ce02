// Stands in for the camera SDK's camera discovery (a device): simulated cameras in place of
// connected ones. Setting: the environment variable IXFLIGHT_SIM_CAMERAS gives the number of
// simulated cameras found once the application sets its camera filter (default 1, serials
// SIM00001, SIM00002, ...). Connect and Disconnect plug cameras in and out at run time (for
// example the two heads of a multi-head camera, which share a system serial number).
using CaptureEngine.Contract;
using EngineUtils;

namespace CaptureEngine.Simulation;

public sealed class SimulatedCameraManager : ICameraManager
{
    public const string CameraCountVariable = "IXFLIGHT_SIM_CAMERAS";

    private readonly NotifyCollection<ICamera> _cameras = new NotifyCollection<ICamera>();
    private readonly List<SimulatedCamera> _connected = new List<SimulatedCamera>();
    private Func<ICamera, bool> _filter;
    private int _gpsEventId;

    internal ILogger Logger { get; private set; }

    public INotifyCollection<ICamera> Cameras => _cameras;

    public bool InVerboseMode { get; set; }

    public void SetLogger(ILogger logger) => Logger = logger;

    /// <summary>The first filter set starts the discovery of the cameras of the setting.</summary>
    public void SetCameraFilter(Func<ICamera, bool> filter)
    {
        var discover = _filter == null;
        _filter = filter;
        if (!discover)
            return;
        var count = int.TryParse(Environment.GetEnvironmentVariable(CameraCountVariable), out var n) ? n : 1;
        for (var i = 1; i <= count; ++i)
            Connect(new SimulatedCameraSpec($"SIM{i:00000}"));
    }

    public Version GetSdkVersion() => P1.CameraSdk.Sdk.Get.GetVersion();

    public string GetSdkBuild() => P1.CameraSdk.Sdk.Get.GetBuildHash();

    /// <summary>No network camera is simulated, so none is ever found.</summary>
    public Task<bool> SearchForCameraWithIp(string ipAddress, int timeoutSec, string password)
    {
        Logger?.LogInformation("Simulated cameras: no camera answers at {0}.", ipAddress);
        return Task.FromResult(false);
    }

    /// <summary>Plugs a camera in: it is offered to the filter and listed if accepted.</summary>
    public SimulatedCamera Connect(SimulatedCameraSpec spec)
    {
        var camera = new SimulatedCamera(this, spec);
        lock (_connected)
            _connected.Add(camera);
        if (_filter == null || _filter(camera))
            _cameras.Add(camera);
        else
            Logger?.LogInformation("Simulated camera {0} refused by the filter.", camera.CameraId);
        return camera;
    }

    public void Disconnect(SimulatedCamera camera)
    {
        lock (_connected)
            _connected.Remove(camera);
        _cameras.Remove(camera);
    }

    /// <summary>
    /// A trigger reaches every open head of the same system (one sync line): all capture under one
    /// GPS event id, as a camera mount's MEP event would give them.
    /// </summary>
    internal void Trigger(SimulatedCamera source)
    {
        var eventId = Interlocked.Increment(ref _gpsEventId);
        var time = DateTime.UtcNow;
        List<SimulatedCamera> heads;
        lock (_connected)
            heads = _connected.Where(c => c.IsOpened && c.Spec.SystemSerialNumber == source.Spec.SystemSerialNumber).ToList();
        foreach (var head in heads)
            head.Capture(eventId, time);
    }

    internal Task CloseAllAsync()
    {
        lock (_connected)
            return Task.WhenAll(_connected.Where(c => c.IsOpened).Select(c => c.CloseAsync()).ToList());
    }
}

/// <summary>
/// What a simulated camera reports. The defaults pass the application's camera filter: a model id
/// with both bits of 0x110 set and the "Aerial" profile. SystemSerialNumber defaults to Serial.
/// </summary>
public sealed record SimulatedCameraSpec(string Serial, string SystemSerialNumber = null, uint UnitNumber = 0,
    string Profile = "Aerial", uint ModelId = 0x1F0, string Model = "SIM-150")
{
    public string SystemSerialNumber { get; init; } = SystemSerialNumber ?? Serial;
}
