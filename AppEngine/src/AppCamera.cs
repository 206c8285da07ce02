/*
 * Wraps a capture engine camera as an application-level camera with a large set of typed
 * properties, each of which starts as a shared unavailable placeholder. Construction stores the
 * camera and asks a nested factory to choose a property router. The factory probes the camera's
 * model ID property with two model matchers in turn. The camera's property collection is then
 * passed to the chosen router through ApplyForAll. The same router is exposed as named raw values,
 * and disposal clears the camera reference and resets the router's properties. Camera time is read
 * and written as minute-precision invariant-culture text through two of the typed properties.
 */
using System;
using System.Globalization;
using GARTARO.CameraSdk;
using System.Collections.Concurrent;
using CaptureEngine.Contract;
using AppEngine.Contract;

namespace AppEngine
{
    /// <summary>
    /// Represents a camera object.
    /// </summary>
    internal partial class AppCamera : EngineUtils.Disposable, IAppCamera
    {
        /// <summary>
        /// Held weakly, so the wrapper does not by itself keep a multi-head camera alive; it is
        /// null when the object was built from a plain ICamera, which TryGetMultiHeadCamera handles
        /// like a collected target.
        /// </summary>
        readonly WeakReference<IMultiHeadCamera> _multiHeadCamera;

        /// <summary>
        /// Routes camera properties to a named property based on the camera's model ID
        /// </summary>
        readonly PropertyRouterFactory.PropertyRouter _propertyRouter;
        /// <summary>
        /// Used both to parse CurrentTime and to format SetTime, so reading and writing agree on
        /// layout; HH is the 24-hour clock, so 9:05 in the evening appears as "21:05" in the time
        /// part, and seconds are never carried.
        /// </summary>
        private const string CameraTimeFormat = "yyyy-MM-dd HH:mm";

        /// <summary>
        /// Every property below starts as the shared UnavailableCameraProperty instance of its type
        /// rather than null, so callers can test IsEnabled or read it even when nothing has been
        /// assigned; the setters are private, leaving assignment to this class and its nested
        /// types.
        /// </summary>
        public ISelectableCameraProperty<double> ISO { get; private set; } = UnavailableCameraProperty<double>.Shared;
        public ISelectableCameraProperty<double> Aperture { get; private set; } = UnavailableCameraProperty<double>.Shared;
        public ISelectableCameraProperty<double> ShutterSpeed { get; private set; } = UnavailableCameraProperty<double>.Shared;
        public ICameraProperty<uint> ShutterSpeedMs { get; private set; } = UnavailableCameraProperty<uint>.Shared;
        public ICameraProperty<string> Copyright { get; private set; } = UnavailableCameraProperty<string>.Shared;
        public ICameraProperty<uint> CaptureCount { get; private set; } = UnavailableCameraProperty<uint>.Shared;
        public ICameraProperty<uint> DiagnosticsToStorageConfig { get; private set; } = UnavailableCameraProperty<uint>.Shared;
        public ISelectableCameraProperty<long> USBmassstoragesetup { get; private set; } = UnavailableCameraProperty<long>.Shared;
        public ICameraProperty<string> LensModel { get; private set; } = UnavailableCameraProperty<string>.Shared;
        public ICameraProperty<string> LensSerial { get; private set; } = UnavailableCameraProperty<string>.Shared;
        public ICameraProperty<string> LensFirmware { get; private set; } = UnavailableCameraProperty<string>.Shared;
        public ICameraProperty<uint> LeafShutterCount { get; private set; } = UnavailableCameraProperty<uint>.Shared;
        public ICameraProperty<uint> LeafShutterCountWarning { get; private set; } = UnavailableCameraProperty<uint>.Shared;
        public ICameraProperty<uint> LeafShutterCountLimit { get; private set; } = UnavailableCameraProperty<uint>.Shared;
        public ICameraProperty<uint> ApertureCount { get; private set; } = UnavailableCameraProperty<uint>.Shared;
        public ICameraProperty<double> FocalLength { get; private set; } = UnavailableCameraProperty<double>.Shared;
        public ICameraProperty<string> ShutterSerialNo { get; private set; } = UnavailableCameraProperty<string>.Shared;
        /// <summary>
        /// CurrentTime is read by GetCameraTime and SetTime is written by SetCameraTime; both carry
        /// text in CameraTimeFormat.
        /// </summary>
        public ICameraProperty<string> CurrentTime { get; private set; } = UnavailableCameraProperty<string>.Shared;
        public ICameraProperty<string> SetTime { get; private set; } = UnavailableCameraProperty<string>.Shared;
        public ICameraProperty<double> FocusDriveDistanceTarget { get; private set; } = UnavailableCameraProperty<double>.Shared;
        public ICameraProperty<double> FocusDriveDistanceCurrent { get; private set; } = UnavailableCameraProperty<double>.Shared;
        public ICameraProperty<uint> FocusDriveEncoderTarget { get; private set; } = UnavailableCameraProperty<uint>.Shared;
        public ICameraProperty<uint> FocusDriveEncoderCurrentValue { get; private set; } = UnavailableCameraProperty<uint>.Shared;
        public ICameraProperty<uint> TypicalFileSize { get; private set; } = UnavailableCameraProperty<uint>.Shared;
        public ISelectableCameraProperty<long> PreviewSize { get; private set; } = UnavailableCameraProperty<long>.Shared;
        public ISelectableCameraProperty<long> WhiteBalance { get; private set; } = UnavailableCameraProperty<long>.Shared;
        public ICameraProperty<ValueColorFloat> WhiteBalanceSetCustom { get; private set; } = UnavailableCameraProperty<ValueColorFloat>.Shared;
        public ICameraProperty<ValueColorFloat> WhiteBalanceCustom1 { get; private set; } = UnavailableCameraProperty<ValueColorFloat>.Shared;
        public ICameraProperty<ValueColorFloat> WhiteBalanceCustom2 { get; private set; } = UnavailableCameraProperty<ValueColorFloat>.Shared;
        public ICameraProperty<ValueColorFloat> WhiteBalanceCustom3 { get; private set; } = UnavailableCameraProperty<ValueColorFloat>.Shared;
        public ISelectableCameraProperty<long> LocalStorage { get; private set; } = UnavailableCameraProperty<long>.Shared;
        public ISelectableCameraProperty<long> HostStorage { get; private set; } = UnavailableCameraProperty<long>.Shared;
        public ISelectableCameraProperty<long> AutoPreviewMode { get; private set; } = UnavailableCameraProperty<long>.Shared;
        public ISelectableCameraProperty<long> ImageOrientation { get; private set; } = UnavailableCameraProperty<long>.Shared;
        public ISelectableCameraProperty<long> Compression { get; private set; } = UnavailableCameraProperty<long>.Shared;
        public ISelectableCameraProperty<long> FileExtension { get; private set; } = UnavailableCameraProperty<long>.Shared;
        public ISelectableCameraProperty<long> ShutterMode { get; private set; } = UnavailableCameraProperty<long>.Shared;
        public ISelectableCameraProperty<long> AutoPowerDown { get; private set; } = UnavailableCameraProperty<long>.Shared;
        public ISelectableCameraProperty<long> DisplayOffTime { get; private set; } = UnavailableCameraProperty<long>.Shared;
        public ISelectableCameraProperty<long> DisplayBrightness { get; private set; } = UnavailableCameraProperty<long>.Shared;
        public ISelectableCameraProperty<long> BlackControl { get; private set; } = UnavailableCameraProperty<long>.Shared;
        public ISelectableCameraProperty<long> BlackRef { get; private set; } = UnavailableCameraProperty<long>.Shared;
        public ISelectableCameraProperty<long> BlackRefCreate { get; private set; } = UnavailableCameraProperty<long>.Shared;
        public ISelectableCameraProperty<long> Antiflickering { get; private set; } = UnavailableCameraProperty<long>.Shared;
        public ISelectableCameraProperty<long> HDMIMode { get; private set; } = UnavailableCameraProperty<long>.Shared;
        public ISelectableCameraProperty<long> ShutterLatency { get; private set; } = UnavailableCameraProperty<long>.Shared;
        public ISelectableCameraProperty<long> CameraMode { get; private set; } = UnavailableCameraProperty<long>.Shared;
        public ISelectableCameraProperty<long> StorageMode { get; private set; } = UnavailableCameraProperty<long>.Shared;
        public ISelectableCameraProperty<long> EVSteps { get; private set; } = UnavailableCameraProperty<long>.Shared;

        /// <summary>Camera's exposure mode</summary>
        public ISelectableCameraProperty<long> ExposureProgram { get; private set; } = UnavailableCameraProperty<long>.Shared;
        public ISelectableCameraProperty<double> ExposureComp { get; private set; } = UnavailableCameraProperty<double>.Shared;
        public ISelectableCameraProperty<long> AEPriority { get; private set; } = UnavailableCameraProperty<long>.Shared;
        public ISelectableCameraProperty<double> ISOMin { get; private set; } = UnavailableCameraProperty<double>.Shared;
        public ISelectableCameraProperty<double> ISOMax { get; private set; } = UnavailableCameraProperty<double>.Shared;
        public ISelectableCameraProperty<double> ShutterSpeedMin { get; private set; } = UnavailableCameraProperty<double>.Shared;
        public ISelectableCameraProperty<double> ShutterSpeedMax { get; private set; } = UnavailableCameraProperty<double>.Shared;
        public ISelectableCameraProperty<double> ApertureMin { get; private set; } = UnavailableCameraProperty<double>.Shared;
        public ISelectableCameraProperty<double> ApertureMax { get; private set; } = UnavailableCameraProperty<double>.Shared;
        public ICameraProperty<string> Message { get; private set; } = UnavailableCameraProperty<string>.Shared;
        public ISelectableCameraProperty<bool> Acknowledge { get; private set; } = UnavailableCameraProperty<bool>.Shared;
        public ISelectableCameraProperty<bool> CaptureEnabled { get; private set; } = UnavailableCameraProperty<bool>.Shared;
        public ISelectableCameraProperty<bool> CanEnterLiveView { get; private set; } = UnavailableCameraProperty<bool>.Shared;
        public ISelectableCameraProperty<bool> ReadyForCapture { get; private set; } = UnavailableCameraProperty<bool>.Shared;
        public ICameraProperty<uint> UnsavedImages { get; private set; } = UnavailableCameraProperty<uint>.Shared;
        public ISelectableCameraProperty<bool> LiveViewActive { get; private set; } = UnavailableCameraProperty<bool>.Shared;
        public ICameraProperty<uint> StorageCapacity { get; private set; } = UnavailableCameraProperty<uint>.Shared;
        public ISelectableCameraProperty<long> DeviceType { get; private set; } = UnavailableCameraProperty<long>.Shared;
        public ISelectableCameraProperty<long> GPSReceiver { get; private set; } = UnavailableCameraProperty<long>.Shared;
        public ISelectableCameraProperty<long> GPSBaudRate { get; private set; } = UnavailableCameraProperty<long>.Shared;
        public ISelectableCameraProperty<long> DjiPsdkBaudRate { get; private set; } = UnavailableCameraProperty<long>.Shared;
        public ISelectableCameraProperty<long> MavLinkBaudRate { get; private set; } = UnavailableCameraProperty<long>.Shared;
        public ISelectableCameraProperty<long> FMCMode { get; private set; } = UnavailableCameraProperty<long>.Shared;
        public ISelectableCameraProperty<long> SerialLink { get; private set; } = UnavailableCameraProperty<long>.Shared;
        public ISelectableCameraProperty<long> DJIPositioningMode { get; private set; } = UnavailableCameraProperty<long>.Shared;
        public ISelectableCameraProperty<bool> PowerXQD { get; private set; } = UnavailableCameraProperty<bool>.Shared;
        public ISelectableCameraProperty<bool> PowerUSB { get; private set; } = UnavailableCameraProperty<bool>.Shared;
        public ISelectableCameraProperty<bool> Power10G { get; private set; } = UnavailableCameraProperty<bool>.Shared;
        public ISelectableCameraProperty<bool> PoweriXLink { get; private set; } = UnavailableCameraProperty<bool>.Shared;
        public ISelectableCameraProperty<long> LowPowerMode { get; private set; } = UnavailableCameraProperty<long>.Shared;
        public ISelectableCameraProperty<bool> HDMILiveView { get; private set; } = UnavailableCameraProperty<bool>.Shared;
        public ISelectableCameraProperty<bool> HDMIOverlay { get; private set; } = UnavailableCameraProperty<bool>.Shared;
        public ISelectableCameraProperty<long> OverlayLayout { get; private set; } = UnavailableCameraProperty<long>.Shared;
        public ICameraProperty<uint> Transparency { get; private set; } = UnavailableCameraProperty<uint>.Shared;
        public ISelectableCameraProperty<long> HDMIPreviewTime { get; private set; } = UnavailableCameraProperty<long>.Shared;
        public ISelectableCameraProperty<long> HDMIPreviewOrientation { get; private set; } = UnavailableCameraProperty<long>.Shared;
        public ISelectableCameraProperty<long> HDMIPreview { get; private set; } = UnavailableCameraProperty<long>.Shared;
        public ISelectableCameraProperty<long> HDMILiveViewZoom { get; private set; } = UnavailableCameraProperty<long>.Shared;
        public ICameraProperty<uint> ZoomPanX { get; private set; } = UnavailableCameraProperty<uint>.Shared;
        public ICameraProperty<uint> ZoomPanY { get; private set; } = UnavailableCameraProperty<uint>.Shared;
        public ISelectableCameraProperty<bool> FocusPeaking { get; private set; } = UnavailableCameraProperty<bool>.Shared;
        public ICameraProperty<uint> FocusPeakingThreshold { get; private set; } = UnavailableCameraProperty<uint>.Shared;
        public ISelectableCameraProperty<bool> StaticSetup { get; private set; } = UnavailableCameraProperty<bool>.Shared;
        public ICameraProperty<string> IPAddress { get; private set; } = UnavailableCameraProperty<string>.Shared;
        public ICameraProperty<string> Netmask { get; private set; } = UnavailableCameraProperty<string>.Shared;
        public ICameraProperty<string> Gateway { get; private set; } = UnavailableCameraProperty<string>.Shared;
        public ISelectableCameraProperty<bool> DHCPEnabled { get; private set; } = UnavailableCameraProperty<bool>.Shared;
        public ISelectableCameraProperty<long> DHCPMode { get; private set; } = UnavailableCameraProperty<long>.Shared;
        public ICameraProperty<string> DHCPAddress { get; private set; } = UnavailableCameraProperty<string>.Shared;
        public ISelectableCameraProperty<long> StatusAction { get; private set; } = UnavailableCameraProperty<long>.Shared;
        public ISelectableCameraProperty<bool> BonjourEnable { get; private set; } = UnavailableCameraProperty<bool>.Shared;
        public ISelectableCameraProperty<bool> BonjourEnabledAtPowerOn { get; private set; } = UnavailableCameraProperty<bool>.Shared;
        public ISelectableCameraProperty<bool> BonjourIsRunning { get; private set; } = UnavailableCameraProperty<bool>.Shared;
        public ISelectableCameraProperty<bool> USBPowerMgmt { get; private set; } = UnavailableCameraProperty<bool>.Shared;
        public ISelectableCameraProperty<bool> CheckDisk { get; private set; } =UnavailableCameraProperty<bool>.Shared;
        public ISelectableCameraProperty<bool> GPS { get; private set; } = UnavailableCameraProperty<bool>.Shared;
        public ICameraProperty<string> HostName { get; private set; } = UnavailableCameraProperty<string>.Shared;
        public ISelectableCameraProperty<bool> IPAuthentication { get; private set; } = UnavailableCameraProperty<bool>.Shared;
        public ICameraProperty<string> SetIPAuthCode { get; private set; } = UnavailableCameraProperty<string>.Shared;
        public ISelectableCameraProperty<bool> PTPIsRunning { get; private set; } = UnavailableCameraProperty<bool>.Shared;
        public ISelectableCameraProperty<bool> PTPEnable { get; private set; } = UnavailableCameraProperty<bool>.Shared;
        public ISelectableCameraProperty<bool> PTPEnabledAtPowerOn { get; private set; } = UnavailableCameraProperty<bool>.Shared;
        public ISelectableCameraProperty<long> PTPStatus { get; private set; } = UnavailableCameraProperty<long>.Shared;
        public ICameraProperty<int> LastadjustmentfromPTPmasterNs { get; private set; } = UnavailableCameraProperty<int>.Shared;
        public ISelectableCameraProperty<bool> CustomWB { get; private set; } = UnavailableCameraProperty<bool>.Shared;
        public ISelectableCameraProperty<bool> NetworkSetup { get; private set; } = UnavailableCameraProperty<bool>.Shared;
        public ISelectableCameraProperty<bool> ActionRestore { get; private set; } = UnavailableCameraProperty<bool>.Shared;
        public ISelectableCameraProperty<long> ToFromCard { get; private set; } = UnavailableCameraProperty<long>.Shared;
        public ISelectableCameraProperty<bool> FormatXQD { get; private set; } = UnavailableCameraProperty<bool>.Shared;
        public ICameraProperty<string> UnitName { get; private set; } = UnavailableCameraProperty<string>.Shared;
        public ICameraProperty<uint> UnitNumber { get; private set; } = UnavailableCameraProperty<uint>.Shared;
        public ICameraProperty<string> SystemSerialNumber { get; private set; } = UnavailableCameraProperty<string>.Shared;
        public ICameraProperty<double> LensCenterOffsetX { get; private set; } = UnavailableCameraProperty<double>.Shared;
        public ICameraProperty<double> LensCenterOffsetY { get; private set; } = UnavailableCameraProperty<double>.Shared;
        public ICameraProperty<double> GroundSpeedknots { get; private set; } = UnavailableCameraProperty<double>.Shared;
        public ICameraProperty<double> GSDcm { get; private set; } = UnavailableCameraProperty<double>.Shared;
        public ICameraProperty<double> SensorTemperature { get; private set; } = UnavailableCameraProperty<double>.Shared;
        public ICameraProperty<double> ShutterTemperature { get; private set; } = UnavailableCameraProperty<double>.Shared;
        public ICameraProperty<string> Manufacturer { get; private set; } = UnavailableCameraProperty<string>.Shared;
        public ICameraProperty<string> Mount { get; private set; } = UnavailableCameraProperty<string>.Shared;
        public ICameraProperty<string> Model { get; private set; } = UnavailableCameraProperty<string>.Shared;
        public ICameraProperty<string> Profile { get; private set; } = UnavailableCameraProperty<string>.Shared;
        public ICameraProperty<string> Serial { get; private set; } = UnavailableCameraProperty<string>.Shared;
        public ICameraProperty<string> Firmware { get; private set; } = UnavailableCameraProperty<string>.Shared;
        public ICameraProperty<string> ReleaseNote { get; private set; } = UnavailableCameraProperty<string>.Shared;
        public ICameraProperty<uint> ModelId { get; private set; } = UnavailableCameraProperty<uint>.Shared;
        public ISelectableCameraProperty<long> LongExposureMode { get; private set; } = UnavailableCameraProperty<long>.Shared;
        public ISelectableCameraProperty<long> SensorPlus { get; private set; } = UnavailableCameraProperty<long>.Shared;

        /// <summary>
        /// Initialize a new instance of <c>AppCamera</c>
        /// </summary>
        /// <param name="camera">Capture engine camera object</param>
        public AppCamera(ICamera camera)
        {
            // Must be assigned before the router is created, because the factory reads
            // Camera.Properties to find the model ID.
            Camera = camera;
            // Copied once into a get-only property, so the ID stays readable after disposal sets
            // Camera to null.
            CameraId = camera.CameraId;

            // This constructor has no multi-head camera, so TryGetMultiHeadCamera always reports
            // false for instances built here.
            _multiHeadCamera = null;

            // Created before RouteProperties, which passes this router to the camera's properties;
            // for a model that neither matcher accepts, the factory throws NotImplementedException
            // here, so no instance is produced.
            _propertyRouter = PropertyRouterFactory.CreateRouterForCamera(this);
            // Passes the whole property collection to the router through ApplyForAll, once, as the
            // last step of construction.
            RouteProperties();
        }

        /// <summary>
        /// Initialize a new instance of <c>AppCamera</c>
        /// </summary>
        /// <param name="camera">App engine camera object</param>
        public AppCamera(IMultiHeadCamera camera)
        {
            // The multi-head camera is also stored as the plain camera, so IsMyCamera, the
            // factory's model probe and routing all go through this same object.
            Camera = camera;
            CameraId = camera.CameraId;
            // While Camera still holds this object strongly, the weak reference cannot lose its
            // target; collection becomes possible only once disposal clears Camera and nothing
            // else holds the multi-head camera.
            _multiHeadCamera = new WeakReference<IMultiHeadCamera>(camera);

            // Same order as the other constructor: Camera first, then the router, then routing,
            // because the factory depends on Camera.
            _propertyRouter = PropertyRouterFactory.CreateRouterForCamera(this);
            RouteProperties();
        }

        /// <summary>
        /// Gives back false with a null out value in either failure case, so callers need only the
        /// return value to decide whether the out value can be used.
        /// </summary>
        public bool TryGetMultiHeadCamera(out IMultiHeadCamera multiHeadCamera)
        {
            // The null check covers the ICamera constructor; TryGetTarget covers a target that has
            // been collected.
            if (_multiHeadCamera == null || !_multiHeadCamera.TryGetTarget(out var camera))
            {
                multiHeadCamera = null;
                return false;
            }

            multiHeadCamera = camera;
            return true;
        }

        /// <summary>
        /// The comparison is left entirely to the wrapped camera's own IsMyCamera, so the rule for
        /// what counts as the same device lives there.
        /// </summary>
        public bool IsMyCamera(ICamera camera)
        {
            return Camera.IsMyCamera(camera);
        }

        /// <summary>
        /// Returns DateTime.MinValue when CurrentTime is unavailable, so callers must test for that
        /// sentinel rather than expect an exception in that case.
        /// </summary>
        public DateTime GetCameraTime()
        {
            // Reading Value.Raw is guarded by IsEnabled, so a camera without this property never
            // reaches the parse.
            if (CurrentTime.IsEnabled)
            {
                // ParseExact throws FormatException when the raw text does not match
                // CameraTimeFormat exactly; a match yields zero seconds and an unspecified
                // DateTimeKind, so raw text ending in "14:07" gives 14:07:00.
                return DateTime.ParseExact(CurrentTime.Value.Raw, CameraTimeFormat,
                    CultureInfo.InvariantCulture);
            }

            // Sentinel for an unavailable time; it is not a time read from the camera.
            return DateTime.MinValue;
        }

        /// <summary>
        /// Returns false without writing anything when SetTime is unavailable.
        /// </summary>
        public bool SetCameraTime(DateTime time)
        {
            if (!SetTime.IsEnabled) return false;

            // Seconds and smaller units are dropped by the format, so 14:07:59 is sent as "14:07".
            // The format string is formatted with the invariant culture, the same one used when
            // reading back, so the separators do not depend on the culture on this machine.
            SetTime.SetValue(time.ToString(CameraTimeFormat, CultureInfo.InvariantCulture));
            // True reports only that the formatted text was handed to SetValue, not what the
            // camera stored.
            return true;
        }

        /// <summary>
        /// The same router object that received the camera's properties is exposed under the
        /// actions-and-states interface, so both views share its state and both are affected by the
        /// reset on disposal.
        /// </summary>
        public IAppCameraActionsAndStates NamedRawValues => _propertyRouter;

        public string CameraId { get; }

        /// <summary>
        /// Set in the constructor and cleared to null on disposal.
        /// </summary>
        public ICamera Camera { get; private set; }

        private void RouteProperties()
        {
            // The null-conditional makes this a no-op when Camera is null, as it is after
            // disposal.
            Camera?.Properties.ApplyForAll(_propertyRouter);
        }

        /// <summary>
        /// Camera is cleared before the router's properties are reset; CameraId stays readable
        /// because it was copied at construction.
        /// </summary>
        protected override void DisposeManagedResources()
        {
            Camera = null;
            _propertyRouter.ResetAllProperties();
        }

        /// <summary>
        /// Nothing is released here; the class holds no unmanaged handles of its own.
        /// </summary>
        protected override void DisposeUnmanagedResources()
        {
        }




        private static partial class PropertyRouterFactory
        {
            /// <summary>
            /// Return <c>PropertyRouter</c> based on model of <c>appCamera</c>
            /// </summary>
            public static PropertyRouter CreateRouterForCamera(AppCamera appCamera)
            {
                // The router receives only a weak reference to the wrapper, so the router it owns
                // does not hold the wrapper alive in return.
                var appCameraWeakReference = new WeakReference<AppCamera>(appCamera);

                // Models are tried in a fixed order, Ixm before Ixu, and the first matcher
                // reporting true decides the router; each check uses a new matcher, so no result
                // carries over from one check to the next.
                if (IsCameraMatches(appCamera, new IxmPropertyRouter.Matcher()))
                {
                    return new IxmPropertyRouter(appCameraWeakReference);
                }

                if (IsCameraMatches(appCamera, new IxuPropertyRouter.Matcher()))
                {
                    return new IxuPropertyRouter(appCameraWeakReference);
                }

                // Reached only when both matchers reject the model ID, which makes the AppCamera
                // constructor throw for that camera.
                throw new NotImplementedException("Unsupported model of digital back is connected.");
            }

            /// <summary> Return <c>true</c> if <c>appCamera</c> matches device in <c>matcher</c>.</summary>
            private static bool IsCameraMatches(IAppCamera appCamera, CameraMatcherByModelId matcher)
            {
                // The matcher is applied only to the property stored under its ModelIdKey, and its
                // outcome is read back from the matcher afterwards, so Apply must have updated the
                // matcher before Result is read.
                appCamera.Camera.Properties.Apply(matcher.ModelIdKey, matcher);
                return matcher.Result;
            }
        }
    }
}
