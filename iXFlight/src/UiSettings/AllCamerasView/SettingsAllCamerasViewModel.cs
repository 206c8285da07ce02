/*
 * Builds a settings grid that shows every configured camera side by side. The constructor fills
 * one ordered list of setting rows (SettingsElements) plus a set of global controls (ButtonItems),
 * and each camera's SettingsCameraViewModel is built against that same row list. Cameras enter
 * from the persisted camera list at construction and later through the OnCameraOpened and
 * OnCameraClosed callbacks, which both marshal onto the application dispatcher. Data events come
 * back through HandleDataEvent keyed by client id: 0 re-checks installed orientations for
 * duplicates, and 1 refreshes the protected and service visibility flags. Three scroll viewers
 * taken from the attached view are kept aligned by OnScrollChange.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Caliburn.Micro;
using iXFlight.EventGroups;
using iXFlight.FlightManagement;
using iXFlight.UiSettings.AllCamerasView.Settings;
using iXFlight.UiSettings.AllCamerasView.Settings.UiFileName;
using iXFlight.Utils;
using VelvaTo.CameraSystem;
using P1Infrastructure.DataEvents;
using P1Infrastructure.DataEventStorage;
using P1Infrastructure.Logging;
using P1Infrastructure.DataObjects;
using P1WindowsFoundation;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.Window;
using AppEngine.Contract;
using CoreCamera = CaptureEngine.Contract;
using CaptureEngine.Contract;

namespace iXFlight.UiSettings.AllCamerasView
{
	// --- SettingsAllCamerasViewModel.cs ---

	class SettingsAllCamerasViewModel : SettingsViewBase, IOpenCameraObserver, IDataEventHandler
	{
		#region Data members

		/// <summary>
		/// Global camera-system settings: the multi-head flag, the persisted camera id list, the
		/// max FPS and the trigger interval are all read or written through this group.
		/// </summary>
		private readonly CameraSystemSettingsEventGroup _cameraSystemSettings;
		private readonly CameraSystemEvents _cameraSystemEvents;
		private readonly UiConfigurationEventGroup _uiConfigurationEvents;
		/// <summary>
		/// Capture-engine facade. It supplies each camera's settings event group and file-name
		/// service, opens, adds and deletes cameras, and delivers camera-open notifications.
		/// </summary>
		private CaptureEngineEvents _captureEngineEvents;
		/// <summary>
		/// Registry of camera settings event groups. An entry is added whenever a view model is
		/// loaded or a camera opens, and removed in OnDeleteCamera.
		/// </summary>
		private ConfiguredCameras _configuredCameras;
		/// <summary>
		/// The three scroll viewers are taken from the view in OnViewAttached, so they stay null
		/// until a view attaches; the scroll handlers dereference them without checks.
		/// </summary>
		private ScrollViewer _cameraScroller;
		private ScrollViewer _cameraNameScroller;
		private ScrollViewer _settingsTitleScroller;
		/// <summary>
		/// Holds the attached view only so its scroll viewers can be read; set by a hard cast in
		/// OnViewAttached.
		/// </summary>
		private SettingsAllCamerasView _view;
		/// <summary>
		/// Backs the "Show Advanced" checkbox and is handed to every camera view model, so all of
		/// them read the same flag.
		/// </summary>
		private DataEvent<bool> _showAdvancedSettingsDataEvent;
		/// <summary>
		/// Current access level. Company or Service reveals protected rows, and only Service
		/// reveals service rows; changes arrive as client id 1.
		/// </summary>
		private DataEvent<UiConfigurationEventGroup.SettingAccessLevels> _accessLevelSettingsDataEvent;
		/// <summary>
		/// Busy overlay that exists from the start of activation until the dispatcher reaches idle
		/// priority.
		/// </summary>
		private UiBusyNoCursorViewModel _busyCursor;
		/// <summary>
		/// Routes InstalledOrientation changes as client id 0; a new dispatcher is created and
		/// stored here every time a camera opens.
		/// </summary>
		private DataEventDispatcher _dataEventDispatcher;
		/// <summary>
		/// Passed through unchanged to each SettingsCameraViewModel.
		/// </summary>
		private readonly CameraSystemConfigurationManager _cameraSystemConfigurationManager;
		private readonly FlightControlEventGroup _flightControlEventGroup;
		/// <summary>
		/// Both storages and the group name are passed to every camera view model, both from
		/// LoadSavedCameras and from the open callback.
		/// </summary>
		private readonly DataEventStorage _storage;
		private readonly DataEventStorage _accessLevelStorage;
		/// <summary>
		/// Kept only to forward to camera view models built in LoadSavedCameras.
		/// </summary>
		private readonly string _settingsGroupName;
		#endregion // Data members

		#region Construction and Initialization

		/// <summary>
		/// Order matters here. The row list must be complete before any SettingsCameraViewModel is
		/// built, because each one receives it. Saved cameras are loaded before the open
		/// subscription is made, and access levels are folded into section headers last, once every
		/// row has its own level.
		/// </summary>
		public SettingsAllCamerasViewModel(
			IWindowManager windowManager,
			IPreviewKeyboardHandler keyboardHandler,
			UiConfigurationEventGroup uiConfigurationEventGroup,
			CameraSystemSettingsEventGroup cameraSystemSettings,
			CaptureEngineEvents captureEngineEvent,
			CameraSystemEvents cameraSystemEvents,
			ConfiguredCameras configuredCameras,
			CameraSystemConfigurationManager cameraSystemConfigurationManager,
			FlightControlEventGroup flightControlEventGroup,
			DataEventStorage storage,
			DataEventStorage accessLevelStorage,
			string settingsGroupName)
		{
			// The open-callback closure below reads several of these fields, so they must be
			// assigned before it is created.
			_captureEngineEvents = captureEngineEvent;
			_cameraSystemSettings = cameraSystemSettings;
			_cameraSystemEvents = cameraSystemEvents;
			_uiConfigurationEvents = uiConfigurationEventGroup;
			_configuredCameras = configuredCameras;
			_cameraSystemConfigurationManager = cameraSystemConfigurationManager;
			_flightControlEventGroup = flightControlEventGroup;
			// The closure in OnCameraOpened captures the constructor parameters storage and
			// accessLevelStorage directly, while LoadSavedCameras uses these fields; both refer to
			// the same instances.
			_storage = storage;
			_accessLevelStorage = accessLevelStorage;
			_settingsGroupName = settingsGroupName;

			var manTypeArgs = new ArgsForSelectableCameraSettingWithSwitchViewModel(
				"Man.",
				"Auto",
				c => c.NamedRawValues.AEOnValue,
				c => c.NamedRawValues.AEOffValue);

			// Order in this collection carries meaning. UpdateAccessLevelOnSections treats every
			// element after a section header, up to the next header, as that section's rows.
			SettingsElements = new BindableCollection<SettingsElement>();
			
			// Any setting with an IsSectionStart marker will show a vertical light-gray line at the left
			// Any setting with an IsSectionEnd marker will show a horizontal medium-gray line at the bottom

			// Section 1 General
			SettingsElements.Add(new SettingsElement(
				"Camera Name",                                  // Name of label
				CameraSettingsEventGroup.SettingId.CameraName,  // Property ID
				SettingsElement.ModelTypes.StringDataObject,    // View Model - in this case, used to dynamically construct the model
				true                                            // Show
			) { IsSectionStart = true }); // Lighter-gray vertical line at side. Placed on first item in section
			
			// Rows built with the four-argument constructor take a
			// CameraSettingsEventGroup.SettingId and a model type; the trailing bool matches the
			// "Show" argument labelled on the first row.
			SettingsElements.Add(new SettingsElement(
				"Camera Description",
				CameraSettingsEventGroup.SettingId.Description,
				SettingsElement.ModelTypes.StringDataObject,
				true));
			
			// Installed orientation must be unique across cameras. ValidateOrientations clears
			// duplicates when this value changes on any opened camera.
			SettingsElements.Add(new SettingsElement(
				"Camera Position",
				CameraSettingsEventGroup.SettingId.InstalledOrientation,
				SettingsElement.ModelTypes.SelectableDataObject,
				true));
			
			// Selectable model type: the user picks from a list rather than typing free text.
			SettingsElements.Add(new SettingsElement(
				"Group",
				CameraSettingsEventGroup.SettingId.GroupId,
				SettingsElement.ModelTypes.SelectableDataObject,
				true));
			
			// Bool model type, shown as an on/off control.
			SettingsElements.Add(new SettingsElement(
				"Link",
				CameraSettingsEventGroup.SettingId.Link,
				SettingsElement.ModelTypes.BoolDataObject,
				true));
			
			// Folder model type. Changes to the capture folder are the only ones ApplyToAllCameras
			// can copy to other cameras.
			SettingsElements.Add(new SettingsElement(
				"Master Image Folder",
				CameraSettingsEventGroup.SettingId.CaptureFolder,
				SettingsElement.ModelTypes.FolderDataObject,
				true));

			// Receives the live MultiHeadCameraConnected data event rather than a bool.
			// LoadSavedCameras sets that event to true when a saved camera reports
			// IsMultiHeadCamera.
			SettingsElements.Add(new HideableSettingsElement(
				"Slave Image Folder",
				CameraSettingsEventGroup.SettingId.CaptureFolderSalve,
				SettingsElement.ModelTypes.FolderDataObject,
				_cameraSystemSettings.MultiHeadCameraConnected));

			// The Build overload takes an expression selecting a camera property, a model type and
			// a control type. Here the control is read-only and no configuration action is passed
			// (null).
			SettingsElements.Add(SettingsElement.Build(
				"Disk Free Space",
				c => c.TypicalFileSize,
				SettingsElement.ModelTypes.DiskFreeSpace,
				SettingsElement.ControlTypes.ReadOnly, null));
			
			// Uses the FileNameBuilder model type; in OnAccessLevelChanged such rows are matched
			// by Title, not by PropertyId.
			SettingsElements.Add(new SettingsElement(
				"Image File Name",
				CameraSettingsEventGroup.SettingId.FileNameBlocks,
				SettingsElement.ModelTypes.FileNameBuilder,
				true));
			
			// Section 2 Capture
			SettingsElements.Add(SettingsElement.Build(
				"Compression",
				c => c.Compression,
				SettingsElement.ModelTypes.CameraSelectableLong,
				new Action<SettingsElement>
				(s=> s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User)					
			));

			// An aggregator groups two camera indicators, ReadyForCapture and CaptureEnabled,
			// under one "Ready To Capture" label. The constructor loop below lifts the
			// aggregator's own access level from these sub-elements.
			SettingsElements.Add(new AggregatorOfSettingElements(
									"Ready To Capture",
									SettingsElement.Build(
										"Ready To Capture",
										c => c.ReadyForCapture,
										SettingsElement.ModelTypes.CameraIndicatorBool,
										new Action<SettingsElement>
											(s=> s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User),
										false), SettingsElement.Build(
										"Ready To Capture",
										c => c.CaptureEnabled,
										SettingsElement.ModelTypes.CameraIndicatorBool,
										new Action<SettingsElement>
											(s=> s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User),
										false)
			));
			
			// A button-action row on SetTime. Separately, OnCameraOpened writes the current local
			// time into camera.SetTime on every open.
			SettingsElements.Add(SettingsElement.Build(
				"Camera Date & Time",
				c => c.SetTime,
				SettingsElement.ModelTypes.CameraString,
				SettingsElement.ControlTypes.ButtonAction,
				new Action<SettingsElement>
					(s =>
					{
						s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User;
						// Closes the Capture section; the next element is the Exposure header.
						s.IsSectionEnd = true;				

					}),
				true));

			// Section 3 Exposure
			SettingsElements.Add( new SettingsElement(
				"Exposure")
				{ AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User });

			// Every row in this section sets User level in its configuration action. That is
			// enough for UpdateAccessLevelOnSections to give the Exposure header User level too.
			SettingsElements.Add(SettingsElement.Build(
				"Exposure Mode",
				c => c.ExposureProgram,
				SettingsElement.ModelTypes.CameraSelectableLong,
				new Action<SettingsElement>
					(s => s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User)
			));

			// ISO, aperture and shutter use the double selectable model, while mode-like settings
			// use the long variant.
			SettingsElements.Add(SettingsElement.Build(
				"ISO",
				c => c.ISO,
				SettingsElement.ModelTypes.CameraSelectableDouble,
				new Action<SettingsElement>
					(s => s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User)
			));
			SettingsElements.Add(SettingsElement.Build(
				"Aperture",
				c => c.Aperture,
				SettingsElement.ModelTypes.CameraSelectableDouble,
				new Action<SettingsElement>
					(s => s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User)
			));
			SettingsElements.Add(SettingsElement.Build(
				"Shutter",
				c => c.ShutterSpeed,
				SettingsElement.ModelTypes.CameraSelectableDouble,						
				new Action<SettingsElement>
					(s => s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User)
			));

			// The last row of a section sets IsSectionEnd in the same action that sets its access
			// level.
			SettingsElements.Add(SettingsElement.Build(
				"Exposure Comp (EV)",
				c => c.ExposureComp,
				SettingsElement.ModelTypes.CameraSelectableDouble,
				new Action<SettingsElement>
					(s => 
						{
							s.IsSectionEnd = true;
							s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User;
						}
							
				)));

			// Section 4 Auto Exposure
			SettingsElements.Add(new SettingsElement(
				"Auto Exposure Setup")
				{ AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User });

			// First row of the Auto Exposure section, which is folded into its header the same way
			// as the Exposure section.
			SettingsElements.Add(SettingsElement.Build(
						"AE Priority",
						c => c.AEPriority,
						SettingsElement.ModelTypes.CameraSelectableLong,						
						new Action<SettingsElement>
							(s => s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User)
			));

			// Each Min/Max limit is a separate selectable row bound to its own camera property.
			SettingsElements.Add(SettingsElement.Build(
					"ISO Min",
					c => c.ISOMin,
					SettingsElement.ModelTypes.CameraSelectableDouble,						
					new Action<SettingsElement>
						(s => s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User)
			));

			SettingsElements.Add(SettingsElement.Build(
					"ISO Max",
					c => c.ISOMax,
					SettingsElement.ModelTypes.CameraSelectableDouble,						
					new Action<SettingsElement>
						(s => s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User)
			));

			SettingsElements.Add(SettingsElement.Build(
					"Aperture Min",
					c => c.ApertureMin,
					SettingsElement.ModelTypes.CameraSelectableDouble,						
					new Action<SettingsElement>
						(s => s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User)
			));

			SettingsElements.Add(SettingsElement.Build(
					"Aperture Max",
					c => c.ApertureMax,
					SettingsElement.ModelTypes.CameraSelectableDouble,						
					new Action<SettingsElement>
						(s => s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User)
			));

			// Shutter limits follow the same Min/Max pattern as ISO and aperture.
			SettingsElements.Add(SettingsElement.Build(
					"Shutter Min",
					c => c.ShutterSpeedMin,
					SettingsElement.ModelTypes.CameraSelectableDouble,						
					new Action<SettingsElement>
						(s => s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User)
			));

			SettingsElements.Add(SettingsElement.Build(
					"Shutter Max",
					c => c.ShutterSpeedMax,
					SettingsElement.ModelTypes.CameraSelectableDouble,						
					new Action<SettingsElement>
						(s => 
						{
							// Every row in this section is User level, so the header folds to
							// User.
							s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User;
							s.IsSectionEnd = true;
						}
							
			)));

			// Section 5 Capture Setup
			SettingsElements.Add(new SettingsElement(
				"Capture Setup")
				{ AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User });

			// Capture Setup rows all select long-valued camera properties.
			SettingsElements.Add(SettingsElement.Build(
						"Shutter Mode",
						c => c.ShutterMode,
						SettingsElement.ModelTypes.CameraSelectableLong,						
						new Action<SettingsElement>
							(s => s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User)
			));

			SettingsElements.Add(SettingsElement.Build(
						"White Balance",
						c => c.WhiteBalance,
						SettingsElement.ModelTypes.CameraSelectableLong,						
						new Action<SettingsElement>
							(s => s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User)
			));

			// An aggregator pairing BlackRefCreate and BlackControl under a single "Black
			// Reference" row. Both sub-elements are User level, so none of the lifting checks in
			// the constructor loop change it.
			SettingsElements.Add(new AggregatorOfSettingElements(
				"Black Reference",
									SettingsElement.Build(
						"Black Reference",
						c => c.BlackRefCreate,
						SettingsElement.ModelTypes.CameraSelectableLong,						
						new Action<SettingsElement>
							(s => s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User)
			), SettingsElement.Build(
						"Black Reference",
						c => c.BlackControl,
						SettingsElement.ModelTypes.CameraSelectableLong,						
						new Action<SettingsElement>
							(s => s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User)
			)));
									
			// Image orientation is a camera property, separate from the installed position row in
			// the first section.
			SettingsElements.Add(SettingsElement.Build(
						"Image Orientation",
						c => c.ImageOrientation,
						SettingsElement.ModelTypes.CameraSelectableLong,						
						new Action<SettingsElement>
							(s => s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User)
			));

			// The label "Preview Size" appears again in the HDMI section bound to HDMIPreview.
			// Rows are told apart by their property expression, not by their label.
			SettingsElements.Add(SettingsElement.Build(
						"Preview Size",
						c => c.PreviewSize,
						SettingsElement.ModelTypes.CameraSelectableLong,						
						new Action<SettingsElement>
							(s => 
							{
								s.IsSectionEnd = true;
								s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User;
							})
			));
				
			// Section 6 Left Terminal
			SettingsElements.Add(new SettingsElement(
				"Left Terminal")
				{ AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User });

			// The "Terminal is" aggregator combines a long-valued DeviceType with a bool GPS
			// selection.
			SettingsElements.Add(new AggregatorOfSettingElements(
				"Terminal is", SettingsElement.Build(
						"Device Type",
						c => c.DeviceType,
						SettingsElement.ModelTypes.CameraSelectableLong,						
						new Action<SettingsElement>
							(s => s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User)
			), SettingsElement.Build(
						"GPS",
						c => c.GPS,
						SettingsElement.ModelTypes.CameraSelectableBool,						
						new Action<SettingsElement>
							(s => s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User)
			)));

			// Baud rate for the left terminal's GPS link.
			SettingsElements.Add(SettingsElement.Build(
						"Baud Rate",
						c => c.GPSBaudRate,
						SettingsElement.ModelTypes.CameraSelectableLong,						
						new Action<SettingsElement>
							(s => s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User)
			));

			SettingsElements.Add(SettingsElement.Build(
						"GPS Receiver",
						c => c.GPSReceiver,
						SettingsElement.ModelTypes.CameraSelectableLong,						
						new Action<SettingsElement>
							(s => 						
								{
									// Ends the Left Terminal section.
									s.IsSectionEnd = true;						
									s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User;
								}
								)
			));
			
			
			// Section 7 Right Terminal
			SettingsElements.Add(new SettingsElement(
				"Right Terminal")
				{ AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User });

			// Right Terminal rows, again all User level.
			SettingsElements.Add(SettingsElement.Build(
						"Serial Link",
						c => c.SerialLink,
						SettingsElement.ModelTypes.CameraSelectableLong,						
						new Action<SettingsElement>
							(s => s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User)
			));

			SettingsElements.Add(SettingsElement.Build(
						"DJI Pos. Mode",
						c => c.DJIPositioningMode,
						SettingsElement.ModelTypes.CameraSelectableLong,						
						new Action<SettingsElement>
							(s => 						
								{
									// Ends the Right Terminal section.
									s.IsSectionEnd = true;						
									s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User;
								}
								)
			));

			
			// Section 8 Storage
			SettingsElements.Add(new SettingsElement(
				"Storage")
				{ AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User });

			// A one-row section: the same row is both the section's content and its end.
			SettingsElements.Add(SettingsElement.Build(
						"Local Storage",
						c => c.LocalStorage,
						SettingsElement.ModelTypes.CameraSelectableLong,						
						new Action<SettingsElement>
							(s => 						
								{
									s.IsSectionEnd = true;						
									s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User;
								}
								)
			));
			
			// Section 9 Lens
			SettingsElements.Add(new SettingsElement(
				"Lens"));

			// The Lens header sets no access level, and these rows use the explicit control-type
			// overload whose action only sets IsSectionEnd. The header's level therefore comes
			// from whatever levels these rows carry by default; if none of the four matched levels
			// is present, it stays unchanged.
			SettingsElements.Add(SettingsElement.Build(
				"Focus Distance Target",
				c => c.FocusDriveDistanceTarget,
				SettingsElement.ModelTypes.CameraDouble,
				SettingsElement.ControlTypes.ReadOnly,
				s => s.IsSectionEnd = false));

			SettingsElements.Add(SettingsElement.Build(
				"Focus Distance Actual",
				c => c.FocusDriveDistanceCurrent,
				SettingsElement.ModelTypes.CameraDouble,
				SettingsElement.ControlTypes.ReadOnly,
				s => s.IsSectionEnd = false));

			// This is the only writable row in the Lens section; the other three focus rows are
			// read-only.
			SettingsElements.Add(SettingsElement.Build(
				"Focus Encoder Target",
				c => c.FocusDriveEncoderTarget,
				SettingsElement.ModelTypes.CameraUint,
				SettingsElement.ControlTypes.ReadWrite,
				s => s.IsSectionEnd = false));

			// Closes the Lens section.
			SettingsElements.Add(SettingsElement.Build(
				"Focus Encoder Actual",
				c => c.FocusDriveEncoderCurrentValue,
				SettingsElement.ModelTypes.CameraUint,
				SettingsElement.ControlTypes.ReadOnly,
				s => s.IsSectionEnd = true));
		
			// Section 10 Service
			SettingsElements.Add(new SettingsElement(
				"Service")
				{ AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User });

			// First Service row; its action sets only the access level, not IsSectionEnd.
			SettingsElements.Add(SettingsElement.Build(
						"Low Power Mode",
						c => c.LowPowerMode,
						SettingsElement.ModelTypes.CameraSelectableLong,						
						new Action<SettingsElement>
							(s => 						
								{																	
									s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User;
								}
								)
			));

			// A button on ActionRestore that uses the bool selectable model, and it closes the
			// Service section.
			SettingsElements.Add(SettingsElement.Build( 
						"Restore To Default",
						c => c.ActionRestore,
						SettingsElement.ModelTypes.CameraSelectableBool,
						SettingsElement.ControlTypes.ButtonAction,
						new Action<SettingsElement>
							(s => 						
								{
									s.IsSectionEnd = true;						
									s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User;
								}
								)
			));

			// Section 11 Ethernet
			SettingsElements.Add(new SettingsElement(
				"Ethernet")
				{ AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User });

			// Ethernet switches use the bool selectable model, while addresses use the CameraIp
			// model.
			SettingsElements.Add(SettingsElement.Build(
						"10G",
						c => c.Power10G,
						SettingsElement.ModelTypes.CameraSelectableBool,						
						new Action<SettingsElement>
							(s => s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User)
			));

			SettingsElements.Add(SettingsElement.Build(
						"Static Setup",
						c => c.StaticSetup,
						SettingsElement.ModelTypes.CameraSelectableBool,						
						new Action<SettingsElement>
							(s => s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User)
			));

			// The address, netmask, gateway and DHCP address rows share the CameraIp model type.
			SettingsElements.Add(SettingsElement.Build(
						"IP Address",
						c => c.IPAddress,
						SettingsElement.ModelTypes.CameraIp,						
						new Action<SettingsElement>
							(s => s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User)
			));

			SettingsElements.Add(SettingsElement.Build(
						"Netmask",
						c => c.Netmask,
						SettingsElement.ModelTypes.CameraIp,						
						new Action<SettingsElement>
							(s => s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User)
			));

			SettingsElements.Add(SettingsElement.Build(
						"Gateway",
						c => c.Gateway,
						SettingsElement.ModelTypes.CameraIp,						
						new Action<SettingsElement>
							(s => s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User)
			));

			SettingsElements.Add(SettingsElement.Build(
						"DHCP",
						c => c.DHCPEnabled,
						SettingsElement.ModelTypes.CameraSelectableBool,						
						new Action<SettingsElement>
							(s => s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User)
			));

			SettingsElements.Add(SettingsElement.Build(
						"DHCP Address",
						c => c.DHCPAddress,
						SettingsElement.ModelTypes.CameraIp,						
						new Action<SettingsElement>
							(s => s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User)
			));

			// Read-only view of StatusAction. The three buttons below bind the same property and
			// differ only in ButtonActionPropertyId.
			SettingsElements.Add(SettingsElement.Build( 
						"Setup Status",
						c => c.StatusAction,
						SettingsElement.ModelTypes.CameraSelectableLong,
						SettingsElement.ControlTypes.ReadOnly,
						new Action<SettingsElement>
							(s => s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User)
			));

			// ButtonActionPropertyId selects the named raw value this button is tied to, here
			// ActivateNowValue.
			SettingsElements.Add(SettingsElement.Build( 
						"Apply Now",
						c => c.StatusAction,
						SettingsElement.ModelTypes.CameraSelectableLong,
						SettingsElement.ControlTypes.ButtonAction,
						new Action<SettingsElement>
							(s => 
							{
								s.ButtonActionPropertyId = c => c.NamedRawValues.ActivateNowValue;
								s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User;
							})							
			));

			SettingsElements.Add(SettingsElement.Build( 
						"Apply On Restart",
						c => c.StatusAction,
						SettingsElement.ModelTypes.CameraSelectableLong,
						SettingsElement.ControlTypes.ButtonAction,
						new Action<SettingsElement>
							(s => 
							{
								// The same StatusAction property, tied instead to
								// ForOnRestartValue.
								s.ButtonActionPropertyId = c => c.NamedRawValues.ForOnRestartValue;
								s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User;
							})							
			));

			SettingsElements.Add(SettingsElement.Build( 
						"Revert Changes",
						c => c.StatusAction,
						SettingsElement.ModelTypes.CameraSelectableLong,
						SettingsElement.ControlTypes.ButtonAction,
						new Action<SettingsElement>
							(s => 
							{
								// The same StatusAction property, tied instead to RevertValue.
								s.ButtonActionPropertyId = c => c.NamedRawValues.RevertValue;
								s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User;
							})							
			));
			
			// Section 12 Bonjour
			SettingsElements.Add(SettingsElement.Build(
						"Bonjour Enabled",
						c => c.BonjourEnable,
						SettingsElement.ModelTypes.CameraSelectableBool,						
						new Action<SettingsElement>
							(s => s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User)
			));

			// No header element precedes this group. For UpdateAccessLevelOnSections these rows
			// therefore fall inside the Ethernet section that starts above and runs until the HDMI
			// header.
			SettingsElements.Add(SettingsElement.Build(
						"Bonjour At Power On",
						c => c.BonjourEnabledAtPowerOn,
						SettingsElement.ModelTypes.CameraSelectableBool,
						new Action<SettingsElement>
							(s => s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User)
			));

			// A read-only status row that closes the combined Ethernet range with IsSectionEnd.
			SettingsElements.Add(SettingsElement.Build(
						"Bonjour Is Running",
						c => c.BonjourIsRunning,
						SettingsElement.ModelTypes.CameraSelectableBool,
						SettingsElement.ControlTypes.ReadOnly,
						new Action<SettingsElement>
							(s => 
							{
								s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User;
								s.IsSectionEnd = true;
							})
			));

			// Section 13 HDMI
			SettingsElements.Add(new SettingsElement("HDMI")
				{ AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User });

			// HDMI rows are all User level, so the HDMI header folds to User.
			SettingsElements.Add(SettingsElement.Build(
						"HDMI Live View",
						c => c.HDMILiveView,
						SettingsElement.ModelTypes.CameraSelectableBool,
						new Action<SettingsElement>
							(s => s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User)
			));
		
			SettingsElements.Add(SettingsElement.Build(
						"HDMI Overlay",
						c => c.HDMIOverlay,
						SettingsElement.ModelTypes.CameraSelectableBool,
						new Action<SettingsElement>
							(s => s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User)
			));

			SettingsElements.Add(SettingsElement.Build(
						"HDMI Layout",
						c => c.OverlayLayout,
						SettingsElement.ModelTypes.CameraSelectableLong,
						new Action<SettingsElement>
							(s => s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User)
			));
		
			SettingsElements.Add(SettingsElement.Build(
						"HDMI Mode",
						c => c.HDMIMode,
						SettingsElement.ModelTypes.CameraSelectableLong,						
						new Action<SettingsElement>
							(s => s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User)
			));

			// Transparency is edited as an unsigned integer, not picked from a list.
			SettingsElements.Add(SettingsElement.Build(
						"Transparency",
						c => c.Transparency,						
						SettingsElement.ModelTypes.CameraUint,
						new Action<SettingsElement>
							(s => s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User)
			));

		
			SettingsElements.Add(SettingsElement.Build(
						"Preview Timeout",
						c => c.HDMIPreviewTime,						
						SettingsElement.ModelTypes.CameraSelectableLong,
						new Action<SettingsElement>
							(s => s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User)
			));

			SettingsElements.Add(SettingsElement.Build(
						"Preview Orientation",
						c => c.HDMIPreviewOrientation,						
						SettingsElement.ModelTypes.CameraSelectableLong,
						new Action<SettingsElement>
							(s => s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User)
			));

			// Bound to HDMIPreview; it shares its label with the Capture Setup row bound to
			// PreviewSize.
			SettingsElements.Add(SettingsElement.Build(
						"Preview Size",
						c => c.HDMIPreview,						
						SettingsElement.ModelTypes.CameraSelectableLong,
						new Action<SettingsElement>
							(s => s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User)
			));

			SettingsElements.Add(SettingsElement.Build(
						"Focus Peaking",
						c => c.FocusPeaking,						
						SettingsElement.ModelTypes.CameraSelectableBool,
						new Action<SettingsElement>
							(s => s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User)
			));

			// Closes the HDMI section.
			SettingsElements.Add(SettingsElement.Build(
						"Focus Peaking Threshold",
						c => c.FocusPeakingThreshold,						
						SettingsElement.ModelTypes.CameraUint,
						new Action<SettingsElement>
							(s =>
								{
									s.IsSectionEnd = true;
									s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User;
								}
							)
			));

			// Section 14 Camera Info
			SettingsElements.Add(new SettingsElement("About Camera"));

			// The About Camera header sets no access level, so it takes one from its rows;
			// Manufacturer being User gives the header User level.
			SettingsElements.Add(SettingsElement.Build(
					"Manufacturer",
					c => c.Manufacturer,
					SettingsElement.ModelTypes.CameraString,
					SettingsElement.ControlTypes.ReadOnly,
					new Action<SettingsElement>
						(s => s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User)
				));	

			// Model and Serial get an empty configuration action, so they keep SettingsElement's
			// default access level.
			SettingsElements.Add(SettingsElement.Build(
					"Model",
					c => c.Model,
					SettingsElement.ModelTypes.CameraString,
					SettingsElement.ControlTypes.ReadOnly,
					new Action<SettingsElement>(_ => { })
				));
			
			SettingsElements.Add(SettingsElement.Build(
					"Serial",
					c => c.Serial,
					SettingsElement.ModelTypes.CameraString,
					SettingsElement.ControlTypes.ReadOnly,
					new Action<SettingsElement>(_ => { })
				));
			
			SettingsElements.Add(SettingsElement.Build(
					"Profile",
					c => c.Profile,
					SettingsElement.ModelTypes.CameraString,
					SettingsElement.ControlTypes.ReadOnly,
					new Action<SettingsElement>
						(s => s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User)
				));	
			
			SettingsElements.Add(SettingsElement.Build(
					"Firmware",
					c => c.Firmware,
					SettingsElement.ModelTypes.CameraString,
					SettingsElement.ControlTypes.ReadOnly,
					new Action<SettingsElement>
						(s => s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User)
				));

			SettingsElements.Add(SettingsElement.Build(
					"Model ID",
					c => c.ModelId,
					SettingsElement.ModelTypes.CameraUint,
					SettingsElement.ControlTypes.ReadOnly,
					new Action<SettingsElement>
						(s => s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User)
				));

			// Capture Count's action only ends the section, leaving its access level at the
			// default.
			SettingsElements.Add(SettingsElement.Build(
					"Capture Count",
					c => c.CaptureCount,
					SettingsElement.ModelTypes.CameraUint,
					SettingsElement.ControlTypes.ReadOnly,
					new Action<SettingsElement>
						(s => s.IsSectionEnd = true)
				));

			// Section 15 Lens Info
			SettingsElements.Add(new SettingsElement("About Lens"));

			// The labels Model, Serial and Firmware repeat from About Camera. Any lookup by title,
			// as OnAccessLevelChanged does for Settings2Item, matches both.
			SettingsElements.Add(SettingsElement.Build(
					"Model",
					c => c.LensModel,
					SettingsElement.ModelTypes.CameraString,
					SettingsElement.ControlTypes.ReadOnly,
					new Action<SettingsElement>
						(s => s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User)
				));	

			SettingsElements.Add(SettingsElement.Build(
					"Serial",
					c => c.LensSerial,
					SettingsElement.ModelTypes.CameraString,
					SettingsElement.ControlTypes.ReadOnly,
					new Action<SettingsElement>
						(s => s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User)
				));	
			SettingsElements.Add(SettingsElement.Build(
					"Shutter Serial",
					c => c.ShutterSerialNo,
					SettingsElement.ModelTypes.CameraString,
					SettingsElement.ControlTypes.ReadOnly,
					new Action<SettingsElement>
						(s => s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User)
				));	
			SettingsElements.Add(SettingsElement.Build(
					"Firmware",
					c => c.LensFirmware,
					SettingsElement.ModelTypes.CameraString,
					SettingsElement.ControlTypes.ReadOnly,
					new Action<SettingsElement>
						(s => s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User)
				));	

			// Lens and shutter usage counters, all read-only unsigned integers.
			SettingsElements.Add(SettingsElement.Build(
					"Leaf Shutter Count",
					c => c.LeafShutterCount,
					SettingsElement.ModelTypes.CameraUint,
					SettingsElement.ControlTypes.ReadOnly,
					new Action<SettingsElement>
						(s => s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User)
				)); 
						
			SettingsElements.Add(SettingsElement.Build( 
					"Aperture Count",
					c => c.ApertureCount,
					SettingsElement.ModelTypes.CameraUint,
					SettingsElement.ControlTypes.ReadOnly,
					new Action<SettingsElement>
						(s => s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User)
				));

			// Focal length is read-only and closes the About Lens section, the last one in the
			// list.
			SettingsElements.Add(SettingsElement.Build( 
					"Focal Length",
					c => c.FocalLength, 
					SettingsElement.ModelTypes.CameraDouble,
					SettingsElement.ControlTypes.ReadOnly,
					new Action<SettingsElement>
						(s => 
							{
								s.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User;						
								s.IsSectionEnd = true;
							}
						)
				));

			// Items not tied to any camera
			var showAdvancedButton = new SettingsMainCheckboxViewModel(
				new BoolDataObject("Show Advanced", uiConfigurationEventGroup.ShowAdvancedCameraSettings), false);
			// The handler ignores the checkbox's bool argument and re-reads the bound data event.
			showAdvancedButton.CheckboxChanged += OnShowAdvancedSettings;
			// ButtonItems holds the controls that are not tied to a camera; SettingsViewBase
			// provides the collection.
			ButtonItems.Add(showAdvancedButton);

			// Keys are the stored MaxAllowedFPS values and the strings are their display labels;
			// for example, choosing "0.5" stores 0.5.
			var maxFpsMap = new Dictionary<double, string>
			{
				{0.5d,   "0.5"},
				{1d,   "1"},
				{2d,   "2"},
				{3d,   "3"}
			};
			// Whether a power checkbox is added is decided once, from IsEnabled at construction
			// time. If the flag becomes true later, no checkbox is added.
			if (_cameraSystemEvents.CameraPowerEvent.Data.IsEnabled)
			{
				ButtonItems.Add(
					new SettingsMainCheckboxViewModel(
						new AvailableBoolDataObject("Camera Power", _cameraSystemEvents.CameraPowerEvent), true));
			}
			if (_cameraSystemEvents.AccessoriesPowerEvent.Data.IsEnabled)
			{
				ButtonItems.Add(
					new SettingsMainCheckboxViewModel(
						new AvailableBoolDataObject("Accessories Power", _cameraSystemEvents.AccessoriesPowerEvent), true));
			}
			// Drop-down bound to MaxAllowedFPS that offers only the four entries in the map.
			SettingsMainDropDownViewModel dropDownViewModel = new SettingsMainDropDownViewModel(
				new EnumListDataObject<double>("Max FPS", _cameraSystemSettings.MaxAllowedFPS, maxFpsMap));
			ButtonItems.Add(dropDownViewModel);

			// Numeric input in seconds, limited by the data object to between 1 and 15.
			var triggerInterval = new SettingsMainNumericViewModel<double>(
				new DoubleDataObject(
					"Trigger Interval",
					_cameraSystemSettings.TimeTriggeringInterval) { MinValue = 1, MaxValue = 15 }) { Unit = "s" };
			ButtonItems.Add(triggerInterval);

			// Keys are stored CameraColumnWidth factors and values are the labels shown; for
			// example, picking "5" stores 1.5 and picking "10" stores 2.
			var columnWidthList = new Dictionary<double, string>
			{
				{1d,   "1"},
				{1.1,   "2"},
				{1.2,   "3"},
				{1.3,   "4"},
				{1.5,   "5"},
				{1.6,   "6"},
				{1.7,   "7"},
				{1.8,   "8"},
				{1.9,   "9"},
				{2,   "10"}
			};
			// Drop-down bound to CameraColumnWidth that offers only the ten entries above.
			var columnWidth = new SettingsMainDropDownViewModel(
				new EnumListDataObject<double>("Column Width", uiConfigurationEventGroup.CameraColumnWidth, columnWidthList));
			
			ButtonItems.Add(columnWidth);


			// Both fields are kept so the handlers and every camera view model observe the same
			// data events.
			_showAdvancedSettingsDataEvent = uiConfigurationEventGroup.ShowAdvancedCameraSettings;
			_accessLevelSettingsDataEvent = uiConfigurationEventGroup.AccessLevelSetting;
			bool showAdvanced = _showAdvancedSettingsDataEvent.Data;
			// Company or Service reveals protected rows; for example, Advanced or User leaves
			// showProtected false.
			bool showProtected = _accessLevelSettingsDataEvent.Data == UiConfigurationEventGroup.SettingAccessLevels.Company ||
			                     _accessLevelSettingsDataEvent.Data == UiConfigurationEventGroup.SettingAccessLevels.Service;
			// Only Service reveals service rows, so Company alone gives showProtected true but
			// showService false.
			bool showService = _accessLevelSettingsDataEvent.Data == UiConfigurationEventGroup.SettingAccessLevels.Service;

			// Runs on the application dispatcher via Invoke, so the caller waits until the UI work
			// is done. A camera whose CameraId already has a view model (a saved one) is re-bound
			// to it, and an unknown camera gets a new view model appended. Any exception is logged
			// as a warning and swallowed.
			OnCameraOpened = camera =>
			{
				try
				{
					Application.Current.Dispatcher.Invoke(() =>
					{
						CoreCamera.ICamera cam = camera.Camera;
						// Cameras are matched to view models only by CameraId.
						var camVm = CameraViewModels.FirstOrDefault(s => s.CameraId == cam.CameraId);
						if (camVm != null)
						{
							camVm.Camera = camera;
						}
						else
						{
							// A camera that is not in the persisted list gets a new view model
							// here, built with the same shared rows and events as in
							// LoadSavedCameras.
							camVm = new SettingsCameraViewModel(
								cam.CameraId,
								SettingsElements,
								_captureEngineEvents.GetCameraSettingsEventGroup(cam.CameraId),
								_captureEngineEvents.GetCameraFileNameBuilderService(cam.CameraId),
								_cameraSystemSettings,
								_cameraSystemConfigurationManager,
								_flightControlEventGroup,
								ApplyToAllCameras,
								_showAdvancedSettingsDataEvent,
								_accessLevelSettingsDataEvent,
								_uiConfigurationEvents.CurrentSkinName,
								storage,
								accessLevelStorage,
								settingsGroupName);
							camVm.Camera = camera;

							CameraViewModels.Add(camVm);

							// Deleting this view model raises IsRemovedEvent, which OnDeleteCamera
							// handles.
							camVm.IsRemovedEvent += OnDeleteCamera;
							camVm.AccessLevelChanged += OnAccessLevelChanged;
						}

						// A new dispatcher is created on every open and replaces the field. Each
						// one forwards to HandleDataEvent with client id 0, so orientation changes
						// from this camera trigger ValidateOrientations.
						_dataEventDispatcher = new DataEventDispatcher(this,
							Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
						camVm.CameraSettingsEventGroup.InstalledOrientation.Subscribe(_dataEventDispatcher, 0);
						// This runs on every open, including when an existing view model was
						// re-bound above.
						_configuredCameras.Add(_captureEngineEvents.GetCameraSettingsEventGroup(cam.CameraId));
						// Minute-precision local time, in year-month-day order with a 24-hour
						// clock, written to the camera's SetTime value.
						var cameraTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
						camera.SetTime.SetValue(cameraTime);
						
						// The handler receives the camera and its FocusEncoderValue event and is
						// registered for open notifications like this class.
						var syncFocusHandler = new SyncFocusEncoderEventHandler(camera, camVm.CameraSettingsEventGroup.FocusEncoderValue);
						_captureEngineEvents.SubscribeForCameraOpened(syncFocusHandler);

					});
				}
				catch (Exception ex)
				{
					Logger.LogWarning("SettingsAllCamerasViewModel: exception during camera open - " + ex.Message);
				}
			};
			// Called with wasRemoved false when a camera disconnects but stays configured; then
			// nothing changes.
			OnCameraClosed = (camera, wasRemoved) =>
			{
				if (!wasRemoved)
				{
					// camera still configured, but not connected
					return;
				}

				// The camera reference is taken before switching to the dispatcher so the lambda
				// only touches UI-owned state.
				CoreCamera.ICamera cam = camera.Camera;
				// make sure to have it on UI thread
				Application.Current.Dispatcher.Invoke(() =>
				{

					var camVm = CameraViewModels.FirstOrDefault(s => s.CameraId == cam.CameraId);
					if (camVm != null)
					{
						// The view model stays in CameraViewModels. Only its camera link,
						// connected flag and hardware serial are cleared, so the column remains
						// but shows as disconnected.
						camVm.Camera = null;
						camVm.CameraSettingsEventGroup.CameraConfiguration.IsConnectedToHwCamera = false;
						camVm.CameraSettingsEventGroup.CameraConfiguration.HwCameraSerial = "";
					}
				});
			};

			// Saved view models are created before the open subscription below, so a later open of
			// a saved camera finds its view model by CameraId and reuses it.
			LoadSavedCameras(_cameraSystemSettings.PersistentCameras.Data);
			_captureEngineEvents.SubscribeForCameraOpened(this);

			// For AccessLevel settings
			var accessLevelDispatcher = new DataEventDispatcher(this,
				Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
			// Access-level changes are delivered with client id 1, which refreshes the protected
			// and service flags.
			_uiConfigurationEvents.AccessLevelSetting.Subscribe(accessLevelDispatcher, 1);

			// Headers are visited before the rows that follow them, so a header sees an
			// aggregator's level as it was before this loop lifts it.
			foreach (var item in SettingsElements)
			{
				if (item.IsSection)
				{
					// Derives the header's access level from its rows; see
					// UpdateAccessLevelOnSections for the precedence rule.
					UpdateAccessLevelOnSections(item);
				}

				if (item is AggregatorOfSettingElements aggregator)
				{
					// The three checks run in sequence and later ones overwrite earlier ones, so
					// Service beats Company, which beats Advanced. For example, sub-elements at
					// User and Company give the aggregator Company. If none of the three is
					// present, the aggregator keeps its own level.
					if (aggregator.SubElements.Any(i => i.AccessLevelSetting == UiConfigurationEventGroup.SettingAccessLevels.Advanced))
					{
						item.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.Advanced;
					}

					if (aggregator.SubElements.Any(i => i.AccessLevelSetting == UiConfigurationEventGroup.SettingAccessLevels.Company))
					{
						item.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.Company;
					}

					if (aggregator.SubElements.Any(i => i.AccessLevelSetting == UiConfigurationEventGroup.SettingAccessLevels.Service))
					{
						item.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.Service;
					}
				}

				// Only top-level items get the initial visibility flags here; the On...Settings
				// handlers also update aggregator sub-elements.
				item.ShowAdvancedSettings = showAdvanced;
				item.ShowProtectedSettings = showProtected;
				item.ShowServiceSettings = showService;
			}
		}

		/// <summary>
		/// Called by Caliburn.Micro when the view binds. The hard cast throws if the view is not a
		/// SettingsAllCamerasView.
		/// </summary>
		protected override void OnViewAttached(object view, object context)
		{
			base.OnViewAttached(view, context);
			_view = (SettingsAllCamerasView)view;
			// The grid scroller leads; the title scroller follows it vertically and the
			// camera-name scroller follows it horizontally.
			_cameraScroller = _view.CamerasGridScroller;
			_settingsTitleScroller = _view.SettingTitleScroller;
			_cameraNameScroller = _view.CameraTitlesScroller;
		}

		#endregion // Construction and Initialization

		#region DataEventHandlers

		/// <summary>
		/// The client ids match the Subscribe calls: 0 comes from each camera's
		/// InstalledOrientation, and 1 comes from the shared AccessLevelSetting. Any other id is
		/// ignored.
		/// </summary>
		public void HandleDataEvent(int clientId, DataEventBase dataEvent)
		{
			switch (clientId)
			{
				case 0:
					ValidateOrientations();
					break;

				case 1:
					OnShowProtectedSettings();
					// The protected flag is refreshed before the service flag; each one reads the
					// access level again.
					OnShowServiceSettings();
					break;
			}
		}

		#endregion // DataEventHandlers

		#region public methods

		/// <summary>
		/// The camera is added only when the popup's OK action runs, using whatever IP text the
		/// dialog holds at that moment.
		/// </summary>
		public void OnAddCamera()
		{
			var ipVm = new AddIpCameraDialogViewModel();
			PopupMessage.ShowOkWithContent(
				"IP Address",
				ipVm,
				() =>
				{
					_captureEngineEvents.TryAddIpCamera(ipVm.IpValue);
				});
		}

		/// <summary>
		/// Opening runs on a background task and its result is discarded. The second argument 0 is
		/// passed through unchanged, as in LoadSavedCameras.
		/// </summary>
		public void OnTryConnectCamera(object sender, EventArgs a)
		{
			if (sender is SettingsCameraViewModel cameraModel)
			{
				Task.Factory.StartNew(() =>
				{
					return _captureEngineEvents.OpenCameraIp(
						IPAddressHelper.ConvertFromString(cameraModel.EventGroup.Ip.Data),
						0);
				});
			}
			else
			{
				Logger.LogWarning("OnTryConnectCamera invoked from an unexpected source");
			}
		}

		/// <summary>
		/// The view model is unsubscribed before it is removed, then the engine and registry
		/// entries are dropped by CameraId and by event group. The isRemoved argument is not read.
		/// </summary>
		public void OnDeleteCamera(object sender, bool isRemoved)
		{
			if (sender is SettingsCameraViewModel camera)
			{
				camera.Unsubscribe();
				CameraViewModels.Remove(camera);
				_captureEngineEvents.DeleteCamera(camera.CameraId);
				_configuredCameras.Remove(camera.EventGroup);
			}
			else
			{
				Logger.LogWarning("OnDeleteCamera invoked from an unexpected source");
			}
		}

		/// <summary>
		/// Applies a new access level for the setting named by name to every camera's row models,
		/// then to the shared rows. Calls from any sender other than a SettingsCameraViewModel are
		/// ignored without logging.
		/// </summary>
		public void OnAccessLevelChanged(object sender, UiConfigurationEventGroup.SettingAccessLevels level, string name)
		{
			if (sender is SettingsCameraViewModel)
			{
				foreach (var camera in CameraViewModels)
				{
					foreach (var item in camera.SettingList)
					{
						switch (item)
						{
							// Settings2Item rows are matched by Title, so a title used by two rows
							// changes both.
							case Settings2Item settings2Item:
								if(settings2Item.Title == name)
								{
									settings2Item.AccessLevelSetting = level;
								}
								break;
							case CameraSettingBase cameraSettingBase:
								switch (cameraSettingBase)
								{
									// An aggregator matches when any sub-model has this
									// PropertyId. All of its sub-models then get the level through
									// OnChangeSettingLevel, and the aggregator gets it too.
									case CameraSettingAggregatorViewModel cameraSettingAggregatorViewModel:
										if(cameraSettingAggregatorViewModel.SubModels.Any(i => i.PropertyId == name))
										{
											foreach (var subModel in cameraSettingAggregatorViewModel.SubModels)
											{
												if (subModel.AccessLevelSetting != level)
												{
													subModel.OnChangeSettingLevel((int)level);
												}
											}
											if(cameraSettingBase.AccessLevelSetting != level)
											{
												cameraSettingBase.AccessLevelSetting = level;
											}
										}										
										break;
								}

								// This runs for every CameraSettingBase after the inner switch,
								// aggregators included, and only assigns when the level differs.
								if(cameraSettingBase.PropertyId == name && cameraSettingBase.AccessLevelSetting != level)
								{
									cameraSettingBase.AccessLevelSetting = level;
								}
								break;
							// File-name rows are matched by Title, like Settings2Item.
							case FileNameBuildingViewModel fileNameBuildingViewModel:
								if (fileNameBuildingViewModel.Title == name)
								{
									fileNameBuildingViewModel.AccessLevelSetting = level;
								}
								break;
							// Section headers are recomputed per camera by the camera view model
							// itself.
							case SectionViewModel section:
								camera.UpdateAccessLevelOnSection(section);
								break;
						}
					}
				}

				// In the shared list only aggregators take the new level directly. Plain elements
				// with a matching PropertyId are left as they are, and headers are recomputed from
				// their rows.
				foreach (var item in SettingsElements)
				{
					if (item.PropertyId == name && item.AccessLevelSetting != level)
					{
						if (item is AggregatorOfSettingElements aggregator)
						{
							aggregator.AccessLevelSetting = level;
						}
					}

					if (item.IsSection)
					{
						UpdateAccessLevelOnSections(item);
					}
				}				
			}
			
		}
		#endregion // public methods

		#region private methods

		/// <summary>
		/// Builds a view model for each persisted camera id in list order and registers it in the
		/// same three places as OnCameraOpened, plus the try-connect handler.
		/// </summary>
		private void LoadSavedCameras(List<string> savedCameras)
		{
			savedCameras.ForEach(camId =>
			{
				var eventGroup = _captureEngineEvents.GetCameraSettingsEventGroup(camId);

				// Any multi-head saved camera sets the flag to true; nothing here sets it back to
				// false.
				if (eventGroup.IsMultiHeadCamera.Data)
				{
					_cameraSystemSettings.MultiHeadCameraConnected.Data = true;
				}

				var camVm = new SettingsCameraViewModel(
					camId,
					SettingsElements,
					eventGroup,
					_captureEngineEvents.GetCameraFileNameBuilderService(camId),
					_cameraSystemSettings,
					_cameraSystemConfigurationManager,
					_flightControlEventGroup,
					ApplyToAllCameras,
					_showAdvancedSettingsDataEvent,
					_accessLevelSettingsDataEvent,
					_uiConfigurationEvents.CurrentSkinName,
					_storage,
					_accessLevelStorage,
					_settingsGroupName);

				CameraViewModels.Add(camVm);
				_configuredCameras.Add(eventGroup);

				camVm.IsRemovedEvent += OnDeleteCamera;
				// Only saved cameras subscribe to TryConnectEvent, which retries an IP open
				// through OnTryConnectCamera.
				camVm.TryConnectEvent += OnTryConnectCamera;
				camVm.AccessLevelChanged += OnAccessLevelChanged;

				// Each Ethernet camera is opened on its own background task without waiting. The
				// resulting open notification is handled by OnCameraOpened, which re-binds the
				// view model created just above.
				Task.Factory.StartNew(() =>
				{
					if (eventGroup.ConnectionType.Data == LinkType.Ethernet)
					{
						_captureEngineEvents.OpenCameraIp(
							IPAddressHelper.ConvertFromString(eventGroup.Ip.Data),
							0);
					}					
				});
			});
		}

		/// <summary>
		/// Copies the sender's BaseCaptureFolder to every other camera; for example, with cameras
		/// A, B and C and sender A, B and C take A's folder. Any other event logs a warning and
		/// stops at the first non-sender camera. With only the sender in the list, nothing happens.
		/// </summary>
		public void ApplyToAllCameras(SettingsCameraViewModel sender, DataEventBase dataEvent)
		{
			foreach (SettingsCameraViewModel cameraVM in CameraViewModels)
			{
				if (cameraVM != sender)
				{
					if (dataEvent == sender.EventGroup.BaseCaptureFolder)
					{
						cameraVM.EventGroup.BaseCaptureFolder.Data = sender.EventGroup.BaseCaptureFolder.Data;
					}
					else
					{
						Logger.LogWarning("Camera property does not support ApplyToAll");
						return;
					}
				}
			}
		}

		/// <summary>
		/// Compares every ordered pair, so it costs n² checks. When two cameras share an
		/// orientation, the one visited as otherCam is cleared. For example, with A and B both on
		/// the same position, visiting A clears B, and A keeps its value because earlier cameras in
		/// the list win.
		/// </summary>
		private void ValidateOrientations()
		{
			foreach (var camera in CameraViewModels)
			{
				foreach (var otherCam in CameraViewModels)
				{
					if ((camera != otherCam) &&
						camera.CameraSettingsEventGroup.InstalledOrientation.Data ==
						otherCam.CameraSettingsEventGroup.InstalledOrientation.Data)
					{
						// the other cam now has a non-unique orientation, clear it
						if(otherCam.CameraSettingsEventGroup.InstalledOrientation.Data != "")
						{
							otherCam.CameraSettingsEventGroup.InstalledOrientation.Data = "";
						}
					}
				}
			}
		}

		/// <summary>
		/// Creates a busy overlay, then queues its close at ApplicationIdle priority so it
		/// disappears only after pending higher-priority dispatcher work. Any overlay left over
		/// from an earlier activation is closed first.
		/// </summary>
		protected override Task OnActivateAsync(CancellationToken cancellationToken)
		{
			if (_busyCursor != null)
			{
				_busyCursor.Close();
				_busyCursor = null;
			}

			_busyCursor = new UiBusyNoCursorViewModel();

			Application.Current.Dispatcher.Invoke(
				DispatcherPriority.ApplicationIdle,
				new Action(() =>
				{
					if (_busyCursor != null)
					{
						_busyCursor.Close();
						_busyCursor = null;
					}
				}));

			foreach (var camera in CameraViewModels)
			{
				// Each camera refreshes its position choices on every activation.
				camera.UpdatePositionOptions();
			}

			return base.OnActivateAsync(cancellationToken);
		}

		/// <summary>
		/// Keeps three scroll viewers aligned: the camera grid scrolls on both axes, the setting
		/// titles on the vertical axis and the camera names on the horizontal axis. Only events
		/// raised by the scroller itself are acted on.
		/// </summary>
		public void OnScrollChange(object sender, ScrollChangedEventArgs e)
		{
			if (sender != e.Source)
			{
				// This event always appear to propagate depth first!
				// Since this is a "tunnel" event, this sender is at higher level than the source that started it
				// This means that the source will cause the sender to update its offsets
				// This code should only respond to change initiated by user, and not recursively when its own
				// actions are creating the events.
				// Fortunately, it appears that events from the autoscroll are stopped at the source, since the source
				// is not at a lower level.  Setting "Handled" to true at any level will stop them.
				e.Handled = true;
				return;
			}

			// A change in the grid is copied to the follower on the axis that moved; a change in a
			// follower is copied back to the grid.
			if (sender == _cameraScroller)
			{
				if (e.VerticalChange != 0)
				{
					_settingsTitleScroller.ScrollToVerticalOffset(e.VerticalOffset);
				}

				if (e.HorizontalChange != 0)
				{
					_cameraNameScroller.ScrollToHorizontalOffset(e.HorizontalOffset);
				}
			}
			else if (sender == _settingsTitleScroller)
			{
				_cameraScroller.ScrollToVerticalOffset(e.VerticalOffset);
			}
			else if (sender == _cameraNameScroller)
			{
				_cameraScroller.ScrollToHorizontalOffset(e.HorizontalOffset);
			}

			// A reconciliation pass where the smaller offset wins on each axis. For example, grid
			// 120 and titles 100 moves the grid back to 100, and grid 80 and titles 100 moves the
			// titles to 80.
			if (_cameraScroller.VerticalOffset < _settingsTitleScroller.VerticalOffset)
			{
				_settingsTitleScroller.ScrollToVerticalOffset(_cameraScroller.VerticalOffset);
			}
			else if (_cameraScroller.VerticalOffset > _settingsTitleScroller.VerticalOffset)
			{
				_cameraScroller.ScrollToVerticalOffset(_settingsTitleScroller.VerticalOffset);
			}

			// Horizontal offsets are updated by user action indirectly though here
			if (_cameraScroller.HorizontalOffset < _cameraNameScroller.HorizontalOffset)
			{
				_cameraNameScroller.ScrollToHorizontalOffset(_cameraScroller.HorizontalOffset);
			}
			else if (_cameraScroller.HorizontalOffset > _cameraNameScroller.HorizontalOffset)
			{
				_cameraScroller.ScrollToHorizontalOffset(_cameraNameScroller.HorizontalOffset);
			}
		}

		/// <summary>
		/// Snaps left by one column using the CameraSettingWidth resource. For example, with width
		/// 200 and offset 450, index 2 becomes 1 and the offset becomes 200; offset 150 gives index
		/// -1, clamped to 0. Only the name scroller moves, and OnScrollChange then brings the grid
		/// along.
		/// </summary>
		public void OnScrollLeft()
		{
			try
			{
				object width = Application.Current.FindResource("CameraSettingWidth");
				if (width is double)
				{
					double widthDouble = (double)width;
					int dataIndex = (int)(_cameraNameScroller.HorizontalOffset / widthDouble);
					dataIndex -= 1;
					double newOffset = dataIndex * widthDouble;
					if (newOffset < 0)
					{
						newOffset = 0;
					}

					_cameraNameScroller.ScrollToHorizontalOffset(newOffset);
				}
			}
			catch (Exception ex)
			{
				// FindResource throws when the key is missing; that is logged here. A resource
				// that is not a double is skipped without logging.
				Logger.LogWarning(ex, "Cannot find resource CameraSettingWidth");
			}
		}

		/// <summary>
		/// Snaps right by one column; for example, width 200 and offset 450 gives index 3 and
		/// offset 600. Moving past the end is left to the ScrollViewer's own clamping.
		/// </summary>
		public void OnScrollRight()
		{
			try
			{
				object width = Application.Current.FindResource("CameraSettingWidth");
				if (width is double)
				{
					double widthDouble = (double)width;
					int dataIndex = (int)(_cameraNameScroller.HorizontalOffset / widthDouble);
					dataIndex += 1;
					// Ignore overflow, ScrollViewer will limit attempts to scroll beyond the end
					double newOffset = dataIndex * widthDouble;

					_cameraNameScroller.ScrollToHorizontalOffset(newOffset);
				}
			}
			catch (Exception ex)
			{
				Logger.LogWarning(ex, "Cannot find resource CameraSettingWidth");
			}
		}

		/// <summary>
		/// Moves each selected camera one place left, visiting selected indices in ascending order.
		/// For example, in [a,b,c,d] with c and d selected, c swaps with b, then d swaps with b,
		/// giving [a,c,d,b]. A selected block already at index 0 does not move.
		/// </summary>
		public void OnLeftClick()
		{
			Logger.LogInformation("Left");
			List<int> pivots = new List<int>();
			
			int i = 0;
			foreach (var camera in CameraViewModels)
			{
				if (camera.IsSelected)
				{
					pivots.Add(i);
				}
				i++;
			}

			foreach (var pivot in pivots)
			{
				// The neighbour check keeps adjacent selected cameras in order instead of swapping
				// them with each other.
				if (pivot > 0 && !CameraViewModels[pivot - 1].IsSelected)
				{
					CameraViewModels.Move(pivot, pivot - 1);
				}
			}

		}

		/// <summary>
		/// Mirror of OnLeftClick. Indices are visited from highest to lowest so a selected block
		/// shifts right as a unit; a block touching the last index stays put.
		/// </summary>
		public void OnRightClick()
		{
			Logger.LogInformation("Right");
			List<int> pivots = new List<int>();
			int i = 0;
			foreach (var camera in CameraViewModels)
			{
				if (camera.IsSelected)
				{
					pivots.Add(i);
				}
				i++;
			}

			for (int index = pivots.Count - 1; index >= 0; index--)
			{
				var pivot = pivots[index];

				if (pivot < CameraViewModels.Count - 1 && !CameraViewModels[pivot + 1].IsSelected)
				{
					CameraViewModels.Move(pivot, pivot + 1);
				}
			}
		}			
						
		/// <summary>
		/// Reads the flag from the data event rather than from the value argument, then pushes it
		/// to every item and every aggregator sub-element.
		/// </summary>
		private void OnShowAdvancedSettings(object sender, bool value)
		{
			Logger.LogInformation($"Show advanced settings={value}");
			bool showAdvanced = _showAdvancedSettingsDataEvent.Data;
			foreach (var item in SettingsElements)
			{
				// handle sub-models
				if (item is AggregatorOfSettingElements aggregator)
				{
					foreach (var subElement in aggregator.SubElements)
					{
						subElement.ShowAdvancedSettings = showAdvanced;
					}
				}

				item.ShowAdvancedSettings = showAdvanced;
			}
		}

		/// <summary>
		/// Recomputes the protected flag from the current access level and pushes it to every item
		/// and aggregator sub-element.
		/// </summary>
		private void OnShowProtectedSettings()
		{
			bool showProtected = _accessLevelSettingsDataEvent.Data == UiConfigurationEventGroup.SettingAccessLevels.Company ||
			                     _accessLevelSettingsDataEvent.Data == UiConfigurationEventGroup.SettingAccessLevels.Service;
			Logger.LogInformation($"Show Protected settings={showProtected}");

			foreach (var item in SettingsElements)
			{
				// handle sub-models
				if (item is AggregatorOfSettingElements aggregator)
				{
					foreach (var subElement in aggregator.SubElements)
					{
						subElement.ShowProtectedSettings = showProtected;
					}
				}

				item.ShowProtectedSettings = showProtected;
			}
		}

		/// <summary>
		/// Recomputes the service flag (Service only) and pushes it the same way as the protected
		/// flag.
		/// </summary>
		private void OnShowServiceSettings()
		{
			bool showService = _accessLevelSettingsDataEvent.Data == UiConfigurationEventGroup.SettingAccessLevels.Service;
			Logger.LogInformation($"Show Service settings={showService}");

			foreach (var item in SettingsElements)
			{
				// handle sub-models
				if (item is AggregatorOfSettingElements aggregator)
				{
					foreach(var subElement in aggregator.SubElements)
					{
						subElement.ShowServiceSettings = showService;
					}
				}

				item.ShowServiceSettings = showService;
			}
		}

		/// <summary>
		/// Gives a header an access level from the elements between it and the next header, or the
		/// end of the list for the last header. The first match in the order User, Company,
		/// Service, Advanced wins, so the most open level present decides. For example, rows at
		/// Company and User give User. If no row has one of these four levels, the header is
		/// unchanged.
		/// </summary>
		private void UpdateAccessLevelOnSections(SettingsElement item)
		{
			var index = SettingsElements.IndexOf(item) + 1;

			// When the header is the last element, index equals Count and the range is empty,
			// which leaves the header unchanged.
			var list = SettingsElements.ToList().GetRange(index, SettingsElements.Count - index);
			var nextSection = list.FirstOrDefault(i => i.IsSection);
			var nextSectionIndex = SettingsElements.IndexOf(nextSection);
			// Without a following header, nextSectionIndex would be -1 from IndexOf, so the end of
			// the list is used instead.
			if (nextSection == null)
			{
				nextSectionIndex = SettingsElements.Count;
			}
			var valuesBetweenSections = SettingsElements.Skip(index).Take(nextSectionIndex - index).ToList();

			// Check for AccessLevel setting
			// User - Show to all
			// Company - Show to company
			// Service - Show to service
			// Advanced - Visibility of settings to be determined later
			if (valuesBetweenSections.Any(i => i.AccessLevelSetting == UiConfigurationEventGroup.SettingAccessLevels.User))
			{
				item.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User;
			}
			else if (valuesBetweenSections.Any(i => i.AccessLevelSetting == UiConfigurationEventGroup.SettingAccessLevels.Company))
			{
				item.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.Company;
			}
			else if (valuesBetweenSections.Any(i => i.AccessLevelSetting == UiConfigurationEventGroup.SettingAccessLevels.Service))
			{
				item.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.Service;
			}
			else if (valuesBetweenSections.Any(i => i.AccessLevelSetting == UiConfigurationEventGroup.SettingAccessLevels.Advanced))
			{
				item.AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.Advanced;
			}
		}

		#endregion // private methods

		#region Properties

		/// <summary>
		/// Filled once in the constructor; every camera view model is given this same instance.
		/// </summary>
		public BindableCollection<SettingsElement> SettingsElements { get; private set; }
		/// <summary>
		/// OnLeftClick and OnRightClick reorder this collection, and the open and close callbacks
		/// look cameras up in it by CameraId.
		/// </summary>
		public BindableCollection<SettingsCameraViewModel> CameraViewModels { get; set; } = new BindableCollection<SettingsCameraViewModel>();
		#endregion // Properties
		/// <summary>
		/// Get-only and assigned in the constructor, so the subscription made there always sees it
		/// set.
		/// </summary>
		public Action<IAppCamera> OnCameraOpened { get; }
		/// <summary>
		/// The bool is wasRemoved; false leaves the camera's view model untouched.
		/// </summary>
		public Action<IAppCamera, bool> OnCameraClosed { get; }
	}
}
