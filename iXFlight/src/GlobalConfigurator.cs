/*
 * Builds and wires the whole application at startup from the constructor. It reads command-line
 * flags, sets up licensing, logs and the two static settings stores, creates every event group,
 * and then builds managers, device handlers and view models according to which licenses are
 * present before showing the main window. The event groups made in CreateDataEvents are the shared
 * state: many assignments make several groups hold the same DataEvent instance, and settings are
 * registered with _storage under string keys. Each later step reads fields filled by earlier ones,
 * and fields for unlicensed features stay null and are passed on as null. Terminate stops the
 * stores and tears down managers, threads and windows, and OnKeyDown handles the test-mode
 * shortcuts.
 */
using Caliburn.Micro;
using SolviZa;
using iXFlight.CameraManagement;
using iXFlight.CamerasMessages;
using iXFlight.Commands;
using iXFlight.Commands.Screens;
using iXFlight.Diagnostics;
using iXFlight.EventGroups;
using iXFlight.EventHandlers;
using iXFlight.EventHandlers.Settings;
using iXFlight.EventHandlers.ThirdPartyApps;
using iXFlight.FlightManagement;
using iXFlight.FlightManagement.Plan.Factory;
using iXFlight.FlightManagement.Viewports.Report;
using iXFlight.FlightManagement.ImageManagement;
using iXFlight.FlightManagement.Logics;
using iXFlight.FlightPlanManagement;
using iXFlight.Gps;
using iXFlight.HwCameraControl;
using iXFlight.ImageSDK;
using iXFlight.Main;
using iXFlight.Mount;
using iXFlight.PostFlight;
using iXFlight.ProjectManagement;
using iXFlight.Replan;
using iXFlight.SunAngle;
using iXFlight.UiDevice;
using iXFlight.UiFlightManagement;
using iXFlight.UiFlightView;
using iXFlight.UiLicense;
using iXFlight.UiLogView;
using iXFlight.UiMainWindow;
using iXFlight.UiMessageBox;
using iXFlight.UiPilotWindow;
using iXFlight.UiPostFlight;
using iXFlight.UiPreFlight;
using iXFlight.UiPreviews;
using iXFlight.UiReplan;
using iXFlight.UiSelectProject;
using iXFlight.UiSettings;
using iXFlight.UiSettings.UiCameraSystems;
using iXFlight.UiSplashScreen;
using iXFlight.UiTest;
using iXFlight.Utils;
using iXFlight.Utils.ExceptionExtensions;
using iXFlight.Web;
using iXFlight.Infrastructure.SkinManager;
using Microsoft.Win32;
using VelvaTo.CameraSystem;
using P1Infrastructure;
using P1Infrastructure.DataEvents;
using P1Infrastructure.DataEventStorage;
using P1Infrastructure.DataObjects;
using P1Infrastructure.Localization;
using P1Infrastructure.Logging;
using P1Infrastructure.Utils;
using SeldeTra;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.Window;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Input;
using Application = System.Windows.Application;
using Window = System.Windows.Window;
using Logger = P1Infrastructure.Logging.Logger;

namespace iXFlight
{
    internal partial class GlobalConfigurator : IKeyboardHandler
    {
        #region Member variables

        /// <summary>
        /// Created first in the constructor. As each group, manager and view model is built it is
        /// handed here, and its recovery checks and OnInitializationDone run at the very end of
        /// startup.
        /// </summary>
        private IXFlightManager _iXFlightManager;

        /// <summary>
        /// Holds three named skins: Dark, which is given to the constructor, and Day and Night,
        /// which are added afterwards. Each is backed by one XAML resource dictionary path.
        /// </summary>
        private SkinManager _skinManager;
        private SkinSwitcher _skinSwitcher;
        /// <summary>
        /// Turns the FontSize setting into the derived size resources whose formulas are listed in
        /// CreateSkins.
        /// </summary>
        private SkinParameterSwitcher<double> _skinParameterSwitcher;
        /// <summary>
        /// Derives resources from two settings at once, FontSize and CameraColumnWidth.
        /// </summary>
        private Skin2ParameterSwitcher<double> _skin2ParameterSwitcher;
        /// <summary>
        /// Derives margin resources from FontSize through the factor sets added in CreateSkins.
        /// </summary>
        private SkinParameterThichnessSwitcher _skinThicknessShifter;

        /// <summary>
        /// Created in CreateDataEvents. Its ActiveCamerasCount event is handed to the replan
        /// manager, and the whole group goes to the capture engine, the image handler factory and
        /// several view models.
        /// </summary>
        private CameraSystemSettingsEventGroup _cameraSystemSettingsEventGroup;
        /// <summary>
        /// The first group created in CreateDataEvents. Many other groups are given its events, so
        /// it must exist before them.
        /// </summary>
        private FlightControlEventGroup _flightControlEventGroup;
        private UserDisplayEventGroup _userDisplayEventGroup;
        /// <summary>
        /// Display settings for the operator flight view, built with the name "FlightView" and
        /// stored under keys prefixed "FlightView".
        /// </summary>
        private ViewportSpecificEventGroup _flightViewDisplayEventGroup;
        /// <summary>
        /// Display settings for the pilot view, built with the name "PilotView".
        /// PilotViewSynchronization keeps it in step with the flight view group.
        /// </summary>
        private ViewportSpecificEventGroup _pilotViewDisplayEventGroup;
        /// <summary>
        /// The shared flight view group. SetupUI makes one copy of it for the operator window and
        /// one for the pilot window.
        /// </summary>
        private FlightViewEventGroup _flightViewEventGroup;
        /// <summary>
        /// Holds the pilot window's own scale, font and LED events, which replace the matching
        /// events in the pilot window's copy of _flightViewEventGroup.
        /// </summary>
        private FlightViewWindowSpecificEventGroup _pilotWindowsSpecificViewEventGroup;
        /// <summary>
        /// The same as the pilot group, but for the operator flight window copy.
        /// </summary>
        private FlightViewWindowSpecificEventGroup _flightWindowsSpecificViewEventGroup;


        private GpsPortSettingsEventGroup _gpsPortSettingsEventGroup;
        /// <summary>
        /// Shares IsProjectLoaded, SubPlanIgnoreCaptureHoles and ExtraPoints with the flight
        /// control group, and CurrentSkinName with the UI configuration group.
        /// </summary>
        private ReplanEventGroup _replanEventGroup;

        /// <summary>
        /// Its GpsDeviceType event is also used by the flight control and GPS simulator groups, and
        /// its GpsLoggingMaxStorageSize sets the GPS folder trim in CreateGps.
        /// </summary>
        private GpsSettingsEventGroup _gpsSettingsEventGroup;

        /// <summary>
        /// Receives live GPS data. Its Time, Date, WeeksSeconds and Position events feed the UTC
        /// and sun angle handlers, and its Speed goes to the image handler factory.
        /// </summary>
        private GpsDataEventGroup _gpsDataEventGroup;
        private GpsSimulatorEventGroup _gpsSimulatorEventGroup;

        private MountPortSettingsEventGroup _mountPortSettingsEventGroup;
        /// <summary>
        /// Its TimeTriggeringStartStop event is the camera system settings group's instance, linked
        /// in CreateDataEvents.
        /// </summary>
        private MountSettingsEventGroup _mountSettingsEventGroup;
        private MountDataEventGroup _mountDataEventGroup;
        private MountSimulatorEventGroup _mountSimulatorEventGroup;
        /// <summary>
        /// Carries map display settings. Its ActiveZoomMode is the user display group's
        /// ZoomedViewMode, and its color events are updated by the skin color switchers.
        /// </summary>
        private TerralensViewsEventGroup _terralensViewsEventGroup;

        /// <summary>
        /// Created in CreateDataEvents after most other groups. It must exist before CreateSkins
        /// and before every status view model, because they read its SkinName, FontSize and
        /// CurrentSkinName.
        /// </summary>
        private UiConfigurationEventGroup _uiConfigurationEventGroup;
        /// <summary>
        /// Obtained from CameraSystemEvents.Group.Instance, bound to _storage, rather than
        /// constructed here.
        /// </summary>
        private CameraSystemEvents _cameraSystemEventGroup;
        /// <summary>
        /// Obtained from WebProtocolEvents.Group.Instance after WebProtocolEvents.Init has received
        /// the access level store.
        /// </summary>
        private WebProtocolEvents _webProtocolEventGroup;

        private PostFlightEventGroup _postFlightEventGroup;

        /// <summary>
        /// Set only in CreateGps, so it is null without the flight management license. SetupUI
        /// reads GpsSimulatorModel from it only inside flight-management branches.
        /// </summary>
        private GpsManager _gpsManager;
        /// <summary>
        /// Set only in CreateMount, so it is null without the flight management license. It is
        /// still passed to the mount status view model in every case.
        /// </summary>
        private MountManager _mountManager;
        private ThirdPartyAppsEventGroup _thirdPartyAppsEventGroup;
        /// <summary>
        /// Built in CreateDataEvents with the NoMultiHead flag. Terminate starts its shutdown and
        /// then clears this field.
        /// </summary>
        private CaptureEngineEvents _captureEngineEventGroup;

        /// <summary>
        /// Built from the capture engine group and passed to the image handler factory and to the
        /// previews view model.
        /// </summary>
        private ActiveCameras _activeCameras;
        private ConfiguredCameras _configuredCameras;

        /// <summary>
        /// Stays null without the flight management license or with -UIDesign. Those cases pass
        /// null to the camera status view model, the pre-flight view model and the capture pipeline
        /// simulator.
        /// </summary>
        private ImageHandlerFactory _imageHandlerFactory;
        /// <summary>
        /// Created only with the camera-control license, in CreateCapturePipelineSimulator.
        /// </summary>
        private CapturePipelineSimulator _savedImageSimulator;

        private FlightModeSettingsEventGroup _flightModeSettingsEventGroup;
        private FlightModeSettingsSwapper _flightModeSettingsSwapper;
        private GeneralSettingsEventGroup _generalSettingsEventGroup;
        private UiCreditsEventGroup _uiCreditsEventGroup;

        /// <summary>
        /// These status view models are built at the start of SetupUI. The pre-flight and flight
        /// views share the same instances.
        /// </summary>
        private GpsDeviceStatusViewModel _gpsDeviceStatusViewModel;
        private MountDeviceStatusViewModel _mountDeviceStatusViewModel;
        private CamerasStatusViewModel _camerasStatusViewModel;
        private HostComputerStatusViewModel _hostComputerStatusViewModel;
        private TemperatureDeviceViewModel _temperatureDeviceViewModel;
        private HwControlStatusViewModel _hwControlStatusViewModel;
        /// <summary>
        /// Stays null without the flight management license.
        /// </summary>
        private FlightPlanStatusViewModel _flightPlanStatusViewModel;

        private TestEventGroup _testEventGroup;

        /// <summary>
        /// Created only with the flight management license, through CreateSunAngleEventHandler.
        /// </summary>
        private UTCEventHandler _utcEventHandler;
        private SunAngleEventHandler _sunAngleEventHandler;
        private DiskSpaceMonitor _diskSpaceMonitor;

        /// <summary>
        /// An offscreen 2D viewport used for mission reports. It is created only with the flight
        /// management license and without -UIDesign, and it is disposed in Terminate.
        /// </summary>
        private ReportViewport _reportViewport;

        /// <summary>
        /// Created at the start of SetupUI. The test view model is always added as a client. This
        /// class, the GPS simulator model and the TerraLens view model are added only with the
        /// flight management license.
        /// </summary>
        private GlobalKeyboardManager _globalKeyboardManager;

        /// <summary>
        /// A Caliburn.Micro window manager that shows the main, pilot and test windows. It must
        /// exist before the message box service is set up.
        /// </summary>
        private IWindowManager _windowManager;
        private TerraLensViewModel _terraLensViewModel;
        private TerraLensPilotViewModel _terraLensPilotViewModel;

        private PilotWindowController _pilotWindowController;
        private PilotWindowViewModel _pilotWindowViewModel;

        /// <summary>
        /// Each ApplicationLog writes one text file into the mission folder. The GPS and mount logs
        /// are created only with the flight management license.
        /// </summary>
        private ApplicationLog _imageLog;
        private ApplicationLog _gpsLog;
        private ApplicationLog _gpsRawLog;
        private ApplicationLog _gpsGim01Log;
        private ApplicationLog _mountLog;
        private ApplicationLog _mountRawLog;
        private ApplicationLog _missionExecutionLog;
        private ApplicationLog _operationLog;
        /// <summary>
        /// These three buffer sinks feed the operation, flight plan and bad-footprint log views,
        /// each holding up to 2000 entries.
        /// </summary>
        private BufferSink _operationLogBufferSink;
        private ApplicationLog _flightPlanLog;
        private BufferSink _flightPlanLogBufferSink;
        private ApplicationLog _badFootprintsLog;
        private BufferSink _badFootprintsLogBufferSink;

        private WindowScaleEventHandler _pilotWindowScaleEventHandler;

        /// <summary>
        /// Built only with the flight management license. It receives the report viewport, the
        /// settings store and the flight plan log.
        /// </summary>
        private MissionReportManager _missionReportManager;

        private ThirdPartyAppsLauncher _thirdPartyAppsLauncher;

        /// <summary>
        /// Listens on the capture engine group and is built near the end of SetupUI.
        /// </summary>
        private CamerasMessagesListener _camerasMessagesListener;

        private RestoreWindowsPlacesEventHandler _restoreWindowsPlacesEventHandler;

        /// <summary>
        /// Built in SetupUI and registered as the first keyboard client. Ctrl+D opens or closes its
        /// window while test mode is on.
        /// </summary>
        private TestViewModel _testViewModel;
        /// <summary>
        /// Opened with Ctrl+E, and the recorder with Ctrl+R, only while test mode is on. The
        /// recorder is given the debug log folder.
        /// </summary>
        private DataEventScreenViewModel _dataEventScreenViewModel;
        private DataEventRecorderViewModel _dataEventRecorderViewModel;
        private ShowCreditsEventHandler _showCreditsEventHandler;

        /// <summary>
        /// Logged together with the version as the first step of the constructor.
        /// </summary>
        private string _releaseType;
        /// <summary>
        /// Stays null without the flight management license. ProcessCommandLineArgs uses it only
        /// after confirming that both licenses are present.
        /// </summary>
        private SelectProjectViewModel _selectProjectViewModel;

        /// <summary>
        /// Null without the flight management license or with -UIDesign, which is why SetupUI
        /// null-checks it before assigning its view model.
        /// </summary>
        private ReplanManager _replanManager;

        private CameraSystemsViewModel _cameraSystemsViewModel;

        /// <summary>
        /// Both stores are static and are built when the class is first touched, so App must
        /// already hold FirstTimeRun and the config and backup folders by then. Every
        /// GlobalConfigurator shares these two stores.
        /// </summary>
        private static DataEventStorage _storage = new DataEventStorage(((App)Application.Current).FirstTimeRun, ((App)Application.Current).ConfigFolder, ((App)Application.Current).ConfigBackupFolder, "settings");
        /// <summary>
        /// A second store named "AccessLevels". It is given to each event group's static
        /// AccessLevelStorage and to the UI SettingsDataEvents, and it is kept apart from the
        /// "settings" store.
        /// </summary>
        private static DataEventStorage _accessLevelStorage = new DataEventStorage(((App)Application.Current).FirstTimeRun, ((App)Application.Current).ConfigFolder, ((App)Application.Current).ConfigBackupFolder, "AccessLevels");

        /// <summary>
        /// Built from the camera system settings group in CreateDataEvents and shared with
        /// _iXFlightManager, the camera status view model and the previews view model.
        /// </summary>
        private CameraSystemConfigurationManager _cameraSystemConfigurationManager;

        private bool _treatMultiHeadAsSeparateCameras;

        /// <summary>
        /// Readonly, so it can be assigned only in the constructor. It is null without the flight
        /// management license or with -UIDesign, and it is still passed to the GPS manager, the
        /// post-flight view models and the test view model.
        /// </summary>
        private readonly ProjectManager _projectManager;

        /// <summary>
        /// Set by -ShowTestWindow in ProcessCommandLineArgs. SetupUI reads it to open the test
        /// window at start.
        /// </summary>
        private bool _debugTestWindow;

        /// <summary>
        /// Only one of these two flags takes effect. SetupUI checks _debugRefly first, so -Refly
        /// runs with its own timings even if _debugFly were also set.
        /// </summary>
        private bool _debugFly;
        private bool _debugRefly;
        /// <summary>
        /// These defaults hold until -Fly or -Refly changes them. They are 10 seconds before a
        /// flight, 20 seconds of mission time, 10 seconds of random extra time and a refly count of
        /// -1, and SetupUI copies them onto the replan view model.
        /// </summary>
        private int _debugRepeatMissionTime = 10;
        private int _debugMissionTime = 20;
        private int _debugMissionRandom = 10;
        private int _debugReflyCount = -1;

        /// <summary>
        /// Set to "Camera Settings" at the start of CreateDataEvents. It names the storage group
        /// for camera settings and is also given to CameraSettingsEventGroup.SettingsGroup.
        /// </summary>
        private string _cameraConfigurationGroup;

        #endregion Member variables

        #region Constructor

        /// <summary>
        /// Startup runs in a fixed order. Each step reads fields set by the steps before it, and
        /// progress advances in steps of 5.
        /// </summary>
        public GlobalConfigurator(IProgress progress, string releaseType, StartupEventArgs args)
        {
            // The release type is kept before the first log line so that the line can include it.
            _releaseType = releaseType;

            Logger.LogInformation($"iXFlight Version: {SemanticVersion.Version} {_releaseType}");

            try
            {
                // The manager must exist before CreateDataEvents, which hands it groups as they
                // are built.
                _iXFlightManager = new IXFlightManager();

                // Every progress step below adds this amount. The unlicensed branches add
                // multiples of it so that the total stays the same.
                int increment = 5;
                // Parsed once from the startup arguments and stored on App. Every later flag check
                // reads that stored instance.
                var arguments = new ProgramArguments(args);
                ((App)Application.Current).CommandLineArguments = arguments;
                // This flag has to be read before CreateDataEvents runs, because
                // CaptureEngineEvents receives _treatMultiHeadAsSeparateCameras when it is built
                // there. Setting it any later has no effect.
                if (((App)System.Windows.Application.Current).CommandLineArguments.IsNamedParameter("-NoMultiHead"))
                {
                    _treatMultiHeadAsSeparateCameras = true;
                    Logger.LogInformation("-=-=-=- iXFlight Pro NoMultiHead Enabled! -=-=-=-");
                }

                // Each IncrementProgress assignment advances the splash progress by the given
                // amount, and the ProgressText assignments change the visible step label.
                progress.IncrementProgress = increment;
                progress.ProgressText = "Checking License";
                // The license logger is set before the license setup, so messages from that setup
                // are captured.
                SeldeTra.Logger.SetLogger(new Infrastructure.Logging.SeldeTraLogger());
                LicenseManager.Setup(LicenseManager.ProductId.iXFlightPro, false);

                // The camera-control result is overwritten on the next line by the flight
                // management result, so both flags end up equal for the rest of startup.
                bool hasLicenseForCameraControl = LicenseManager.IsFeatureAvailable(LicenseManager.Feature.CameraControl);
                bool hasLicenseForFlightManagement = LicenseManager.IsFeatureAvailable(LicenseManager.Feature.FlightManagement);
                hasLicenseForCameraControl = hasLicenseForFlightManagement; // Future may entail, camera control but not fm

                progress.IncrementProgress = increment;
                if (hasLicenseForFlightManagement)
                {
                    progress.ProgressText = "Apply License";
                    // The decoded license strings must be set before any map renderer or plan
                    // factory is created further down.
                    InstallLicense();
                }
                progress.IncrementProgress = increment;
                progress.ProgressText = "Create Windows";
                progress.IncrementProgress = increment;
                // The strings are loaded before logs and event groups are created, so data objects
                // built from here on can look up their texts.
                LoadStrings();
                progress.IncrementProgress = increment;
                // The operation, flight plan and mission execution logs must exist before the plan
                // factories, the image handler factory and FlightManager, which all receive them.
                CreateLogs();
                // The sweep covers the debug log, GPS, diagnostics and images folders. The mission
                // folder, where CreateLogs writes, is not touched.
                ClearOldLogs();
                progress.ProgressText = "Opening Cameras";
                progress.IncrementProgress = increment;
                // Every event group is built here. ExceptionManager, the window manager, the skins
                // and all the managers below read these groups, so this call must stay ahead of
                // them.
                CreateDataEvents();

                // The instance is not stored. It is given only the flight control group.
                new ExceptionManager(_flightControlEventGroup);

                // The message box service is given _userDisplayEventGroup.MainWindowPosition, so
                // this call must come after CreateDataEvents.
                CreateWindowManager();
                progress.IncrementProgress = increment;
                // Skins bind to the UI configuration and TerraLens view groups, so they must be
                // created after CreateDataEvents.
                CreateSkins();

                if (hasLicenseForFlightManagement)
                {
                    // The GeoJSON source plugin is loaded before the GeoJSON plan factory is
                    // built.
                    SolviZa.Utils.LoadPlugin("GeoJsonSource.dll");

                    // With -UIDesign the project, replan and flight managers, the image handler
                    // factory and the report viewport are not created. Those fields stay null and
                    // are passed as null to everything built after this point.
                    if (!((App)Application.Current).CommandLineArguments.IsNamedParameter("-UIDesign"))
                    {
                        // All four factories share the same flight control group, flight view
                        // group and flight plan log, so plans from any source report through the
                        // same events.
                        var shapeFileFactory = new IxPlanShapeFilesFactory(_flightControlEventGroup, _flightViewEventGroup, _flightPlanLog);
                        var geoJsonFactory = new IxPlanGeoJsonFactory(_flightControlEventGroup, _flightViewEventGroup, _flightPlanLog);
                        var ixdeVikFactory = new IxdeVikFlightPlanFactory(_flightControlEventGroup, _flightViewEventGroup, _flightPlanLog);
                        var anEmptyFlightPlanFactory = new EmptyFlightPlanFactory(_flightControlEventGroup, _flightViewEventGroup, _flightPlanLog);

                        // The plan manager receives the four factories, one for each plan source,
                        // in this order.
                        var flightPlanManager = new FlightPlanManager(shapeFileFactory, geoJsonFactory, ixdeVikFactory, anEmptyFlightPlanFactory);

                        // The project manager is given the post-flight group and the plan manager,
                        // so opening a project runs through the factories above.
                        _projectManager = new ProjectManager(_postFlightEventGroup, flightPlanManager);
                        // The replan manager keeps the active camera count event itself, not a
                        // snapshot of its value.
                        _replanManager = new ReplanManager(_replanEventGroup, _projectManager, _cameraSystemSettingsEventGroup.ActiveCamerasCount);

                        // These references are handed over now so that later steps and the
                        // recovery checks at the end of the constructor can reach both managers.
                        _iXFlightManager.ProjectManager = _projectManager;
                        _iXFlightManager.ReplanManager = _replanManager;

                        progress.ProgressText = "Create Map View";
                        progress.IncrementProgress = increment;
                        progress.ProgressText = "Create FlightManager";
                        progress.IncrementProgress = increment;
                        // FlightManager takes _replanManager and _projectManager, so they must
                        // exist before this call. The image handler factory below in turn takes
                        // FlightManager.
                        CreateIxFlightManager();

                        // The factory receives the GPS speed, simulation flag and test-mode flag
                        // as live events, not as values, along with FlightManager and the active
                        // cameras.
                        _imageHandlerFactory = new ImageHandlerFactory(
                            _captureEngineEventGroup,
                            _cameraSystemEventGroup,
                            _cameraSystemSettingsEventGroup,
                            _flightControlEventGroup,
                            _flightViewEventGroup,
                            _gpsDataEventGroup.Speed,
                            _flightModeSettingsEventGroup.IsSimulationActive,
                            _flightModeSettingsEventGroup.IsInTestMode,
                            _operationLog,
                            _activeCameras,
                            FlightManager);
                    
                        progress.ProgressText = "Create Pilot View";
                        progress.IncrementProgress = increment;
                        // The report viewport is created only in this branch. Without it,
                        // MissionReportManager receives null.
                        CreateIXReportViewport();                                       
                    }

                    progress.IncrementProgress = increment;
                    // The GPS manager takes _projectManager, so it is built after the block above.
                    // With -UIDesign it receives null.
                    CreateGps();

                    // This handler reads the GPS time and position events that CreateDataEvents
                    // has already linked.
                    CreateSunAngleEventHandler();
                    // The monitor is given the shared flight view group, not a window-specific
                    // copy.
                    CreateDiskSpaceMonitor(_flightViewEventGroup);
                    UnexpectedShutdownMonitor.CheckForUnexpectedShutdowns();
                    
                    // The preview cache is set up only with the flight management license.
                    IXImageIIQ.SetupPreviewCache();

                    progress.IncrementProgress = increment;
                    // The mount manager must exist before SetupUI, because the mount status view
                    // model takes it together with the GPS manager.
                    CreateMount();
                }
                else
                {
                    // This keeps the progress total the same without the flight management
                    // license. It stands for the five increments the licensed branch makes.
                    progress.IncrementProgress = increment * 5;    // FlightManager
                }

                if (hasLicenseForCameraControl)
                {
                    progress.IncrementProgress = increment;
                    // The hardware control and web protocol shared instances are set up only here,
                    // and they read groups built in CreateDataEvents.
                    CreateHwCameraControl();
                    progress.IncrementProgress = increment;
                    PrepareWebProtocol();
                    // The swapper and the simulator need the flight mode settings group. The
                    // simulator also needs the image handler factory, which may be null here.
                    CreateFlightModeSettingsSwapper();
                    CreateCapturePipelineSimulator();
                }
                else
                {
                    // This matches the two increments the licensed camera-control branch makes.
                    progress.IncrementProgress = increment * 2; // WebProtocol + FlightModeSettingsSwapper + CapturePipelineSimulator
                }

                // Resource monitoring starts whatever licenses are present.
                var resourceMonitor = new ResourceMonitor();
                // The monitor is started and not stored.
                resourceMonitor.Start();

                progress.ProgressText = "Configure User Interface";
                progress.IncrementProgress = increment;

                // SetupUI reads every field set above. It returns the main window view model,
                // which is shown next.
                var mainWindow = SetupUI(hasLicenseForCameraControl, hasLicenseForFlightManagement);
                progress.IncrementProgress = increment;
                // The continuation runs only once the main window has been shown. The message box
                // owner is then set and popups are allowed to appear. Popups raised before this
                // point are raised while AppIsReady is still false.
                _windowManager.ShowWindowAsync(mainWindow).ContinueWith(_ =>
                {
                    // GetView returns the view that Caliburn.Micro attached to the model. If it is
                    // not a Window, the message box owner stays unset.
                    var window = mainWindow.GetView() as Window;

                    if (window != null)
                        MessageBoxViewModel.Owner = window;

                    PopupMessage.AppIsReady = true;
                });

                if (_storage.ErrorMessageTitle != null && _storage.ErrorMessageTitle != null)
                {
                    PopupMessage.Show(_storage.ErrorMessageTitle, _storage.ErrorMessage);
                }

                // The recovery and continue-after-pause checks run only after the UI exists, so
                // they can show their screens.
                _iXFlightManager.CheckIfRecoveryNeeded();
                // This runs after the recovery check and before the shutdown marker is removed in
                // SetupRecovery.
                _iXFlightManager.CheckIfContinueAfterPauseNeeded();

                // The unexpected-shutdown marker is deleted only after the recovery checks above
                // have run.
                SetupRecovery();

                // This is the last call, made once every manager, view and recovery check is in
                // place.
                _iXFlightManager.OnInitializationDone();
            }
            catch (Exception e)
            {
                // Any failure during startup is logged with its full message chain and then
                // rethrown, so construction never half-succeeds.
                Logger.LogError("Unable to initialize system, exception: " + e.UnwindedMessage());
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
        }

        #endregion Constructor

        #region Private methods

        /// <summary>
        /// Builds every view model in dependency order and returns the main window view model.
        /// Status view models come first, then the settings view, the post-flight, pre-flight and
        /// replan views, the previews and the flight workplace, then the main window and pilot
        /// window. Command-line overrides are applied last, once the project selector exists. The
        /// license flags decide which parts are built, and parts left out are passed on as null.
        /// </summary>
        [SuppressMessage("ReSharper", "StringLiteralTypo")]
        private Screen SetupUI(bool licenseCameraControl, bool licenseFlightManagement)
        {
            // The test view model is added to the keyboard manager before the other clients.
            _globalKeyboardManager = new GlobalKeyboardManager();
            // One license view model is shared by the project selector and the main window.
            var licenseViewModel = new LicenseViewModel();

            // Every status view model receives CurrentSkinName so that it can follow skin changes.
            _gpsDeviceStatusViewModel = new GpsDeviceStatusViewModel(_gpsDataEventGroup, _flightViewEventGroup, _uiConfigurationEventGroup.CurrentSkinName);

            // The mount status view model takes both managers, which are null without the flight
            // management license.
            _mountDeviceStatusViewModel = new MountDeviceStatusViewModel(_mountDataEventGroup, _mountSettingsEventGroup,
                                                                        _gpsDataEventGroup, _gpsManager, _mountManager, _uiConfigurationEventGroup.CurrentSkinName);

            // The camera status view model takes the image handler factory and the project
            // manager, which may both be null.
            _camerasStatusViewModel = new CamerasStatusViewModel(_captureEngineEventGroup, _cameraSystemEventGroup, _imageHandlerFactory, _cameraSystemConfigurationManager,
                                                                 _projectManager, _uiConfigurationEventGroup.CurrentSkinName);

            // The hardware control status follows EnableHwCaptureControl, the same event that
            // -Trigger sets in ProcessCommandLineArgs.
            _hwControlStatusViewModel = new HwControlStatusViewModel(_cameraSystemEventGroup, _flightControlEventGroup.EnableHwCaptureControl,
                                                                     _uiConfigurationEventGroup.CurrentSkinName);

            // Without the flight management license this view model stays null and is passed on as
            // null.
            if (licenseFlightManagement)
                _flightPlanStatusViewModel = new FlightPlanStatusViewModel(_projectManager, FlightManager, _flightViewEventGroup.FlightPlanStatusDataEvent, _uiConfigurationEventGroup.CurrentSkinName);

            _hostComputerStatusViewModel = new HostComputerStatusViewModel(_uiConfigurationEventGroup.CurrentSkinName);

            _temperatureDeviceViewModel = new TemperatureDeviceViewModel(_captureEngineEventGroup, _flightViewEventGroup, _uiConfigurationEventGroup.CurrentSkinName);

            // The test view model keeps the keyboard manager and the project manager, which may be
            // null.
            _testViewModel = new TestViewModel(_globalKeyboardManager, _flightViewEventGroup, _projectManager, _testEventGroup);
            _globalKeyboardManager.AddClient(_testViewModel);
            _dataEventScreenViewModel = new DataEventScreenViewModel();
            // The recorder is given the debug log folder, which is also swept for files older than
            // 30 days.
            _dataEventRecorderViewModel = new DataEventRecorderViewModel(((App)Application.Current).DebugLogFolder);

            // The settings view is built before the main view models, because most of them take
            // it.
            var settingsMainViewModel = CreateSettingsView();

            if (licenseCameraControl)
            {
                // Group sync is set up only with the camera-control license, after the capture
                // engine and camera system settings groups exist.
                CreateTheGroupSyncManager();
            }            

            // The post-flight view model is built in every license case and handed to the manager.
            // It also feeds the mission report manager and the replan view below.
            var postFlightViewModel = new PostFlightViewModel(
                    _postFlightEventGroup,
                    _gpsPortSettingsEventGroup,
                    _projectManager
                );
            _iXFlightManager.PostFlightViewModel = postFlightViewModel;

            PreFlightViewModel preFlightViewModel = null;
            ReplanViewModel replanViewModel = null;

            // Without the flight management license the pre-flight and replan view models stay
            // null. The main window then receives null for both.
            if (licenseFlightManagement)
            {
                // The report manager receives _reportViewport, which is null with -UIDesign,
                // together with _storage.
                _missionReportManager = new MissionReportManager(_reportViewport, _projectManager, _postFlightEventGroup,
                                                                postFlightViewModel, _flightPlanLog, _storage);
                _iXFlightManager.MissionReportManager = _missionReportManager;

                // The pre-flight view model only aggregates the status view models built above,
                // including the flight plan status view model, which exists in this branch.
                preFlightViewModel = new PreFlightViewModel(_imageHandlerFactory, _camerasStatusViewModel, _flightPlanStatusViewModel, 
                                                            _gpsDeviceStatusViewModel, _hwControlStatusViewModel, _mountDeviceStatusViewModel, 
                                                            _hostComputerStatusViewModel, _temperatureDeviceViewModel);

                // The replan view model receives five callbacks from _iXFlightManager as method
                // groups. Flying, replanning during flight, pausing, ending a flight and archiving
                // all go back through that manager.
                replanViewModel = new ReplanViewModel(_terralensViewsEventGroup, _replanEventGroup, _replanManager, _missionReportManager, _captureEngineEventGroup,
                                                postFlightViewModel, preFlightViewModel, _flightControlEventGroup, _postFlightEventGroup, _windowManager,
                                                _iXFlightManager.OnFlyMission, _iXFlightManager.OnApplyReplanDuringFlight, _iXFlightManager.OnPauseFlight,
                                                _iXFlightManager.OnEndOfFlightProcedure, _iXFlightManager.ArchiveMissions);
                _iXFlightManager.ReplanViewModel = replanViewModel;

                // _replanManager is null with -UIDesign even when this branch runs.
                if (_replanManager != null)
                    _replanManager.ReplanViewModel = replanViewModel;
            }

            // Two separate log views are built, one over the operation log buffer and one over the
            // bad-footprint buffer.
            var logViewModel = new LogViewModel(_operationLogBufferSink);
            var badFootprintLogViewModel = new LogViewModel(_badFootprintsLogBufferSink);

            if (licenseFlightManagement)
            {
                // The operator map view model is built only with the flight management license.
                // The manager then receives it and the stored RenderingMode event.
                _terraLensViewModel = new TerraLensViewModel(_flightControlEventGroup, _userDisplayEventGroup, _flightViewDisplayEventGroup, _gpsSimulatorEventGroup, _terralensViewsEventGroup);
                _iXFlightManager.TerraLensOperatorViewModel = _terraLensViewModel;
                _iXFlightManager.SetupDataEvents(_userDisplayEventGroup.RenderingMode);

            }

            // The operator view and the pilot view each get a copy of the shared flight view
            // group. The copy's size, font and LED settings are swapped for that window's own
            // events, so the two windows can be scaled separately.
            var operatorViewFlightViewEventGroup = new FlightViewEventGroup(_flightViewEventGroup)
            {
                LineDeviationNoOfLedsDataEvent = _flightWindowsSpecificViewEventGroup.LineDeviationNoOfLedsDataEvent,
                FlightViewFontSize = _flightWindowsSpecificViewEventGroup.FlightViewFontSize,
                WindowScaleHeight = _flightWindowsSpecificViewEventGroup.WindowScaleHeight,
                WindowScaleWidth = _flightWindowsSpecificViewEventGroup.WindowScaleWidth,
                FlightViewUiSize = _flightWindowsSpecificViewEventGroup.FlightViewUiSize,
                VerticalSpeedIndicatorWidth = _flightWindowsSpecificViewEventGroup.VerticalSpeedIndicatorWidth,
                ShowVerticalSpeedIndicator = _flightWindowsSpecificViewEventGroup.ShowVerticalSpeedIndicator
            };
            // The pilot copy differs from the operator copy only in the seven events swapped from
            // the pilot window group.
            var pilotViewFlightViewEventGroup = new FlightViewEventGroup(_flightViewEventGroup)
            {
                LineDeviationNoOfLedsDataEvent = _pilotWindowsSpecificViewEventGroup.LineDeviationNoOfLedsDataEvent,
                FlightViewFontSize = _pilotWindowsSpecificViewEventGroup.FlightViewFontSize,
                WindowScaleHeight = _pilotWindowsSpecificViewEventGroup.WindowScaleHeight,
                WindowScaleWidth = _pilotWindowsSpecificViewEventGroup.WindowScaleWidth,
                FlightViewUiSize = _pilotWindowsSpecificViewEventGroup.FlightViewUiSize,
                VerticalSpeedIndicatorWidth = _pilotWindowsSpecificViewEventGroup.VerticalSpeedIndicatorWidth,
                ShowVerticalSpeedIndicator = _pilotWindowsSpecificViewEventGroup.ShowVerticalSpeedIndicator
            };

            // The same two event instances are handed to both the exposure control and the
            // previews view models, so a change made in one is seen by the other.
            var markedBad = new DataEvent<bool>("MarkedBad", false);
            var liveViev = new DataEvent<bool>("LiveView", false);

            // The exposure control view model is built inline and passed as the first argument. It
            // gets the same SelectedCamera, MarkedBad, LiveView and ShowTestModeSettings events as
            // the previews view model.
            var previewsViewModel = new PreviewsViewModel(
            new ExposureControlViewModel(
                _windowManager, _globalKeyboardManager, _captureEngineEventGroup,
                                                        _cameraSystemSettingsEventGroup,
                                                        _uiConfigurationEventGroup.CurrentSkinName,
                                                        _flightViewDisplayEventGroup.SelectedCamera,
                                                        _flightControlEventGroup.UserRequestTrigger,
                                                        _userDisplayEventGroup.UnloadProject,
                                                        markedBad,
                                                        liveViev,
                                                        _uiConfigurationEventGroup.ShowTestModeSettings,
                                                        _flightControlEventGroup.LinkCameras
                                                        ),
                _flightControlEventGroup,
                _flightViewEventGroup,
                _cameraSystemSettingsEventGroup,
                _testEventGroup,
                _cameraSystemConfigurationManager,
                _activeCameras, _userDisplayEventGroup.PreviewUseIIQFileInitially,
                _flightViewDisplayEventGroup.SelectedCamera,
                _userDisplayEventGroup.HistoryShowAllImages,
                markedBad,
                liveViev,
                _uiConfigurationEventGroup.ShowTestModeSettings);

            // The previews view model is handed to the manager in every license case.
            _iXFlightManager.PreviewsViewModel = previewsViewModel;

            // The main view stays null when neither license is present.
            ClosableViewModel mainFunctionalityViewModel = null;                        

            if (licenseFlightManagement)
            {
                // _gpsManager is not null here because CreateGps runs whenever the flight
                // management license is present, with or without -UIDesign. The view receives the
                // operator copy of the flight view group.
                var flightViewModel = new FlightViewModel(_windowManager, _globalKeyboardManager, _terraLensViewModel, _gpsManager.GpsSimulatorModel,
                                                operatorViewFlightViewEventGroup, _flightControlEventGroup,
                                                _userDisplayEventGroup, _flightViewDisplayEventGroup, _gpsSimulatorEventGroup, _gpsPortSettingsEventGroup,
                                                _terralensViewsEventGroup, _cameraSystemEventGroup, _cameraSystemSettingsEventGroup,
                                                _thirdPartyAppsEventGroup, _replanEventGroup, _uiConfigurationEventGroup,
                                                _gpsDeviceStatusViewModel, _mountDeviceStatusViewModel, _hwControlStatusViewModel, _temperatureDeviceViewModel,
                                                _flightPlanStatusViewModel, _camerasStatusViewModel, replanViewModel,
                                                logViewModel, badFootprintLogViewModel,
                                                _iXFlightManager.SetupReplanScreenDuringFlight);

                // The flight workplace combines the settings, previews and flight views, and it
                // takes the stored PreviewSplit and FlightSplit events.
                mainFunctionalityViewModel = new UiFlightManagementViewModel(settingsMainViewModel,
                        _userDisplayEventGroup.PreviewSplit,
                        _userDisplayEventGroup.FlightSplit,
                        _flightViewEventGroup.IsInCaptureSequence,
                        _flightControlEventGroup.OwnShipOnFlightLine,
                        previewsViewModel,
                        flightViewModel);

                // The replan view is given the flight workplace after that workplace has been
                // created.
                replanViewModel.FlightWorkplace = mainFunctionalityViewModel;
                // The project selector receives the replan view model and the manager's
                // OnOpenProject callback. ProcessCommandLineArgs later drives it to open a
                // project.
                _selectProjectViewModel = new SelectProjectViewModel(_projectManager, settingsMainViewModel, licenseViewModel, replanViewModel, 
                                                                _flightControlEventGroup, _uiConfigurationEventGroup.ShowTestModeSettings, _iXFlightManager.OnOpenProject);

                _iXFlightManager.SelectProjectViewModel = _selectProjectViewModel;
            }
            else if(licenseCameraControl)
            {
                // The preview-only workplace is built when only the camera-control flag is set. It
                // receives the same MarkedBad event as the previews view.
                mainFunctionalityViewModel = new UiPreviewViewModel(settingsMainViewModel, _captureEngineEventGroup, _cameraSystemSettingsEventGroup, 
                                                        _userDisplayEventGroup.PreviewCameraPositionSelector, _uiConfigurationEventGroup.CurrentSkinName, 
                                                        _flightControlEventGroup.UserRequestTrigger, markedBad);
            }

            // Terminate is passed as a delegate, so the main window can run the whole teardown.
            // End-of-mission and shutdown go through the manager's callbacks.
            var mainWindowViewModel = new UiMainWindowViewModel(_globalKeyboardManager, Terminate,
                                                                _flightModeSettingsEventGroup, _gpsPortSettingsEventGroup,
                                                                licenseViewModel, _selectProjectViewModel, settingsMainViewModel,
                                                                mainFunctionalityViewModel, preFlightViewModel, postFlightViewModel,
                                                                _userDisplayEventGroup.MainWindowPosition,
                                                                _replanManager,
                                                                replanViewModel,
                                                                _iXFlightManager.OnEndMission, _iXFlightManager.OnApplicationShutdown);
            _iXFlightManager.MainView = mainWindowViewModel;

            if (licenseFlightManagement)
            {
                // The pilot map view model is created only with the flight management license and
                // shared with the manager.
                _terraLensPilotViewModel = new TerraLensPilotViewModel();
                _iXFlightManager.TerraLensPilotViewModel = _terraLensPilotViewModel;

                // The pilot window uses the pilot copy of the flight view group and the pilot
                // display group, so it can be sized and styled apart from the operator window.
                _pilotWindowViewModel = new PilotWindowViewModel(pilotViewFlightViewEventGroup, _flightControlEventGroup, _userDisplayEventGroup, _pilotViewDisplayEventGroup,
                                                            _cameraSystemEventGroup, _cameraSystemSettingsEventGroup, _terralensViewsEventGroup, _terraLensPilotViewModel, _globalKeyboardManager);

                // ShowPilotWindow starts from the stored ShowPilotWindowAtStart value before the
                // controller reads it. ShowPilotWindow itself is never registered with storage, so
                // changes made while running do not carry over to the next start.
                _userDisplayEventGroup.ShowPilotWindow.Data = _userDisplayEventGroup.ShowPilotWindowAtStart.Data;
                // The controller watches ShowPilotWindow, which was just set from its stored start
                // value.
                _pilotWindowController = new PilotWindowController(_windowManager, _userDisplayEventGroup.ShowPilotWindow, _pilotWindowViewModel);

                // The pilot viewport stops updating whenever a mission ends.
                if (FlightManager != null)
                    FlightManager.OnEndMission += _pilotWindowViewModel.StopUpdatingViewport;
            }

            // The listener is built in every license case, after the capture engine group exists.
            _camerasMessagesListener = new CamerasMessagesListener(_captureEngineEventGroup);

            // This call must run after _selectProjectViewModel exists, because it may open a
            // project through it. The debug flags it sets are read just below.
            ProcessCommandLineArgs(_selectProjectViewModel, licenseCameraControl, licenseFlightManagement);

            // _debugRefly and _debugFly are set only by ProcessCommandLineArgs. That method
            // returns early unless both licenses are present, so replanViewModel has always been
            // created when either flag is true.
            if (_debugRefly)
            {
                replanViewModel.DebugFlightTimeSeconds = _debugMissionTime;
                replanViewModel.DebugFlightTimeRandomSeconds = _debugMissionRandom;
                replanViewModel.DebugTimeBeforeFlightSeconds = _debugRepeatMissionTime;
                replanViewModel.DebugReflyCount = _debugReflyCount;
                replanViewModel.StartDelayedFlying();
            }
            else if (_debugFly)
            {
                // With -Fly this sets a 2 second wait before the flight, 0 seconds of mission
                // time, 0 random seconds and one refly.
                replanViewModel.DebugFlightTimeSeconds = _debugMissionTime;
                replanViewModel.DebugFlightTimeRandomSeconds = _debugMissionRandom;
                replanViewModel.DebugTimeBeforeFlightSeconds = _debugRepeatMissionTime;
                replanViewModel.DebugReflyCount = _debugReflyCount;
                replanViewModel.StartDelayedFlying();
            }

            if (licenseFlightManagement)
            {
                // Keyboard clients other than the test view are added only with the flight
                // management license. This class is one of them and handles Ctrl+D.
                _globalKeyboardManager.AddClient(this);
                // The GPS simulator model and the TerraLens view model receive key events after
                // this class, in the order they are added.
                _globalKeyboardManager.AddClient(_gpsManager.GpsSimulatorModel);
                _globalKeyboardManager.AddClient(_terraLensViewModel);
            }

            // The test window opens at start only when -ShowTestWindow was given.
            if (_debugTestWindow && _testViewModel != null)
            {
                // OpenWindowWithModel shows the window if it is inactive or brings it to the front
                // otherwise.
                OpenWindowWithModel(_testViewModel);
            }

            // The caller shows this model through the window manager.
            return mainWindowViewModel;
        }

        /// <summary>
        /// Points the shared string lookup at the Strings resources embedded in the executing
        /// assembly.
        /// </summary>
        [SuppressMessage("ReSharper", "StringLiteralTypo")]
        private void LoadStrings()
        {
            Strings.StringResourceManager = new ResourceManager("iXFlight.Resources.Strings", Assembly.GetExecutingAssembly());
            // Data objects resolve their display texts through the same lookup, so this must run
            // before any event group or setting is created.
            DataObjectBase.Lookup = Strings.Lookup;
        }

        /// <summary>
        /// Registers the three skins and the switcher that applies the SkinName setting. It pushes
        /// skin colors into TerraLens view events, and it sets up the size resources derived from
        /// FontSize and CameraColumnWidth. It must run after CreateDataEvents, and each switcher
        /// needs its list filled before Initialize is called.
        /// </summary>
        private void CreateSkins()
        {
            // Skin resources
            var darkList = new List<string>
            {
                "/iXFlightPro;component/Resources/Skins/DarkSkin.xaml"
            };

            var lightList = new List<string>
            {
                "/iXFlightPro;component/Resources/Skins/LightSkin.xaml"
            };

            var nightList = new List<string>
            {
                "/iXFlightPro;component/Resources/Skins/NightSkin.xaml"
            };

            // Skin manager
            _skinManager = new SkinManager("Dark", darkList);
            _skinManager.AddSkin("Day", lightList);
            _skinManager.AddSkin("Night", nightList);

            // Skin switch utility for setting changes
            _skinSwitcher = new SkinSwitcher(_skinManager, _uiConfigurationEventGroup.SkinName, _uiConfigurationEventGroup.CurrentSkinName);

            // Skin specific colors to DataEvents
            var mapBackgroundColorSwitcher = new SkinColorToDataEventSwitcher(_terralensViewsEventGroup.MapBackgroundColor, "MapBackgroundColor");
            // Each color is applied once from the current skin and then again on every skin
            // change.
            mapBackgroundColorSwitcher.Update();
            _skinSwitcher.OnSkinChanged += mapBackgroundColorSwitcher.Update;

            // The corridor inside and border colors follow the same update-then-subscribe pattern
            // as the map background.
            var flightCorridorInsideColorSwitcher = new SkinColorToDataEventSwitcher(_terralensViewsEventGroup.FlightCorridorInsideColor, "MapCorridorInsideColor");
            flightCorridorInsideColorSwitcher.Update();
            _skinSwitcher.OnSkinChanged += flightCorridorInsideColorSwitcher.Update;

            var flightCorridorBorderColorSwitcher = new SkinColorToDataEventSwitcher(_terralensViewsEventGroup.FlightCorridorBorderColor, "MapCorridorBorderColor");
            flightCorridorBorderColorSwitcher.Update();
            _skinSwitcher.OnSkinChanged += flightCorridorBorderColorSwitcher.Update;

            // Setup font size switcher

            _skinParameterSwitcher = new SkinParameterSwitcher<double>(_uiConfigurationEventGroup.FontSize, "BaseFontSize");
            // Every derived size scales from the base font size, with 16 as the design size. At 16
            // this gives 20, and at the largest allowed size of 24 it gives 30.
            _skinParameterSwitcher.DerivedResourceList.Add("PopupMenuFontSize", (x) => x * 20.0 / 16.0);
            _skinParameterSwitcher.DerivedResourceList.Add("SettingFontSize", (x) => x * 1.0);
            _skinParameterSwitcher.DerivedResourceList.Add("SettingButtonFontSize", (x) => x * 20.0 / 16.0);
            // For example, the description and unit fonts are 14 at base 16 and 21 at base 24.
            _skinParameterSwitcher.DerivedResourceList.Add("SettingDescriptionFontSize", (x) => x * 14.0 / 16.0);
            _skinParameterSwitcher.DerivedResourceList.Add("SettingUnitFontSize", (x) => x * 14.0 / 16.0);
            _skinParameterSwitcher.DerivedResourceList.Add("SettingSectionFontSize", (x) => x * 1.0);
            _skinParameterSwitcher.DerivedResourceList.Add("SettingGroupFontSize", (x) => x * 1.0);
            _skinParameterSwitcher.DerivedResourceList.Add("SettingValueFontSize", (x) => x * 1.0);
            _skinParameterSwitcher.DerivedResourceList.Add("SettingNameFontSize", (x) => x * 1.0);
            _skinParameterSwitcher.DerivedResourceList.Add("SettingSearchLabelFontSize", (x) => x * 1.0);
            _skinParameterSwitcher.DerivedResourceList.Add("SettingSearchTextFontSize", (x) => x * 1.0);
            _skinParameterSwitcher.DerivedResourceList.Add("SettingSectionNavigationFontSize", (x) => x * 1.0);
            _skinParameterSwitcher.DerivedResourceList.Add("SettingGroupNavigationFontSize", (x) => x * 15.0 / 16.0);
            // The row height is 40 at base 16 and 50 at base 20. The setting height is 30 at base
            // 16.
            _skinParameterSwitcher.DerivedResourceList.Add("SettingRowHeight", (x) => x * 40 / 16.0);
            _skinParameterSwitcher.DerivedResourceList.Add("SettingHeight", (x) => x * 30 / 16.0);
            // This one has a fixed offset: 16 gives 16 × 1.8 + 15 = 43.8.
            _skinParameterSwitcher.DerivedResourceList.Add("SettingsNameMinHeight", (x) => x * 1.8 + 15.0);
            _skinParameterSwitcher.DerivedResourceList.Add("SettingsPopupHeight", (x) => x * 40 / 16.0);
            _skinParameterSwitcher.DerivedResourceList.Add("SettingsIndicatorHeight", (x) => x * 16 / 16.0);
            // The width grows faster than the font. 14 gives 14 × 193 / 16 = 168.875, 16 gives
            // 190, and 20 gives 240.
            _skinParameterSwitcher.DerivedResourceList.Add("SettingValueMinColumnWidth", (x) => x * (192 - (20 - x) / 2.0) / 16.0);
            _skinParameterSwitcher.DerivedResourceList.Add("SettingValueColumnWidth", (x) => x * 200 / 16.0);
            _skinParameterSwitcher.DerivedResourceList.Add("SettingNameColumnWidth", (x) => x * 500 / 16.0);
            _skinParameterSwitcher.DerivedResourceList.Add("SettingUnitColumnWidth", (x) => x * 100 / 16.0);
            // Large layout widths scale the same way. The slider break point is 950 at base 16 and
            // 1425 at base 24, and the main view width is 1500 at base 16 and 1312.5 at base 14.
            _skinParameterSwitcher.DerivedResourceList.Add("SettingShowSliderBreakPointWidth", (x) => x * 950 / 16.0);
            _skinParameterSwitcher.DerivedResourceList.Add("SettingSliderHeight", (x) => x * 48 / 16.0);
            _skinParameterSwitcher.DerivedResourceList.Add("SettingsMainViewWidth", (x) => x * 1500 / 16.0);
            _skinParameterSwitcher.DerivedResourceList.Add("SettingsNavigatorMaxBreakPointWidth", (x) => x * 1300 / 16.0);
            _skinParameterSwitcher.DerivedResourceList.Add("SettingsNavigatorMinBreakPointWidth", (x) => x * 900 / 16.0);
            _skinParameterSwitcher.DerivedResourceList.Add("SettingGroupColumnWidth", (x) => x * 600 / 16.0);
            // The screen title is 24 at base 16 and 36 at base 24.
            _skinParameterSwitcher.DerivedResourceList.Add("ScreenTitleSize", (x) => x * 24.0 / 16.0);
            _skinParameterSwitcher.DerivedResourceList.Add("ScreenMessageSize", (x) => x * 16.0 / 16.0);
            _skinParameterSwitcher.DerivedResourceList.Add("CameraSettingNameFontSize", (x) => x * 1.0);
            // This ratio is based on 14, not 16. A base of 16 gives about 13.71.
            _skinParameterSwitcher.DerivedResourceList.Add("CameraSettingSectionNameFontSize", (x) => x * 12.0 / 14.0);
            _skinParameterSwitcher.DerivedResourceList.Add("CameraTitleFontSize", (x) => x * 1.0);
            _skinParameterSwitcher.DerivedResourceList.Add("CameraSettingTitleWidth", (x) => x * 200.0 / 16.0);
            // The camera setting and camera name heights are 52 at base 16 and 65 at base 20.
            _skinParameterSwitcher.DerivedResourceList.Add("CameraSettingHeight", (x) => x * 52.0 / 16.0);
            _skinParameterSwitcher.DerivedResourceList.Add("CameraNameTitleHeight", (x) => x * 52.0 / 16.0);
            _skinParameterSwitcher.DerivedResourceList.Add("CameraNameTitleHeightDouble", (x) => x * 52.0 / 16.0);
            _skinParameterSwitcher.DerivedResourceList.Add("CameraSettingValueMinWidth", (x) => x * 140.0 / 16.0);
            _skinParameterSwitcher.DerivedResourceList.Add("CameraSettingSectionHeight", (x) => x * 15.0 / 16.0);
            // Every derived entry must be added before Initialize, so all of them are present when
            // the switcher starts.
            _skinParameterSwitcher.Initialize();

            // This switcher watches both FontSize and CameraColumnWidth, so either setting can
            // change the derived width.
            _skin2ParameterSwitcher = new Skin2ParameterSwitcher<double>(_uiConfigurationEventGroup.FontSize, _uiConfigurationEventGroup.CameraColumnWidth);
            // The width scales with both the font size and the camera column width. A font of 16
            // with width 1 gives 250, and a font of 20 with width 3 gives 937.5.
            _skin2ParameterSwitcher.DerivedResourceList.Add("CameraSettingWidth", (x1, x2) => x1 * x2 * 250.0 / 16.0);
            _skin2ParameterSwitcher.Initialize();

            // Setup thickness switcher
            _skinThicknessShifter = new SkinParameterThichnessSwitcher(_uiConfigurationEventGroup.FontSize);
            // The margin factors are passed through unchanged. Their meaning is defined by
            // SkinParameterThichnessSwitcher.
            _skinThicknessShifter.DerivedResourceList.Add("CameraSettingsSectionLabelMargin",
                new SkinParameterThichnessSwitcher.Factors(5, 1, 10, 0, 0, -0.8, 0, 0, 1));
            // The single thickness entry is added before Initialize, as with the other switchers.
            _skinThicknessShifter.Initialize();
        }

        /// <summary>
        /// This runs only with the flight management license. The decoded license lines must reach
        /// TerraLens before any map or renderer is created.
        /// </summary>
        private void InstallLicense()
        {
            // Each line in licenseLines is decoded one at a time, and the results keep the same
            // order.
            var license = new List<string>();
            foreach (var s in TerraLensLicense.licenseLines)
            {
                license.Add(Encrypt.Decode(s, "<license-decode-key>"));
            }

            // The whole decoded list is handed over in one call.
            SolviZa.Utils.setLicenseStrings(license);
        }

        private void CreateLogs()
        {
            // Log buffer updates are posted to the UI dispatcher, so the log views can be fed from
            // any thread.
            void RunOnUi(Action action) => System.Windows.Application.Current.Dispatcher.BeginInvoke(action);

            // The image log has no buffer sink, so it writes to its file only and feeds no log
            // view.
            _imageLog = new ApplicationLog("ImageLog", ((App)Application.Current).MissionFolder, "ImageLog.txt");
            // The operation, flight plan and bad footprint logs each keep up to 2000 entries in a
            // buffer for the log views.
            _operationLogBufferSink = new BufferSink(maxBufferSize: 2000, runOnUi: RunOnUi);
            // The operation log passes null and two false flags before its buffer sink. The flight
            // plan and bad-footprint logs use the same argument pattern.
            _operationLog = new ApplicationLog("OperationLog", ((App)Application.Current).MissionFolder, "OperationLog.txt", null, false, false, _operationLogBufferSink);
            _flightPlanLogBufferSink = new BufferSink(maxBufferSize: 2000, runOnUi: RunOnUi);
            _flightPlanLog = new ApplicationLog("FlightPlanLog", ((App)Application.Current).MissionFolder, "FlightPlanLog.txt", null, false, false, _flightPlanLogBufferSink);
            _badFootprintsLogBufferSink = new BufferSink(maxBufferSize: 2000, runOnUi: RunOnUi);
            _badFootprintsLog = new ApplicationLog("BadFootprintsLog", ((App)Application.Current).MissionFolder, "BadFootprintsLog.txt", null, false, false, _badFootprintsLogBufferSink);
            // The mission execution log has no buffer sink. It is passed only to FlightManager.
            _missionExecutionLog = new ApplicationLog("MissionExecutionLog", ((App)Application.Current).MissionFolder, "MissionExecutionLog.txt");
        }

        /// <summary>
        /// Files are removed based on creation time. A missing folder is skipped, and a file that
        /// cannot be read or deleted is logged and skipped without stopping the sweep.
        /// </summary>
        private void ClearOldLogs()
        {
            // A local helper that deletes every file in one folder whose creation time is at least
            // the given number of whole days ago.
            void DeleteFilesOlderThen(int days, string folder)
            {
                if (!Directory.Exists(folder))
                    return;

                // The empty default means a failed listing leaves nothing to delete. The catch
                // returns anyway.
                var files = Array.Empty<string>();
                try { files = Directory.GetFiles(folder); }
                catch (Exception e)
                {
                    Logger.LogWarning("GlobalConfigurator: failed getting files from folder " + folder + ". " + e.Message);
                    return;
                }

                foreach (var file in files)
                {
                    try
                    {
                        // Creation time is used, so a file that is still being appended to is
                        // deleted once it was created long enough ago.
                        var time = File.GetCreationTime(file);
                        // TimeSpan.Days counts whole days only. A file 29.9 days old is kept, and
                        // one 30.0 days old is deleted.
                        if ((DateTime.Now - time).Days >= days)
                            File.Delete(file);
                    }
                    catch (Exception e)
                    {
                        Logger.LogWarning("GlobalConfigurator: failed deleting file " + file + ". " + e.Message);
                    }
                }
            }

            // The debug log, GPS, diagnostics and image folders each keep 30 days of files.
            DeleteFilesOlderThen(30, ((App)Application.Current).DebugLogFolder);
            DeleteFilesOlderThen(30, ((App)Application.Current).GpsFolder);
            DeleteFilesOlderThen(30, ((App)Application.Current).Diagnostics);
            DeleteFilesOlderThen(30, ((App)Application.Current).ImagesFolder);
        }

        /// <summary>
        /// Builds the flight manager from nearly every event group, the replan and project managers
        /// and three logs. It adds log markers around each mission and hands the instance to
        /// _iXFlightManager.
        /// </summary>
        private void CreateIxFlightManager()
        {
            FlightManager = new FlightManager(_flightControlEventGroup, _flightViewEventGroup, _flightModeSettingsEventGroup, _terralensViewsEventGroup,
                                            _userDisplayEventGroup, _gpsDataEventGroup, _gpsSimulatorEventGroup, _cameraSystemSettingsEventGroup,
                                            _cameraSystemEventGroup, _webProtocolEventGroup, _postFlightEventGroup, _captureEngineEventGroup, _mountDataEventGroup,
                                            _replanEventGroup, _replanManager, _projectManager, _flightPlanLog, _operationLog, _missionExecutionLog);

            // These handlers only log separators around each mission. SetupUI also subscribes the
            // pilot viewport to OnEndMission.
            FlightManager.OnStartMission += () => { Logger.LogDebug("== Start Mission ============================"); };
            FlightManager.OnEndMission += () => { Logger.LogDebug("== End Mission ============================"); };

            _iXFlightManager.FlightManager = FlightManager;
        }
        
        /// <summary>
        /// Sets up an offscreen OpenGL renderer with a centered origin, 4x anti-aliasing and linear
        /// filtering, and wraps it in a 2D viewport for report images. The resulting ReportViewport
        /// is disposed in Terminate.
        /// </summary>
        private void CreateIXReportViewport()
        {
            var renderer = new SolviZa.OpenGLOffscreenRenderer();

            renderer.setOrigin(SolviZa.OpenGLRenderer.Origin.Center);
            renderer.setAntiAliasing(SolviZa.OpenGLRenderer.AntiAliasing.x4);
            renderer.setFiltering(SolviZa.OpenGLRenderer.Filtering.Linear);

            var viewport = new SolviZa.Viewport2D(renderer);
            _reportViewport = new ReportViewport(viewport);

        }

        /// <summary>
        /// Creates the window manager, switches on the custom busy cursor for every closable view
        /// model, and routes popup messages through a message box service that knows the main
        /// window position. It must run after CreateDataEvents, which creates that position event.
        /// </summary>
        private void CreateWindowManager()
        {
            _windowManager = new WindowManager();
            // This is a static setting, so it applies to every ClosableViewModel in the
            // application.
            P1WindowsFoundation.Window.ClosableViewModel.UseCustomBusyCursor = true;

            PopupMessage.Init(new MessageBoxService(_windowManager, _userDisplayEventGroup.MainWindowPosition));
        }


        /// <summary>
        /// Each group's static AccessLevelStorage must be set before that group is created. The
        /// string names given at registration are the keys for stored settings, so renaming one
        /// loses the value already stored under it.
        /// </summary>
        private void CreateDataEvents()
        {
            // Three storage groups are added. Every RegisterDataEvent call below names one of
            // them, and the group names must match these strings exactly.
            _cameraConfigurationGroup = "Camera Settings";
            _storage.AddGroup("System Settings", "General settings, UI, devices etc.", true, true, true);
            _storage.AddGroup(_cameraConfigurationGroup, "Camera settings, e.g. camera name, position, etc.", true, true, true);
            _storage.AddGroup("Camera System Configuration", "Camera System configuration, e.g. cameras layout", false, true, true);

            // These static settings must be in place before any camera settings group is created
            // elsewhere.
            CameraSettingsEventGroup.Storage = _storage;
            CameraSettingsEventGroup.SettingsGroup = _cameraConfigurationGroup;
            CameraSettingsEventGroup.AccessLevelStorage = _accessLevelStorage;

            FlightPlanDataEventGroup.Storage = _storage;

            FlightControlEventGroup.AccessLevelStorage = _accessLevelStorage;
            // CreateDataEvents is the first point where this group exists, and many later groups
            // are linked to its events.
            _flightControlEventGroup = new FlightControlEventGroup();

            // Each registration binds an event to a storage key and a group. Keys need not match
            // the property name; for example SubPlanIgnoreCaptureHoles is stored as
            // "SubPlan.IgnoreCaptureHoles".
            _storage.RegisterDataEvent(_flightControlEventGroup.CaptureDistanceTolerance, "CaptureDistanceTolerance", "System Settings", true, true);
            _storage.RegisterDataEvent(_flightControlEventGroup.CaptureOutsideAltitudeTolerance, "CaptureOutsideAltitudeTolerance", "System Settings", true, true);
            _storage.RegisterDataEvent(_flightControlEventGroup.EnableHwCaptureControl, "EnableHwCaptureControl", "System Settings", true, true);
            _storage.RegisterDataEvent(_flightControlEventGroup.NextFlightLineDelay, "NextFlightLineDelay", "System Settings", true, true);
            _storage.RegisterDataEvent(_flightControlEventGroup.SubPlanIgnoreCaptureHoles, "SubPlan.IgnoreCaptureHoles", "System Settings", true, true);
            _storage.RegisterDataEvent(_flightControlEventGroup.ExtraPoints, "ExtraPoints", "System Settings", true, true);
            _storage.RegisterDataEvent(_flightControlEventGroup.LinkCameras, "LinkCameras", "System Settings", true, true);
            _storage.RegisterDataEvent(_flightControlEventGroup.RequireDtmAndRoi, "RequireDtmAndRoi", "System Settings", true, true);
            _storage.RegisterDataEvent(_flightControlEventGroup.LargeFlightPlanThreshold, "LargeFlightPlanThreshold", "System Settings", true, true);            
            // The manager receives the flight control group before any other group exists.
            _iXFlightManager.FlightControlEventGroup = _flightControlEventGroup;

            UserDisplayEventGroup.AccessLevelStorage = _accessLevelStorage;
            _userDisplayEventGroup = new UserDisplayEventGroup();
            _storage.RegisterDataEvent(_userDisplayEventGroup.PilotViewShowFlightControls, "PilotViewShowFlightControls", "System Settings", true, true);
            _storage.RegisterDataEvent(_userDisplayEventGroup.ProjectViewShowFlightControls, "ProjectViewShowFlightControls", "System Settings", true, true);
            _storage.RegisterDataEvent(_userDisplayEventGroup.OrthoViewShowFlightControls, "OrthoViewShowFlightControls", "System Settings", true, true);
            _storage.RegisterDataEvent(_userDisplayEventGroup.HistoryShowAllImages, "HistoryShowAllImages,", "System Settings", true, true);
            // The stored key for ShowPilotWindowAtStart is "ShowPilotWindow". SetupUI copies its
            // value into the unstored ShowPilotWindow event.
            _storage.RegisterDataEvent(_userDisplayEventGroup.ShowPilotWindowAtStart, "ShowPilotWindow", "System Settings", true, true);
            _storage.RegisterDataEvent(_userDisplayEventGroup.PilotWindowFollowFlightView, "PilotWindowFollowsFlight", "System Settings", true, true);
            _storage.RegisterDataEvent(_userDisplayEventGroup.PlacePilotWindowOnSecondaryDisplay, "PlacePilotWindowOnSecondaryDisplay", "System Settings", true, true);
            _storage.RegisterDataEvent(_userDisplayEventGroup.PreviewUseIIQFileInitially, "PreviewUseIIQFileInitially", "System Settings", true, true);
            _storage.RegisterDataEvent(_userDisplayEventGroup.PreviewSplit, "PreviewSplit", "System Settings", true, true);
            _storage.RegisterDataEvent(_userDisplayEventGroup.FlightSplit, "FlightSplit", "System Settings", true, true);
            _storage.RegisterDataEvent(_userDisplayEventGroup.PreviewCameraPositionSelector, "PreviewCameraPositionSelector", "System Settings", true, true);
            _storage.RegisterDataEvent(_userDisplayEventGroup.RenderingMode, "RenderingMode", "System Settings", true, true);

            _iXFlightManager.UserDisplayEventGroup = _userDisplayEventGroup;

            ViewportSpecificEventGroup.AccessLevelStorage = _accessLevelStorage;
            // The flight view display group registers eleven settings. The pilot group below
            // registers seven of the same kinds under "PilotView" keys.
            _flightViewDisplayEventGroup = new ViewportSpecificEventGroup("FlightView");
            _storage.RegisterDataEvent(_flightViewDisplayEventGroup.TrackingCameraOrientation, "FlightViewTrackingCameraOrientation", "System Settings", true, true);
            _storage.RegisterDataEvent(_flightViewDisplayEventGroup.ProjectCameraOrientation, "FlightViewProjectCameraOrientation", "System Settings", true, true);
            _storage.RegisterDataEvent(_flightViewDisplayEventGroup.FlightLineWidth, "FlightViewFlightLineWidth", "System Settings", true, true);
            _storage.RegisterDataEvent(_flightViewDisplayEventGroup.MustacheLineWidth, "FlightViewMustacheLineWidth", "System Settings", true, true);
            _storage.RegisterDataEvent(_flightViewDisplayEventGroup.CapturePointSize, "FlightViewCapturePointSize", "System Settings", true, true);
            _storage.RegisterDataEvent(_flightViewDisplayEventGroup.TimeToStartCrossSize, "FlightViewTimeToStartCrossSize", "System Settings", true, true);
            _storage.RegisterDataEvent(_flightViewDisplayEventGroup.TerralensFontSize, "FlightViewCaptureLabelFontSize", "System Settings", true, true);
            _storage.RegisterDataEvent(_flightViewDisplayEventGroup.BackgroundMapOpacity, "FlightViewBackgroundMapOpacity", "System Settings", true, true);
            _storage.RegisterDataEvent(_flightViewDisplayEventGroup.OwnShipSize, "FlightViewOwnShipSize", "System Settings", true, true);
            _storage.RegisterDataEvent(_flightViewDisplayEventGroup.ShowOnlyImagesOutlineOnMap, "FlightViewShowOnlyImagesOutlineOnMap", "System Settings", true, true);
            _storage.RegisterDataEvent(_flightViewDisplayEventGroup.ShowAllCamerasOfSameColorTypeOnMap, "FlightViewShowAllCamerasOfSameColorTypeOnMap", "System Settings", true, true);
            _iXFlightManager.OperatorViewDisplayEventGroup = _flightViewDisplayEventGroup;

            _pilotViewDisplayEventGroup = new ViewportSpecificEventGroup("PilotView");
            _storage.RegisterDataEvent(_pilotViewDisplayEventGroup.FlightLineWidth, "PilotViewFlightLineWidth", "System Settings", true, true);
            _storage.RegisterDataEvent(_pilotViewDisplayEventGroup.MustacheLineWidth, "PilotViewMustacheLineWidth", "System Settings", true, true);
            _storage.RegisterDataEvent(_pilotViewDisplayEventGroup.CapturePointSize, "PilotViewCapturePointSize", "System Settings", true, true);
            _storage.RegisterDataEvent(_pilotViewDisplayEventGroup.TimeToStartCrossSize, "PilotViewTimeToStartCrossSize", "System Settings", true, true);
            _storage.RegisterDataEvent(_pilotViewDisplayEventGroup.TerralensFontSize, "PilotViewCaptureLabelFontSize", "System Settings", true, true);
            _storage.RegisterDataEvent(_pilotViewDisplayEventGroup.BackgroundMapOpacity, "PilotViewBackgroundMapOpacity", "System Settings", true, true);
            _storage.RegisterDataEvent(_pilotViewDisplayEventGroup.OwnShipSize, "PilotViewOwnShipSize", "System Settings", true, true);
            _iXFlightManager.PilotViewDisplayEventGroup = _pilotViewDisplayEventGroup;

            // This keeps the pilot view display settings in step with the flight view while
            // PilotWindowFollowFlightView is set.
            new PilotViewSynchronization(_flightViewDisplayEventGroup, _pilotViewDisplayEventGroup, _userDisplayEventGroup.PilotWindowFollowFlightView);

            // The replan group is created and then has three of its events replaced with the
            // flight control group's instances.
            _replanEventGroup = new ReplanEventGroup();
            // These assignments share the same event instances across groups. A change made
            // through one group is seen by the others.
            _replanEventGroup.IsProjectLoaded = _flightControlEventGroup.IsProjectLoaded;
            _replanEventGroup.SubPlanIgnoreCaptureHoles = _flightControlEventGroup.SubPlanIgnoreCaptureHoles;
            _replanEventGroup.ExtraPoints = _flightControlEventGroup.ExtraPoints;

            GpsSettingsEventGroup.AccessLevelStorage = _accessLevelStorage;
            _gpsSettingsEventGroup = new GpsSettingsEventGroup();
            // From here on, the flight control group and the GPS settings group hold one
            // GpsDeviceType event, and the GPS simulator group is given the same one below.
            _flightControlEventGroup.GpsDeviceType = _gpsSettingsEventGroup.GpsDeviceType;

            _gpsDataEventGroup = new GpsDataEventGroup();

            GpsSimulatorEventGroup.AccessLevelStorage = _accessLevelStorage;
            // The simulator group is given IsProjectLoaded and the GPS device type, so it sees the
            // same values as the flight control and GPS settings groups.
            _gpsSimulatorEventGroup = new GpsSimulatorEventGroup();
            _gpsSimulatorEventGroup.IsProjectLoaded = _flightControlEventGroup.IsProjectLoaded;
            _gpsSimulatorEventGroup.GpsDevice = _gpsSettingsEventGroup.GpsDeviceType;

            GpsPortSettingsEventGroup.AccessLevelStorage = _accessLevelStorage;
            _gpsPortSettingsEventGroup = new GpsPortSettingsEventGroup();

            _iXFlightManager.GpsPortSettingsEventGroup = _gpsPortSettingsEventGroup;

            // The links run both ways. The simulator's Roll is the own-ship roll angle, and the
            // own-ship turn rate is the simulator's TurnRate.
            _gpsSimulatorEventGroup.Roll = _flightControlEventGroup.OwnShipRollAngle;
            _flightControlEventGroup.OwnShipTurnRate = _gpsSimulatorEventGroup.TurnRate;
            _storage.RegisterDataEvent(_gpsSimulatorEventGroup.SimulatorTurnBehavior, "SimulatorTurnBehavior", "System Settings", true, true);
            // The altitude behavior is stored under the key "SimulatorHeightBehavior".
            _storage.RegisterDataEvent(_gpsSimulatorEventGroup.SimulatorAltitudeBehavior, "SimulatorHeightBehavior", "System Settings", true, true);

            MountPortSettingsEventGroup.AccessLevelStorage = _accessLevelStorage;
            _mountPortSettingsEventGroup = new MountPortSettingsEventGroup();

            MountSettingsEventGroup.AccessLevelStorage = _accessLevelStorage;
            _mountSettingsEventGroup = new MountSettingsEventGroup();

            _mountDataEventGroup = new MountDataEventGroup();

            _mountSimulatorEventGroup = new MountSimulatorEventGroup();
            // The mount simulator sees the same IsProjectLoaded event as the flight control,
            // replan, GPS simulator and flight view groups.
            _mountSimulatorEventGroup.IsProjectLoaded = _flightControlEventGroup.IsProjectLoaded;

            // The camera system group is taken from a shared instance tied to _storage, not
            // created anew.
            _cameraSystemEventGroup = CameraSystemEvents.Group.Instance(_storage, "System Settings");
            // Capturing is enabled or disabled through one event shared by the camera system
            // group, the flight control group and the flight view group.
            _cameraSystemEventGroup.EnableCapturing = _flightControlEventGroup.EnableCapturing;

            CameraSystemSettingsEventGroup.AccessLevelStorage = _accessLevelStorage;
            _cameraSystemSettingsEventGroup = new CameraSystemSettingsEventGroup();
            // PersistentCameras and CameraSerialToName are stored in the camera settings group.
            // The configuration list goes to "Camera System Configuration".
            _storage.RegisterDataEvent(_cameraSystemSettingsEventGroup.PersistentCameras, "PersistentCameras", _cameraConfigurationGroup, true, true);
            _storage.RegisterDataEvent(_cameraSystemSettingsEventGroup.AllowedSidelapDeviation, "AllowedAltitudeDeviation", "System Settings", true, true);
            _storage.RegisterDataEvent(_cameraSystemSettingsEventGroup.MaxAllowedGSD, "MaxAllowedGSD", "System Settings", true, true);
            _storage.RegisterDataEvent(_cameraSystemSettingsEventGroup.MaxAllowedFPS, "MaxAllowedFPS", "System Settings", true, true);
            _storage.RegisterDataEvent(_cameraSystemSettingsEventGroup.TimeTriggeringInterval, "TimeTriggeringInterval", "System Settings", true, true);
            _storage.RegisterDataEvent(_cameraSystemSettingsEventGroup.TimeTriggeringMode, "TimeTriggeringMode", "System Settings", true, true);
            _storage.RegisterDataEvent(_cameraSystemSettingsEventGroup.CameraSystemConfigurations, "CameraSystemConfigurations", "Camera System Configuration", true, true);
            // The selected configuration is registered with its first flag false, unlike most
            // settings in this method.
            _storage.RegisterDataEvent(_cameraSystemSettingsEventGroup.SelectedCameraSystemConfiguration, "ActiveCameraSystemConfigurations", _cameraConfigurationGroup, false, true);
            _storage.RegisterDataEvent(_cameraSystemSettingsEventGroup.CameraSerialToName, "CameraSerialToName", _cameraConfigurationGroup, true, true);
            // The group then registers its remaining events itself under the camera settings
            // group.
            _cameraSystemSettingsEventGroup.RegisterDataEvents(_storage, _cameraConfigurationGroup);

            _mountSettingsEventGroup.TimeTriggeringStartStop = _cameraSystemSettingsEventGroup.TimeTriggeringStartStop;

            FlightModeSettingsEventGroup.AccessLevelStorage = _accessLevelStorage;
            // The flight mode group receives the store, the playback image folder event and the
            // group name, so it handles its own settings. The playback folder event is registered
            // under its own key further down.
            _flightModeSettingsEventGroup = new FlightModeSettingsEventGroup(_storage, _gpsPortSettingsEventGroup.PlaybackImageFolder, "System Settings");

            CaptureEngineEvents.AccessLevelStorage = _accessLevelStorage;
            // This uses _treatMultiHeadAsSeparateCameras, which the constructor set from
            // -NoMultiHead before this method ran.
            _captureEngineEventGroup = new CaptureEngineEvents(_cameraSystemSettingsEventGroup, _flightControlEventGroup, true, _treatMultiHeadAsSeparateCameras);

            // Active cameras are tracked from the capture engine group, so it must be built first.
            _activeCameras = new ActiveCameras(_captureEngineEventGroup);
            _configuredCameras = new ConfiguredCameras();

            _cameraSystemConfigurationManager = new CameraSystemConfigurationManager(_cameraSystemSettingsEventGroup);
            _iXFlightManager.CameraSystemConfigurationManager = _cameraSystemConfigurationManager;

            // The property central is initialised from the capture engine group that was just
            // built.
            AppCameraPropertyCentral.Initialize(_captureEngineEventGroup);

            // The verbose capture log flag is registered after the capture engine group is
            // created.
            _storage.RegisterDataEvent(_captureEngineEventGroup.IsVerboseCaptureLog, "VerboseCaptureLog", "System Settings", true, true);


            FlightViewEventGroup.AccessLevelStorage = _accessLevelStorage;
            // Each assignment below replaces one of the flight view group's own events with the
            // instance from the flight control, mount, GPS or camera system group, so both sides
            // read and write one value.
            _flightViewEventGroup = new FlightViewEventGroup();
            _flightViewEventGroup.IsProjectLoaded = _flightControlEventGroup.IsProjectLoaded;
            _flightViewEventGroup.OwnShipPosition = _flightControlEventGroup.OwnShipPosition;
            _flightViewEventGroup.OwnShipHeading = _flightControlEventGroup.OwnShipHeading;
            _flightViewEventGroup.OwnShipSpeed = _flightControlEventGroup.OwnShipSpeed;
            _flightViewEventGroup.OwnShipElevation = _flightControlEventGroup.OwnShipElevation;
            _flightViewEventGroup.OwnShipOnFlightLine = _flightControlEventGroup.OwnShipOnFlightLine;
            _flightViewEventGroup.OwnShipVerticalSpeed = _flightControlEventGroup.OwnShipVerticalSpeed;
            _flightViewEventGroup.MountDeviceStatusDataEvent = _mountDataEventGroup.GeneralStatus;
            _flightViewEventGroup.GpsDeviceStatusDataEvent = _gpsDataEventGroup.GeneralStatus;
            _flightViewEventGroup.GpsLoggingStatusDataEvent = _gpsDataEventGroup.LoggingStatus;
            _flightViewEventGroup.IoHardwareStateEvent = _cameraSystemEventGroup.IoHardwareStateEvent;
            _flightViewEventGroup.CurrentLineNoDataEvent = _flightControlEventGroup.FlightLineSelected;
            _flightViewEventGroup.MaxSpeedForCaptureDataEvent = _flightControlEventGroup.MaxSpeedForCapture;
            _flightViewEventGroup.MaxAltitudeForCaptureDataEvent = _flightControlEventGroup.MaxAltitudeTolerance;
            _flightViewEventGroup.MinAltitudeForCaptureDataEvent = _flightControlEventGroup.MinAltitudeTolerance;
            _flightViewEventGroup.LineDeviationToleranceDataEvent = _flightControlEventGroup.CaptureDistanceTolerance;
            _flightViewEventGroup.AltitudeWithinTolerance = _flightControlEventGroup.AltitudeWithinTolerance;
            _flightViewEventGroup.SpeedWithinTolerance = _flightControlEventGroup.SpeedWithinTolerance;
            _flightViewEventGroup.EnableCapturing = _flightControlEventGroup.EnableCapturing;
            _flightViewEventGroup.GpsTime = _gpsDataEventGroup.Time;

            // Here the flight control group takes the flight view group's event, the opposite
            // direction to the links above.
            _flightControlEventGroup.CurrentCapturePointNumber = _flightViewEventGroup.CurrentImageNoDataEvent;

            // The mount and GPS data groups take the capture-sequence event from the flight view
            // group, so all three see when a capture sequence is running.
            _mountDataEventGroup.IsInCaptureSequence = _flightViewEventGroup.IsInCaptureSequence;
            _gpsDataEventGroup.IsInCaptureSequence = _flightViewEventGroup.IsInCaptureSequence;

            // The flight view group's own speed, unit and tolerance events are registered under
            // these keys.
            _storage.RegisterDataEvent(_flightViewEventGroup.MinSpeedForCaptureDataEvent, "MinSpeedForCapture", "System Settings", true, true);
            _storage.RegisterDataEvent(_flightViewEventGroup.TargetSpeedDataEvent, "TargetSpeedForCapture", "System Settings", true, true);
            _storage.RegisterDataEvent(_flightViewEventGroup.CaptureBlinkTimeMsDataEvent, "CaptureBlinkTimeMs", "System Settings", true, true);
            _storage.RegisterDataEvent(_flightViewEventGroup.DistanceDisplayUnitDataEvent, "FlightViewDistanceUnit", "System Settings", true, true);
            _storage.RegisterDataEvent(_flightViewEventGroup.SpeedDisplayUnitDataEvent, "FlightViewSpeedUnit", "System Settings", true, true);
            _storage.RegisterDataEvent(_flightViewEventGroup.AltitudeDisplayUnitDataEvent, "FlightViewAltitudeSpeedUnit", "System Settings", true, true);
            _storage.RegisterDataEvent(_flightViewEventGroup.LineDeviationDisplayUnitDataEvent, "FlightViewLineDeviationUnit", "System Settings", true, true);
            _storage.RegisterDataEvent(_flightViewEventGroup.LineDeviationToleranceDataEvent, "FlightViewLineDeviationTolerance", "System Settings", true, true);
            _storage.RegisterDataEvent(_flightViewEventGroup.HeadingDeviationToleranceDataEvent, "HeadingDeviationTolerance", "System Settings", true, true);

            // The GPS port settings are all registered in "System Settings". PlaybackImageFolder
            // is the event the flight mode group was given above.
            _storage.RegisterDataEvent(_gpsPortSettingsEventGroup.GpsPort, "GpsPortType", "System Settings", true, true);
            _storage.RegisterDataEvent(_gpsPortSettingsEventGroup.GpsSerialPortName, "GpsSerialPortName", "System Settings", true, true);
            _storage.RegisterDataEvent(_gpsPortSettingsEventGroup.GpsSerialPortBaudRate, "GpsSerialPortBaudRate", "System Settings", true, true);
            _storage.RegisterDataEvent(_gpsPortSettingsEventGroup.GpsEthernetAddress, "GpsEthernetAddress", "System Settings", true, true);
            _storage.RegisterDataEvent(_gpsPortSettingsEventGroup.GpsEthernetNmeaPort, "GpsEthernetNmeaPort", "System Settings", true, true);
            _storage.RegisterDataEvent(_gpsPortSettingsEventGroup.GpsEthernetBinaryPort, "GpsEthernetBinaryPort", "System Settings", true, true);
            _storage.RegisterDataEvent(_gpsPortSettingsEventGroup.GpsEthernetControlPort, "GpsEthernetControlPort", "System Settings", true, true);
            _storage.RegisterDataEvent(_gpsPortSettingsEventGroup.AllowControlGpsSettings, "AllowControlGpsSettings", "System Settings", true, true);
            _storage.RegisterDataEvent(_gpsPortSettingsEventGroup.GpsApplanixLogging, "GpsApplanixLogging", "System Settings", true, true);
            _storage.RegisterDataEvent(_gpsPortSettingsEventGroup.GpsEthernetLoggingPort, "GpsEthernetLoggingPort", "System Settings", true, true);
            _storage.RegisterDataEvent(_gpsPortSettingsEventGroup.DisableCapturing, "DisableCapturing", "System Settings", true, true);
            _storage.RegisterDataEvent(_gpsPortSettingsEventGroup.GpsLogFileName, "GpsLogFileName", "System Settings", true, true);
            _storage.RegisterDataEvent(_gpsPortSettingsEventGroup.PlaybackImageFolder, "PlaybackImageFolder", "System Settings", true, true);
            _storage.RegisterDataEvent(_gpsPortSettingsEventGroup.SkipStartOfGpsLogFile, "SkipStartOfGpsLogFile", "System Settings", true, true);
            _storage.RegisterDataEvent(_gpsPortSettingsEventGroup.SkipEndOfGpsLogFile, "SkipEndOfGpsLogFile", "System Settings", true, true);
            _storage.RegisterDataEvent(_gpsPortSettingsEventGroup.IgnoreSpeedAndAttitudeMissing, "IgnoreSpeedAndAttitudeMissing", "System Settings", true, true);
            _storage.RegisterDataEvent(_gpsPortSettingsEventGroup.IsSendNmeaToCamera, "IsSendNmeaToCamera", "System Settings", true, true);
            _storage.RegisterDataEvent(_gpsPortSettingsEventGroup.CameraGpsSerialPortName, "CameraGpsSerialPortName", "System Settings", true, true);
            _storage.RegisterDataEvent(_gpsPortSettingsEventGroup.CameraGpsSerialPortBaudRate, "CameraGpsSerialPortBaudRate", "System Settings", true, true);

            _storage.RegisterDataEvent(_gpsSettingsEventGroup.GpsDeviceType, "GpsDeviceType", "System Settings", true, true);
            _storage.RegisterDataEvent(_gpsSettingsEventGroup.GpsBinaryTimeout, "GpsTimeout", "System Settings", true, true);
            _storage.RegisterDataEvent(_gpsSettingsEventGroup.GpsReconnectTimeout, "GpsReconnectTimeout", "System Settings", true, true);
            _storage.RegisterDataEvent(_gpsSettingsEventGroup.GpsLoggingTimeout, "GpsLoggingTimeout", "System Settings", true, true);

            // The mount port and mount device settings use the same pattern as the GPS port and
            // GPS device settings.
            _storage.RegisterDataEvent(_mountPortSettingsEventGroup.MountPort, "MountPortType", "System Settings", true, true);
            _storage.RegisterDataEvent(_mountPortSettingsEventGroup.MountSerialPortName, "MountSerialPortName", "System Settings", true, true);
            _storage.RegisterDataEvent(_mountPortSettingsEventGroup.MountSerialPortBaudRate, "MountSerialPortBaudRate", "System Settings", true, true);
            _storage.RegisterDataEvent(_mountPortSettingsEventGroup.MountLogFileName, "MountLogFileName", "System Settings", true, true);
            _storage.RegisterDataEvent(_mountPortSettingsEventGroup.SkipStartOfMountLogFile, "SkipStartOfMountLogFile", "System Settings", true, true);
            _storage.RegisterDataEvent(_mountPortSettingsEventGroup.SkipEndOfMountLogFile, "SkipEndOfMountLogFile", "System Settings", true, true);

            _storage.RegisterDataEvent(_mountSettingsEventGroup.MountDeviceType, "MountDeviceType", "System Settings", true, true);
            _storage.RegisterDataEvent(_mountSettingsEventGroup.MountAnglesUpdateRateMs, "MountAnglesUpdateRate", "System Settings", true, true);
            _storage.RegisterDataEvent(_mountSettingsEventGroup.MountHeadingCorrectionEnabled, "MountHeadingCorrectionEnabled", "System Settings", true, true);
            _storage.RegisterDataEvent(_mountSettingsEventGroup.MountRollPitchCorrectionEnabled, "MountRollPitchCorrectionEnabled", "System Settings", true, true);
            _storage.RegisterDataEvent(_mountSettingsEventGroup.MountCorrectionMode, "MountCorrectionMode", "System Settings", true, true);
            _storage.RegisterDataEvent(_mountSettingsEventGroup.MountHeadingDirectionMode, "MountHeadingDirectionMode", "System Settings", true, true);
            _storage.RegisterDataEvent(_mountSettingsEventGroup.TimeToStartStabMode, "TimeToStartStabMode", "System Settings", true, true);
            _storage.RegisterDataEvent(_mountSettingsEventGroup.TimeToStopStabMode, "TimeToStopStabMode", "System Settings", true, true);
            _storage.RegisterDataEvent(_mountSettingsEventGroup.MountTimeout, "MountTimeout", "System Settings", true, true);
            _storage.RegisterDataEvent(_mountSettingsEventGroup.MountReconnectTimeout, "MountReconnectTimeout", "System Settings", true, true);
            _storage.RegisterDataEvent(_mountSettingsEventGroup.IsMountTestEnabled, "IsMountTestEnabled", "System Settings", true, true);
            _storage.RegisterDataEvent(_mountSettingsEventGroup.TimeTriggeringActivatesMount, "TimeTriggeringActivatesMount", "System Settings", true, true);

            FlightViewWindowSpecificEventGroup.AccessLevelStorage = _accessLevelStorage;
            // The two window groups are built with the names "PilotView" and "FlightView". SetupUI
            // copies their events into per-window flight view groups.
            _pilotWindowsSpecificViewEventGroup = new FlightViewWindowSpecificEventGroup("PilotView");
            _flightWindowsSpecificViewEventGroup = new FlightViewWindowSpecificEventGroup("FlightView");
            // Only the pilot window registers WindowScaleHeight, WindowScaleWidth and
            // WindowScaleSetup. The flight window group's scale events are not registered here.
            _storage.RegisterDataEvent(_pilotWindowsSpecificViewEventGroup.WindowScaleHeight, "PilotWindowScaleHeight", "System Settings", true, true);
            _storage.RegisterDataEvent(_pilotWindowsSpecificViewEventGroup.WindowScaleWidth, "PilotWindowScaleWidth", "System Settings", true, true);
            _storage.RegisterDataEvent(_pilotWindowsSpecificViewEventGroup.WindowScaleSetup, "PilotWindowScaleSetup", "System Settings", true, true);
            _storage.RegisterDataEvent(_pilotWindowsSpecificViewEventGroup.LineDeviationNoOfLedsDataEvent, "PilotViewLineDeviationNoOfLEDs", "System Settings", true, true);
            _storage.RegisterDataEvent(_pilotWindowsSpecificViewEventGroup.FlightViewFontSize, "PilotViewFontSize", "System Settings", true, true);
            _storage.RegisterDataEvent(_pilotWindowsSpecificViewEventGroup.FlightViewUiSize, "PilotViewUiSize", "System Settings", true, true);
            _storage.RegisterDataEvent(_pilotWindowsSpecificViewEventGroup.VerticalSpeedIndicatorWidth, "PilotViewVerticalSpeedIndicatorWidth", "System Settings", true, true);
            _storage.RegisterDataEvent(_pilotWindowsSpecificViewEventGroup.ShowVerticalSpeedIndicator, "PilotViewShowVerticalSpeedIndicator", "System Settings", true, true);

            _storage.RegisterDataEvent(_flightWindowsSpecificViewEventGroup.LineDeviationNoOfLedsDataEvent, "FlightViewLineDeviationNoOfLEDs", "System Settings", true, true);
            _storage.RegisterDataEvent(_flightWindowsSpecificViewEventGroup.FlightViewFontSize, "FlightViewFontSize", "System Settings", true, true);
            _storage.RegisterDataEvent(_flightWindowsSpecificViewEventGroup.FlightViewUiSize, "FlightViewUiSize", "System Settings", true, true);
            _storage.RegisterDataEvent(_flightWindowsSpecificViewEventGroup.VerticalSpeedIndicatorWidth, "FlightViewVerticalSpeedIndicatorWidth", "System Settings", true, true);
            _storage.RegisterDataEvent(_flightWindowsSpecificViewEventGroup.ShowVerticalSpeedIndicator, "FlightViewShowVerticalSpeedIndicator", "System Settings", true, true);

            TerralensViewsEventGroup.AccessLevelStorage = _accessLevelStorage;
            // The zoom mode event is the user display group's ZoomedViewMode, so the map and the
            // user display share it.
            _terralensViewsEventGroup = new TerralensViewsEventGroup();
            _terralensViewsEventGroup.ActiveZoomMode = _userDisplayEventGroup.ZoomedViewMode;
            _storage.RegisterDataEvent(_terralensViewsEventGroup.ProjectCameraCapsInScreen, "ProjectCameraCapsInScreen", "System Settings", true, true);
            _storage.RegisterDataEvent(_terralensViewsEventGroup.AutoCameraRange, "AutoZoomCameraRange", "System Settings", true, true);
            _storage.RegisterDataEvent(_terralensViewsEventGroup.StdTurnRateSeconds, "StdTurnRateSeconds", "System Settings", true, true);
            _storage.RegisterDataEvent(_terralensViewsEventGroup.LineExtensionUnits, "LineExtensionUnits", "System Settings", true, true);
            _storage.RegisterDataEvent(_terralensViewsEventGroup.LineExtensionSpeedUnit, "LineExtensionSpeedUnits", "System Settings", true, true);
            _storage.RegisterDataEvent(_terralensViewsEventGroup.LineExtensionSpeed, "LineExtensionSpeed", "System Settings", true, true);
            _storage.RegisterDataEvent(_terralensViewsEventGroup.LineExtensionTime, "LineExtensionTime", "System Settings", true, true);
            _storage.RegisterDataEvent(_terralensViewsEventGroup.LineExtensionLengthUnit, "LineExtensionLengthUnit", "System Settings", true, true);
            _storage.RegisterDataEvent(_terralensViewsEventGroup.LineExtensionLength, "LineExtensionLength", "System Settings", true, true);
            _storage.RegisterDataEvent(_terralensViewsEventGroup.HistoryTrailMinutes, "HistoryTrailMinutes", "System Settings", true, true);
            _storage.RegisterDataEvent(_terralensViewsEventGroup.CrossesUnits, "InnerCrossUnits", "System Settings", true, true);
            _storage.RegisterDataEvent(_terralensViewsEventGroup.InnerCross, "InnerCross", "System Settings", true, true);
            _storage.RegisterDataEvent(_terralensViewsEventGroup.MiddleCross, "MiddleCross", "System Settings", true, true);
            _storage.RegisterDataEvent(_terralensViewsEventGroup.OuterCross, "OuterCross", "System Settings", true, true);
            _storage.RegisterDataEvent(_terralensViewsEventGroup.CaptureDistanceToleranceDisplayUnit, "CaptureDistanceToleranceDisplayUnit", "System Settings", true, true);
            _storage.RegisterDataEvent(_terralensViewsEventGroup.InterceptionAngleFromLine, "InterceptionAngleFromLine", "System Settings", true, true);
            _storage.RegisterDataEvent(_terralensViewsEventGroup.SecondsBeforeFirstImage, "SecondsBeforeNextImage", "System Settings", true, true);
            _storage.RegisterDataEvent(_terralensViewsEventGroup.SingleLineWidthPercent, "SingleLineWidthPercent", "System Settings", true, true);
            _iXFlightManager.TerralensViewsEventGroup = _terralensViewsEventGroup;


            // Init receives the access level store before Instance is called, and Instance binds
            // the group to _storage.
            WebProtocolEvents.Init(_accessLevelStorage);
            _webProtocolEventGroup = WebProtocolEvents.Group.Instance(_storage, "System Settings");

            GeneralSettingsEventGroup.AccessLevelStorage = _accessLevelStorage;
            // The general settings group registers its own settings in "System Settings".
            _generalSettingsEventGroup = new GeneralSettingsEventGroup(_storage, "System Settings");


            // Certain internal things are only done when these constant strings appear on the command line...

            if (((App)System.Windows.Application.Current).CommandLineArguments.IsNamedParameter("-FPS"))
                _terralensViewsEventGroup.ShowFps = true;

            if (((App)System.Windows.Application.Current).CommandLineArguments.IsNamedParameter("-UPS"))
                _terralensViewsEventGroup.ShowUps = true;

            // The UI group is created before its events are filled in. Each event below is
            // assigned separately and then registered, and CreateSkins later reads SkinName,
            // FontSize and CameraColumnWidth.
            _uiConfigurationEventGroup = new UiConfigurationEventGroup();
            // The skin setting defaults to "Day", requires the Advanced access level, and takes
            // its access level from the AccessLevels store.
            _uiConfigurationEventGroup.SkinName = new SettingsDataEvent<string>("Skin",
                                                                        "Day",
                                                                        UiConfigurationEventGroup.SettingAccessLevels.Advanced,
                                                                        _accessLevelStorage);
            // Only these sizes are allowed. The default of 16 is the base that every derived size
            // in CreateSkins is scaled from.
            List<double> allowedFontSizes = new List<double> { 14, 16, 18, 20, 22, 24 };
            _uiConfigurationEventGroup.FontSize = new SettingsDataEvent<double>("FontSize",
                                                                        16,
                                                                        allowedFontSizes,
                                                                        UiConfigurationEventGroup.SettingAccessLevels.Advanced,
                                                                        _accessLevelStorage);
            // These are plain DataEvents rather than SettingsDataEvents, so they carry no access
            // level. Of these five, only HideSettingsNavigator and HideSliderSettings are
            // registered with storage below.
            _uiConfigurationEventGroup.ShowAdvancedSettings = new DataEvent<bool>("ShowAdvancedSettings", false);
            _uiConfigurationEventGroup.ShowAdvancedCameraSettings = new DataEvent<bool>("ShowAdvancedCameraSettings", false);
            _uiConfigurationEventGroup.HideSettingsNavigator = new DataEvent<bool>("HideSettingsNavigator", false);
            _uiConfigurationEventGroup.HideSliderSettings = new DataEvent<bool>("HideSliderSettings", false);
            _uiConfigurationEventGroup.ShowTestModeSettings = new DataEvent<bool>("ShowTestModeSettings", false);
            // The access level starts at User. ProcessCommandLineArgs raises it to Service when
            // -TestMode or -ServiceMode is given.
            _uiConfigurationEventGroup.AccessLevelSetting =
                new DataEvent<UiConfigurationEventGroup.SettingAccessLevels>(
                    "AccessLevelSetting",
                    UiConfigurationEventGroup.SettingAccessLevels.User);
            // The camera column width defaults to 1 and ranges from 1 to 3.
            _uiConfigurationEventGroup.CameraColumnWidth = new DataEvent<double>("CameraColumnWidth", 1, 1, 3);
            _uiConfigurationEventGroup.ProtectedPassword = new DataEvent<string>("ProtectedPassword", "");

            _storage.RegisterDataEvent(_uiConfigurationEventGroup.SkinName, "SkinName", "System Settings", true, true);
            _storage.RegisterDataEvent(_uiConfigurationEventGroup.FontSize, "FontSize", "System Settings", true, true);
            _storage.RegisterDataEvent(_uiConfigurationEventGroup.HideSettingsNavigator, "HideSettingsNavigator", "System Settings", true, true);
            _storage.RegisterDataEvent(_uiConfigurationEventGroup.HideSliderSettings, "HideSliderSettings", "System Settings", true, true);
            _storage.RegisterDataEvent(_uiConfigurationEventGroup.CameraColumnWidth, "CameraColumnWidth", "System Settings", true, true);
            // The protected password is registered with both flags false, unlike the other UI
            // settings.
            _storage.RegisterDataEvent(_uiConfigurationEventGroup.ProtectedPassword, "ProtectedPassword", "System Settings", false, false);

            // The flight view and replan groups read the active skin from the UI group's
            // CurrentSkinName.
            _flightViewEventGroup.SkinDataEvent = _uiConfigurationEventGroup.CurrentSkinName;

            _replanEventGroup.CurrentSkinName = _uiConfigurationEventGroup.CurrentSkinName;

            // Test mode for the flight mode settings is the same event as ShowTestModeSettings.
            _flightModeSettingsEventGroup.IsInTestMode = _uiConfigurationEventGroup.ShowTestModeSettings;

            _postFlightEventGroup = new PostFlightEventGroup();
            _iXFlightManager.PostFlightEventGroup = _postFlightEventGroup;
            // Post-flight altitude units follow the flight view altitude unit, and post-flight
            // distance units follow the line deviation unit.
            _postFlightEventGroup.AltitudeDisplayUnit = _flightViewEventGroup.AltitudeDisplayUnitDataEvent;
            _postFlightEventGroup.DistanceDisplayUnit = _flightViewEventGroup.LineDeviationDisplayUnitDataEvent;
            // Unloading a project is one event shared with the user display group. The exposure
            // control view also receives it in SetupUI.
            _postFlightEventGroup.UnloadProject = _userDisplayEventGroup.UnloadProject;
            // The two project list settings are registered with their second flag false.
            _storage.RegisterDataEvent(_postFlightEventGroup.DeprecatedProjectList, "ProjectList", "System Settings", true, false);
            _storage.RegisterDataEvent(_postFlightEventGroup.ProjectsPathsList, "ProjectsPathsList", "System Settings", true, false);
            _storage.RegisterDataEvent(_postFlightEventGroup.IncludeSysInfoToZip, "IncludeSysInfoToZip", "System Settings", true, true);
            _storage.RegisterDataEvent(_postFlightEventGroup.MissionReportType, "MissionDebriefType", "System Settings", true, true);
            _storage.RegisterDataEvent(_postFlightEventGroup.RollChartLimit, "RollChartDeviation", "System Settings", true, true);
            _storage.RegisterDataEvent(_postFlightEventGroup.PitchChartLimit, "PitchChartDeviation", "System Settings", true, true);
            _storage.RegisterDataEvent(_postFlightEventGroup.IncludeSettings, "IncludeSettings", "System Settings", true, true);
            _storage.RegisterDataEvent(_postFlightEventGroup.EndOfFlightArchiveMissions, "EndOfFlightArchiveMissions", "System Settings", true, true);
            _storage.RegisterDataEvent(_postFlightEventGroup.EndOfFlightApplicationShutdown, "EndOfFlightApplicationShutdown", "System Settings", true, true);
            _storage.RegisterDataEvent(_postFlightEventGroup.EndOfFlightGenerateReport, "EndOfFlightGenerateReport", "System Settings", true, true);
            _storage.RegisterDataEvent(_postFlightEventGroup.EndOfFlightCopyDataToDrive, "EndOfFlightCopyDataToDrive", "System Settings", true, true);
            _storage.RegisterDataEvent(_postFlightEventGroup.EndOfFlightCopyDataToDriveName, "EndOfFlightCopyDataToDriveName", "System Settings", true, true);

            ThirdPartyAppsEventGroup.AccessLevelStorage = _accessLevelStorage;
            // The third-party app addresses are stored settings under the keys shown.
            _thirdPartyAppsEventGroup = new ThirdPartyAppsEventGroup();
            _storage.RegisterDataEvent(_thirdPartyAppsEventGroup.ApplanixAddress, "ApplanixAppAddress", "System Settings", true, true);
            _storage.RegisterDataEvent(_thirdPartyAppsEventGroup.SomagAppAddress, "SomagAppAddress", "System Settings", true, true);

            // The test group is the last one created. It is passed to the test view model and the
            // previews view model.
            _testEventGroup = new TestEventGroup();
        }

        /// <summary>
        /// Creates the three GPS logs, trims the GPS folder, and builds the GPS manager from the
        /// GPS, mount, simulator, display, camera and post-flight groups. It runs only with the
        /// flight management license.
        /// </summary>
        private void CreateGps()
        {
            // The GPS logs are created here, not in CreateLogs, so they exist only with the flight
            // management license.
            _gpsLog = new ApplicationLog("GpsLog", ((App)System.Windows.Application.Current).MissionFolder, "GpsLog.txt");
            _gpsRawLog = new ApplicationLog("GpsRawLog", ((App)System.Windows.Application.Current).MissionFolder, "GpsRawLog.txt");
            _gpsGim01Log = new ApplicationLog("GpsGim01Log", ((App)System.Windows.Application.Current).MissionFolder, "GpsGim01Log.txt");

            // The GPS folder is trimmed to the configured size limit before the GPS manager starts
            // writing logs.
            FileUtil.CleanDirectoryBySizeLimit(((App)System.Windows.Application.Current).GpsFolder, _gpsSettingsEventGroup.GpsLoggingMaxStorageSize.Data);

            // The manager receives _projectManager, which is null with -UIDesign, along with the
            // three GPS logs and the operation log.
            _gpsManager = new GpsManager(
                _gpsPortSettingsEventGroup,
                _gpsSettingsEventGroup,
                _gpsDataEventGroup,
                _mountDataEventGroup,
                _mountSettingsEventGroup,
                _gpsSimulatorEventGroup,
                _userDisplayEventGroup,
                _flightViewEventGroup,
                _cameraSystemEventGroup,
                _postFlightEventGroup,
                _flightControlEventGroup,
                _projectManager,
                _gpsLog,
                _gpsRawLog,
                _gpsGim01Log,
                _operationLog);
        }

        private void CreateSunAngleEventHandler()
        {
            // UTC time is built from GPS time, date and week seconds. The sun angle then reads
            // that UTC time together with the GPS position.
            _utcEventHandler = new UTCEventHandler(_gpsDataEventGroup.Time, _gpsDataEventGroup.Date, _gpsDataEventGroup.WeeksSeconds, _flightViewEventGroup.UtcTimeDataEvent);
            // The sun angle reads the UTC time event written by the handler above, so the handlers
            // are linked through that shared event.
            _sunAngleEventHandler = new SunAngleEventHandler(_gpsDataEventGroup.Position, _flightViewEventGroup.UtcTimeDataEvent, _flightViewEventGroup.SunAngleDataEvent);
        }

        private void CreateDiskSpaceMonitor(FlightViewEventGroup flightViewEventGroup)
        {
            // The monitor reports through the flight view group it is given.
            _diskSpaceMonitor = new DiskSpaceMonitor(flightViewEventGroup);
        }

        private void CreateMount()
        {
            // The mount logs also exist only with the flight management license.
            _mountLog = new ApplicationLog("MountLog", ((App)System.Windows.Application.Current).MissionFolder, "MountLog.txt");
            _mountRawLog = new ApplicationLog("MountRawLog", ((App)System.Windows.Application.Current).MissionFolder, "MountRawLog.txt");

            // The mount manager reads the GPS data group and reports through the flight view and
            // camera system groups. It writes to the two mount logs and the operation log.
            _mountManager = new MountManager(
                _mountPortSettingsEventGroup, _mountSettingsEventGroup, _mountDataEventGroup, _mountSimulatorEventGroup, _gpsDataEventGroup,
                _flightViewEventGroup, _cameraSystemEventGroup,
                _mountLog, _mountRawLog, _operationLog);
        }

        private void CreateHwCameraControl()
        {
            // The hardware control manager is a shared instance and is set up only with the
            // camera-control license.
            HwControlManager.Instance.Init(
                _flightControlEventGroup.EnableHwCaptureControl,
                _flightViewEventGroup.CurrentLineNoDataEvent,
                _gpsDataEventGroup.Capture,
                _cameraSystemEventGroup,
                _captureEngineEventGroup);
        }

        private void PrepareWebProtocol()
        {
            // The web protocol client is a shared instance and is set up only with the
            // camera-control license.
            WebProtocolClient.Instance.Init(_cameraSystemEventGroup, _gpsDataEventGroup, _webProtocolEventGroup);
        }

        private void CreateTheGroupSyncManager()
        {
            // The instance is not kept in a field. It is created only with the camera-control
            // license.
            _ = new GroupSyncManager(_captureEngineEventGroup, _cameraSystemSettingsEventGroup);
        }

        private void CreateFlightModeSettingsSwapper()
        {
            // The swapper is given the flight mode group and both the GPS and mount settings and
            // port groups. These are the groups whose simulator and real values
            // ProcessCommandLineArgs chooses between.
            _flightModeSettingsSwapper = new FlightModeSettingsSwapper(_flightModeSettingsEventGroup, _gpsSettingsEventGroup, _gpsPortSettingsEventGroup,
                                            _mountSettingsEventGroup, _mountPortSettingsEventGroup);
        }

        private void CreateCapturePipelineSimulator()
        {
            // The simulator takes the image handler factory, which is null without the flight
            // management license or with -UIDesign.
            _savedImageSimulator = new CapturePipelineSimulator(_imageHandlerFactory, _cameraSystemEventGroup, _gpsDataEventGroup,
                                                                _flightModeSettingsEventGroup);
        }

        // Check if the computer restarted in the middle of a flight,
        // Remember that the user may have pulled the plug to shut down...
        private void SetupRecovery()
        {
            // This marker file exists only between a Windows session ending and the next start of
            // the application.
            string windowsShutdownUrgentlyPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "iXFlight", "WindowsShutdownUrgently");
            try
            {
                // File.Delete raises no exception for a missing file, but it does throw if the
                // iXFlight folder itself is missing. That case is logged here.
                File.Delete(windowsShutdownUrgentlyPath);
            }
            catch (Exception e)
            {
                Logger.LogError("Setup Recovery could not delete file " + windowsShutdownUrgentlyPath + ". " + e.Message);
            }

            // SessionEnding is raised before Windows ends the session, so this is the only point
            // where the end can be cancelled.
            Application.Current.SessionEnding += (s, e) =>
            {
                Logger.LogInformation("Windows session ending event");

                // While a mission is being flown, the session end is cancelled. Otherwise Windows
                // is allowed to proceed.
                if (FlightManager?.IsFlyingMission ?? false)
                {
                    Logger.LogInformation("Is currently flying and will try to delay shutdown");
                    e.Cancel = true;
                }
            };

            // SessionEnded is raised after the session end is confirmed. The handler writes the
            // marker, sets the exit code and shuts the application down.
            SystemEvents.SessionEnded += (s, e) =>
            {
                Logger.LogInformation("Windows session ended event");

                try
                {
                    // The marker written here is what tells the next start that Windows ended the
                    // session. A failure to create it is logged and shutdown carries on.
                    File.Create(windowsShutdownUrgentlyPath);
                }
                catch (Exception ex)
                {
                    Logger.LogError("Setup Recovery could not create file " + windowsShutdownUrgentlyPath + ". " + ex.Message);
                }

                // An exit code of -1 separates a shutdown forced by the session end from a normal
                // exit.
                Environment.ExitCode = -1;
                // Shutdown is asked for on the application itself, which closes its windows
                // through the normal WPF path.
                Application.Current.Shutdown();
            };
        }

        #region Command argument processing

        /// <summary>
        /// Applies command-line overrides to settings, chooses and opens a project, and sets the
        /// debug flight flags that SetupUI reads right after this call. Device and port overrides
        /// go to the simulator or real settings depending on -Real.
        /// </summary>
        private void ProcessCommandLineArgs(SelectProjectViewModel selectProjectViewModel, bool licenseCameraControl, bool licenseFlightManagement)
        {
            // Command-line overrides apply only when both licenses are present. In every other
            // case the stored settings are left as they are.
            if (!licenseCameraControl || !licenseFlightManagement)
                return;

            // The same parsed arguments are also reached through App further down, so both names
            // refer to one ProgramArguments instance.
            ProgramArguments args = ((App)Application.Current).CommandLineArguments;

            // Without -Real the overrides go to the simulator device and port settings. With -Real
            // they go to the real-hardware settings.
            bool simulatorMode = !args.IsNamedParameter("-Real");

            // These locals refer to the chosen events themselves, so assigning Data below changes
            // the stored simulator or real setting.
            var gpsDeviceType = simulatorMode ? _flightModeSettingsEventGroup.SimGpsDeviceType : _flightModeSettingsEventGroup.RealGpsDeviceType;
            var gpsPortType = simulatorMode ? _flightModeSettingsEventGroup.SimGpsPort : _flightModeSettingsEventGroup.RealGpsPort;
            var mountDeviceType = simulatorMode ? _flightModeSettingsEventGroup.SimMountDeviceType : _flightModeSettingsEventGroup.RealMountDeviceType;
            var mountPortType = simulatorMode ? _flightModeSettingsEventGroup.SimMountPort : _flightModeSettingsEventGroup.RealMountPort;

            string arg;

            // A missing or unknown value matches no case and leaves the setting unchanged.
            arg = args.GetNamedParameter("-GpsDeviceType");
            // A switch on a string compares exactly and is case-sensitive, so "simulator" in lower
            // case matches no case.
            switch (arg)
            {
                case "None":
                    gpsDeviceType.Data = EventGroups.GpsDevice.None;
                    break;
                case "Simulator":
                    gpsDeviceType.Data = EventGroups.GpsDevice.Simulator;
                    break;
                case "AutoPilot":
                    gpsDeviceType.Data = EventGroups.GpsDevice.AutoPilot;
                    break;
                case "EventPlayback":
                    gpsDeviceType.Data = EventGroups.GpsDevice.EventPlayback;
                    break;
                case "GenericNmea":
                    gpsDeviceType.Data = EventGroups.GpsDevice.GenericNmea;
                    break;
                case "ApplanixGsof":
                    gpsDeviceType.Data = EventGroups.GpsDevice.ApplanixGsof;
                    break;
                case "ApplanixPosav":
                    gpsDeviceType.Data = EventGroups.GpsDevice.ApplanixPosav;
                    break;
                case "VectorNavNmea":
                    gpsDeviceType.Data = EventGroups.GpsDevice.VectorNavNmea;
                    break;
            }

            // The port type accepts only these four names. The same rules hold for the mount
            // device and mount port switches below.
            arg = args.GetNamedParameter("-GpsPortType");
            switch (arg)
            {
                case "FromGpsLogFile":
                    gpsPortType.Data = GpsPortType.FromGpsLogFile;
                    break;
                case "None":
                    gpsPortType.Data = GpsPortType.None;
                    break;
                case "Ethernet":
                    gpsPortType.Data = GpsPortType.Ethernet;
                    break;
                case "Serial":
                    gpsPortType.Data = GpsPortType.Serial;
                    break;
            }

            arg = args.GetNamedParameter("-MountDeviceType");
            switch (arg)
            {
                case "None":
                    mountDeviceType.Data = MountDeviceEnum.None;
                    break;
                case "Simulator":
                    mountDeviceType.Data = MountDeviceEnum.Simulator;
                    break;
                case "Somag_iXFlightPro_Controlled":
                    mountDeviceType.Data = MountDeviceEnum.Somag_iXFlightPro_Controlled;
                    break;
                case "Somag_GNSS_Controlled":
                    mountDeviceType.Data = MountDeviceEnum.Somag_GNSS_Controlled;
                    break;
            }

            arg = args.GetNamedParameter("-MountPortType");
            switch (arg)
            {
                case "FromMountLogFile":
                    mountPortType.Data = MountPortType.FromMountLogFile;
                    break;
                case "None":
                    mountPortType.Data = MountPortType.None;
                    break;
                case "Serial":
                    mountPortType.Data = MountPortType.Serial;
                    break;
            }

            // "HW" turns on hardware capture control and "SW" turns it off. These write the same
            // event that HwControlManager and the hardware control status view were given.
            arg = args.GetNamedParameter("-Trigger");
            switch (arg)
            {
                case "HW":
                    _flightControlEventGroup.EnableHwCaptureControl.Data = true;
                    break;
                case "SW":
                    _flightControlEventGroup.EnableHwCaptureControl.Data = false;
                    break;
            }

            arg = args.GetNamedParameter("-IgnoreAttitudeWarning");
            switch (arg)
            {
                case "Yes":
                    _gpsPortSettingsEventGroup.IgnoreSpeedAndAttitudeMissing.Data = true;
                    break;
                case "No":
                    _gpsPortSettingsEventGroup.IgnoreSpeedAndAttitudeMissing.Data = false;
                    break;
            }

            // A value that is not an integer is ignored.
            arg = args.GetNamedParameter("-FakeCameraAmount");
            if (arg != null)
            {
                // TryParse rejects a missing or non-numeric value, and then the fake pipeline
                // amount stays at its stored value.
                if (Int32.TryParse(arg, out int num))
                    _flightModeSettingsEventGroup.FakeCapturePipelineAmount.Data = num;
            }

            arg = args.GetNamedParameter("-SendNmeaToCamera");
            switch (arg)
            {
                case "Yes":
                    _gpsPortSettingsEventGroup.IsSendNmeaToCamera.Data = true;
                    break;
                case "No":
                    _gpsPortSettingsEventGroup.IsSendNmeaToCamera.Data = false;
                    break;
            }

            arg = args.GetNamedParameter("-SkipStartOfGpsLogFile");
            if (arg != null)
            {
                int val = 0;
                // A negative value such as -1 is accepted here and passed through unchanged.
                if (Int32.TryParse(arg, out val))    // -1 is supported, as work-around for first record sometimes is missing
                    _gpsPortSettingsEventGroup.SkipStartOfGpsLogFile.Data = val;
            }

            arg = args.GetNamedParameter("-SkipStartOfMountLogFile");
            if (arg != null)
            {
                int val = 0;
                if (Int32.TryParse(arg, out val))
                    _mountPortSettingsEventGroup.SkipStartOfMountLogFile.Data = val;
            }

            // The log file names are taken as given, without checking that the file exists.
            arg = args.GetNamedParameter("-GpsLogFileName");
            if (arg != null)
            {
                _gpsPortSettingsEventGroup.GpsLogFileName.Data = arg;
            }

            arg = args.GetNamedParameter("-MountLogFileName");
            if (arg != null)
            {
                _mountPortSettingsEventGroup.MountLogFileName.Data = arg;
            }

            // -Simulator switches the simulation flag, which is the event the image handler
            // factory was given.
            arg = args.GetNamedParameter("-Simulator");
            switch (arg)
            {
                case "Yes":
                    _flightModeSettingsEventGroup.IsSimulationActive.Data = true;
                    break;
                case "No":
                    _flightModeSettingsEventGroup.IsSimulationActive.Data = false;
                    break;
            }

            arg = args.GetNamedParameter("-PlaybackImageFolder");
            if (arg != null)
            {
                _gpsPortSettingsEventGroup.PlaybackImageFolder.Data = arg;
            }

            // -OpenProjectFolder takes priority over -Project. Within either, -Open wins over
            // -Fly, and -Fly wins over -Refly.
            arg = ((App)System.Windows.Application.Current).CommandLineArguments.GetNamedParameter("-OpenProjectFolder");
            if (arg != null)
            {
                // Note: arg needs to point to the project folder!

                selectProjectViewModel.OpenProjectFolder(arg);


                if (((App)System.Windows.Application.Current).CommandLineArguments.IsNamedParameter("-Open"))
                {
                    selectProjectViewModel.OnFlyProject();
                }
                else if (((App)System.Windows.Application.Current).CommandLineArguments.IsNamedParameter("-Fly"))
                {
                    selectProjectViewModel.OnFlyProject();

                    // -Fly uses fixed timings: a 2 second wait, 0 seconds of mission time, no
                    // random extra time, and one refly.
                    _debugFly = true;
                    _debugRepeatMissionTime = 2;
                    _debugMissionTime = 0;
                    _debugMissionRandom = 0;
                    _debugReflyCount = 1;
                }
                else if (((App)System.Windows.Application.Current).CommandLineArguments.IsNamedParameter("-Refly"))
                {
                    selectProjectViewModel.OnFlyProject();

                    _debugRefly = true;
                    // Each timing keeps its current default when its argument is missing, for
                    // example a 10 second restart time and 20 seconds of mission time.
                    _debugRepeatMissionTime = ((App)System.Windows.Application.Current).CommandLineArguments.GetNamedParameterAsInt("-RestartMissionTime", _debugRepeatMissionTime);
                    _debugMissionTime = ((App)System.Windows.Application.Current).CommandLineArguments.GetNamedParameterAsInt("-MissionTime", _debugMissionTime);
                    _debugMissionRandom = ((App)System.Windows.Application.Current).CommandLineArguments.GetNamedParameterAsInt("-MissionTimeRandom", _debugMissionRandom);
                    _debugReflyCount = ((App)System.Windows.Application.Current).CommandLineArguments.GetNamedParameterAsInt("-ReflyCount", _debugReflyCount);
                }

            }
            else if (Int32.TryParse(((App)System.Windows.Application.Current).CommandLineArguments.GetNamedParameter("-Project"), out int fileIndex))
            {
                // This converts the 1-based -Project argument to a 0-based list index.
                fileIndex--;
                // For example, "-Project 3" gives index 2 and needs at least three projects in the
                // list. A value of 0 or one past the end selects nothing.
                if (fileIndex >= 0 && fileIndex < selectProjectViewModel.ProjectList.Count)
                {
                    selectProjectViewModel.Index = fileIndex;

                    if (((App)System.Windows.Application.Current).CommandLineArguments.IsNamedParameter("-Open"))
                    {
                        selectProjectViewModel.OnFlyProject();
                    }
                    else if (((App)System.Windows.Application.Current).CommandLineArguments.IsNamedParameter("-Fly"))
                    {
                        selectProjectViewModel.OnFlyProject();
                        
                        _debugFly = true;
                        _debugRepeatMissionTime = 2;
                        _debugMissionTime = 0;
                        _debugMissionRandom = 0;
                        _debugReflyCount = 1;
                    }
                    else if (((App)System.Windows.Application.Current).CommandLineArguments.IsNamedParameter("-Refly"))
                    {
                        selectProjectViewModel.OnFlyProject();

                        _debugRefly = true;
                        _debugRepeatMissionTime = ((App)System.Windows.Application.Current).CommandLineArguments.GetNamedParameterAsInt("-RestartMissionTime", _debugRepeatMissionTime);
                        _debugMissionTime = ((App)System.Windows.Application.Current).CommandLineArguments.GetNamedParameterAsInt("-MissionTime", _debugMissionTime);
                        _debugMissionRandom = ((App)System.Windows.Application.Current).CommandLineArguments.GetNamedParameterAsInt("-MissionTimeRandom", _debugMissionRandom);
                        _debugReflyCount = ((App)System.Windows.Application.Current).CommandLineArguments.GetNamedParameterAsInt("-ReflyCount", _debugReflyCount);
                    }
                }
            }

            // Each simulator value falls back to its current stored value when its argument is
            // missing.
            _gpsSimulatorEventGroup.SimulatorDistanceBetweenInflightPoints.Data = ((App)System.Windows.Application.Current).CommandLineArguments.GetNamedParameterAsInt("-DistanceBetweenInFlightsPoints", _gpsSimulatorEventGroup.SimulatorDistanceBetweenInflightPoints.Data);
            _gpsSimulatorEventGroup.SimulatorSpeedKnots.Data = ((App)System.Windows.Application.Current).CommandLineArguments.GetNamedParameterAsInt("-Speed", _gpsSimulatorEventGroup.SimulatorSpeedKnots.Data);
            _gpsSimulatorEventGroup.SimulatorStartPointIndex.Data = ((App)System.Windows.Application.Current).CommandLineArguments.GetNamedParameterAsInt("-StartPoint", _gpsSimulatorEventGroup.SimulatorStartPointIndex.Data);

            // Image checking can only be switched off here, never switched on.
            if (((App)System.Windows.Application.Current).CommandLineArguments.IsNamedParameter("-NoImageChecker"))
            {
                _flightControlEventGroup.EnableImageChecker.Data = false;
                Logger.LogDebug("ImageChecker is disabled");
            }

            // Test mode is on only when -TestMode is given. Without the flag, a stored true is
            // reset to false, so test mode never carries over from one start to the next.
            if (args.IsNamedParameter("-TestMode"))
            {
                _uiConfigurationEventGroup.ShowTestModeSettings.Data = true;
                _uiConfigurationEventGroup.AccessLevelSetting.Data = UiConfigurationEventGroup.SettingAccessLevels.Service;
                Logger.LogInformation("-=-=-=- iXFlight Pro TestMode Enabled! -=-=-=-");
            }
            else if (!_uiConfigurationEventGroup.ShowTestModeSettings.Data)
            {
                // When the value is already false, it is signalled again so listeners still get
                // the initial state.
                _uiConfigurationEventGroup.ShowTestModeSettings.Signal();
            }
            else
            {
                _uiConfigurationEventGroup.ShowTestModeSettings.Data = false;
            }

            // The filter string is passed to the logger as given.
            string logFilter = ((App)System.Windows.Application.Current).CommandLineArguments.GetNamedParameter("-LogFilter");
            // A -LogFilter argument replaces the logger filter for the whole session.
            if (logFilter != null)
                Logger.Filter = logFilter;

            if (args.IsNamedParameter("-ShowTestWindow"))
                _debugTestWindow = true;

            // -ServiceMode is applied after -TestMode, so the access level ends up at Service
            // whenever either flag is present.
            if (args.IsNamedParameter("-ServiceMode"))
            {
                _uiConfigurationEventGroup.AccessLevelSetting.Data = UiConfigurationEventGroup.SettingAccessLevels.Service;
                Logger.LogInformation("iXFlight Pro is operating in service mode");
            }
        }

        #endregion Command argument processing

        /// <summary>
        /// Stops the settings stores, starts the capture engine shutdown without waiting for it,
        /// stops devices, logs, managers, image handling and event threads, disposes the report
        /// viewport, and then closes every window. Managers that may be null are called through
        /// null-conditional access.
        /// </summary>
        public void Terminate()
        {
            // The settings stores are stopped before any device or engine is torn down, so values
            // changed during shutdown are not persisted.
            _storage.Stop();
            // Both stores are stopped, the AccessLevels store as well as the main one.
            _accessLevelStorage.Stop();

            // Capture engine shutdown runs asynchronously and is not awaited. The field is cleared
            // at once and the rest of the teardown carries on while it finishes. Its outcome is
            // only logged.
            _captureEngineEventGroup?.Terminate().ContinueWith(t =>
            {
                if (t.IsCompletedSuccessfully)
                {
                    Logger.LogDebug("GlobalConfiguration: CaptureEngineEvents group been terminated.");
                }
                else if (t.Exception != null && t.Exception.InnerException != null)
                {
                    Logger.LogError("GlobalConfiguration: CaptureEngineEvents throws exception during termination: " + t.Exception.InnerException.Message);
                }
            });

            _captureEngineEventGroup = null;

            // The web protocol client and the commutator are shared instances, so they are called
            // directly and without a null check.
            WebProtocolClient.Instance.Disconnect();
            Commutator.Instance.Terminate();
            _gpsManager?.Terminate();
            _mountManager?.Terminate();
            // Binary logs and event handler threads are stopped through static calls that cover
            // every instance.
            BinaryLog.TerminateAll();
            FlightManager?.Terminate();
            Termination.Terminate();
            IXImage.Terminate(true);
            EventHandlerThread.TerminateAllThreads();
            // The report viewport is null unless the flight management license was present and
            // -UIDesign was absent.
            _reportViewport?.Dispose();

            // Windows are closed last, after every manager and thread has been told to stop.
            foreach (var window in Application.Current.Windows) ((Window)window).Close();
        }

        /// <summary>
        /// Shows or focuses the window for a view model without opening a second window.
        /// </summary>
        private void OpenWindowWithModel(Screen viewModel)
        {
            // A null model is ignored. An inactive model is shown, and an active one has its
            // existing window brought to the front.
            if (viewModel == null)
                return;

            if (!viewModel.IsActive)
            {
                // The show is started and not awaited.
                _windowManager.ShowWindowAsync(viewModel);
            }
            else
            {
                var window = viewModel.GetView() as Window;
                window?.Activate();

                // Only re-activating an existing window is logged.
                Logger.LogInformation($"OpenWindow: {viewModel}");
            }
        }

        #endregion Private methods

        #region IKeyboardHandler

        public void OnKeyDown(KeyEventArgs args)
        {
            // Ctrl+D toggles the test window, but only while test mode is on.
            if (args.Key == Key.D)
            {
                // Control D
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    if (_testViewModel != null && _uiConfigurationEventGroup.ShowTestModeSettings.Data)
                    {
                        // An open window counts only when its view exists and the model is active.
                        // Otherwise the window is opened again.
                        if (_testViewModel.Window != null && _testViewModel.IsActive)
                        {
                            // The close is started and not awaited.
                            _ = _testViewModel.TryCloseAsync();
                        }
                        else
                        {
                            OpenWindowWithModel(_testViewModel);
                        }
                    }
                }
            }

            // Ctrl+E opens the data-event screen and Ctrl+R the data-event recorder, also only in test mode.
            if ((args.Key == Key.E || args.Key == Key.R) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                && _uiConfigurationEventGroup.ShowTestModeSettings.Data)
            {
                // E picks the data-event screen and R picks the recorder. A model that is already
                // open has its window brought to the front.
                OpenWindowWithModel(args.Key == Key.E ? _dataEventScreenViewModel : _dataEventRecorderViewModel);
            }
        }

        /// <summary>
        /// Key release is not handled. The method is here only because IKeyboardHandler requires
        /// it.
        /// </summary>
        public void OnKeyUp(KeyEventArgs args)
        {
        }

        #endregion IKeyboardHandler

        #region Properties

        /// <summary>
        /// This is null without the flight management license or with -UIDesign. That is why
        /// callers here reach it through null-conditional access.
        /// </summary>
        private FlightManager FlightManager { get; set; }

        #endregion Properties
    }
}
