/*
 * Tracks the cameras reported by the native camera manager, admits only those passing
 * CheckForArialCamera, joins the two heads of a multi-head camera into one combined camera, and
 * tells registered observers when cameras open or close. Initialize installs the filter and a weak
 * collection-changed handler. The handler processes removals before additions, and list changes
 * and observer notifications go through the ordered CameraCollectionChangedContext scheduler so
 * they run one at a time. A head waits in _cameraHeads with a 4-second timer that reports an error
 * through the message presenter unless its partner arrives first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Schedulers;
using CaptureEngine.Contract;
using EngineUtils;

namespace AppEngine
{
    /// <summary>
    /// Reached only through Instance, because the constructor is private and empty. Initialize must
    /// run before anything else, since the fields it assigns stay null until then.
    /// </summary>
    public class AppCameraManager
    {
        public Version CameraSdkVersion { get; private set; }
        public string CameraSdkBuild { get; private set; }
        /// <summary>
        /// Set only on the last line of Initialize, so if Initialize throws partway, a later call
        /// runs the whole setup again.
        /// </summary>
        private bool _isInitialized;
        private bool _terminated;
        /// <summary>
        /// The wrapped collection's PerformInContext and PerformAsync are also used to serialise
        /// every change to _openedCameras and _openCameraObservers, not only changes to the
        /// connected list.
        /// </summary>
        private ISyncAccess<INotifyCollection<ICamera>> _connectedCameras;
        /// <summary>
        /// Cameras currently open, as AppCamera wrappers, matched to native cameras with
        /// IsMyCamera.
        /// </summary>
        private List<AppCamera> _openedCameras;
        /// <summary>
        /// Weak references keep subscribers from being held alive by the manager; dead entries are
        /// skipped when notifying but never removed.
        /// </summary>
        private List<WeakReference<Contract.IOpenCameraObserver>> _openCameraObservers;

        /// <summary>
        /// method reference that will be invoked in case of MultiHead Camera head timeout
        /// </summary>
        private Action<string, string> _messagePresenter;
        /// <summary>
        /// When true, each head of a multi-head camera is listed as its own camera and no pairing
        /// or head timeout takes place.
        /// </summary>
        private bool _treatMultiHeadAsSeparateCameras;
        private DataEventForCollection<ICamera> _cameraCollection;

        /// <summary>
        /// Initialize app camera manager. If manager was already initialized, this method returns immediately.
        /// </summary>
        /// <param name="messagePresenter">method reference that will be invoked in case of MultiHead Camera head timeout</param>
        /// <param name="logger">external application logger</param>
        /// <param name="treatMultiHeadAsSeparateCameras">treat MultiHead cameras as a separated camera (obsolete - for temporary use only)</param>
        public void Initialize(Action<string, string> messagePresenter, ILogger logger, bool treatMultiHeadAsSeparateCameras = false)
        {
            // A repeated call keeps the first logger, presenter and multi-head setting and ignores
            // the new arguments.
            if (_isInitialized)
            {
                Logger.LogInformation("AppCameraManager is initialized already. No action will be done.");
                return;
            }

            // The logger is set first so that the filter and the handler calls below can already
            // log.
            Logger.SetLogger(logger);
            _messagePresenter = messagePresenter;
            _treatMultiHeadAsSeparateCameras = treatMultiHeadAsSeparateCameras;
            _openCameraObservers = new List<WeakReference<Contract.IOpenCameraObserver>>();
            var cameras = new NotifyCollection<ICamera>();
            // The collections must exist before the handler is attached and the initial snapshot
            // is processed, because both use them at once.
            _connectedCameras = SyncAccess.For(cameras, CameraCollectionChangedContext);
            _openedCameras = new List<AppCamera>(8);

            var cameraManager = EntryPoint.GetCameraManager();
            cameraManager.SetLogger(logger);
            // The filter may open a camera to read its properties and blocks while it does, so it
            // can slow camera discovery.
            cameraManager.SetCameraFilter(CheckForArialCamera);
            ImageEngine.Contract.EntryPoint.SetLogger(logger);

            _cameraCollection = new DataEventForCollection<ICamera>("Camera Collection Data Event", cameras,
                CameraCollectionChangedContext);
            // The handler receives the manager as `me` instead of capturing `this`, so the
            // subscription does not keep the manager alive.
            WeakEventHandler.CollectionChanged(cameraManager.Cameras, this, (nativeCameras, me, args) =>
            {
                me.OnNativeCamerasCollectionChanged(new CollectionChangedArgs<ICamera>(nativeCameras, args));
            });

            // Cameras already present when the handler is attached go through the same processing
            // path as later collection changes.
            OnNativeCamerasCollectionChanged(new CollectionChangedArgs<ICamera>(cameraManager.Cameras));


            CameraSdkVersion = cameraManager.GetSdkVersion();
            CameraSdkBuild = cameraManager.GetSdkBuild();
            _isInitialized = true;
        }

        /// <summary>
        /// Task scheduler that will be used for camera collection management
        /// </summary>
        public TaskScheduler CameraCollectionChangedContext { get; } = new OrderedTaskScheduler();

        /// <summary>
        /// Holds heads waiting for a partner and also heads already paired. AddCameraHead keeps
        /// both entries after pairing, so RemoveCameraHead can later find either one.
        /// </summary>
        private readonly List<WaitingHead> _cameraHeads = new List<WaitingHead>(6);
        /// <summary>
        /// Lazy creates the single instance on first access to Instance and, by default, makes only
        /// one instance even when threads race.
        /// </summary>
        private static readonly Lazy<AppCameraManager> _instance = new Lazy<AppCameraManager>(() => new AppCameraManager());

        /// <summary>
        /// Check camera connection criteria for Aerial Camera
        /// </summary>
        /// <param name="camera"></param>
        /// <returns></returns>
        private static bool CheckForArialCamera(ICamera camera)
        {
            try
            {
                if (!camera.IsOpened)
                {
                    Logger.LogDebug("Camera Check: try open: " + camera.CameraId);
                    // Blocks until the open finishes. A failed open surfaces here as an exception
                    // and leads to rejection through the catch below.
                    camera.Open().Wait();
                    Logger.LogDebug("Camera Check: camera " + camera.CameraId + " is opened");
                }
                 
                // Only one of Profile and HardwareConfig is read, so the other keeps its default.
                // With no profile read, Profile is null and the profile test is skipped; with no
                // config read, the bit test sees 0 and fails.
                var data = new DataForArialCameraChecker(camera);
                if (data.ModelId == 0x2080)
                    return true;
                if (!string.IsNullOrEmpty(data.Profile) &&
                    DataForArialCameraChecker.ValidCameraProfiles.Any(profile => data.Profile.Equals(profile)))
                    return true;
                if ((data.HardwareConfig & 0x1000) != 0)
                    return true;
                // Rejection goes through the catch, so unsupported cameras and cameras that failed
                // to open are logged and handled the same way.
                throw new Exception("Unsupported camera type is connected.");
            }
            catch (Exception e)
            {
                Logger.LogDebug(e, "Camera checker: can't open camera.");
            }
            // The close of a rejected camera is started but not awaited, so the filter returns
            // false without waiting for it.
            if (camera.IsOpened)
                camera.CloseAsync();
            return false;
        }


        /// <summary>
        /// Method for handling native camera list changes. This method manages of list disconnected and connected cameras.
        /// </summary>
        /// <param name="args"></param>
        private void OnNativeCamerasCollectionChanged(CollectionChangedArgs<ICamera> args)
        {
            // Removals run before additions, so a camera that disappears and reappears in the same
            // change is cleaned up before it is added again.
            foreach (var camera in args.Removed)
            {
                if (camera.IsOpened)
                {
                    Logger.LogDebug("Broken logic. Camera shouldn't be opened at this point (camera removed).");
                    var result = camera.CloseAsync();
                    // Blocks with no overall limit. Each 5-second timeout only logs and then waits
                    // again.
                    while (!result.Wait(5000))
                    {
                        Logger.LogError("Error: can't close opened camera within 5 seconds.");
                    }
                }

                var task = _connectedCameras.PerformInContext(connectedCameras =>
                {
                    // Run before the list removal so that observers are told about the close and
                    // the head entry is dropped. The result is classified as multi-head before it
                    // is disposed.
                    var extCamera = OnCameraClosed(this, camera, true);
                    var isMultiHead = extCamera != null && IsMultiHeadCamera(extCamera);
                    extCamera?.Dispose();

                    // Matched with IsMyCamera, because the list may hold a combined
                    // MultiHeadCamera built from AddCameraHead instead of the native head.
                    var other = connectedCameras.FirstOrDefault(c => c.IsMyCamera(camera));
                    if (other != null)
                    {
                        connectedCameras.Remove(other);
                        return;
                    }

                    // A missing entry is expected for a multi-head head, for example an unpaired
                    // head that was never listed, so only other cameras log this.
                    if (!isMultiHead)
                        Logger.LogDebug("Broken logic. Removed camera was not found in camera list.");
                });
                while (!task.Wait(5000))
                {
                    Logger.LogError(
                        "Error: can't remove disconnected camera within 5 seconds. Application probably hangs.");
                }
            }

            foreach (var addedCamera in args.Added)
            {
                var nativeCamera = addedCamera;
                var appCamera = new AppCamera(nativeCamera);

                // Multi-head heads are paired unless the separate-camera option is set.
                if (IsMultiHeadCamera(appCamera) && !_treatMultiHeadAsSeparateCameras)
                {
                    try
                    {
                        var multiHeadCamera = AddCameraHead(appCamera);
                        // Null means the first head of its pair. It stays in _cameraHeads with its
                        // timer running and is not listed until its partner arrives.
                        if (multiHeadCamera == null)
                            continue;

                        // For the second head, the combined camera replaces the head for listing,
                        // the IsOpened hook and the open check below.
                        nativeCamera = multiHeadCamera;
                        appCamera = new AppCamera(multiHeadCamera);
                    }
                    catch (Exception)
                    {
                        // Drops the head entry and stops its timer, then rethrows, which also
                        // abandons the remaining added cameras in this change.
                        RemoveCameraHead(appCamera.Camera);
                        throw;
                    }
                }

                // The returned task is not waited on. It is queued on the ordered scheduler ahead
                // of any later removal task, so the add still happens first.
                _connectedCameras.PerformInContext(connectedCameras => { connectedCameras.Add(nativeCamera); });

                // Reacts only to IsOpened changes. Each open creates a fresh AppCamera wrapper,
                // and each close goes through OnCameraClosed with wasRemoved false.
                WeakEventHandler.PropertyChanged(nativeCamera, this, (camera, _this, propertyChangedArgs) =>
                {
                    if (propertyChangedArgs.PropertyName != nameof(camera.IsOpened))
                        return;

                    if (camera.IsOpened)
                        OnCameraOpened(_this, new AppCamera(camera));
                    else
                        OnCameraClosed(_this, camera, false);
                });
                // The filter leaves accepted cameras open, so a camera can already be open when
                // added. It is reported here because no later IsOpened change will announce it.
                if (nativeCamera.IsOpened)
                {
                    OnCameraOpened(this, appCamera);
                }
            }

            // Count() enumerates each sequence again only for this log line.
            Logger.LogDebug(
                $"CAMERAS:  Current = {args.Current.Count()} Added = {args.Added.Count()}, Removed = {args.Removed.Count()} ");
        }

        /// <summary>
        /// True for one fixed model id, or when the system serial has the camera-serial shape
        /// checked by IsMultiHead, for example a value like "AB123456".
        /// </summary>
        private static bool IsMultiHeadCamera(Contract.IAppCamera appCamera)
        {
            if (appCamera.ModelId.Value.Raw == 0x4286)
                return true;
            return appCamera.SystemSerialNumber.Value.Raw.IsMultiHead();
        }

        /// <summary>
        /// Static and given the manager explicitly so the weak property handler can call it. It
        /// first drops any head entry. If no opened wrapper matches, it returns the head's camera,
        /// or null. Otherwise it notifies live observers with wasRemoved, removes the wrapper,
        /// waits for that work, and returns the wrapper.
        /// </summary>
        internal static AppCamera OnCameraClosed(AppCameraManager @this, ICamera camera, bool wasRemoved)
        {
            var appCamera = @this.RemoveCameraHead(camera);
            var openedCamera = @this._openedCameras.FirstOrDefault(c => c.IsMyCamera(camera));
            if (openedCamera == null)
            {
                return appCamera as AppCamera;
            }

            var task = @this._connectedCameras.PerformInContext(_ =>
            {
                foreach (var item in @this._openCameraObservers)
                {
                    if (item.TryGetTarget(out var observer))
                        observer.OnCameraClosed.Invoke(openedCamera, wasRemoved);
                }

                @this._openedCameras.Remove(openedCamera);
            });
            while (!task.Wait(5000))
            {
                Logger.LogError(
                    "Error: can't notify observers about closed camera within 5 seconds. Application probably hangs.");
            }
            return openedCamera;
        }

        /// <summary>
        /// Adds the camera to the opened list, then notifies live observers, all in the ordered
        /// context. The caller is blocked until this finishes, logging every 5 seconds while it
        /// waits.
        /// </summary>
        internal static void OnCameraOpened(AppCameraManager @this, AppCamera appCamera)
        {
            var task = @this._connectedCameras.PerformInContext(_ =>
            {
                @this._openedCameras.Add(appCamera);
                foreach (var weakObserver in @this._openCameraObservers)
                {
                    if (!weakObserver.TryGetTarget(out var observer))
                        continue;
                    observer.OnCameraOpened?.Invoke(appCamera);
                }
            });
            while (!task.Wait(5000))
            {
                Logger.LogError(
                    "Error: can't notify observers about opened camera within 5 seconds. Application probably hangs.");
            }
        }

        private AppCameraManager()
        {
        }

        /// <summary>
        /// AppCameraManager singleton instance
        /// </summary>
        public static AppCameraManager Instance => _instance.Value;

        /// <summary>
        /// Registration runs later on the ordered scheduler and is not waited on. The new observer
        /// first receives every currently open camera, then later opens in order. The caller must
        /// keep its own reference, or the observer may be collected and silently dropped.
        /// </summary>
        public void SubscribeForCameraOpened(Contract.IOpenCameraObserver strongObserver)
        {
            var weakObserver = new WeakReference<Contract.IOpenCameraObserver>(strongObserver);
            _connectedCameras.PerformAsync(_ =>
            {
                _openCameraObservers.Add(weakObserver);
                if (!weakObserver.TryGetTarget(out var observer))
                    return;
                foreach (var openedCamera in _openedCameras)
                    observer.OnCameraOpened?.Invoke(openedCamera);
            });
        }

        /// <summary>
        /// The address is passed on as text; the timeout and password go through unchanged to the
        /// native manager's search.
        /// </summary>
        public Task<bool> SearchForCameraWithIp(IPAddress ipAddress, int timeoutSec = 0, string password = null)
        {
            var ipAddressString = ipAddress.ToString();
            return EntryPoint.GetCameraManager().SearchForCameraWithIp(ipAddressString, timeoutSec, password);
        }

        /// <summary>
        /// Terminate library
        /// </summary>
        public async Task Terminate()
        {
            // Makes Terminate run its shutdown only once, whether called directly or by the
            // finalizer.
            if(_terminated)
                return;
            _terminated = true;

            GC.SuppressFinalize(this);
            _cameraCollection.Dispose();
            // ConfigureAwait(false) lets the rest run without the caller's context, which matters
            // because the finalizer blocks on this task.
            await EntryPoint.Terminate().ConfigureAwait(false);
            Logger.LogDebug("AppCameraManager been terminated.");
        }

        /// <summary>
        /// Waits at most 3 seconds for termination and logs on timeout rather than blocking
        /// finalization further.
        /// </summary>
        ~AppCameraManager()
        {
            if(!Terminate().Wait(3000))
                Logger.LogError("AppCameraManager: timeout during waiting for termination.");
        }
        
        /// <summary>
        /// Multi head connected camera collection
        /// </summary>
        private class WaitingHead
        {
            /// <summary>
            /// Copies the serial and unit number when created, so lookups by serial do not query
            /// the camera again.
            /// </summary>
            public WaitingHead(Contract.IAppCamera camera, CancellationTokenSource pairTimeoutAwaiter)
            {
                SystemSerialNumber = camera.SystemSerialNumber.Value.Raw;
                UnitNumber = camera.UnitNumber.Value.Raw;
                Camera = camera;
                PairTimeoutAwaiter = pairTimeoutAwaiter;
            }

            /// <summary>
            /// Connected camera item
            /// </summary>
            public Contract.IAppCamera Camera { get; }

            /// <summary>
            /// Waiting head timer
            /// </summary>
            public CancellationTokenSource PairTimeoutAwaiter { get; }

            /// <summary>
            /// Camera's system serial number 
            /// </summary>
            public string SystemSerialNumber { get; }

            /// <summary>
            /// Camera's head number (1 or 2)
            /// </summary>
            public uint UnitNumber { get; }
        }

        /// <summary>
        /// Multi head camera management
        /// </summary>
        /// <param name="appCamera"></param>
        /// <returns></returns>
        private Contract.IMultiHeadCamera AddCameraHead(Contract.IAppCamera appCamera)
        {
            // The search runs before the new head is added, so a head never pairs with itself. The
            // new head always gets its own entry and timer.
            var head = _cameraHeads.FirstOrDefault(h => h.SystemSerialNumber == appCamera.SystemSerialNumber.Value.Raw);
            var cameraHead = new WaitingHead(appCamera,
                StartWaitingForHeadPair(MessageForHeadTimeout(appCamera.SystemSerialNumber.Value.Raw,
                    appCamera.UnitNumber.Value.Raw), _messagePresenter));
            _cameraHeads.Add(cameraHead);
            // No partner yet: the new head's timer keeps running and will report the timeout
            // message unless it is cancelled.
            if (head == null)
                return null;

            // quickly cancel second waiting head
            head.PairTimeoutAwaiter.Cancel();
            // Both timers are stopped, but both entries stay in _cameraHeads for later removal.
            cameraHead.PairTimeoutAwaiter.Cancel();

            // Unit 1 becomes the left head and any other unit the right. If the first head is unit
            // 2 and the new one is unit 1, the new head goes left.
            var leftCameraHead = cameraHead.UnitNumber == 1 ? cameraHead : head;
            var rightCameraHead = cameraHead == leftCameraHead ? head : cameraHead;
            return new MultiHeadCamera(leftCameraHead.Camera, rightCameraHead.Camera);
        }

        /// <summary>
        /// Returns null when the camera is not a tracked head. If a partner with the same serial
        /// remains, it is replaced by a fresh entry with a new 4-second timer, so a lone head is
        /// reported again.
        /// </summary>
        private Contract.IAppCamera RemoveCameraHead(ICamera nativeCamera)
        {
            var index = _cameraHeads.FindIndex(head => head.Camera.IsMyCamera(nativeCamera));
            if (index == -1)
                return null;

            var head = _cameraHeads[index];
            var camera = head.Camera;
            var systemSerial = head.Camera.SystemSerialNumber.Value.Raw;

            // quickly cancel waiting head
            head.PairTimeoutAwaiter.Cancel();

            _cameraHeads.RemoveAt(index);
            var pairHeadIndex = _cameraHeads.FindIndex(h => h.SystemSerialNumber.Equals(systemSerial));
            if (pairHeadIndex == -1)
                return camera;

            var pairHead = _cameraHeads[pairHeadIndex];
            _cameraHeads.RemoveAt(pairHeadIndex);

            var waitingCameraHead = new WaitingHead(pairHead.Camera,
                StartWaitingForHeadPair(MessageForHeadTimeout(pairHead.SystemSerialNumber, pairHead.UnitNumber),
                    _messagePresenter));
            _cameraHeads.Add(waitingCameraHead);

            return camera;
        }

        /// <summary>
        /// Names the unit of the waiting head: serial "AB123456" with unit 2 gives "...Check right
        /// unit."
        /// </summary>
        private static string MessageForHeadTimeout(string cameraSerial, uint unitType) => $"Multi-head camera S/N {cameraSerial} failed to connect. Check {(unitType == 1 ? "left" : "right")} unit.";

        private static CancellationTokenSource StartWaitingForHeadPair(string errorString, Action<string, string> messagePresenter)
        {
            var cts = new CancellationTokenSource();
            // Cancelling the token cancels the delay, so the OnlyOnRanToCompletion continuation
            // does not run. The IsCancellationRequested check also catches a cancel that arrives
            // after the delay has finished.
            Task.Delay(4000, cts.Token)
                .ContinueWith(t =>
                {
                    if (cts.IsCancellationRequested)
                        return;
                    messagePresenter("Multi Head Camera Error", errorString);
                }, TaskContinuationOptions.OnlyOnRanToCompletion);

            return cts;
        }

        /// <summary>
        /// Class for storing data for Arial camera recognition.
        /// DO NOT SEARCH THIS CLASS USAGE - IT'S A HACK!!!
        /// </summary>
        private class DataForArialCameraChecker : ICameraPropertyFactoryDelegate<uint>, ICameraPropertyNotFoundDelegate,
            ICameraPropertyFactoryDelegate<string>
        {
            private const int PropertyId_HardwareConfig = 6;
            private const int PropertyId_ModelId = 10;
            private const int PropertyId_Profile = 18;

            public static readonly string[] ValidCameraProfiles = {"Aerial", "Demo", "Developer"};
            private readonly ICamera _camera;

            public DataForArialCameraChecker(ICamera camera)
            {
                _camera = camera;
                _camera.Properties.Apply(PropertyId_ModelId, this);
                // When both bits of this mask are set in the model id, the profile string is read;
                // otherwise the hardware config is read.
                if ((ModelId & 0x110) == 0x110)
                    _camera.Properties.Apply(PropertyId_Profile, this);
                else
                    _camera.Properties.Apply(PropertyId_HardwareConfig, this);
            }

            public uint ModelId { get; private set; }
            public uint HardwareConfig { get; private set; }
            public string Profile { get; private set; }


            public void Perform(ICameraProperty<uint> property)
            {
                switch (property.PropertyId)
                {
                    case PropertyId_HardwareConfig:
                        HardwareConfig = property.Value.Raw;
                        break;
                    case PropertyId_ModelId:
                        ModelId = property.Value.Raw;
                        break;
                    default:
                        // Any other id throws. This leaves the constructor and ends in
                        // CheckForArialCamera's catch, which rejects the camera.
                        NotFound(property.PropertyId);
                        break;
                }
            }

            void ICameraPropertyFactoryDelegate<string>.Perform(ICameraProperty<string> property)
            {
                if (property.PropertyId == PropertyId_Profile)
                    Profile = property.Value.Raw;
                else
                    NotFound(property.PropertyId);
            }

            /// <summary>
            /// Selectable properties are not expected for these ids, so receiving one throws and
            /// the camera is rejected the same way.
            /// </summary>
            void ICameraPropertyFactoryDelegate<uint>.Perform(ISelectableCameraProperty<uint> property)
            {
                throw new NotSupportedException();
            }

            void ICameraPropertyFactoryDelegate<string>.Perform(ISelectableCameraProperty<string> property)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Any missing property throws, so a camera lacking one of the queried ids is rejected.
            /// </summary>
            public void NotFound(int id) => throw new Exception($"Property #{id} not found");
        }
    }
}
