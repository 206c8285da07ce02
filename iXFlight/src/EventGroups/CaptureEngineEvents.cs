/*
 * Keeps one settings event group and one file name building service per camera id, both created on
 * first request and kept in dictionaries guarded by two static locks. The camera manager calls
 * OnCameraOpened and OnCameraClosed through the IOpenCameraObserver subscription made in the
 * constructor. On open, the group is filled with the camera's serial, link type, address and
 * multi-head flag, and the id is added to the persisted camera list. DeleteCamera reverses this by
 * removing the id from the list and both dictionaries. Only one instance may be built, and
 * Terminate shuts the camera manager down and suppresses the finalizer.
 */
using System.ComponentModel; //from System.ComponentModel;
using System; //from System
using System.Windows;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging; //from P1Infrastructure
using System.Collections.Concurrent; //from System.Collections.Concurrent
using System.Collections.Generic; //from System.Collections.Generic
using System.Linq; //from System.Linq
using System.Net; //from System.Net
using System.Threading; //from System.Threading
using System.Threading.Tasks; //from System.Threading.Tasks
using AppEngine; //from AppEngine
using AppEngine.Contract; //from AppEngine
using iXFlight.UiProgressScreen;
using iXFlight.Utils; //from Control_HMI
using iXFlight.UiSettings; //from Control_HMI
using EngineUtils; //from EngineUtils
using CaptureEngine.Contract; //from CaptureEngine.Contract
using P1WindowsFoundation.FileNameBuilder; //from P1WindowsFoundation.FileNameBuilder
using iXFlight.UiSettings.AllCamerasView.FileNameBuilder.FileNameBuildingService; //from Control_HMI.UiSettings.AllCamerasView.FileNameBuilder.FileNameBuildingService


namespace iXFlight.EventGroups
{
    /// <summary>
    /// Provides setting EventGroups relevant to capture engine
    /// </summary>
    internal sealed class CaptureEngineEvents : EventGroup<CaptureEngineEvents>, IOpenCameraObserver
    {
        /// <summary>
        /// Holds the camera manager's SDK version, or an empty Version (0.0) when the
        /// initialization block in the constructor throws.
        /// </summary>
        public DataEvent<Version> CaptureSdkVersion { get; }

        /// <summary>
        /// Static, but the constructor's instance check allows only one object, so in practice it
        /// guards that object's group dictionary.
        /// </summary>
        private static readonly object _settingsEventGroupsLock = new object();
        private static readonly object _fileNameServicesLock = new object();
        /// <summary>
        /// Keyed by camera id; entries are added only in GetCameraSettingsEventGroup and removed
        /// only in DeleteCamera.
        /// </summary>
        private readonly Dictionary<string, CameraSettingsEventGroup> _cameraSettingsEventGroups;
        private readonly Dictionary<string, IFileNameBuildingService> _fileNameBuilderServices;
        private CameraSystemSettingsEventGroup _cameraSystemSettings;
        private readonly FlightControlEventGroup _flightControlEventGroup;
        private readonly AppCameraManager _appCameraManager;
        public SettingsDataEvent<bool> IsVerboseCaptureLog { get; }

        /// <summary>
        /// Must be assigned before the constructor runs, because it becomes the storage for
        /// IsVerboseCaptureLog.
        /// </summary>
        public static P1Infrastructure.DataEventStorage.DataEventStorage AccessLevelStorage { private get; set; }

        /// <summary>
        /// Each read returns a new delegate that forwards to OnCameraOpenedImpl; the manager
        /// receives it through SubscribeForCameraOpened(this).
        /// </summary>
        public Action<IAppCamera> OnCameraOpened => (appCamera) => OnCameraOpenedImpl(appCamera);

        private void OnCameraOpenedImpl(IAppCamera appCamera)
        {
            // Only the success flag matters here, so the multi-head camera object itself is
            // discarded.
            var isMultiHeadCamera = appCamera.TryGetMultiHeadCamera(out var _);
            var cameraSettingsEventGroup = GetCameraSettingsEventGroup(appCamera.CameraId);

            cameraSettingsEventGroup.Serial.Data = appCamera.Serial.Value.Raw;
            cameraSettingsEventGroup.IsMultiHeadCamera.Data = isMultiHeadCamera;
            cameraSettingsEventGroup.IsCameraLive.Data = true;
            cameraSettingsEventGroup.ConnectionType.Data = appCamera.Camera.LinkType;
            // Only Ethernet cameras carry an IP address; for other link types Ip keeps whatever
            // value it already had.
            if(appCamera.Camera.LinkType == LinkType.Ethernet)
                cameraSettingsEventGroup.Ip.Data = appCamera.IPAddress.Value.Raw;

            // Runs after serial, link and address are stored, so the defaults are applied to a
            // group that already describes the camera.
            cameraSettingsEventGroup.SetupDefaults();
            // Called only so a file name service exists for this id; the returned service is not
            // used here.
            GetCameraFileNameBuilderService(appCamera.CameraId);
            AddPersistentCamera(appCamera.CameraId);
            // Counts open events. For example, two cameras opening one after the other raise the
            // count from 0 to 2.
            _cameraSystemSettings.ActiveCamerasCount.Data += 1;
            // The OR can only set the flag. Once any multi-head camera has opened it stays true
            // until DeleteCamera recomputes it.
            _cameraSystemSettings.MultiHeadCameraConnected.Data |= isMultiHeadCamera;
        }

        public Action<IAppCamera, bool> OnCameraClosed => (appCamera, wasRemoved) => OnCameraClosedImpl(appCamera, wasRemoved);
        private void OnCameraClosedImpl(IAppCamera appCamera, bool wasRemoved)
        {
            try
            {
                var settingsGroup = GetCameraSettingsEventGroup(appCamera.CameraId);
                settingsGroup.IsCameraLive.Data = false;
            }catch(Exception ex) { /* We lose connection, so it fails */ }
            // The guard keeps the count from going below zero when closes outnumber opens.
            if (_cameraSystemSettings.ActiveCamerasCount.Data > 0)
                _cameraSystemSettings.ActiveCamerasCount.Data -= 1; // by this moment capture engine has already removed the camera
        }

        /// <summary>
        /// Returns the manager's search task; timeout is passed through unchanged, including the
        /// default of 0.
        /// </summary>
        public Task<bool> OpenCameraIp(IPAddress cameraIp, int timeout = 0)
        {
            return _appCameraManager.SearchForCameraWithIp(cameraIp, timeout);
        }
        /// <summary>
        /// Shows a cancellable progress screen and runs the search on a background task; a null
        /// address does nothing.
        /// </summary>
        public void TryAddIpCamera(IPAddress cameraIp)
        {
            if(cameraIp == null)
                return;

            // The same token is cancelled by the progress screen's cancel button and checked on
            // every loop tick.
            System.Threading.CancellationTokenSource cancellation = new CancellationTokenSource();
            var progress = new ProgressScreenWithCancelController("Searching for IP camera", IPAddressHelper.ConvertToString(cameraIp), () =>
            {
                cancellation.Cancel();
            });

            Task.Factory.StartNew(() =>
            {
                // With timeout 5, MaxProgress becomes 400, while the loop runs up to 500 ticks of
                // about 10 ms each, advancing progress by 1 per tick.
                int timeout = 5;
                try
                {
                    var task = OpenCameraIp(cameraIp, timeout);
                    cancellation.Token.ThrowIfCancellationRequested();
                    progress.MaxProgress = (timeout - 1) * 100; // to be somewhere in the middle, it will be killed once task is completed or it will complete with time out
                    for (int i = 0; i < timeout * 100; ++i)
                    {
                        cancellation.Token.ThrowIfCancellationRequested();
                        progress.IncrementProgress = 1;
                        Thread.Sleep(10);
                        // A faulted search rethrows its AggregateException into the general catch
                        // below. A completed search ends the loop, and a search still running
                        // after all ticks simply falls through to finally.
                        if (task.Status == TaskStatus.Faulted)
                            throw task.Exception ?? new Exception("Unknown exception");
                        else if (task.IsCompleted)
                            break;
                    }
                }
                catch (OperationCanceledException ex)
                {
                    //No need to bother
                    Logger.LogDebug($"CaptureEngineEvents: cancelled connect to ip camera {IPAddressHelper.ConvertToString(cameraIp)}. {ex.Message}");
                }
                catch (Exception ex)
                {
                    progress?.Close();
                    // The pop-up appears only for failures; cancellation is logged at debug level
                    // without one.
                    PopupMessage.Show("IP Camera", "Failed to connect IP camera");
                    Logger.LogDebug($"CaptureEngineEvents: failed connect to ip camera {IPAddressHelper.ConvertToString(cameraIp)}. {ex.Message}");
                }
                finally
                {
                    progress?.Close();
                }
            }, cancellation.Token);
        }

        public void SubscribeForCameraOpened(IOpenCameraObserver observer)
        {
            _appCameraManager.SubscribeForCameraOpened(observer);
        }

        /// <summary>
        /// Returns the group for the id, creating it on the UI thread if it is missing.
        /// </summary>
        public CameraSettingsEventGroup GetCameraSettingsEventGroup(string cameraId)
        {
            lock (_settingsEventGroupsLock)
            {
                if (_cameraSettingsEventGroups.ContainsKey(cameraId))
                    return _cameraSettingsEventGroups[cameraId];
            }

            //It needs to be multicamera group so it must be created in UI thread
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Two callers can both miss the lookup and both get here, so the id is checked
                // again before a group is created and added.
                lock (_settingsEventGroupsLock)
                {
                    if (!_cameraSettingsEventGroups.ContainsKey(cameraId))
                        _cameraSettingsEventGroups.Add(cameraId, new CameraSettingsEventGroup(cameraId, _flightControlEventGroup));
                }
            });
            // Looks the group up again after the dispatcher call, so callers on any thread receive
            // the instance created on the UI thread.
            lock (_settingsEventGroupsLock)
            {
                if (_cameraSettingsEventGroups.ContainsKey(cameraId))
                    return _cameraSettingsEventGroups[cameraId];

                Logger.LogError($"We should always have the eventgroup here");
                throw new InvalidOperationException("Unable to create CameraSettingsEventGroup");
            }
        }
        /// <summary>
        /// Returns a copied list so callers can iterate it without holding the lock.
        /// </summary>
        public List<CameraSettingsEventGroup> GetAllCamerasSettingsEventGroups()
        {
            lock (_settingsEventGroupsLock)
            {
                return _cameraSettingsEventGroups.Select(pair => pair.Value).ToList();
            }
        }
        /// <summary>
        /// Holds the file name lock while GetCameraSettingsEventGroup takes the settings lock.
        /// Shown code never takes them in the opposite order.
        /// </summary>
        public IFileNameBuildingService GetCameraFileNameBuilderService(string cameraId)
        {
            lock (_fileNameServicesLock)
            {
                if (_fileNameBuilderServices.ContainsKey(cameraId))
                    return _fileNameBuilderServices[cameraId];
                else
                {
                    // Ties each service to that camera's name setting and to the system-wide
                    // synced-name and constant-length settings.
                    var service = new FileNameBuildingService(GetCameraSettingsEventGroup(cameraId).CameraName, _cameraSystemSettings.SyncedFileName, _cameraSystemSettings.ConstantFileNameLength);
                    _fileNameBuilderServices.Add(cameraId, service);
                    return service;
                }
            }
        }

        /// <summary>
        /// The id is removed from the persisted list first and then from both dictionaries. An
        /// unknown id passes through each step without effect.
        /// </summary>
        public void DeleteCamera(string cameraId)
        {
            List<string> list = _cameraSystemSettings.PersistentCameras.Data;
            list.Remove(cameraId);
            // Writing the edited list back through Data stores the change in the setting.
            _cameraSystemSettings.PersistentCameras.Data = list;

            lock (_settingsEventGroupsLock)
            {
                if (_cameraSettingsEventGroups.ContainsKey(cameraId))
                {
                    // Defaults are restored while the group is still registered, before it is
                    // dropped from the dictionary.
                    _cameraSettingsEventGroups[cameraId].RestoreToDefaults();
                    _cameraSettingsEventGroups.Remove(cameraId);
                }
            }
            lock (_fileNameServicesLock)
            {
                if (_fileNameBuilderServices.ContainsKey(cameraId))
                    _fileNameBuilderServices.Remove(cameraId);
            }
            // Can only clear the flag, and only when none of the remaining groups reports a
            // multi-head camera.
            if (!IsThereAnyMultiHeadCamera)
                _cameraSystemSettings.MultiHeadCameraConnected.Data = false;
        }

        /// <summary>
        /// Gives every saved camera id a settings group and a file name service before any camera
        /// opens.
        /// </summary>
        private void InitPersistentCameras(List<string> persistentCameras)
        {
            foreach (var cameraId in persistentCameras)
            {
                GetCameraSettingsEventGroup(cameraId);
                GetCameraFileNameBuilderService(cameraId);
            }
        }
        /// <summary>
        /// Ids already in the list are skipped, so reopening a camera does not add duplicates.
        /// </summary>
        private void AddPersistentCamera(string cameraId)
        {
            List<string> list = _cameraSystemSettings.PersistentCameras.Data;
            if (list.Contains(cameraId) == false)
            {
                list.Add(cameraId);
                _cameraSystemSettings.PersistentCameras.Data = list;
            }
        }

        /// <summary>
        /// Checks every registered group, whether its camera is live or not.
        /// </summary>
        public bool IsThereAnyMultiHeadCamera
        {
            get
            {
                lock (_settingsEventGroupsLock)
                {
                    foreach (var item in _cameraSettingsEventGroups)
                    {
                        if (item.Value.IsMultiHeadCamera.Data)
                            return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Never decremented in this code, so a second construction throws even after Terminate.
        /// </summary>
        private static int _instanceCounter = 0;
        public CaptureEngineEvents(CameraSystemSettingsEventGroup cameraSystemSettings, FlightControlEventGroup flightControlEventGroup, bool logToTrace = false, bool treatMultiHeadAsSeparateCameras = false)
        {
            if (_instanceCounter != 0)
                throw new Exception("CaptureEngineEvents multiple creation!");
            _instanceCounter++;
            _cameraSystemSettings = cameraSystemSettings;
            _flightControlEventGroup = flightControlEventGroup;
            _cameraSettingsEventGroups = new Dictionary<string, CameraSettingsEventGroup>();
            _fileNameBuilderServices = new Dictionary<string, IFileNameBuildingService>();
            // Runs outside the try block, so a failure here propagates out of the constructor.
            InitPersistentCameras(_cameraSystemSettings.PersistentCameras.Data);
            try
            {
                // If any step in this block throws, the fields assigned after it stay unset, and
                // only CaptureSdkVersion receives the fallback in the catch.
                IsVerboseCaptureLog = new SettingsDataEvent<bool>("VerboseCaptureLog",
                                                              false,
                                                              UiConfigurationEventGroup.SettingAccessLevels.Advanced,
                                                              AccessLevelStorage,
                                                              "");
                _appCameraManager = AppCameraManager.Instance;
                //based on the configuration setting it will log to a file within the mission folder or to the trace
                if (logToTrace)
                    _appCameraManager.Initialize((t, m) =>
                    {
                        PopupMessage.Show(t, m);
                    }, new IXFlightLogger(), treatMultiHeadAsSeparateCameras);
                else
                    _appCameraManager.Initialize((t, m) =>
                    {
                        PopupMessage.Show(t, m);
                    }, new CaptureEngineLogger(), treatMultiHeadAsSeparateCameras);

                CaptureSdkVersion = new DataEvent<Version>(nameof(CaptureSdkVersion), _appCameraManager.CameraSdkVersion);
                // Subscribing after Initialize lets the manager deliver open events to
                // OnCameraOpened from this point on.
                _appCameraManager.SubscribeForCameraOpened(this);
                // Each change of the verbose setting is applied asynchronously to the manager
                // returned by EntryPoint.GetCameraManager().
                _eventHandlers = new DataEventSteward(nameof(CaptureEngineEvents)).ForEvent(IsVerboseCaptureLog, DataEventSteward.HandlerType.Async, (e) =>
                {
                    EntryPoint.GetCameraManager().InVerboseMode = e.Data;
                });
            }
            catch (Exception ex)
            {
                Logger.LogError($"Capture Engine initialization failed with exception: {ex.Message}");
                CaptureSdkVersion = new DataEvent<Version>(nameof(CaptureSdkVersion), new Version());
            }
        }

        /// <summary>
        /// Skips termination when the manager was never assigned. Otherwise it waits up to 3000 ms
        /// and only logs when that time runs out.
        /// </summary>
        ~CaptureEngineEvents()
        {
            if (_appCameraManager == null)
                return;
            if (Terminate().Wait(3000) == false)
                Logger.LogError($"{nameof(CaptureEngineEvents)} group: timeout during waiting for termination.");
        }
        public async Task Terminate()
        {
            // Suppressing first means an explicit call to Terminate stops the finalizer from
            // terminating the manager a second time.
            GC.SuppressFinalize(this);
            await _appCameraManager.Terminate().ConfigureAwait(false);
            Logger.LogDebug($"{nameof(CaptureEngineEvents)} group been terminated.");
        }

        /// <summary>
        /// Holds the steward that carries the IsVerboseCaptureLog handler registered in the
        /// constructor.
        /// </summary>
        private readonly DataEventSteward _eventHandlers;
        /// <summary>
        /// Writes to CaptureEngineLog.txt in the mission folder and requires Application.Current to
        /// be an App. A session banner is written at error level when it is built.
        /// </summary>
        private class CaptureEngineLogger : ILogger
        {
            private readonly ApplicationLog _log;

            public CaptureEngineLogger()
            {
                _log = new ApplicationLog("CaptureEngineLog",
                    ((App)Application.Current).MissionFolder,
                    "CaptureEngineLog.txt");
                LogError($"==================== New Session {DateTime.Now:F} ============================");
            }

            public void LogError(Exception exception, string message, params object[] args)
            {
                _log.LogError(exception, message, args);
            }

            public void LogError(string message, params object[] args)
            {
                _log.LogError(message, args);
            }

            public void LogInformation(string message, params object[] args)
            {
                _log.LogInformation(message, args);
            }

            public void LogDebug(string message, params object[] args)
            {
                _log.LogDebug(message, args);
            }

            public void LogDebug(Exception exception, string message, object[] args)
            {
                _log.LogDebug(exception, message, args);
            }
        }

        /// <summary>
        /// Forwards every call unchanged to the application's static Logger.
        /// </summary>
        private class IXFlightLogger : ILogger
        {
            public IXFlightLogger()
            {
            }

            public void LogError(Exception exception, string message, params object[] args)
            {
                Logger.LogError(exception, message, args);
            }

            public void LogError(string message, params object[] args)
            {
                Logger.LogError(message, args);
            }

            public void LogInformation(string message, params object[] args)
            {
                Logger.LogInformation(message, args);
            }

            public void LogDebug(string message, params object[] args)
            {
                Logger.LogDebug(message, args);
            }

            public void LogDebug(Exception exception, string message, object[] args)
            {
                Logger.LogDebug(exception, message, args);
            }
        }
    }
}
