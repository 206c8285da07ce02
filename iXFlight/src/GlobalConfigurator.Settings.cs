/*
 * Builds the settings screens and returns their root. CreateSettingsView fills a SettingsViewModel
 * section by section; it attaches each group to its section when created, then fills the group,
 * and adds the section to the view model once its last group is done. Each setting goes through a
 * small helper that wraps a settings data event in a data object and a view model. The event's
 * validator often picks the control: a list validator gives a drop-down, and a min-max validator
 * adds a slider. Unit-text, grayout and window-scale handlers built next to the items link them so
 * that one setting changes how another is shown. After the last section the navigation list is
 * built and the screen flags and access-level and test-mode handlers are applied; then the camera,
 * camera-system, credits and import/export view models are joined into the returned
 * SettingsMainViewModel.
 */
using iXFlight.EventGroups;
using iXFlight.EventHandlers.Settings;
using iXFlight.EventHandlers.ThirdPartyApps;
using iXFlight.UiCredits;
using iXFlight.UiSettings;
using iXFlight.UiSettings.About;
using iXFlight.UiSettings.AllCamerasView;
using iXFlight.UiSettings.DataObjectSettings;
using iXFlight.UiSettings.ImportExport;
using iXFlight.UiSettings.UiCameraSystems;
using iXFlight.Utils;
using P1Infrastructure.DataEvents;
using P1Infrastructure.DataObjects;
using System;
using System.Linq;
using System.Numerics;
using BrowserType = iXFlight.UiSettings.DataObjectSettings.SettingsBrowseViewModel.BrowserType;

namespace iXFlight
{
    /// <summary>
    /// The settings half of GlobalConfigurator: the settings screens, the settings tree of the
    /// user settings in the event groups, and the helpers that keep units, grayout, access level,
    /// window scale, credits, window places and third-party apps in step with the settings.
    /// </summary>
    internal partial class GlobalConfigurator
    {
        /// <summary>
        /// Runs from SetupUI on the UI thread, after CreateDataEvents and CreateSkins: every item
        /// and handler built here marshals its events to the dispatcher of the calling thread.
        /// </summary>
        private SettingsMainViewModel CreateSettingsView()
        {
            // Short alias for the UI configuration event group: it supplies skin, font size,
            // access level and password here, and the settings screen's own display flags read
            // near the end.
            var ui = _uiConfigurationEventGroup;
            // The root view model that every section below is added to; its navigation list is
            // built only after the last section.
            var settingsViewModel = new SettingsViewModel(_windowManager, _globalKeyboardManager, "Settings", ui);

            // User interface
            var section = new SettingsSectionViewModel("User Interface");
            // AddGroup attaches the group to the section right away, so the items added below
            // appear in the order they are written.
            var group = AddGroup(section, "Appearance");
            // Each skin name is mapped to itself, so the text shown and the value stored are the
            // same string. ToDictionary throws if two skins share a name.
            Add(group, new SettingsDropDownViewModel<string>(new EnumListDataObject<string>("Skin", ui.SkinName, _skinManager.SkinNames.ToDictionary(n => n))));
            // Pick offers only the values in the font size event's list of allowed values.
            Pick(group, "Font Size", ui.FontSize);
            // Access level is not a plain drop-down: the main-menu item gets every value of the
            // access level enum, shown by its enum name, together with the protected password
            // event.
            Add(group, new SettingsMainMenuViewModel(_windowManager, _globalKeyboardManager,
                new EnumListDataObject<UiConfigurationEventGroup.SettingAccessLevels>("Access Level", ui.AccessLevelSetting,
                    Enum.GetValues<UiConfigurationEventGroup.SettingAccessLevels>().ToDictionary(l => l, l => l.ToString())),
                ui.ProtectedPassword));

            // Each Choice below uses the event's list of allowed units when it has one, otherwise
            // every value of the unit enum.
            group = AddGroup(section, "Display Units");
            Choice(group, "Distance Unit", _flightViewEventGroup.DistanceDisplayUnitDataEvent);
            Choice(group, "Speed Unit", _flightViewEventGroup.SpeedDisplayUnitDataEvent);
            Choice(group, "Altitude Unit", _flightViewEventGroup.AltitudeDisplayUnitDataEvent);
            Choice(group, "Line Deviation Unit", _flightViewEventGroup.LineDeviationDisplayUnitDataEvent);

            group = AddGroup(section, "Pilot Window");
            Check(group, "Show Pilot Window At Start", _userDisplayEventGroup.ShowPilotWindowAtStart);
            Check(group, "Place Pilot Window On Secondary Display", _userDisplayEventGroup.PlacePilotWindowOnSecondaryDisplay);
            Check(group, "Pilot Window Follows Flight View", _userDisplayEventGroup.PilotWindowFollowFlightView);
            Check(group, "Pilot View Shows Flight Controls", _userDisplayEventGroup.PilotViewShowFlightControls);
            Check(group, "Project View Shows Flight Controls", _userDisplayEventGroup.ProjectViewShowFlightControls);
            Check(group, "Auto Zoom", _userDisplayEventGroup.AutoZoomEnabled);
            // Alias for the pilot window's view event group, used by the scale, size and UI size
            // settings below.
            var pilotWindow = _pilotWindowsSpecificViewEventGroup;
            Choice(group, "Pilot Window Scale", pilotWindow.WindowScaleSetup);
            // The width and height items are kept in variables because the window scale handler
            // needs them as well as their data events.
            var scaleWidth = Number(group, "Pilot Window Scale Width", pilotWindow.WindowScaleWidth);
            var scaleHeight = Number(group, "Pilot Window Scale Height", pilotWindow.WindowScaleHeight);
            Number(group, "Pilot View UI Size", pilotWindow.FlightViewUiSize);
            Number(group, "Flight View UI Size", _flightWindowsSpecificViewEventGroup.FlightViewUiSize);
            // The handler is kept in a field and gets the scale setup choice, the width and height
            // events and the two items created above.
            _pilotWindowScaleEventHandler = new WindowScaleEventHandler(pilotWindow.WindowScaleSetup, pilotWindow.WindowScaleWidth,
                                                                        pilotWindow.WindowScaleHeight, scaleWidth, scaleHeight);

            group = AddGroup(section, "Rendering");
            Choice(group, "Rendering Mode", _userDisplayEventGroup.RenderingMode);

            // The static access level storage is set first, so it is already in place when the
            // credits event group is constructed on the next line.
            UiCreditsEventGroup.AccessLevelStorage = _accessLevelStorage;
            _uiCreditsEventGroup = new UiCreditsEventGroup();
            group = AddGroup(section, "About");
            // Add returns the item with its own type, so the About items can be filled through
            // AddItem.
            var about = Add(group, new SettingsAboutViewModel());
            // Version text comes from SemanticVersion and release text from _releaseType; both are
            // fixed strings, not bound settings.
            about.AddItem("Version", SemanticVersion.Version.ToString());
            about.AddItem("Release", _releaseType);
            // The Credits button signals ShowCredits; the handler built at the end links this
            // event group to the main settings view model.
            Button(group, "Credits", _uiCreditsEventGroup.ShowCredits, "Show");
            // The User Interface section is added only now, after all of its groups are filled.
            settingsViewModel.AddSection(section);

            // Flight
            section = new SettingsSectionViewModel("Flight");
            group = AddGroup(section, "Capture");
            // The tolerance unit event drives both the value converter and the unit label, so the
            // number and its label use the same unit.
            var toleranceUnit = _terralensViewsEventGroup.CaptureDistanceToleranceDisplayUnit;
            Choice(group, "Capture Distance Tolerance Unit", toleranceUnit);
            // Converted stores the tolerance in standard units and shows it in the chosen unit
            // through the converter made from that unit event.
            var tolerance = Converted(group, "Capture Distance Tolerance", _flightControlEventGroup.CaptureDistanceTolerance,
                                      DistanceUnitTextEventHandler.CreateUnitConverter(toleranceUnit));
            // The handler is not stored; its callback writes the unit text into the tolerance
            // item's Unit label.
            new DistanceUnitTextEventHandler(toleranceUnit, text => tolerance.Unit = text);
            Check(group, "User Overrides Capture Distance Tolerance", _flightControlEventGroup.UserChangedCaptureDistanceTolerance);
            Check(group, "Capture Outside Altitude Tolerance", _flightControlEventGroup.CaptureOutsideAltitudeTolerance);
            var speedUnit = _flightViewEventGroup.SpeedDisplayUnitDataEvent;
            // Target speed and minimum capture speed both follow the one speed display unit, but
            // each item gets its own converter and its own unit text handler.
            var targetSpeed = Converted(group, "Target Speed", _flightViewEventGroup.TargetSpeedDataEvent,
                                        SpeedUnitTextEventHandler.CreateUnitConverter(speedUnit));
            new SpeedUnitTextEventHandler(speedUnit, text => targetSpeed.Unit = text);
            var minSpeed = Converted(group, "Minimum Speed For Capture", _flightViewEventGroup.MinSpeedForCaptureDataEvent,
                                     SpeedUnitTextEventHandler.CreateUnitConverter(speedUnit));
            new SpeedUnitTextEventHandler(speedUnit, text => minSpeed.Unit = text);
            Number(group, "Heading Deviation Tolerance", _flightViewEventGroup.HeadingDeviationToleranceDataEvent);
            Pick(group, "Capture Blink Time (ms)", _flightViewEventGroup.CaptureBlinkTimeMsDataEvent);
            Check(group, "Hardware Capture Control", _flightControlEventGroup.EnableHwCaptureControl);
            Check(group, "Link Cameras", _flightControlEventGroup.LinkCameras);
            // These two limits live in the camera system settings group, not the flight control
            // group.
            Number(group, "Allowed Sidelap Deviation", _cameraSystemSettingsEventGroup.AllowedSidelapDeviation);
            Number(group, "Max Allowed GSD", _cameraSystemSettingsEventGroup.MaxAllowedGSD);

            group = AddGroup(section, "Flight Lines");
            Check(group, "Auto Progress Flight Line", _flightControlEventGroup.AutoProgressFlightLine);
            Number(group, "Next Flight Line Delay", _flightControlEventGroup.NextFlightLineDelay);
            Number(group, "Extra Points", _flightControlEventGroup.ExtraPoints);
            // This count of unselected points matches the hole tolerance that sub-plan splitting
            // uses when grouping captures into segments.
            Number(group, "Sub Plan: Ignore Capture Holes", _flightControlEventGroup.SubPlanIgnoreCaptureHoles);
            Check(group, "Require DTM And ROI", _flightControlEventGroup.RequireDtmAndRoi);
            Number(group, "Large Flight Plan Threshold", _flightControlEventGroup.LargeFlightPlanThreshold);

            group = AddGroup(section, "Recovery");
            // Recovery settings come from the general settings event group.
            Check(group, "Continue On Crash", _generalSettingsEventGroup.RecoveryContinueOnCrash);
            Check(group, "Continue On Power Loss", _generalSettingsEventGroup.RecoveryContinueOnPowerLoss);
            Number(group, "Max Crash Restarts", _generalSettingsEventGroup.RecoveryMaxCrashRestarts);
            settingsViewModel.AddSection(section);

            // Map views
            section = new SettingsSectionViewModel("Map Views");
            // AddViewportGroup adds the seven shared viewport settings, then the operator view
            // appends its two map-only options to that same group.
            group = AddViewportGroup(section, "Operator View", _flightViewDisplayEventGroup);
            Check(group, "Show Only Image Outlines On Map", _flightViewDisplayEventGroup.ShowOnlyImagesOutlineOnMap);
            Check(group, "Show All Cameras Of Same Colour Type On Map", _flightViewDisplayEventGroup.ShowAllCamerasOfSameColorTypeOnMap);
            // The pilot view gets only the shared viewport settings, so the returned group is not
            // needed.
            AddViewportGroup(section, "Pilot View", _pilotViewDisplayEventGroup);

            // Alias for the map views event group, used by the zoom, trail and line extension
            // settings below.
            var views = _terralensViewsEventGroup;
            group = AddGroup(section, "Zoom And Trail");
            Number(group, "Auto Camera Range", views.AutoCameraRange);
            Number(group, "Project Camera Caps In Screen", views.ProjectCameraCapsInScreen);
            Number(group, "History Trail Minutes", views.HistoryTrailMinutes);
            Number(group, "Standard Turn Rate Seconds", views.StdTurnRateSeconds);
            Number(group, "Interception Angle From Line", views.InterceptionAngleFromLine);
            Number(group, "Seconds Before First Image", views.SecondsBeforeFirstImage);
            Number(group, "Single Line Width Percent", views.SingleLineWidthPercent);
            Check(group, "Single Line Dynamic Mustache", views.SingleLineDynamicMustache);

            group = AddGroup(section, "Line Extension");
            // This choice selects which of the two item sets below is active: speed and time, or
            // distance.
            Choice(group, "Line Extension By", views.LineExtensionUnits);
            // The unit choices are kept in variables too, so the grayout callbacks can enable or
            // disable them with their values.
            var extSpeedUnit = Choice(group, "Line Extension Speed Unit", views.LineExtensionSpeedUnit);
            var extSpeed = Number(group, "Line Extension Speed", views.LineExtensionSpeed);
            var extTime = Number(group, "Line Extension Time", views.LineExtensionTime);
            var extLengthUnit = Choice(group, "Line Extension Length Unit", views.LineExtensionLengthUnit);
            var extLength = Number(group, "Line Extension Length", views.LineExtensionLength);
            // Only the speed and length items get a unit label; the time item has no unit handler.
            new SpeedUnitTextEventHandler(views.LineExtensionSpeedUnit, text => extSpeed.Unit = text);
            new DistanceUnitTextEventHandler(views.LineExtensionLengthUnit, text => extLength.Unit = text);
            // The two grayout handlers watch the same enum event, each with one value. The first
            // callback sets GroupIsEnabled on the speed unit, speed and time items, the second on
            // the length unit and length items.
            new GrayoutEventHandler<LineExtensionBy>(views.LineExtensionUnits, LineExtensionBy.SpeedAndTime,
                isSet => { extSpeedUnit.GroupIsEnabled = isSet; extSpeed.GroupIsEnabled = isSet; extTime.GroupIsEnabled = isSet; });
            new GrayoutEventHandler<LineExtensionBy>(views.LineExtensionUnits, LineExtensionBy.Distance,
                isSet => { extLengthUnit.GroupIsEnabled = isSet; extLength.GroupIsEnabled = isSet; });

            group = AddGroup(section, "Line Extension Crosses");
            Choice(group, "Crosses Unit", views.CrossesUnits);
            // The three cross items are held in an array so one unit text handler can relabel all
            // of them.
            var crosses = new[] { Number(group, "Inner Cross", views.InnerCross), Number(group, "Middle Cross", views.MiddleCross),
                                  Number(group, "Outer Cross", views.OuterCross) };
            // When the crosses unit text changes, the callback writes the same text into all three
            // items' Unit labels.
            new LineExtCrossesUnitTextEventHandler(views.CrossesUnits, text => { foreach (var cross in crosses) cross.Unit = text; });
            settingsViewModel.AddSection(section);

            // Devices
            section = new SettingsSectionViewModel("Devices");
            // Alias for the GPS port settings event group; the playback section below also reads
            // from it.
            var gpsPort = _gpsPortSettingsEventGroup;
            group = AddGroup(section, "GPS");
            Choice(group, "GPS Device", _flightModeSettingsEventGroup.RealGpsDeviceType);
            Choice(group, "GPS Port", _flightModeSettingsEventGroup.RealGpsPort);
            // Text turns this into a drop-down when the event has a list of allowed port names,
            // otherwise a free text box.
            Text(group, "GPS Serial Port", gpsPort.GpsSerialPortName);
            Pick(group, "GPS Serial Baud Rate", gpsPort.GpsSerialPortBaudRate);
            Text(group, "GPS Ethernet Address", gpsPort.GpsEthernetAddress);
            Number(group, "GPS Ethernet NMEA Port", gpsPort.GpsEthernetNmeaPort);
            Number(group, "GPS Ethernet Binary Port", gpsPort.GpsEthernetBinaryPort);
            Number(group, "GPS Ethernet Control Port", gpsPort.GpsEthernetControlPort);
            Number(group, "GPS Ethernet Logging Port", gpsPort.GpsEthernetLoggingPort);
            Check(group, "Applanix Logging", gpsPort.GpsApplanixLogging);
            Check(group, "Allow Control Of GPS Settings", gpsPort.AllowControlGpsSettings);
            Check(group, "Disable Capturing", gpsPort.DisableCapturing);
            Check(group, "Ignore Missing Speed And Attitude", gpsPort.IgnoreSpeedAndAttitudeMissing);
            Check(group, "Send NMEA To Camera", gpsPort.IsSendNmeaToCamera);
            Text(group, "Camera GPS Serial Port", gpsPort.CameraGpsSerialPortName);
            Pick(group, "Camera GPS Serial Baud Rate", gpsPort.CameraGpsSerialPortBaudRate);
            // The timeouts and the logging storage size come from the GPS settings event group,
            // not the port group.
            Number(group, "GPS Binary Timeout", _gpsSettingsEventGroup.GpsBinaryTimeout);
            Number(group, "GPS Logging Timeout", _gpsSettingsEventGroup.GpsLoggingTimeout);
            Number(group, "GPS Reconnect Timeout", _gpsSettingsEventGroup.GpsReconnectTimeout);
            Number(group, "GPS Logging Max Storage Size", _gpsSettingsEventGroup.GpsLoggingMaxStorageSize);

            // Alias for the mount settings event group; port name and baud rate come from the
            // mount port group instead.
            var mount = _mountSettingsEventGroup;
            group = AddGroup(section, "Mount");
            Choice(group, "Mount Device", _flightModeSettingsEventGroup.RealMountDeviceType);
            Choice(group, "Mount Port", _flightModeSettingsEventGroup.RealMountPort);
            Text(group, "Mount Serial Port", _mountPortSettingsEventGroup.MountSerialPortName);
            Pick(group, "Mount Serial Baud Rate", _mountPortSettingsEventGroup.MountSerialPortBaudRate);
            Number(group, "Mount Angles Update Rate (ms)", mount.MountAnglesUpdateRateMs);
            Check(group, "Mount Heading Correction", mount.MountHeadingCorrectionEnabled);
            Check(group, "Mount Roll And Pitch Correction", mount.MountRollPitchCorrectionEnabled);
            Choice(group, "Mount Correction Mode", mount.MountCorrectionMode);
            Choice(group, "Mount Heading Direction", mount.MountHeadingDirectionMode);
            Number(group, "Time To Start Stabilisation", mount.TimeToStartStabMode);
            Number(group, "Time To Stop Stabilisation", mount.TimeToStopStabMode);
            Number(group, "Mount Timeout", mount.MountTimeout);
            Number(group, "Mount Reconnect Timeout", mount.MountReconnectTimeout);
            Check(group, "Time Triggering Activates Mount", mount.TimeTriggeringActivatesMount);

            group = AddGroup(section, "Capture Station");
            // Connection switch, address and port of the capture station are held in the web
            // protocol event group.
            Check(group, "Connect To Capture Station", _webProtocolEventGroup.ConnectToServerEvent);
            Text(group, "Capture Station Address", _webProtocolEventGroup.ServerAddressEvent);
            Number(group, "Capture Station Port", _webProtocolEventGroup.ServerPortEvent);
            Check(group, "Verbose Capture Log", _captureEngineEventGroup.IsVerboseCaptureLog);

            var apps = _thirdPartyAppsEventGroup;
            group = AddGroup(section, "Third-Party Apps");
            Text(group, "Applanix Address", apps.ApplanixAddress);
            // The Launch buttons only signal their trigger events; the third-party apps launcher
            // built at the end is given this same event group.
            Button(group, "Applanix App", apps.LaunchApplanixApp, "Launch");
            // Browse with the File type lets the Somag app path be picked in a file dialog.
            Browse(group, "Somag App", apps.SomagAppAddress, BrowserType.File);
            Button(group, "Somag App", apps.LaunchSomagApp, "Launch");
            settingsViewModel.AddSection(section);

            // Simulation and playback: shown in test mode only
            section = new SettingsSectionViewModel("Simulation And Playback");
            var flightMode = _flightModeSettingsEventGroup;
            group = AddGroup(section, "Simulation");
            // Passing true marks each item in this section as a test-mode setting; the test mode
            // handler near the end is given the show-test-mode flag and the settings view model.
            Check(group, "Simulation Active", flightMode.IsSimulationActive, true);
            Check(group, "Auto Select Lines By Distance", flightMode.AutoSelectLinesByDistance, true);
            Number(group, "Fake Capture Pipelines", flightMode.FakeCapturePipelineAmount, true);
            Choice(group, "Simulated GPS Device", flightMode.SimGpsDeviceType, true);
            Choice(group, "Simulated GPS Port", flightMode.SimGpsPort, true);
            Choice(group, "Simulated Mount Device", flightMode.SimMountDeviceType, true);
            Choice(group, "Simulated Mount Port", flightMode.SimMountPort, true);
            Choice(group, "Simulator Turn Behaviour", _gpsSimulatorEventGroup.SimulatorTurnBehavior, true);
            Choice(group, "Simulator Altitude Behaviour", _gpsSimulatorEventGroup.SimulatorAltitudeBehavior, true);

            group = AddGroup(section, "Playback");
            // The playback log and image paths are browsed as files or a folder and are all marked
            // as test-mode settings.
            Browse(group, "GPS Log File", gpsPort.GpsLogFileName, BrowserType.File, true);
            Number(group, "Skip Start Of GPS Log File", gpsPort.SkipStartOfGpsLogFile, true);
            Number(group, "Skip End Of GPS Log File", gpsPort.SkipEndOfGpsLogFile, true);
            Browse(group, "Mount Log File", _mountPortSettingsEventGroup.MountLogFileName, BrowserType.File, true);
            Number(group, "Skip Start Of Mount Log File", _mountPortSettingsEventGroup.SkipStartOfMountLogFile, true);
            Number(group, "Skip End Of Mount Log File", _mountPortSettingsEventGroup.SkipEndOfMountLogFile, true);
            Browse(group, "Playback Image Folder", gpsPort.PlaybackImageFolder, BrowserType.Folder, true);
            settingsViewModel.AddSection(section);

            // The filters below walk the finished tree, so they come after the last section.
            settingsViewModel.BuildNavigationList();
            // These three flags are copied from the current Data values of the UI group when the
            // tree is built.
            settingsViewModel.ShowAdvancedSettings = ui.ShowAdvancedSettings.Data;
            settingsViewModel.HideNavigator = ui.HideSettingsNavigator.Data;
            settingsViewModel.HideSliderSettings = ui.HideSliderSettings.Data;
            // Neither handler is stored; each is given a UI setting and the finished settings view
            // model.
            new AccessLevelEventHandler(ui.AccessLevelSetting, settingsViewModel);
            new TestModeEventHandler(ui.ShowTestModeSettings, settingsViewModel);

            // The all-cameras view model gets the camera, capture engine and storage objects it
            // needs; it is a separate screen, not part of the settings tree.
            var allCamerasViewModel = new SettingsAllCamerasViewModel(_windowManager, _globalKeyboardManager, ui, _cameraSystemSettingsEventGroup,
                                                                      _captureEngineEventGroup, _cameraSystemEventGroup, _configuredCameras,
                                                                      _cameraSystemConfigurationManager, _flightControlEventGroup,
                                                                      _storage, _accessLevelStorage, _cameraConfigurationGroup);
            // Kept in a field; it receives the project-loaded flag and the test-mode flag.
            _cameraSystemsViewModel = new CameraSystemsViewModel(_cameraSystemConfigurationManager, _cameraSystemSettingsEventGroup,
                                                                 _flightControlEventGroup.IsProjectLoaded, ui.ShowTestModeSettings);

            // A local function so the three import/export dialogs share their arguments and differ
            // only in dialog type; each call builds a new instance.
            ImportExportViewModel ImportExport(ImportExportViewModel.DialogType type) =>
                new ImportExportViewModel(_storage, type, _cameraSystemSettingsEventGroup, _cameraConfigurationGroup,
                                          _accessLevelStorage, ui.AccessLevelSetting, ui.RestoreWindowsPlaces);

            // The main view model joins the settings tree, the camera screens, credits and the
            // three import/export dialogs, along with the flags they depend on.
            var settingsMainViewModel = new SettingsMainViewModel(settingsViewModel, allCamerasViewModel, _cameraSystemsViewModel,
                                                                  new UiCreditsViewModel(),
                                                                  ImportExport(ImportExportViewModel.DialogType.Restore),
                                                                  ImportExport(ImportExportViewModel.DialogType.Import),
                                                                  ImportExport(ImportExportViewModel.DialogType.Export),
                                                                  _cameraSystemSettingsEventGroup.SelectedCameraSystemConfiguration,
                                                                  _flightControlEventGroup.IsProjectLoaded,
                                                                  _cameraSystemConfigurationManager, _captureEngineEventGroup,
                                                                  ui.ShowTestModeSettings);

            // These three objects are built only after the main view model exists, because the
            // credits handler needs it; all three are kept in fields.
            _showCreditsEventHandler = new ShowCreditsEventHandler(_uiCreditsEventGroup, settingsMainViewModel);
            _restoreWindowsPlacesEventHandler = new RestoreWindowsPlacesEventHandler(ui);
            _thirdPartyAppsLauncher = new ThirdPartyAppsLauncher(_thirdPartyAppsEventGroup);

            return settingsMainViewModel;
        }

        #region Settings tree helpers

        /// <summary>
        /// Creates a titled group, attaches it to the section at once and returns it empty for the
        /// caller to fill.
        /// </summary>
        private static SettingsGroupViewModel AddGroup(SettingsSectionViewModel section, string title)
        {
            var group = new SettingsGroupViewModel(title);
            section.AddGroup(group);
            return group;
        }

        /// <summary>
        /// Adds the same seven display settings for any viewport event group and returns the group,
        /// so a caller can append items of its own.
        /// </summary>
        private static SettingsGroupViewModel AddViewportGroup(SettingsSectionViewModel section, string title, ViewportSpecificEventGroup viewport)
        {
            var group = AddGroup(section, title);
            Number(group, "Flight Line Width", viewport.FlightLineWidth);
            Number(group, "Mustache Line Width", viewport.MustacheLineWidth);
            Number(group, "Capture Point Size", viewport.CapturePointSize);
            Number(group, "Time To Start Cross Size", viewport.TimeToStartCrossSize);
            Pick(group, "Capture Label Font Size", viewport.TerralensFontSize);
            Number(group, "Background Map Opacity", viewport.BackgroundMapOpacity);
            Number(group, "Own Ship Size", viewport.OwnShipSize);
            return group;
        }

        /// <summary>
        /// Sets the test-mode flag before the item is added to the group; it defaults to false. The
        /// item is returned with its own type so callers can still set Unit, GroupIsEnabled or
        /// ShowSlider.
        /// </summary>
        private static T Add<T>(SettingsGroupViewModel group, T item, bool testMode = false) where T : Settings2Item
        {
            item.IsTestModeSetting = testMode;
            group.AddSetting(item);
            return item;
        }

        /// <summary>
        /// A check box bound to a boolean settings event.
        /// </summary>
        private static SettingsBoolViewModel Check(SettingsGroupViewModel group, string title, SettingsDataEvent<bool> dataEvent, bool testMode = false) =>
            Add(group, new SettingsBoolViewModel(new BoolDataObject(title, dataEvent)), testMode);

        /// <summary>
        /// A string with a list of allowed values (serial port names) is a drop-down, any other a text box.
        /// </summary>
        private static Settings2Item Text(SettingsGroupViewModel group, string title, SettingsDataEvent<string> dataEvent) =>
            dataEvent.Validator is DataEventValidatorList<string>
                ? Add(group, new SettingsDropDownViewModel<string>(new StringDataObject(title, dataEvent)))
                : Add(group, new SettingsStringViewModel(new StringDataObject(title, dataEvent)));

        /// <summary>
        /// Type is set in the initializer, before Add adds the item to the group, and selects a
        /// file or a folder dialog.
        /// </summary>
        private static SettingsBrowseViewModel Browse(SettingsGroupViewModel group, string title, SettingsDataEvent<string> dataEvent,
                                                      BrowserType type, bool testMode = false) =>
            Add(group, new SettingsBrowseViewModel(new StringDataObject(title, dataEvent)) { Type = type }, testMode);

        /// <summary>
        /// A number typed in a box, with a slider when the event has a range.
        /// </summary>
        private static SettingsNumericViewModel<T> Number<T>(SettingsGroupViewModel group, string title, SettingsDataEvent<T> dataEvent, bool testMode = false)
            where T : struct, INumber<T>, IMinMaxValue<T>
        {
            // Numeric items take any number type that has min and max values, so the same helper
            // serves whole and decimal settings.
            var item = Add(group, new SettingsNumericViewModel<T>(new NumericDataObject<T>(title, dataEvent)), testMode);
            // A slider appears only when the event has a min-max validator; a list validator or no
            // validator gives a box without a slider.
            item.ShowSlider = dataEvent.Validator is DataEventValidatorMinMax<T>;
            return item;
        }

        /// <summary>
        /// A number picked from the event's list of allowed values.
        /// </summary>
        private static SettingsDropDownViewModel<T> Pick<T>(SettingsGroupViewModel group, string title, SettingsDataEvent<T> dataEvent)
            where T : struct, INumber<T> =>
            Add(group, new SettingsDropDownViewModel<T>(new NumericListDataObject<T>(title, dataEvent)));

        /// <summary>
        /// Unlike Pick, this drop-down is for enum values and can be marked as a test-mode setting.
        /// </summary>
        private static SettingsDropDownViewModel<T> Choice<T>(SettingsGroupViewModel group, string title, SettingsDataEvent<T> dataEvent, bool testMode = false)
            where T : struct, Enum
        {
            // A list validator limits the drop-down to its values in its own order; without one
            // every value of the enum is offered.
            var values = (dataEvent.Validator as DataEventValidatorList<T>)?.List ?? Enum.GetValues<T>().ToList();
            // Each value is shown by its enum name; ToDictionary throws if the allowed list holds
            // a value twice.
            return Add(group, new SettingsDropDownViewModel<T>(new EnumListDataObject<T>(title, dataEvent, values.ToDictionary(v => v, v => v.ToString()))), testMode);
        }

        /// <summary>
        /// A value stored in standard units (metres, metres per second) and shown in the chosen unit.
        /// </summary>
        private static SettingsConvertedNumericViewModel<double, double> Converted(SettingsGroupViewModel group, string title,
                                                                                   SettingsDataEvent<double> dataEvent,
                                                                                   ValueConverter<double, double> converter) =>
            Add(group, new SettingsConvertedNumericViewModel<double, double>(new NumericDataObject<double>(title, dataEvent), converter));

        /// <summary>
        /// ButtonContent is the text on the button, such as Show or Launch, while title is the
        /// setting's label; buttons are always added with test mode off.
        /// </summary>
        private static SettingsButtonViewModel Button(SettingsGroupViewModel group, string title, TriggerEvent triggerEvent, string buttonContent) =>
            Add(group, new SettingsButtonViewModel(new ActionDataObject(title, triggerEvent)) { ButtonContent = buttonContent });

        /// <summary>
        /// A button setting: it carries no value, pressing it signals the trigger event.
        /// </summary>
        private class ActionDataObject : DataObjectBase, IEmptyDataObject
        {
            /// <summary>
            /// Only forwards the name and trigger event to DataObjectBase; the class adds no
            /// members of its own.
            /// </summary>
            public ActionDataObject(string name, TriggerEvent triggerEvent) : base(name, triggerEvent)
            {
            }
        }

        #endregion Settings tree helpers
    }
}
