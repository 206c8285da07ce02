// <summary>
// This file defines <see cref="IAppCamera"/> which represents a camera connected to and managed by
// the runing <see cref="IApp"/> instance.
// </summary>

using System;

using CaptureEngine.Contract;

using GARTARO.CameraSdk;

namespace AppEngine.Contract {
	/// <summary>
	/// Represents a camera managed by the application. Use <see cref="TryGetMultiHeadCamera(out IMultiHeadCamera)"/>
	/// to determine whether the camera is a multi head camera and to access it as such.
	/// </summary>
	public interface IAppCamera {
		/// <summary>
		/// Identifies this camera within the running application.
		/// </summary>
		string CameraId { get; }

		/// <summary>
		/// Access the raw camera behind this <see cref="IAppCamera "/>
		/// This is needed to perform property access, update and interaction with the camera.
		/// </summary>
		ICamera Camera { get; }

		/// <summary>
		/// Determine whether this camera is an IMultiHeadCamera, meaning type of the Camera wrapped.
		/// </summary>
		/// <param name="multiHeadCamera">
		/// Null if the type was not a IMultiHeadCamera
		/// Otherwise the camera downcasted to IMultiHeadCamera for fast type safe access.
		/// </param>
		/// <returns>True if the camera was an IMultiHeadCamera</returns>
		bool TryGetMultiHeadCamera(out IMultiHeadCamera multiHeadCamera);

		/// <summary>
		/// Check            if the querried camera represents the same backend resource.
		/// </summary>
		/// <param name="camera">Camera to check against, typical called with this.Camera or one of the camera SDK callback arguments.</param>
		/// <returns>True if 'camera' equals the <see cref="Camera"/> property</returns>
		bool IsMyCamera(ICamera camera);

		/// <summary>
		/// The current time in the camera back end
		/// </summary>
		/// <returns>Current camera time as expressed in the time zone currently set in the camera</returns>
		DateTime GetCameraTime();

		/// <summary>
		/// Sets the cameras time
		/// </summary>
		/// <param name="time">The value to set</param>
		/// <returns>True time was set successfully</returns>
		bool SetCameraTime(DateTime time);

		/// <summary>
		/// Exposure settings chosen from the values the camera currently offers; the allowed values
		/// can change with mode and lens.
		/// </summary>
		ISelectableCameraProperty<double> ISO { get; }
		ISelectableCameraProperty<double> Aperture { get; }
		ISelectableCameraProperty<double> ShutterSpeed { get; }
		/// <summary>
		/// Plain value alongside ShutterSpeed; the name indicates milliseconds as an unsigned
		/// count.
		/// </summary>
		ICameraProperty<uint> ShutterSpeedMs { get; }
		ISelectableCameraProperty<long> PreviewSize { get; }
		ISelectableCameraProperty<long> WhiteBalance { get; }
		/// <summary>
		/// Writing this property applies a custom white balance; the Custom1 to Custom3 slots hold
		/// stored presets.
		/// </summary>
		ICameraProperty<ValueColorFloat> WhiteBalanceSetCustom { get; }
		ICameraProperty<ValueColorFloat> WhiteBalanceCustom1 { get; }
		ICameraProperty<ValueColorFloat> WhiteBalanceCustom2 { get; }
		ICameraProperty<ValueColorFloat> WhiteBalanceCustom3 { get; }
		/// <summary>
		/// Storage targets are raw long codes; their meaning comes from the selectable options, not
		/// from fixed constants here.
		/// </summary>
		ISelectableCameraProperty<long> LocalStorage { get; }
		ISelectableCameraProperty<long> HostStorage { get; }
		ISelectableCameraProperty<long> AutoPreviewMode { get; }
		ISelectableCameraProperty<long> ImageOrientation { get; }
		ISelectableCameraProperty<long> Compression { get; }
		ISelectableCameraProperty<long> FileExtension { get; }
		ISelectableCameraProperty<long> ShutterMode { get; }
		ISelectableCameraProperty<long> AutoPowerDown { get; }
		ISelectableCameraProperty<long> DisplayOffTime { get; }
		ISelectableCameraProperty<long> DisplayBrightness { get; }
		ISelectableCameraProperty<long> BlackControl { get; }
		ISelectableCameraProperty<long> BlackRef { get; }
		/// <summary>
		/// Selecting a value triggers black reference creation rather than storing a setting.
		/// </summary>
		ISelectableCameraProperty<long> BlackRefCreate { get; }
		ISelectableCameraProperty<long> Antiflickering { get; }
		ISelectableCameraProperty<long> HDMIMode { get; }
		ISelectableCameraProperty<long> ShutterLatency { get; }
		ISelectableCameraProperty<long> CameraMode { get; }
		ISelectableCameraProperty<long> StorageMode { get; }
		ISelectableCameraProperty<long> EVSteps { get; }
		ISelectableCameraProperty<long> ExposureProgram { get; }
		ISelectableCameraProperty<double> ExposureComp { get; }
		ISelectableCameraProperty<long> AEPriority { get; }
		/// <summary>
		/// Minimum and maximum pairs bound the automatic exposure range and should be kept
		/// consistent with each other.
		/// </summary>
		ISelectableCameraProperty<double> ISOMin { get; }
		ISelectableCameraProperty<double> ISOMax { get; }
		ISelectableCameraProperty<double> ShutterSpeedMin { get; }
		ISelectableCameraProperty<double> ShutterSpeedMax { get; }
		ISelectableCameraProperty<double> ApertureMin { get; }
		ISelectableCameraProperty<double> ApertureMax { get; }
		/// <summary>
		/// Message text shown by the camera; Acknowledge below answers it.
		/// </summary>
		ICameraProperty<string> Message { get; }
		/// <summary>
		/// Status flags exposed as selectable booleans, so they can be observed and offer their
		/// allowed states.
		/// </summary>
		ISelectableCameraProperty<bool> Acknowledge { get; }
		ISelectableCameraProperty<bool> CaptureEnabled { get; }
		ISelectableCameraProperty<bool> CanEnterLiveView { get; }
		ISelectableCameraProperty<bool> ReadyForCapture { get; }
		/// <summary>
		/// Count of captured images not yet written out.
		/// </summary>
		ICameraProperty<uint> UnsavedImages { get; }
		ISelectableCameraProperty<bool> LiveViewActive { get; }
		ICameraProperty<uint> StorageCapacity { get; }
		ISelectableCameraProperty<long> DeviceType { get; }
		ISelectableCameraProperty<long> GPSReceiver { get; }
		ISelectableCameraProperty<long> GPSBaudRate { get; }
		/// <summary>
		/// Baud rates for the serial links to external positioning and flight controllers.
		/// </summary>
		ISelectableCameraProperty<long> DjiPsdkBaudRate { get; }
		ISelectableCameraProperty<long> MavLinkBaudRate { get; }
		ISelectableCameraProperty<long> FMCMode { get; }
		ISelectableCameraProperty<long> SerialLink { get; }
		ISelectableCameraProperty<long> DJIPositioningMode { get; }
		/// <summary>
		/// Power switches for individual interfaces.
		/// </summary>
		ISelectableCameraProperty<bool> PowerXQD { get; }
		ISelectableCameraProperty<bool> PowerUSB { get; }
		ISelectableCameraProperty<bool> Power10G { get; }
		ISelectableCameraProperty<bool> PoweriXLink { get; }
		ISelectableCameraProperty<long> LowPowerMode { get; }
		ISelectableCameraProperty<bool> HDMILiveView { get; }
		ISelectableCameraProperty<bool> HDMIOverlay { get; }
		ISelectableCameraProperty<long> OverlayLayout { get; }
		/// <summary>
		/// Overlay transparency as an unsigned value.
		/// </summary>
		ICameraProperty<uint> Transparency { get; }
		ISelectableCameraProperty<long> HDMIPreviewTime { get; }
		ISelectableCameraProperty<long> HDMIPreviewOrientation { get; }
		ISelectableCameraProperty<long> HDMIPreview { get; }
		ISelectableCameraProperty<long> HDMILiveViewZoom { get; }
		/// <summary>
		/// Pan position inside the zoomed HDMI live view.
		/// </summary>
		ICameraProperty<uint> ZoomPanX { get; }
		ICameraProperty<uint> ZoomPanY { get; }
		ISelectableCameraProperty<bool> FocusPeaking { get; }
		ICameraProperty<uint> FocusPeakingThreshold { get; }
		ISelectableCameraProperty<bool> StaticSetup { get; }
		/// <summary>
		/// Static network setup: these take effect only together with StaticSetup and DHCP
		/// settings, and pending changes are applied or reverted through NetworkSetup and
		/// StatusAction.
		/// </summary>
		ICameraProperty<string> IPAddress { get; }
		ICameraProperty<string> Netmask { get; }
		ICameraProperty<string> Gateway { get; }
		ISelectableCameraProperty<bool> DHCPEnabled { get; }
		ISelectableCameraProperty<long> DHCPMode { get; }
		/// <summary>
		/// Address obtained from DHCP, distinct from the static IPAddress.
		/// </summary>
		ICameraProperty<string> DHCPAddress { get; }
		ISelectableCameraProperty<long> StatusAction { get; }
		ISelectableCameraProperty<bool> BonjourEnable { get; }
		ISelectableCameraProperty<bool> BonjourEnabledAtPowerOn { get; }
		ISelectableCameraProperty<bool> BonjourIsRunning { get; }
		ISelectableCameraProperty<bool> USBPowerMgmt { get; }
		ISelectableCameraProperty<bool> CheckDisk { get; }
		ISelectableCameraProperty<bool> GPS { get; }
		ICameraProperty<string> HostName { get; }
		ISelectableCameraProperty<bool> IPAuthentication { get; }
		/// <summary>
		/// Write-only style entry for the IP authentication code.
		/// </summary>
		ICameraProperty<string> SetIPAuthCode { get; }
		ISelectableCameraProperty<bool> PTPIsRunning { get; }
		ISelectableCameraProperty<bool> PTPEnable { get; }
		ISelectableCameraProperty<bool> PTPEnabledAtPowerOn { get; }
		ISelectableCameraProperty<long> PTPStatus { get; }
		/// <summary>
		/// Last correction in nanoseconds; signed because the adjustment can go either way.
		/// </summary>
		ICameraProperty<int> LastadjustmentfromPTPmasterNs { get; }
		ISelectableCameraProperty<bool> CustomWB { get; }
		ISelectableCameraProperty<bool> NetworkSetup { get; }
		/// <summary>
		/// Actions modelled as selectable booleans: selecting true runs the action.
		/// </summary>
		ISelectableCameraProperty<bool> ActionRestore { get; }
		/// <summary>
		/// Direction code for copying settings between camera and card.
		/// </summary>
		ISelectableCameraProperty<long> ToFromCard { get; }
		ISelectableCameraProperty<bool> FormatXQD { get; }
		ICameraProperty<string> UnitName { get; }
		ICameraProperty<uint> UnitNumber { get; }
		ICameraProperty<string> SystemSerialNumber { get; }
		/// <summary>
		/// Lens center offsets and flight values used for aerial capture calculations.
		/// </summary>
		ICameraProperty<double> LensCenterOffsetX { get; }
		ICameraProperty<double> LensCenterOffsetY { get; }
		ICameraProperty<double> GroundSpeedknots { get; }
		ICameraProperty<double> GSDcm { get; }
		ICameraProperty<string> Manufacturer { get; }
		ICameraProperty<string> Mount { get; }
		ICameraProperty<string> Model { get; }
		ICameraProperty<string> Profile { get; }
		ICameraProperty<string> Serial { get; }
		ICameraProperty<string> Firmware { get; }
		ICameraProperty<string> ReleaseNote { get; }
		ICameraProperty<uint> ModelId { get; }
		ICameraProperty<string> Copyright { get; }
		ICameraProperty<uint> CaptureCount { get; }
		ICameraProperty<uint> DiagnosticsToStorageConfig { get; }
		ISelectableCameraProperty<long> USBmassstoragesetup { get; }
		ICameraProperty<string> LensModel { get; }
		ICameraProperty<string> LensSerial { get; }
		ICameraProperty<string> LensFirmware { get; }
		/// <summary>
		/// Leaf shutter wear counters: warn when the count reaches the warning level and treat the
		/// limit as end of life.
		/// </summary>
		ICameraProperty<uint> LeafShutterCount { get; }
		ICameraProperty<uint> LeafShutterCountWarning { get; }
		ICameraProperty<uint> LeafShutterCountLimit { get; }
		ICameraProperty<double> ShutterTemperature { get; }
		ICameraProperty<double> SensorTemperature { get; }
		ICameraProperty<uint> ApertureCount { get; }
		ICameraProperty<double> FocalLength { get; }
		ICameraProperty<string> ShutterSerialNo { get; }
		/// <summary>
		/// Camera time as text; GetCameraTime and SetCameraTime give typed access.
		/// </summary>
		ICameraProperty<string> CurrentTime { get; }
		ICameraProperty<string> SetTime { get; }
		/// <summary>
		/// Focus drive target and current position, both as distance and as encoder steps.
		/// </summary>
		ICameraProperty<double> FocusDriveDistanceTarget { get; }
		ICameraProperty<double> FocusDriveDistanceCurrent { get; }
		ICameraProperty<uint> FocusDriveEncoderTarget { get; }
		ICameraProperty<uint> FocusDriveEncoderCurrentValue { get; }
		ICameraProperty<uint> TypicalFileSize { get; }
		ISelectableCameraProperty<long> LongExposureMode { get; }
		ISelectableCameraProperty<long> SensorPlus { get; }
		/// <summary>
		/// Raw long values to compare against or write to the action and status properties, since
		/// those properties use camera specific codes.
		/// </summary>
		IAppCameraActionsAndStates NamedRawValues { get; }

	}

	/// <summary>
	/// Camera specific raw codes: AE on and off, apply now or on restart, revert, and the resulting
	/// status values.
	/// </summary>
	public interface IAppCameraActionsAndStates {
		long AEOnValue { get; }
		long AEOffValue { get; }
		long ActivateNowValue { get; }
		long ForOnRestartValue { get; }
		long RevertValue { get; }
		long Applied { get; }
		long AppliedOnRestart { get; }
		long Changed { get; }
		long Failed { get; }
	}
}
