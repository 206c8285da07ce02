// Replaces the maker's capture-engine contract (CaptureEngine.Contract): the entry point and the
// camera manager. Behind GetCameraManager() stands the simulated-camera manager (a device
// stand-in, see Simulation/).
using EngineUtils;
using CaptureEngine.Simulation;

namespace CaptureEngine.Contract;

public interface ICameraManager
{
    /// <summary>The cameras that passed the filter, changing as they come and go.</summary>
    INotifyCollection<ICamera> Cameras { get; }
    bool InVerboseMode { get; set; }
    void SetLogger(ILogger logger);
    /// <summary>Each camera found is offered to the filter and listed only if it returns true.</summary>
    void SetCameraFilter(Func<ICamera, bool> filter);
    Version GetSdkVersion();
    string GetSdkBuild();
    Task<bool> SearchForCameraWithIp(string ipAddress, int timeoutSec, string password);
}

public static class EntryPoint
{
    private static readonly Lazy<SimulatedCameraManager> _manager = new Lazy<SimulatedCameraManager>(() => new SimulatedCameraManager());

    public static ICameraManager GetCameraManager() => _manager.Value;

    /// <summary>Closes every camera.</summary>
    public static Task Terminate() => _manager.IsValueCreated ? _manager.Value.CloseAllAsync() : Task.CompletedTask;
}
