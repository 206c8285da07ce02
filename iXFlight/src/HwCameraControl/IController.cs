/*
 * Defines an asynchronous contract for camera hardware: detecting hardware, checking and switching
 * camera and accessory power, forced black updates, triggering a capture, waking the camera and
 * timed readiness checks.
 */
using System;
using System.Threading.Tasks;
using iXFlight.CameraManagement;
using AppEngine.Contract;
using Logger = P1Infrastructure.Logging.Logger;

namespace iXFlight.HwCameraControl
{
    /// <summary>
    /// Hardware camera control; the checks with msTimeout take the timeout in milliseconds.
    /// </summary>
    public interface IController
    {
        /// <summary>
        /// Unlike every other member this one is synchronous, so a caller can read the limit
        /// without awaiting.
        /// </summary>
        TimeSpan MaxCommandExecutionTimeout();
        Task<bool> HasHardware();
        Task<bool> HasPowerControlHardware();
        Task<bool> CheckCameraPower();
        Task<bool> CheckAccessoriesPower();
        Task EnableCameraPower();
        Task DisableCameraPower();
        Task EnableAccessoriesPower();
        Task DisableAccessoriesPower();
        Task EnableForcedBlackUpdate();
        Task DisableForcedBlackUpdate();
        Task<bool> CheckSystemReady(int msTimeout);
        Task TriggerCapture();
        Task<bool> CheckAndResetMepFlag(int msTimeout);
        Task WakeCamera();
    }
}
