/*
 * Drives the pilot window of a flight-guidance UI: it mirrors flight, camera, GPS, mount and
 * project status into bindable properties, runs a blinking capture indicator and press-and-hold
 * zoom, and sizes fonts, buttons and grids to the window. Data events from the injected event
 * groups are subscribed through one DataEventDispatcher under the EventId values, and each value
 * comes back as the clientId of HandleDataEvent, which refreshes bindings or runs layout work.
 * Layout runs in two stages: HandleControlResizing turns window size and the UI-size setting into
 * FlightViewFontSize, and HandleFontResizing turns that font size into child view-model sizes and
 * button and grid dimensions. The constructor builds the child view models and six settings
 * popups, and the view lifecycle overrides attach the TerraLens control, create the title bar and
 * position the window on a display.
 */
using System.Windows;
using System.Windows.Input;
using Caliburn.Micro;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.Window;
using RestoreWindowPlace;
using TerraLensUserControlLibrary;
using iXFlight.EventGroups;
using iXFlight.UiCommon;
using iXFlight.UiFlightView;
using iXFlight.UiFlightView.LinesArranger;
using iXFlight.UiFlightView.PopupSettingWindows;
using iXFlight.UiTitleBar;

namespace iXFlight.UiPilotWindow
{
    /// <summary>
    /// Caliburn.Micro window view model that is also the single IDataEventHandler for every event
    /// it subscribes to, so all status changes pass through HandleDataEvent.
    /// </summary>
    internal class PilotWindowViewModel : UiWindow, IDataEventHandler
    {
        /// <summary>
        /// Client ids passed with each Subscribe call and switched on in HandleDataEvent; an id may
        /// serve several events, as kWindowsScaleEvent does for both window-scale axes.
        /// </summary>
        private enum EventId
        {
            /// <summary>
            /// Numbering starts at 1 and each later member is one more than the previous, so
            /// kGpsOverallStatusEvent is 2 and kLargeFlightPlanEvent is 18.
            /// </summary>
            kMepEvent = 1,
            kGpsOverallStatusEvent,
            kGpsLoggingStatusEvent,
            kMountStatusEvent,
            kMountFlashStatusEvent,
            kIoHardwareStateEvent,
            kStopStatusEvent,
            kLoadPilotProjectEvent,
            kUnloadPilotProjectEvent,
            kPlacePilotWindowOnSecondaryDisplay,
            kWindowsScaleEvent,
            kFlightViewUiSizeEvent,
            kFontSizeEvent,
            kCamerasStatus,
            kIsEmptyProject,
            kBusy,
            kEnableHwControlEvent,
            kLargeFlightPlanEvent,
        };
        #region "Declarations"

        #region "Private Fields"

        /// <summary>
        /// Open or closed state of each settings popup and of the lines arranger; each toggle
        /// handler flips one of these, and a popup's OnExiting callback clears its flag.
        /// </summary>
        private bool _capPointSettingsVisibility;

        private bool _linesArrangerVisibility;

        private bool _mapOpacityVisibility;

        private bool _flightLinesSettingsVisibility;

        private bool _altitudeSettingsVisibility;

        private bool _speedSettingsVisibility;

        private bool _deviationPanelSettingsVisibility;

        /// <summary>
        /// Result of the most recent MEP event whose status was not Unknown: true only when that
        /// status was Succeeded.
        /// </summary>
        private bool _isLastCaptureSucceeded;

        /// <summary>
        /// Owns the TerraLens control once the view is attached and starts or stops its viewport
        /// updates.
        /// </summary>
        private readonly TerraLensPilotViewModel _terraLensPilotViewModel;

        /// <summary>
        /// Created in the constructor with this object as handler; all subscriptions below go
        /// through it.
        /// </summary>
        private readonly DataEventDispatcher _dataEventDispatcher;

        private readonly FlightViewEventGroup _flightViewEventGroup;

        private readonly CameraSystemSettingsEventGroup _cameraSystemSettingsEventGroup;

        private readonly TerralensViewsEventGroup _terralensViewsEventGroup;

        private readonly FlightControlEventGroup _flightControlEventGroup;

        private readonly UserDisplayEventGroup _userDisplayEventGroup;

        private readonly ViewportSpecificEventGroup _viewportSpecificEventGroup;

        private readonly CameraSystemEvents _cameraSystemEventGroup;

        /// <summary>
        /// Bound visibility of the busy spinner, driven by the busy-cursor event in
        /// HandleDataEvent.
        /// </summary>
        private Visibility _showBusySpinner = Visibility.Hidden;

        /// <summary>
        /// Current on/off phase of the capture indicator, exposed as the CaptureIndicator
        /// visibility.
        /// </summary>
        private bool _captureIndicator;

        /// <summary>
        /// Number of toggles still to run before the capture indicator turns off and its timer
        /// stops.
        /// </summary>
        private int _captureIndicatorBlinkCount;

        /// <summary>
        /// Ticks once per capture blink duration while the indicator sequence runs.
        /// </summary>
        private readonly System.Windows.Threading.DispatcherTimer _captureIndicatorTimer =
            new System.Windows.Threading.DispatcherTimer();

        /// <summary>
        /// Set by the load-project event and cleared by the unload event; it decides ShowTerralens
        /// and ShowNoProject and whether OnViewAttached starts viewport updates.
        /// </summary>
        private bool _projectLoaded;

        /// <summary>
        /// Starting layout sizes; the constructor's HandleFontResizing call replaces the grid and
        /// button-grid values before any view is attached.
        /// </summary>
        private double _buttonSize = 60;

        private double _buttonGridHeight = 70;

        private double _flightViewRightGridWidth = 140;

        private double _flightViewTopGridHeight = 60;

        /// <summary>
        /// Both zoom timers fire every 100 ms while a zoom button is held and stop on release or
        /// leave.
        /// </summary>
        private readonly System.Windows.Threading.DispatcherTimer _zoomInTimer = new System.Windows.Threading.DispatcherTimer();

        private readonly System.Windows.Threading.DispatcherTimer _zoomOutTimer = new System.Windows.Threading.DispatcherTimer();

        /// <summary>
        /// Zoom step sent on each zoom request: reset to 1 on each press, release and leave, and
        /// multiplied by 1.2 on each held tick.
        /// </summary>
        private double _zoomFactor = 1;
        #endregion

        #region "Properties"

        /// <summary>
        /// Created in OnViewLoaded, so it stays null until the view has loaded.
        /// </summary>
        public TitleBarViewModel TitleBar { get; private set; }


        #endregion

        #endregion

        /// <summary>
        /// The order matters: FlightTopViewModel must exist and _flightViewEventGroup must be
        /// assigned before HandleControlResizing and HandleFontResizing run, because both read or
        /// write them.
        /// </summary>
        public PilotWindowViewModel(
            FlightViewEventGroup flightViewEventGroup,
            FlightControlEventGroup flightControlEventGroup, UserDisplayEventGroup userDisplayEventGroup,
            ViewportSpecificEventGroup viewportSpecificEventGroup, CameraSystemEvents cameraSystemEventGroup,
            CameraSystemSettingsEventGroup cameraSystemSettingsEventGroup,
            TerralensViewsEventGroup terralensViewsEventGroup, TerraLensPilotViewModel terralensViewModel,
            IPreviewKeyboardHandler keyboardHandler)
            : base("PilotWindow", "iX Flight Pro Pilot Window", keyboardHandler)
        {
            _terraLensPilotViewModel = terralensViewModel;

            FlightTopViewModel = new FlightTopViewModel(flightViewEventGroup);
            // A long press on the top flight view opens or closes the deviation panel settings
            // popup.
            FlightTopViewModel.OnLongPress += OnDeviationPanelSetting;

            // Create the Dispatcher
            _dataEventDispatcher = new DataEventDispatcher(this, System.Windows.Threading.Dispatcher.CurrentDispatcher,
                System.Windows.Threading.DispatcherPriority.Normal);
            _flightViewEventGroup = flightViewEventGroup;
            _flightControlEventGroup = flightControlEventGroup;
            _userDisplayEventGroup = userDisplayEventGroup;
            _viewportSpecificEventGroup = viewportSpecificEventGroup;
            _cameraSystemEventGroup = cameraSystemEventGroup;
            _cameraSystemSettingsEventGroup = cameraSystemSettingsEventGroup;
            _terralensViewsEventGroup = terralensViewsEventGroup;

            // Subscribe to the data event
            _flightViewEventGroup.MountOverallStatusDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kMountStatusEvent);
            // Each integer passed here comes back unchanged as clientId in HandleDataEvent, where
            // it selects which bindings to refresh.
            _flightViewEventGroup.MountFlashDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kMountFlashStatusEvent);
            _flightViewEventGroup.GpsOverallStatusDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kGpsOverallStatusEvent);
            _flightViewEventGroup.IoHardwareStateEvent.Subscribe(_dataEventDispatcher, (int)EventId.kIoHardwareStateEvent);
            _flightViewEventGroup.OverallStatusDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kStopStatusEvent);
            _cameraSystemEventGroup.CameraSystemStatus.Subscribe(_dataEventDispatcher, (int)EventId.kCamerasStatus);
            _userDisplayEventGroup.LoadPilotProject.Subscribe(_dataEventDispatcher, (int)EventId.kLoadPilotProjectEvent);
            _userDisplayEventGroup.UnloadProject.Subscribe(_dataEventDispatcher, (int)EventId.kUnloadPilotProjectEvent);
            _userDisplayEventGroup.PlacePilotWindowOnSecondaryDisplay.Subscribe(_dataEventDispatcher, (int)EventId.kPlacePilotWindowOnSecondaryDisplay);
            // Height and width scale share one id, and its case refreshes both properties
            // whichever axis changed.
            _flightViewEventGroup.WindowScaleHeight.Subscribe(_dataEventDispatcher, (int)EventId.kWindowsScaleEvent);
            _flightViewEventGroup.WindowScaleWidth.Subscribe(_dataEventDispatcher, (int)EventId.kWindowsScaleEvent);
            _flightViewEventGroup.FlightViewUiSize.Subscribe(_dataEventDispatcher, (int)EventId.kFlightViewUiSizeEvent);
            _flightViewEventGroup.FlightViewFontSize.Subscribe(_dataEventDispatcher, (int)EventId.kFontSizeEvent);
            _flightViewEventGroup.IsEmptyFlightPlan.Subscribe(_dataEventDispatcher, (int)EventId.kIsEmptyProject);
            _flightControlEventGroup.EnableHwCaptureControl.Subscribe(_dataEventDispatcher, (int)EventId.kEnableHwControlEvent);
            _flightControlEventGroup.IsLargeFlightPlan.Subscribe(_dataEventDispatcher, (int)EventId.kLargeFlightPlanEvent);
            // The MEP event drives the capture indicator blink and the last-capture result.
            _cameraSystemEventGroup.MepEvent!.Subscribe(_dataEventDispatcher, (int)EventId.kMepEvent);

            // Attached the capture event timer
            _captureIndicatorTimer.Tick += CaptureTimerTick;

            // The busy-cursor event belongs to UiBusyNoCursorViewModel, not to an injected group,
            // yet is routed through the same dispatcher under kBusy.
            UiBusyNoCursorViewModel.BusyCursorEvent!.Subscribe(_dataEventDispatcher, (int)EventId.kBusy);

            LineTimeViewModel = new LineTimeViewModel(flightViewEventGroup);

            SpeedViewModel = new SpeedViewModel(flightViewEventGroup);
            // Long presses on the speed and altitude displays toggle their settings popups.
            SpeedViewModel.OnLongPress += OnSpeedSetting;

            AltitudeViewModel = new AltitudeViewModel(flightViewEventGroup);
            AltitudeViewModel.OnLongPress += OnAltitudeSetting;

            LineStatusViewModel = new LineStatusViewModel(flightViewEventGroup);

            _zoomInTimer.Tick += ZoomInTick;
            _zoomOutTimer.Tick += ZoomOutTick;
            // One assignment sets both zoom timers to 100 ms.
            _zoomOutTimer.Interval = _zoomInTimer.Interval = TimeSpan.FromMilliseconds(100);

            // Computes the first font size and layout values; while no window is attached
            // HandleControlResizing does nothing and HandleFontResizing keeps ButtonSize at its
            // default.
            HandleControlResizing();
            HandleFontResizing();

            // Create the line selection view model
            LineSelectionView = new LineSelectionViewModel(_flightControlEventGroup, _flightViewEventGroup);

            // Initilize all setting popup windows
            InitPopupWindowsExiting(keyboardHandler);


        }


        /// <summary>
        /// Wraps each settings view model in a PopupSettingsContolViewModel with its own name and
        /// the shared keyboard handler, and hooks OnExiting so a popup that closes itself clears
        /// the visibility flag bound to it.
        /// </summary>
        private void InitPopupWindowsExiting(IPreviewKeyboardHandler keyboardHandler)
        {
            //BackgroundMapSettingViewModel
            MapOpacityViewModel = new PopupSettingsContolViewModel(
                new BackgroundMapSettingViewModel(
                _viewportSpecificEventGroup),
                "PilotBackgroundMapSettingsWindow",
                keyboardHandler);

            // Clearing the flag keeps the toggle in step with the popup, so the next press of
            // OnMapLayerOpacity opens it again instead of only closing an already closed popup.
            MapOpacityViewModel.OnExiting += () =>
            {
                MapOpacityVisibility = false;
            };

            //CapturePointsSettingViewModel
            CapturePointsSettingViewModel = new PopupSettingsContolViewModel(
                new CapturePointsSettingViewModel(
                    _viewportSpecificEventGroup.CapturePointSize),
                "PilotCapturePointSettingWindow",
                keyboardHandler);

            // The same OnExiting pattern as the map opacity popup, here clearing the capture point
            // settings flag.
            CapturePointsSettingViewModel.OnExiting += () =>
            {
                CapPointSettingsVisibility = false;
            };

            //FlightLinesSettingViewModel
            FlightLinesSettingViewModel = new PopupSettingsContolViewModel(
                new FlightLinesSettingViewModel(
                    _viewportSpecificEventGroup.FlightLineWidth,
                    _viewportSpecificEventGroup.TerralensFontSize,
                    _viewportSpecificEventGroup.TimeToStartCrossSize),
                "PilotFlightLineSettingWindow",
                keyboardHandler);

            // Clears the flight line settings flag when that popup exits.
            FlightLinesSettingViewModel.OnExiting += () =>
            {
                FlightLinesSettingsVisibility = false;
            };

            //AltitudeSettingViewModel
            AltitudeSettingViewModel = new PopupSettingsContolViewModel(
                new AltitudeSettingViewModel(
                    _flightViewEventGroup.TargetAltitudeDataEvent,
                    _flightViewEventGroup.ResetTargetAltitudeDataEvent,
                    _cameraSystemSettingsEventGroup.MaxAllowedGSD,
                    _cameraSystemSettingsEventGroup.AllowedSidelapDeviation,
                    _flightControlEventGroup.CaptureOutsideAltitudeTolerance,
                    _flightViewEventGroup.AltitudeDisplayUnitDataEvent),
                "PilotAltitudeSettingWindow", keyboardHandler);

            // Clears the altitude settings flag when that popup exits.
            AltitudeSettingViewModel.OnExiting += () =>
            {
                AltitudeSettingsVisibility = false;
            };


            //SpeedSettingViewModel
            SpeedSettingViewModel = new PopupSettingsContolViewModel(
                new SpeedSettingViewModel(
                    _flightViewEventGroup.TargetSpeedDataEvent,
                    _cameraSystemSettingsEventGroup.MaxAllowedFPS,
                    _flightViewEventGroup.SpeedDisplayUnitDataEvent),
                "PilotSpeedSettingWindow", keyboardHandler);

            // Clears the speed settings flag when that popup exits.
            SpeedSettingViewModel.OnExiting += () =>
            {
                SpeedSettingsVisibility = false;
            };

            //DeviationPanelSettingViewModel
            DeviationPanelSettingViewModel = new PopupSettingsContolViewModel(
                new DeviationPanelSettingViewModel(
                    _cameraSystemSettingsEventGroup.AllowedSidelapDeviation,
                    _flightViewEventGroup.HeadingDeviationToleranceDataEvent),
                "PilotDeviationPanelSettingWindow", keyboardHandler);

            // Clears the deviation panel settings flag when that popup exits.
            DeviationPanelSettingViewModel.OnExiting += () =>
            {
                DeviationPanelSettingsVisibility = false;
            };


        }



        /// <summary>
        /// Hands the TerraLens control from the view to its view model; if the project is already
        /// loaded, viewport updates start here, because a load event that arrived earlier ran
        /// StartUpdatingViewport before the control was set.
        /// </summary>
        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);

            // Get the Terralens control object
            if (_window != null)
            {
                // Looks the control up by its XAML name; if the name is missing the view model
                // keeps no control and no updates start here.
                var terralensPilot = (TerraLensControl)_window.FindName("TerraLensPilot");

                if (terralensPilot != null)
                {
                    _terraLensPilotViewModel.TerralensControl = terralensPilot;

                    if (_projectLoaded)
                    {
                        _terraLensPilotViewModel.StartUpdatingViewport();
                    }
                }
            }
        }

        /// <summary>
        /// Signals the placement event so that HandleDataEvent runs PlaceWindow and
        /// HandleFontResizing with the window now available.
        /// </summary>
        protected override void OnViewLoaded(object view)
        {
            // Just in case we were closed from another monitor.
            _userDisplayEventGroup.PlacePilotWindowOnSecondaryDisplay.Signal();

            // The title bar's callback sets ShowPilotWindow to false.
            TitleBar = new TitleBarViewModel(this, () =>
            {
                _userDisplayEventGroup.ShowPilotWindow.Data = false;
            });

            // TitleBar is assigned after construction, so the binding has to be told it changed.
            NotifyOfPropertyChange(() => TitleBar);
        }

        protected override void OnViewReady(object view)
        {
        }

        public override Task TryCloseAsync(bool? dialogResult = null)
        {
            return base.TryCloseAsync(dialogResult);
        }

        /// <summary>
        /// When placement on a secondary display is enabled and more than one screen exists, picks
        /// a screen other than the main window's, converts its working area from pixels to WPF
        /// units, moves the window there and maximizes it; layout is recalculated in every case.
        /// </summary>
        private void PlaceWindow()
        {
            var main = _userDisplayEventGroup.MainWindowPosition.Data;
            // System.Drawing rectangle in whole units so that it can be tested against
            // Screen.Bounds.
            var main_rect = new System.Drawing.Rectangle((int)main.X, (int)main.Y, (int)main.Width, (int)main.Height);

            int pilot_index = 0;
            bool main_screen_found = false;
            // When this setting is false or only one screen exists, the window is left where it
            // is.
            if (_userDisplayEventGroup.PlacePilotWindowOnSecondaryDisplay.Data)
            {
                Logger.LogInformation("Position Pilot Window on secondary display");
                if (System.Windows.Forms.Screen.AllScreens.Length > 1)
                {
                    int screen_index = 0;
                    foreach (System.Windows.Forms.Screen s in System.Windows.Forms.Screen.AllScreens)
                    {
                        // A screen counts as the main screen only if it contains the whole main
                        // window rectangle, so a main window that straddles two screens matches
                        // none.
                        if (s.Bounds.Contains(main_rect))
                        {
                            main_screen_found = true;
                            Logger.LogInformation(s.DeviceName + " MainScreen Primary=" + s.Primary);
                        }
                        else
                        {
                            // Each non-main screen overwrites the index, so the last one wins:
                            // with three screens and the main window on screen 1, screen 2 is
                            // chosen.
                            pilot_index = screen_index;
                            Logger.LogInformation(s.DeviceName + " Primary=" + s.Primary);
                        }
                        screen_index++;
                    }
                    // With no main screen found, the first portrait screen (narrower than it is
                    // tall) is chosen, or screen 0 if every screen is landscape.
                    if (!main_screen_found)
                    {

                        // Use our defaults find first on that is vertical
                        pilot_index = 0;
                        screen_index = 0;
                        foreach (System.Windows.Forms.Screen s in System.Windows.Forms.Screen.AllScreens)
                        {
                            if (s.Bounds.Width < s.Bounds.Height)
                            {
                                pilot_index = screen_index;

                                break;
                            }
                            screen_index++;
                        }
                    }
                    System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.AllScreens[pilot_index];

                    // Ratio of the primary screen's pixel working area to its WPF size; for
                    // example, a 2560-pixel working width against 1706.67 units gives 1.5. Taking
                    // the larger of the two axes keeps a taskbar that shortens only one of them
                    // from lowering the factor.
                    double scalingFact = Math.Max(
                        System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width /
                        SystemParameters.PrimaryScreenWidth,
                        System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height /
                        SystemParameters.PrimaryScreenHeight);

                    if (_window != null)
                    {
                        // Screen coordinates are in pixels while WPF Left, Top, Width and Height
                        // are not, so each value is divided by the scaling factor.
                        var left = (double)screen.WorkingArea.Left / scalingFact;
                        var top = (double)screen.WorkingArea.Top / scalingFact;
                        var width = (double)screen.WorkingArea.Width / scalingFact;
                        var height = (double)screen.WorkingArea.Height / scalingFact;

                        // When this check fails, the window is first resized to the target working
                        // area and set to Normal so that it can be moved.
                        if (!(_window.Left >= left && _window.Width < left + width && _window.Top >= top &&
                            _window.Height < top + height))
                        {
                            _window.Width = width;
                            _window.Height = height;
                            _window.WindowState = WindowState.Normal;
                        }

                        // The window is moved to the chosen screen's origin and then maximized
                        // there.
                        _window.Left = left;
                        _window.Top = top;
                        _window.WindowState = WindowState.Maximized;

                    }


                }

            }

            // Runs even when no placement was done, so the font size follows the current window
            // size.
            HandleControlResizing();
        }

        /// <summary>
        /// Every subscribed event arrives here with the id it was subscribed under; most cases only
        /// raise PropertyChanged for computed properties, which read live event data, while a few
        /// change state, start timers or recalculate layout.
        /// </summary>
        public void HandleDataEvent(int clientId, DataEventBase? dataEvent)
        {
            switch ((EventId)clientId)
            {
                case EventId.kIsEmptyProject:
                    NotifyOfPropertyChange(() => IsEmptyProject);
                    NotifyOfPropertyChange(() => ShowLineArrangerButton);
                    break;
                case EventId.kMepEvent:
                    // Start the indicator timer
                    if (_cameraSystemEventGroup.MepEvent!.Data.Status != MepStatus.Unknown)
                    {
                        // Any status other than Succeeded counts as a failed capture, and each
                        // known MEP status starts a single blink.
                        IsLastCaptureSucceeded = _cameraSystemEventGroup.MepEvent.Data.Status == MepStatus.Succeeded;
                        StartCaptureIndicatorSequence(1);
                    }

                    break;

                case EventId.kGpsOverallStatusEvent:
                    NotifyOfPropertyChange(() => GpsStatus);
                    break;
                case EventId.kMountStatusEvent:
                case EventId.kMountFlashStatusEvent:
                    NotifyOfPropertyChange(() => MountStatus);
                    NotifyOfPropertyChange(() => MountStatusFlash);
                    break;

                case EventId.kIoHardwareStateEvent:
                    NotifyOfPropertyChange(() => HwControlStatus);
                    break;

                case EventId.kStopStatusEvent:
                    NotifyOfPropertyChange(() => StopStatus);
                    NotifyOfPropertyChange(() => StopStatusFlash);
                    NotifyOfPropertyChange(() => StopStatusText);
                    break;

                // Sets the loaded flag and starts viewport updates, then signals UserDisplayMode
                // and flips between the TerraLens view and the no-project text.
                case EventId.kLoadPilotProjectEvent:
                    _terraLensPilotViewModel.StartUpdatingViewport();
                    _projectLoaded = true;
                    _viewportSpecificEventGroup.UserDisplayMode.Signal();
                    NotifyOfPropertyChange(() => ShowTerralens);
                    NotifyOfPropertyChange(() => ShowNoProject);
                    break;

                case EventId.kUnloadPilotProjectEvent:
                    _projectLoaded = false;
                    NotifyOfPropertyChange(() => ShowTerralens);
                    NotifyOfPropertyChange(() => ShowNoProject);
                    break;
                // Moves the window first and then recomputes font-derived sizes, because
                // HandleFontResizing reads the window's ActualWidth.
                case EventId.kPlacePilotWindowOnSecondaryDisplay:
                    PlaceWindow();
                    HandleFontResizing();
                    break;
                case EventId.kWindowsScaleEvent:
                    NotifyOfPropertyChange(() => WindowScaleHeight);
                    NotifyOfPropertyChange(() => WindowScaleWidth);
                    break;

                case EventId.kFlightViewUiSizeEvent:
                    HandleControlResizing();
                    break;

                case EventId.kFontSizeEvent:
                    HandleFontResizing();
                    break;
                case EventId.kCamerasStatus:
                    NotifyOfPropertyChange(() => CamerasStatus);
                    break;
                // A busy-cursor value of 0 hides the spinner and any other value shows it.
                case EventId.kBusy:
                    if (UiBusyNoCursorViewModel.BusyCursorEvent!.Data == 0)
                        ShowBusySpinner = Visibility.Hidden;
                    else
                        ShowBusySpinner = Visibility.Visible;
                    break;

                case EventId.kEnableHwControlEvent:
                    NotifyOfPropertyChange(() => HwControlStatus);
                    break;

                case EventId.kGpsLoggingStatusEvent:
                    {
                        Logger.LogDebug($"GPS Logging state changed to: {dataEvent}");
                        NotifyOfPropertyChange(() => GpsStatus);
                        break;
                    }

                case EventId.kLargeFlightPlanEvent:
                    NotifyOfPropertyChange(() => ShowLineArrangerButton);
                    break;
                default:
                    // An id with no case here is logged by event name.
                    Logger.LogWarning("Unhandled event in PilotWindowViewModel: " + dataEvent!.Name);
                    break;
            }
        }


        /// <summary>
        /// Blinks the capture indicator noOfBlinks times, each phase lasting
        /// CaptureBlinkTimeMsDataEvent milliseconds; a count or duration of zero or less only logs
        /// that blinking is disabled.
        /// </summary>
        private void StartCaptureIndicatorSequence(int noOfBlinks)
        {
            int durationMilliS = _flightViewEventGroup.CaptureBlinkTimeMsDataEvent.Data;
            if (noOfBlinks > 0 && durationMilliS > 0)
            {
                // For 1 blink the count is 0: the indicator turns on now and the first tick turns
                // it off. For 3 blinks the count is 4, giving on, off, on, off, on, and then off
                // on the fifth tick.
                _captureIndicatorBlinkCount = (noOfBlinks - 1) * 2; // noOfBlinks -1 for ON, noOfBlinks - 1 for OFF
                // The blink duration in milliseconds becomes the timer interval.
                _captureIndicatorTimer.Interval = new TimeSpan(0, 0, 0, 0, durationMilliS);
                _captureIndicatorTimer.Start();
                _captureIndicator = true;
                NotifyOfPropertyChange(() => CaptureIndicator);
            }
            else
            {
                Logger.LogInformation("Capture blink disabled");
            }
        }

        /// <summary>
        /// Each tick either toggles the indicator and uses up one count or, once the count reaches
        /// 0, turns it off and stops the timer; the binding is refreshed in both cases.
        /// </summary>
        private void CaptureTimerTick(object? sender, EventArgs e)
        {
            if (_captureIndicatorBlinkCount == 0)
            {
                _captureIndicator = false;
                _captureIndicatorTimer.Stop();
            }
            else
            {
                _captureIndicatorBlinkCount--;
                _captureIndicator = !_captureIndicator;
            }

            NotifyOfPropertyChange(() => CaptureIndicator);
        }

        public void OnSizeChanged()
        {
            HandleControlResizing();
        }

        /// <summary>
        /// Derives FlightViewFontSize from the window size and the FlightViewUiSize setting; it
        /// does nothing until a window is attached.
        /// </summary>
        private void HandleControlResizing()
        {
            uint flightViewUiSize = _flightViewEventGroup.FlightViewUiSize.Data;

            if (_window != null)
            {
                const double winScaleMax = 1.6;
                const double winScaleMin = 1;

                // The window is measured against a 480 x 800 reference: the smaller of the width
                // and height ratios is used, clamped to between 1 and 1.6.
                double minAspectRatio = _window.Height / 800.0;
                double winScaleFactor = Math.Min(
                    _window.Width / 480.0,
                    minAspectRatio);
                winScaleFactor = Math.Max(winScaleFactor, winScaleMin);
                winScaleFactor = Math.Min(winScaleFactor, winScaleMax);

                const double fontMin = 10;
                const double fontMax = 24;
                var scaleMin = fontMin * winScaleFactor;
                var scaleMax = fontMax * winScaleFactor;

                // The UI size setting starts at 1, so subtracting one maps size 1 to the minimum
                // font and size 16 to the maximum, in 15 equal steps.
                flightViewUiSize--;

                // Example: a 480 x 800 window gives factor 1, and UI size 8 gives 10 + (14 / 15) *
                // 7 = 16.53, which rounds to 17. A 960 x 1600 window gives factor 2, clamped to
                // 1.6, so size 16 gives 38.4, which rounds to 38.
                int flightlineButtonFont = Convert.ToInt32(scaleMin + (((scaleMax - scaleMin) / 15) * flightViewUiSize));
                // The computed size is capped at 36, so the 38 in the example above becomes 36.
                flightlineButtonFont = Math.Min(flightlineButtonFont, 36);

                // This view model subscribes to FlightViewFontSize under kFontSizeEvent, and that
                // case runs HandleFontResizing.
                _flightViewEventGroup.FlightViewFontSize.Data = flightlineButtonFont;


            }
        }

        /// <summary>
        /// Sets font sizes and the widths of the top flight view and the button and grid sizes from
        /// FlightViewFontSize, using 16 as the 1.0 scale; button sizing also needs an attached
        /// window.
        /// </summary>
        private void HandleFontResizing()
        {
            int fontSize = _flightViewEventGroup.FlightViewFontSize.Data;
            // The scale is taken before the 32 cap below, so a font of 36 still scales the other
            // sizes by 2.25.
            double scaleFactor = fontSize / 16.0;   // 16 is default size

            fontSize = Math.Min(fontSize, 32);

            // pass it on to the flight top view
            FlightTopViewModel.UpperFontSize = fontSize;
            FlightTopViewModel.InnerFontSize = fontSize;
            FlightTopViewModel.OuterFontSize = fontSize;

            // Example: font size 20 gives scale 1.25, so OuterTextWidth is 75 and the arrow size
            // and deviation font size are both 20.
            FlightTopViewModel.OuterTextWidth = 60 * scaleFactor;

            FlightTopViewModel.InnerArrowSize = 16 * scaleFactor;
            FlightTopViewModel.LineDeviationFontSize = 16 * scaleFactor;


            if (_window != null)
            {
                // The largest button is determined by window width
                const double screenMargin = 65;    // allow 35 + some margin for timer display

                // Width left for the button row after a fixed 65-unit margin; for an ActualWidth
                // of 700 this is 635.
                var buttonWidth = (_window.ActualWidth - screenMargin);

                // With 635, the largest button is min(635 / 8 - 7, 90) = 72.375 and the smallest
                // is min(635 / 14, 50) = 45.36.
                var maxButton = Math.Min(buttonWidth / 8 - 7, 90);


                var minButton = Math.Min(buttonWidth / 14, 50);

                // The bounds are reordered because in a very narrow window the width-over-8 bound
                // can fall below the width-over-14 one (at 35 they are -2.625 and 2.5), which
                // would leave the clamp with its bounds reversed.
                var buttonMax = Math.Max(minButton, maxButton);
                var buttonMin = Math.Min(minButton, maxButton);
                ButtonSize = Math.Min(scaleFactor * 45, buttonMax);
                ButtonSize = Math.Max(ButtonSize, buttonMin);

            }

            // The button grid is always 10 units taller than the button; with the default button
            // size of 60 this gives 70.
            ButtonGridHeight = ButtonSize + 10;

            // Both grids have fixed minimums of 140 and 125, so at scale 1.25 the right grid is
            // 150 while the top grid stays at 125.
            FlightViewRightGridWidth = Math.Max(scaleFactor * 120, 140);
            FlightViewTopGridHeight = Math.Max(scaleFactor * 80, 125);


        }
        /// <summary>
        /// Each held tick grows the zoom factor by 20% while it is below 10 and then sends it: 1.2,
        /// 1.44 and so on up to about 10.7 after 13 ticks, after which it stays at that value.
        /// </summary>
        private void ZoomInTick(object? sender, EventArgs e)
        {
            if (_zoomFactor < 10)
                _zoomFactor *= 1.2;

            OnZoomInButton();
        }

        /// <summary>
        /// Zoom out grows the same factor by the same 1.2 step, and the value is sent as
        /// UserZoomedOut.
        /// </summary>
        private void ZoomOutTick(object? sender, EventArgs e)
        {
            if (_zoomFactor < 10)
                _zoomFactor *= 1.2;

            OnZoomOutButton();
        }

        /// <summary>
        /// When UserZoomedOut already holds this factor, the event is signalled instead of
        /// reassigned, so a repeated request with the same value, such as two single presses at
        /// factor 1, is still raised.
        /// </summary>
        public void OnZoomOutButton()
        {
            Logger.LogInformation($"Zoom out {_zoomFactor}");

            if (_viewportSpecificEventGroup.UserZoomedOut.Data == _zoomFactor)
            {
                _viewportSpecificEventGroup.UserZoomedOut.Signal();
            }
            else
            {
                _viewportSpecificEventGroup.UserZoomedOut.Data = _zoomFactor;
            }
        }

        /// <summary>
        /// Same rule as OnZoomOutButton, applied to UserZoomedIn.
        /// </summary>
        public void OnZoomInButton()
        {
            Logger.LogInformation($"Zoom in {_zoomFactor}");

            if (_viewportSpecificEventGroup.UserZoomedIn.Data == _zoomFactor)
            {
                _viewportSpecificEventGroup.UserZoomedIn.Signal();
            }
            else
            {
                _viewportSpecificEventGroup.UserZoomedIn.Data = _zoomFactor;
            }
        }

        /// <summary>
        /// Reset carries no value and is only signalled.
        /// </summary>
        public void OnZoomResetButton()
        {
            Logger.LogInformation($"Zoom Reset");

            _viewportSpecificEventGroup.UserZoomReset.Signal();
        }

        /// <summary>
        /// The press starts the repeating timer with the factor back at 1; Handled stays false so
        /// the event keeps routing to other handlers.
        /// </summary>
        public void OnZoomInMouseDown(object sender, MouseButtonEventArgs args)
        {
            args.Handled = false;
            _zoomInTimer.Start();
            _zoomFactor = 1;
        }

        public void OnZoomInMouseUp(object sender, MouseButtonEventArgs args)
        {
            args.Handled = false;
            _zoomInTimer.Stop();
            _zoomFactor = 1;
        }

        /// <summary>
        /// Leaving the button stops the repeat too, so zooming does not continue when the pointer
        /// slides off while pressed.
        /// </summary>
        public void OnZoomInMouseLeave(object sender, MouseEventArgs args)
        {
            _zoomInTimer.Stop();
            _zoomFactor = 1;
        }

        public void OnZoomOutMouseDown(object sender, MouseButtonEventArgs args)
        {
            args.Handled = false;
            _zoomOutTimer.Start();
            _zoomFactor = 1;
        }

        public void OnZoomOutMouseUp(object sender, MouseButtonEventArgs args)
        {
            args.Handled = false;
            _zoomOutTimer.Stop();
            _zoomFactor = 1;
        }
        public void OnZoomOutMouseLeave(object sender, MouseEventArgs args)
        {
            _zoomOutTimer.Stop();
            _zoomFactor = 1;
        }

        /// <summary>
        /// Touch input mirrors the mouse handlers: down starts the matching timer, up stops it, and
        /// both reset the factor.
        /// </summary>
        public void OnZoomInTouchDown(object sender, TouchEventArgs args)
        {
            // Handle Touch down event.
            args.Handled = false;
            _zoomInTimer.Start();
            _zoomFactor = 1;
        }

        public void OnZoomInTouchUp(object sender, TouchEventArgs args)
        {
            // Handle Touch event.
            args.Handled = false;
            _zoomInTimer.Stop();
            _zoomFactor = 1;
        }

        public void OnZoomOutTouchDown(object sender, TouchEventArgs args)
        {
            // Handle Touch event.
            args.Handled = false;
            _zoomOutTimer.Start();
            _zoomFactor = 1;
        }

        public void OnZoomOutTouchUp(object sender, TouchEventArgs args)
        {
            // Handle Touch event.
            args.Handled = false;
            _zoomOutTimer.Stop();
            _zoomFactor = 1;
        }

        /// <summary>
        /// Any pending line selection is cancelled before the lines arranger is toggled.
        /// </summary>
        public void OnLinesArrangerButton()
        {

            LineSelectionView.Cancel();
            LinesArrangerVisibility = !LinesArrangerVisibility;

        }
        /// <summary>
        /// Line stepping only signals the user-display events; it keeps no line state of its own.
        /// </summary>
        public void OnIncrementLineButton()
        {
            _userDisplayEventGroup.UserIncrementLineNumber.Signal();
        }

        public void OnDecrementLineButton()
        {
            _userDisplayEventGroup.UserDencrementLineNumber.Signal();
        }

        /// <summary>
        /// Flips the shared map-layer flag and refreshes MapVisibility, whose getter reads that
        /// flag.
        /// </summary>
        public void OnMapLayerVisibility()
        {
            _viewportSpecificEventGroup.MapLayerVisibility.Data = !_viewportSpecificEventGroup.MapLayerVisibility.Data;
            NotifyOfPropertyChange(() => MapVisibility);
        }

        /// <summary>
        /// Flips the capture-number flag and refreshes the property that reads it.
        /// </summary>
        public void OnCaptureNumVisibilty()
        {
            _viewportSpecificEventGroup.CaptureNumbersVisibility.Data =
                !_viewportSpecificEventGroup.CaptureNumbersVisibility.Data;
            NotifyOfPropertyChange(() => CaptureNumberVisibilty);
        }

        public void OnExitButton()
        {
            TryCloseAsync();
        }

        /// <summary>
        /// Apply hides the arranger without cancelling the selection, while Cancel below both hides
        /// it and cancels the selection.
        /// </summary>
        public void OnLinesArrangerButtonApply()
        {
            LinesArrangerVisibility = false;
        }
        public void OnLinesArrangerButtonCancel()
        {
            LinesArrangerVisibility = false;
            LineSelectionView.Cancel();
        }


        /// <summary>
        /// Each of these handlers toggles one popup's visibility flag; a popup that exits on its
        /// own clears its flag through OnExiting.
        /// </summary>
        public void OnMapLayerOpacity()
        {
            MapOpacityVisibility = !MapOpacityVisibility;
        }

        public void OnCapsPointsSettings()
        {
            CapPointSettingsVisibility = !CapPointSettingsVisibility;
        }

        public void OnFlightLinesSetting()
        {
            FlightLinesSettingsVisibility = !FlightLinesSettingsVisibility;
        }

        public void OnAltitudeSetting()
        {
            AltitudeSettingsVisibility = !AltitudeSettingsVisibility;
        }

        public void OnSpeedSetting()
        {
            SpeedSettingsVisibility = !SpeedSettingsVisibility;
        }

        public void OnDeviationPanelSetting()
        {
            DeviationPanelSettingsVisibility = !DeviationPanelSettingsVisibility;
        }


        #region "Public Properities"

        /// <summary>
        /// The visibility setters notify on every assignment, even when the value does not change.
        /// </summary>
        public bool CapPointSettingsVisibility
        {
            get => _capPointSettingsVisibility;
            set
            {
                _capPointSettingsVisibility = value;

                NotifyOfPropertyChange(() => CapPointSettingsVisibility);
            }
        }

        public bool LinesArrangerVisibility
        {
            get => _linesArrangerVisibility;
            set
            {
                _linesArrangerVisibility = value;

                NotifyOfPropertyChange(() => LinesArrangerVisibility);
            }
        }

        public bool MapOpacityVisibility
        {
            get => _mapOpacityVisibility;
            set
            {
                _mapOpacityVisibility = value;

                NotifyOfPropertyChange(() => MapOpacityVisibility);
            }
        }



        public bool FlightLinesSettingsVisibility
        {
            get => _flightLinesSettingsVisibility;
            set
            {
                _flightLinesSettingsVisibility = value;

                NotifyOfPropertyChange(() => FlightLinesSettingsVisibility);
            }
        }


        public bool AltitudeSettingsVisibility
        {
            get => _altitudeSettingsVisibility;
            set
            {
                _altitudeSettingsVisibility = value;

                NotifyOfPropertyChange(() => AltitudeSettingsVisibility);
            }
        }



        public bool SpeedSettingsVisibility
        {
            get => _speedSettingsVisibility;
            set
            {
                _speedSettingsVisibility = value;

                NotifyOfPropertyChange(() => SpeedSettingsVisibility);
            }
        }



        public bool DeviationPanelSettingsVisibility
        {
            get => _deviationPanelSettingsVisibility;
            set
            {
                _deviationPanelSettingsVisibility = value;

                NotifyOfPropertyChange(() => DeviationPanelSettingsVisibility);
            }
        }


        #endregion

        /// <summary>
        /// These forward to the TerraLens view model so callers outside this class can start or
        /// stop viewport updates.
        /// </summary>
        public void StartUpdatingViewport()
        {
            _terraLensPilotViewModel.StartUpdatingViewport();
        }

        public void StopUpdatingViewport()
        {
            _terraLensPilotViewModel.StopUpdatingViewport();
        }

        #region "Flight View View"

        /// <summary>
        /// The scale values are read straight from their events each time; kWindowsScaleEvent
        /// refreshes both.
        /// </summary>
        public double WindowScaleWidth => _flightViewEventGroup.WindowScaleWidth.Data;

        public double WindowScaleHeight => _flightViewEventGroup.WindowScaleHeight.Data;

        public double ButtonSize
        {
            get => _buttonSize;
            set
            {
                _buttonSize = value;

                NotifyOfPropertyChange(() => ButtonSize);
            }
        }

        public double ButtonGridHeight
        {
            get => _buttonGridHeight;
            set
            {
                _buttonGridHeight = value;

                NotifyOfPropertyChange(() => ButtonGridHeight);
            }
        }

        public double FlightViewRightGridWidth
        {
            get => _flightViewRightGridWidth;
            set
            {
                _flightViewRightGridWidth = value;

                NotifyOfPropertyChange(() => FlightViewRightGridWidth);
            }
        }

        public double FlightViewTopGridHeight
        {
            get => _flightViewTopGridHeight;
            set
            {
                _flightViewTopGridHeight = value;

                NotifyOfPropertyChange(() => FlightViewTopGridHeight);
            }
        }




        /// <summary>
        /// ShowTerralens and ShowNoProject are always opposite, so exactly one of the two views
        /// shows.
        /// </summary>
        public Visibility ShowTerralens => (_projectLoaded) ? Visibility.Visible : Visibility.Hidden;

        public Visibility ShowNoProject => (_projectLoaded) ? Visibility.Hidden : Visibility.Visible;

        public bool IsEmptyProject => _flightViewEventGroup.IsEmptyFlightPlan.Data;

        /// <summary>
        /// The button shows only when the plan is neither empty nor large; both kIsEmptyProject and
        /// kLargeFlightPlanEvent refresh it.
        /// </summary>
        public bool ShowLineArrangerButton => (!_flightViewEventGroup.IsEmptyFlightPlan.Data) && (!_flightControlEventGroup.IsLargeFlightPlan.Data);


        /// <summary>
        /// Set both stores the value and raises PropertyChanged.
        /// </summary>
        public Visibility ShowBusySpinner
        {
            get => _showBusySpinner;
            set => Set(ref _showBusySpinner, value);
        }

        /// <summary>
        /// Status values are exposed as raw bytes; CameraSystemStatus is cast to byte.
        /// </summary>
        public byte CamerasStatus => (byte)_cameraSystemEventGroup.CameraSystemStatus.Data;

        public byte GpsStatus => _flightViewEventGroup.GpsOverallStatusDataEvent.Data;

        public byte MountStatus => _flightViewEventGroup.MountOverallStatusDataEvent.Data;

        /// <summary>
        /// Reversed mapping: MountFlashDataEvent true gives "false", and false gives "true".
        /// </summary>
        public string MountStatusFlash => _flightViewEventGroup.MountFlashDataEvent.Data ? "false" : "true";

        /// <summary>
        /// True when hardware capture control is turned off or the IO hardware state is not its
        /// default value; it is refreshed by both kIoHardwareStateEvent and kEnableHwControlEvent.
        /// </summary>
        public bool HwControlStatus => !_flightControlEventGroup.EnableHwCaptureControl.Data ||
                                       _flightViewEventGroup.IoHardwareStateEvent.Data != default;

        public string NoProjectText => "No Project Loaded";
        #endregion

        #region "Stop Indicator"

        /// <summary>
        /// One overall status flag drives all three stop indicators: true shows "OK" with flashing
        /// "true", and false shows "STOP" with flashing "false".
        /// </summary>
        public bool StopStatus => _flightViewEventGroup.OverallStatusDataEvent.Data;

        public string StopStatusFlash => _flightViewEventGroup.OverallStatusDataEvent.Data ? "true" : "false";

        public string StopStatusText => _flightViewEventGroup.OverallStatusDataEvent.Data ? "OK" : "STOP";

        #endregion


        #region "Flight Indicators"

        /// <summary>
        /// Visible only during the on phases of the capture blink sequence.
        /// </summary>
        public Visibility CaptureIndicator => _captureIndicator ? Visibility.Visible : Visibility.Hidden;

        /// <summary>
        /// The setter is private, so only MEP events change it, and it notifies only when the value
        /// changes.
        /// </summary>
        public bool IsLastCaptureSucceeded
        {
            get => _isLastCaptureSucceeded;
            private set
            {
                if (value == _isLastCaptureSucceeded)
                    return;

                _isLastCaptureSucceeded = value;

                NotifyOfPropertyChange(() => IsLastCaptureSucceeded);
            }
        }

        /// <summary>
        /// Both getters read the shared viewport flags that the toggle handlers flip.
        /// </summary>
        public bool MapVisibility => _viewportSpecificEventGroup.MapLayerVisibility.Data;

        public bool CaptureNumberVisibilty => _viewportSpecificEventGroup.CaptureNumbersVisibility.Data;
        #endregion


        #region "Flight View"


        /// <summary>
        /// These bindable values are fixed and never change.
        /// </summary>
        public bool IsFlightControlsVisible => true;

        public double ScaleX => 1.0;
        public double ScaleY => 1.0;
        public double Scaling => 1.0;
        #endregion

        /// <summary>
        /// Child view models are created once in the constructor and each reads from the flight
        /// view event group.
        /// </summary>
        public FlightTopViewModel FlightTopViewModel { get; }

        public LineTimeViewModel LineTimeViewModel { get; }

        public SpeedViewModel SpeedViewModel { get; }

        public AltitudeViewModel AltitudeViewModel { get; }

        public LineSelectionViewModel LineSelectionView { get; private set; }

        public LineStatusViewModel LineStatusViewModel { get; }


        //Popup Setting windows view model
        public PopupSettingsContolViewModel MapOpacityViewModel { get; private set; }

        /// <summary>
        /// The popup wrappers are assigned in InitPopupWindowsExiting and are shown or hidden
        /// through the matching visibility flags.
        /// </summary>
        public PopupSettingsContolViewModel CapturePointsSettingViewModel { get; private set; }

        public PopupSettingsContolViewModel FlightLinesSettingViewModel { get; private set; }

        public PopupSettingsContolViewModel AltitudeSettingViewModel { get; private set; }

        public PopupSettingsContolViewModel SpeedSettingViewModel { get; private set; }

        public PopupSettingsContolViewModel DeviationPanelSettingViewModel { get; private set; }



    }
}
