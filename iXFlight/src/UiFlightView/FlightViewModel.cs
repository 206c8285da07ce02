/*
 * Backs the flight screen of a WPF app built on Caliburn.Micro: it turns values published on
 * shared event groups into bindable properties, and turns button, touch and mouse input back into
 * writes or signals on those groups. The constructor subscribes every event source through one
 * DataEventDispatcher and tags each with an EventId. HandleDataEvent then switches on that id to
 * recompute derived state or raise property-change notices. Some derived values are written back
 * into the groups, such as overall stop status, font size, capture enabling and per-device status
 * bytes, so other subscribers, this class included, react in turn. Dispatcher timers drive the
 * capture-indicator blink, press-and-hold zoom and an FPS readout, and the popup windows are built
 * once and then opened through the window manager.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Shapes;
using Caliburn.Micro;
using iXFlight.Diagnostics;
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Common.PositionedModels;
using iXFlight.Gps;
using iXFlight.UiFlightView.PopupSettingWindows;
using iXFlight.UiReplan;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.Window;
using RestoreWindowPlace;

using System.Windows.Threading;
using System.Windows.Controls;
using iXFlight.UiFlightView.LinesArranger;
using Clr = System.Runtime.InteropServices;
using System.Linq.Expressions;
using iXFlight.UiFlightView.LineSummary;

namespace iXFlight.UiFlightView
{
	/// <summary>
	/// FlightView UI Model Class
	/// Handle and connect all the events of the UI controls such as capture indicators, buttons, zoom-
	/// level of the view and the states of other devices. Also triggers events to update the left side bar 
	/// statuses, line status views and setting windows.
	/// </summary>
	class FlightViewModel : ClosableViewModel, IDataEventHandler
	{
	    public Visibility ShowDebugTime { get; set; } = Visibility.Collapsed;
		/// <summary>
		/// Drives the capture indicator blink. StartCaptureIndicatorSequence sets its interval from
		/// the configured blink time and starts it, and CaptureTimerTick stops it once the blink
		/// count is used up.
		/// </summary>
		private System.Windows.Threading.DispatcherTimer _captureIndicatorTimer = new System.Windows.Threading.DispatcherTimer();
		private bool _isLastCaptureSucceeded = false;
	    private bool _showFlightControls = true;
		private bool _showPilotCameraBtn = true;
		private bool _linesArrangerVisibility;
		private bool _statusVisibility;
		private bool _lineSelectorVisibility;
		private ReplanViewModel _replanViewModel;
		private System.Action _replanViewSetupAction;
		/// <summary>
		/// Only its tick handler and a one-second interval are set up here. DebugTick logs keyboard
		/// focus changes when this timer runs.
		/// </summary>
		private System.Windows.Threading.DispatcherTimer _debugTimer = new System.Windows.Threading.DispatcherTimer();
		IWindowManager _windowManager;
		FlightView _flightView = null;

		FlightViewEventGroup _flightViewEventGroup;
		FlightControlEventGroup _flightControlEventGroup;
		UserDisplayEventGroup _userDisplayEventGroup;
		TerralensViewsEventGroup _terralensViewsEventGroup;
		GpsSimulatorEventGroup _gpsSimulatorEventGroup;
		ViewportSpecificEventGroup _viewportSpecificEventGroup;
		CameraSystemEvents _cameraSystemEventGroup;
		CameraSystemSettingsEventGroup _cameraSystemSettingsEventGroup;
		ThirdPartyAppsEventGroup _thirdPartyAppsEventGroup;
		ReplanEventGroup _replanEventGroup;
		DataEventDispatcher _dataEventDispatcher;
		/// <summary>
		/// Backing state for the CaptureIndicator property. It is toggled on each blink tick and
		/// forced off when the sequence ends.
		/// </summary>
		private bool _captureIndicator = false;
		/// <summary>
		/// The number of toggles left in the current blink sequence. Each tick decrements it until
		/// it reaches zero, and the next tick after that turns the indicator off.
		/// </summary>
		private int _captureIndicatorBlinkCount = 0;
		private bool _showHelpTips = false;

		private DeviceStatusWindowViewModel _gpsDeviceWindowModel = null;
		private DeviceStatusWindowViewModel _mountDeviceWindowModel = null;
		private DeviceStatusWindowViewModel _hwControlWindowModel = null;
		private DeviceStatusWindowViewModel _temperaturesDeviceWindowModel = null;
		private DeviceStatusWindowViewModel _flightPlanWindowModel = null;
		private DeviceStatusWindowViewModel _camerasStatusWindowModel = null;
		private Caliburn.Micro.Screen _logWindowModel = null;
		private Caliburn.Micro.Screen _footprintLogWindowModel = null;
		private string _gpsSimulatorInfoText = "";
		private double _buttonSize = 60;
		private double _buttonGridHeight = 70;
		private double _flightViewRightGridWidth = 140;
		private double _flightViewTopGridHeight = 60;
		/// <summary>
		/// Remembers the last focused element that was logged, so DebugTick and
		/// OnSimulatorInfoClicked log only when focus moves to a different element.
		/// </summary>
		private UIElement _keyboardFocusElement = null;
		private bool _gpsSimulatorInfoVisible = false;

		/// <summary>
		/// Press-and-hold zoom timers. A down event starts one of them, an up or leave event stops
		/// it, and each tick grows _zoomFactor before publishing it.
		/// </summary>
		private System.Windows.Threading.DispatcherTimer _zoomInTimer = new System.Windows.Threading.DispatcherTimer();
		private System.Windows.Threading.DispatcherTimer _zoomOutTimer = new System.Windows.Threading.DispatcherTimer();
		/// <summary>
		/// The current zoom step. It is reset to 1.0 on every press and release, multiplied on each
		/// timer tick, and published as the UserZoomedIn or UserZoomedOut value.
		/// </summary>
		private double _zoomFactor = 1.0;

		Visibility _footPrintErrorLabelVisibilty = Visibility.Hidden;
		private readonly GpsPortSettingsEventGroup _gpsPortSettingsEventGroup;
		private StatusViewModel _statusViewModel;
		private LineSummaryViewModel _lineSummaryViewModel;
		private readonly UiConfigurationEventGroup _uiConfigurationEventGroup;

		/// <summary>
		/// Each subscription passes one of these ids to the dispatcher, and it comes back as
		/// clientId in HandleDataEvent. Several sources share an id (kHasROI, kDisplayMode,
		/// kGpsSimulatorEvent), so their handlers re-read every input instead of relying on which
		/// source fired.
		/// </summary>
		private enum EventId
		{
			kMepEvent = 1,
			kGpsStatusEvent,
			kGpsLoggingStatusEvent,
			kMountStatusEvent,
			kFlightPlanStatusEvent,
			kStopStatusEvent,
			kAutoZoomEvent,
			kCaptureNumVisibilityEvent,
			kMapVisibility,
			kHistoryTrailVisibilty,
			kDisplayMode,
			kOrthoMode,
			kGpsSimulatorEvent,
			kEnableCapturingEvent,
			kTrackingCameraMode,
			kProjectCameraMode,
			kIoHardwareStateEvent,
			kCamerasStatus,
			ApplanixAppEvent,
			SomagAppEvent,
			kFlightViewUiSizeEvent,
			kFontSizeEvent,
			kFootprintError,
			kHasROI,
			kIsEmptyFlightPlan,
			kIsInCaptureSequence,
			kLineNoEvent,
			kImageNoEvent,
			kDisableCapturing,
			kEnableHwControlEvent,
			kLargeFlightPlanEvent,
		}

        //  Entry point to handle and connect all the events from FlightView.Xaml.

        public FlightViewModel(
			IWindowManager windowManager,
			IPreviewKeyboardHandler keyboardHandler,
			TerraLensViewModel terraLensViewModel,
			GpsSimulatorModel gpsSimulatorModel,
			FlightViewEventGroup flightViewEventGroup,
			FlightControlEventGroup flightControlEventGroup,
			UserDisplayEventGroup userDisplayEventGroup,
			ViewportSpecificEventGroup viewportSpecificEventGroup,
			GpsSimulatorEventGroup gpsSimulatorEventGroup,
			GpsPortSettingsEventGroup gpsPortSettingsEventGroup,
			TerralensViewsEventGroup terralensViewsEventGroup,
			CameraSystemEvents cameraSystemEventGroup,
			CameraSystemSettingsEventGroup cameraSystemSettingsEventGroup,
			ThirdPartyAppsEventGroup thirdPartyAppsEventGroup, 
			ReplanEventGroup replanEventGroup, 
			UiConfigurationEventGroup uiConfigurationEventGroup, 
			PropertyChangedBase gpsDeviceStatusViewModel, 
			PropertyChangedBase mountDeviceStatusViewModel, 
			PropertyChangedBase hwControlStatusViewModel,
			PropertyChangedBase temperatureDeviceViewModel,
			PropertyChangedBase flightPlanStatusViewModel,
			PropertyChangedBase camerasStatusViewModel,
			ReplanViewModel replanViewModel,
			PropertyChangedBase logViewModel,
			PropertyChangedBase footprintLogViewModel, 
			System.Action replanViewSetupAction) : base("Close")
		{
			// The order below matters: event groups are stored before the dispatcher is created
			// and subscriptions are made. Child view models and popups are built before the
			// initial sizing and status calls, because those calls write into them.
			_windowManager = windowManager;

			FlightTopViewModel = new FlightTopViewModel(flightViewEventGroup);
			FlightTopViewModel.OnLongPress += OnDeviationPanelSetting;
            
			TerraLensViewModel = terraLensViewModel;
			GpsSimulatorModel = gpsSimulatorModel;
			_replanViewModel = replanViewModel;
			_replanViewSetupAction = replanViewSetupAction;
			_flightViewEventGroup = flightViewEventGroup;
			_flightControlEventGroup = flightControlEventGroup;
			_userDisplayEventGroup = userDisplayEventGroup;
			_terralensViewsEventGroup = terralensViewsEventGroup;
			_viewportSpecificEventGroup = viewportSpecificEventGroup;
			_gpsSimulatorEventGroup = gpsSimulatorEventGroup;
			_gpsPortSettingsEventGroup = gpsPortSettingsEventGroup;
			_cameraSystemEventGroup = cameraSystemEventGroup;
			_cameraSystemSettingsEventGroup = cameraSystemSettingsEventGroup;
			_thirdPartyAppsEventGroup = thirdPartyAppsEventGroup;
			_replanEventGroup = replanEventGroup;
			_uiConfigurationEventGroup = uiConfigurationEventGroup;

			// One dispatcher, bound to the dispatcher of the constructing thread, serves every
			// subscription. Event callbacks therefore run on that thread at Normal priority, where
			// WPF property notifications and timers are valid.
			_dataEventDispatcher = new DataEventDispatcher(this, System.Windows.Threading.Dispatcher.CurrentDispatcher, System.Windows.Threading.DispatcherPriority.Normal);

			_captureIndicatorTimer.Tick += CaptureTimerTick;

            // MEP:
            _cameraSystemEventGroup.MepEvent.Subscribe(_dataEventDispatcher, (int)EventId.kMepEvent);

			// Camera system status
			_cameraSystemEventGroup.CameraSystemStatus.Subscribe(_dataEventDispatcher, (int)EventId.kCamerasStatus);

            // Device status.
            _flightViewEventGroup.MountDeviceStatusDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kMountStatusEvent);
			_flightViewEventGroup.GpsDeviceStatusDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kGpsStatusEvent);
            _flightViewEventGroup.GpsLoggingStatusDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kGpsLoggingStatusEvent);
            _flightViewEventGroup.IoHardwareStateEvent.Subscribe(_dataEventDispatcher, (int)EventId.kIoHardwareStateEvent);
            _flightViewEventGroup.FlightPlanStatusDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kFlightPlanStatusEvent);

            // General Status.
            _flightViewEventGroup.OverallStatusDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kStopStatusEvent);

            // UI States.
            _flightViewEventGroup.FlightViewUiSize.Subscribe(_dataEventDispatcher, (int)EventId.kFlightViewUiSizeEvent);
            _flightViewEventGroup.FlightViewFontSize.Subscribe(_dataEventDispatcher, (int)EventId.kFontSizeEvent);
			_flightViewEventGroup.IsEmptyFlightPlan.Subscribe(_dataEventDispatcher, (int)EventId.kIsEmptyFlightPlan);
			_flightViewEventGroup.IsInCaptureSequence.Subscribe(_dataEventDispatcher, (int)EventId.kIsInCaptureSequence);
            _flightViewEventGroup.CurrentLineNoDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kLineNoEvent);
            _flightViewEventGroup.CurrentImageNoDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kImageNoEvent);

            _userDisplayEventGroup.AutoZoomEnabled.Subscribe(_dataEventDispatcher, (int)EventId.kAutoZoomEvent);

            // Map View States.
            _viewportSpecificEventGroup.CaptureNumbersVisibility.Subscribe(_dataEventDispatcher, (int)EventId.kCaptureNumVisibilityEvent);
            _viewportSpecificEventGroup.MapLayerVisibility.Subscribe(_dataEventDispatcher, (int)EventId.kMapVisibility);
            _terralensViewsEventGroup.HistoryTrailVisibility.Subscribe(_dataEventDispatcher, (int)EventId.kHistoryTrailVisibilty);
            _viewportSpecificEventGroup.TrackingCameraOrientation.Subscribe(_dataEventDispatcher, (int)EventId.kTrackingCameraMode);
            _viewportSpecificEventGroup.ProjectCameraOrientation.Subscribe(_dataEventDispatcher, (int)EventId.kProjectCameraMode);

            _viewportSpecificEventGroup.HasROI.Subscribe(_dataEventDispatcher, (int)EventId.kHasROI);
            // Both the ROI presence flag and the DTM-and-ROI requirement map to kHasROI, because
            // IsOrthoModeVisible depends on both.
            _flightControlEventGroup.RequireDtmAndRoi.Subscribe(_dataEventDispatcher, (int)EventId.kHasROI);
            _viewportSpecificEventGroup.UserDisplayMode.Subscribe(_dataEventDispatcher, (int)EventId.kDisplayMode);
            // Display mode and the pilot and project flight-control flags all map to kDisplayMode.
            // Whichever one changes, SetupDisplayMode recomputes control visibility for the
            // current mode.
            _userDisplayEventGroup.PilotViewShowFlightControls.Subscribe(_dataEventDispatcher, (int)EventId.kDisplayMode);
            _userDisplayEventGroup.ProjectViewShowFlightControls.Subscribe(_dataEventDispatcher, (int)EventId.kDisplayMode);
            _userDisplayEventGroup.OrthoViewShowFlightControls.Subscribe(_dataEventDispatcher, (int)EventId.kOrthoMode);
            // Third Party Apps
            _thirdPartyAppsEventGroup.SomagAppAddress.Subscribe(_dataEventDispatcher, (int)EventId.SomagAppEvent);
            _thirdPartyAppsEventGroup.ApplanixAddress.Subscribe(_dataEventDispatcher, (int)EventId.ApplanixAppEvent);

            // Seeds ShowImagesOnMap from the ortho flag only in Project mode. Every other mode
            // starts with images off, which matches SetDisplayMode.
            if (_viewportSpecificEventGroup.UserDisplayMode.Data == DisplayMode.Project)
            {
				_viewportSpecificEventGroup.ShowImagesOnMap.Data = _userDisplayEventGroup.OrthoViewShowFlightControls.Data;
			}
			else
            {
                _viewportSpecificEventGroup.ShowImagesOnMap.Data = false;
            }

            _viewportSpecificEventGroup.HasErrorsInFootprints.Subscribe(_dataEventDispatcher, (int)EventId.kFootprintError);

            _gpsSimulatorEventGroup.Active.Subscribe(_dataEventDispatcher, (int)EventId.kGpsSimulatorEvent);
            // Active and Pause share one id, because UpdateGpsSimulator derives both the
            // visibility and the text from the two flags together.
            _gpsSimulatorEventGroup.Pause.Subscribe(_dataEventDispatcher, (int)EventId.kGpsSimulatorEvent);

            _flightViewEventGroup.EnableCapturing.Subscribe(_dataEventDispatcher, (int)EventId.kEnableCapturingEvent);
            _gpsPortSettingsEventGroup.DisableCapturing.Subscribe(_dataEventDispatcher, (int)EventId.kDisableCapturing);

            _flightControlEventGroup.EnableHwCaptureControl.Subscribe(_dataEventDispatcher, (int)EventId.kEnableHwControlEvent);
            _flightControlEventGroup.IsLargeFlightPlan.Subscribe(_dataEventDispatcher, (int)EventId.kLargeFlightPlanEvent);

            // Popup log and status windows.
            _gpsDeviceWindowModel = new DeviceStatusWindowViewModel("GpsDeviceStatus", "GPS Device Status", keyboardHandler, gpsDeviceStatusViewModel);
            // Each status window wraps a child view model given by the caller. OpenWindowWithModel
            // opens or closes these later; they are not shown here.
            _mountDeviceWindowModel = new DeviceStatusWindowViewModel("MountDeviceStatus", "Mount Device Status", keyboardHandler, mountDeviceStatusViewModel);
            _hwControlWindowModel = new DeviceStatusWindowViewModel("HwControlStatus", "I/O Hardware Status", keyboardHandler, hwControlStatusViewModel);
            _temperaturesDeviceWindowModel = new DeviceStatusWindowViewModel("TemperaturesStatus", "Cameras Temperatures", keyboardHandler, temperatureDeviceViewModel);
            _flightPlanWindowModel = new DeviceStatusWindowViewModel("FlightPlanStatus", "Flight Plan Status", keyboardHandler, flightPlanStatusViewModel);
            _camerasStatusWindowModel = new DeviceStatusWindowViewModel("CamerasStatus", "Cameras Status", keyboardHandler, camerasStatusViewModel);
            _logWindowModel = new DeviceStatusWindowViewModel("Operation Log", "Operation Log", keyboardHandler, logViewModel);
            _footprintLogWindowModel = new DeviceStatusWindowViewModel("Images Without Drapes", "Images Without Drapes", keyboardHandler, footprintLogViewModel);

            // Applies the initial display mode, because the kDisplayMode handler fires only on
            // later changes.
            SetupDisplayMode();

            // Sets the simulator label text and visibility from the current group state before any
            // simulator event arrives.
            UpdateGpsSimulator();

			_debugTimer.Tick += new EventHandler(DebugTick);
			_debugTimer.Interval = new TimeSpan(0, 0, 0, 0, 1000);

            _zoomInTimer.Tick += new EventHandler(ZoomInTick);
            _zoomOutTimer.Tick += new EventHandler(ZoomOutTick);

            // The 100 ms interval sets how fast held zoom grows; see ZoomInTick for the growth per
            // tick.
            _zoomInTimer.Interval = _zoomOutTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);

			LineTimeViewModel = new LineTimeViewModel(flightViewEventGroup);

			SpeedViewModel = new SpeedViewModel(flightViewEventGroup);
			SpeedViewModel.OnLongPress += OnSpeedSetting;

			AltitudeViewModel = new AltitudeViewModel(flightViewEventGroup);
			AltitudeViewModel.OnLongPress += OnAltitudeSetting;

			LineStatusViewModel = new LineStatusViewModel(flightViewEventGroup);
			
			LinesArrangerWindowViewModel = new LinesArrangerWindowViewModel("Line Selection", "Line Selection", keyboardHandler, _flightControlEventGroup, _flightViewEventGroup);
			LinesArrangerWindowViewModel.OnClose += OnLinesArrangerVisibility;

			_statusViewModel = new StatusViewModel(_flightControlEventGroup, _flightViewEventGroup);
			_lineSummaryViewModel = new LineSummaryViewModel(_flightControlEventGroup, _flightViewEventGroup);

			LineSelectorViewModel = new LineSelectorViewModel(_flightControlEventGroup);
			LineSelectorViewModel.OnLineSelected += OnCloseLineSelector;
			// Runs once at startup so that DoesGpsLoggingEnableCapturing and EnableCapturing
			// reflect the current GPS logging state before the first event.
			UpdateIsCapturingEnabled();

            // Initial UI size.
            HandleControlResizing();
			// Resize runs first because it writes FlightViewFontSize, which HandleFontResizing
			// then reads. Before the view is attached, resizing does nothing and font sizing uses
			// the stored font size.
			HandleFontResizing();

			// Must run after the event groups are stored, because each popup's inner settings
			// model is built from them.
			InitPopupWindows(keyboardHandler);

			// A 20 ms timer refreshes the FPS text. It is started in every case; the ShowFps flag
			// below only controls visibility and whether the counter runs.
			var timer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Normal);
			timer.Tick += DebugTimer;
			timer.Interval = TimeSpan.FromMilliseconds(20);
			timer.Start();

			if (_terralensViewsEventGroup.ShowFps)
            {
                ShowDebugTime = Visibility.Visible;
                _fpsCounter.Start();
            }
            else
			{
				ShowDebugTime = Visibility.Collapsed;
			}
		}

        /// <summary>
        /// State for the 20 ms debug timer. The tick counter and tick timestamp are updated on
        /// every tick, and _debugTime backs the DebugTime binding.
        /// </summary>
        private long _debugTimerLastTicks = DateTime.Now.Ticks;
        private int _debugTimerCounter = 0;
        private string _debugTime = "10";
        private FpsCounter _fpsCounter = new FpsCounter();

        /// <summary>
        /// Runs on every 20 ms tick. It records the time since the previous tick and publishes the
        /// FPS counter's current value through DebugTime.
        /// </summary>
        private void DebugTimer(object sender, EventArgs e)
        {
	        _debugTimerCounter++;

	        long now = DateTime.Now.Ticks;
	        long delta = now - _debugTimerLastTicks;
	        _debugTimerLastTicks = now;
	        TimeSpan deltaTimeSpan = new TimeSpan(delta);

	        DebugTime = $"FPS:{_fpsCounter.Fps}";
        }

		/// <summary>
		/// Builds one popup wrapper per setting page. Each inner model gets only the event-group
		/// entries it edits, so a changed setting is written straight into the shared groups.
		/// </summary>
		private void InitPopupWindows(IPreviewKeyboardHandler keyboardHandler)
		{
			// Popup settings.
			this.MapOpacityViewModel = new PopupSettingsWindowViewModel(
				new BackgroundMapSettingViewModel(_viewportSpecificEventGroup),
				"MapOpacitySettingWindow", keyboardHandler);

			this.CapturePointsSettingViewModel = new PopupSettingsWindowViewModel(
				new CapturePointsSettingViewModel(_viewportSpecificEventGroup.CapturePointSize),
				"CapturePointSettingWindow", keyboardHandler);

			this.HistoryTrailSettingViewModel = new PopupSettingsWindowViewModel(
				new HistoryTrailSettingViewModel(_terralensViewsEventGroup.HistoryTrailMinutes,
                    _viewportSpecificEventGroup.OwnShipSize),
				"HistoryTrailSettingWindow", keyboardHandler);

			this.FlightLinesSettingViewModel = new PopupSettingsWindowViewModel(
				new FlightLinesSettingViewModel(_viewportSpecificEventGroup.FlightLineWidth,
					_viewportSpecificEventGroup.TerralensFontSize,
					_viewportSpecificEventGroup.TimeToStartCrossSize),
				"AltitudeSettingWindow", keyboardHandler);

			this.AltitudeSettingViewModel = new PopupSettingsWindowViewModel(
				new AltitudeSettingViewModel(_flightViewEventGroup.TargetAltitudeDataEvent, 
					_flightViewEventGroup.ResetTargetAltitudeDataEvent,
					_cameraSystemSettingsEventGroup.MaxAllowedGSD,
					_cameraSystemSettingsEventGroup.AllowedSidelapDeviation, 
					_flightControlEventGroup.CaptureOutsideAltitudeTolerance, 
					_flightViewEventGroup.AltitudeDisplayUnitDataEvent),
				"AltitudeSettingWindow", keyboardHandler);

			this.SpeedSettingViewModel = new PopupSettingsWindowViewModel(
				new SpeedSettingViewModel(_flightViewEventGroup.TargetSpeedDataEvent,
					_cameraSystemSettingsEventGroup.MaxAllowedFPS,
					_flightViewEventGroup.SpeedDisplayUnitDataEvent),
				"SpeedSettingWindow", keyboardHandler);

			this.DeviationPanelSettingViewModel = new PopupSettingsWindowViewModel(
				new DeviationPanelSettingViewModel(_cameraSystemSettingsEventGroup.AllowedSidelapDeviation, _flightViewEventGroup.HeadingDeviationToleranceDataEvent),
				"DeviationPanelSettingWindow", keyboardHandler);

			this.OrthoSettingViewModel = new PopupSettingsWindowViewModel(
				new OrthoSettingsViewModel(_viewportSpecificEventGroup, _cameraSystemSettingsEventGroup.SelectedCameraSystemConfiguration),
				"OrthoSettingWindow", keyboardHandler);

		}

        /// <summary>
        /// Keeps a reference to the view, which the sizing methods need for their ActualWidth and
        /// ActualHeight. If the view is not a FlightView, the field is null and sizing falls back
        /// to defaults.
        /// </summary>
        protected override void OnViewAttached(object view, object context)
        {
            _flightView = view as FlightView;
        }

        /// <summary>
        /// Sizes are recomputed here because the actual dimensions are known only once the view has
        /// loaded; the constructor's call ran without a view.
        /// </summary>
        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            HandleControlResizing();
			HandleFontResizing();
			this.NotifyOfPropertyChange(nameof(IsTemperatureDeviceVisible));
		}

        protected override Task OnInitializeAsync(CancellationToken cancellationToken)
        {
            return base.OnInitializeAsync(cancellationToken);
        }

        protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            return base.OnDeactivateAsync(close, cancellationToken);
        }

        //  Handler for flight-view events. Callbacks of this method are triggered from the Event groups.
        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
		{
			// Routes each incoming event by the EventId used at subscription. Status cases
			// recompute the combined stop status before notifying. The line-number case also
			// updates the selector, and layout cases recompute sizes.
			switch (clientId)
			{
                case (int)EventId.kEnableHwControlEvent:
                    NotifyOfPropertyChange(() => HwControlStatus);
					break;
				case (int)EventId.kMepEvent:
					OnMepEvent();
					break;
				// CalculateStopStatus writes OverallStatusDataEvent, which is also subscribed
				// (kStopStatusEvent). The STOP indicator bindings therefore refresh through that
				// event.
				case (int)EventId.kGpsStatusEvent:
					CalculateStopStatus();
					NotifyOfPropertyChange(() => GpsStatus);
					break;
				case (int)EventId.kMountStatusEvent:
					CalculateStopStatus();
					NotifyOfPropertyChange(() => MountStatus);
					NotifyOfPropertyChange(() => MountStatusFlash);
					break;
				case (int)EventId.kFlightPlanStatusEvent:
					CalculateStopStatus();
					NotifyOfPropertyChange(() => FlightPlanStatus);
					break;
				case (int)EventId.kStopStatusEvent:
					NotifyOfPropertyChange(() => StopStatus);
					NotifyOfPropertyChange(() => StopStatusFlash);
					NotifyOfPropertyChange(() => StopStatusText);
					break;
				case (int)EventId.kAutoZoomEvent:
                    NotifyOfPropertyChange(() => AutoZoomEnabled);
					break;
				case (int)EventId.kCaptureNumVisibilityEvent:
                    NotifyOfPropertyChange(() => CaptureNumberVisibilty);
					break;
				case (int)EventId.kMapVisibility:
                    NotifyOfPropertyChange(() => MapVisibility);
					break;
				case (int)EventId.kHistoryTrailVisibilty:
                    NotifyOfPropertyChange(() => HistoryTrailVisibility);
					break;
				case (int)EventId.kIoHardwareStateEvent:
					NotifyOfPropertyChange(() => HwControlStatus);
					break;
				// UpdateDisplayMode also arrives here when the pilot or project flight-control
				// flags change. SetupDisplayMode reads the flag that matches the current mode.
				case (int)EventId.kDisplayMode:
                    SetupDisplayMode();
					break;
				// Copies the ortho flag into ShowImagesOnMap on every change, whatever the current
				// display mode.
				case (int)EventId.kOrthoMode:
                    _viewportSpecificEventGroup.ShowImagesOnMap.Data = _userDisplayEventGroup.OrthoViewShowFlightControls.Data;
					break;
				case (int)EventId.kGpsSimulatorEvent:
                    UpdateGpsSimulator();
					break;
                case (int)EventId.kEnableCapturingEvent:
                    NotifyOfPropertyChange(() => EnableCapturing);
                    break;
                case (int)EventId.kTrackingCameraMode:
					NotifyOfPropertyChange(() => TrackingCamera);
                    break;
				case (int)EventId.kProjectCameraMode:
					NotifyOfPropertyChange(() => ProjectCamera);
					break;
				case (int)EventId.kCamerasStatus:
					NotifyOfPropertyChange(() => CamerasStatus);
                    break;
				case (int)EventId.ApplanixAppEvent:
					NotifyOfPropertyChange(() => HasGpsExternalApp);
                    break;
				case (int)EventId.SomagAppEvent:
					NotifyOfPropertyChange(() => HasMountExternalApp);
                    break;
				case (int)EventId.kFlightViewUiSizeEvent:
					HandleControlResizing();
					break;
				case (int)EventId.kFontSizeEvent:
					HandleFontResizing();
					break;
				case (int)EventId.kIsInCaptureSequence:
					NotifyOfPropertyChange(() => EnableAllButtons);
					break;
				case (int)EventId.kLineNoEvent:
					NotifyOfPropertyChange(() => LineSelectorLabel);
					LineSelectorViewModel.UpdateLineNo();
					break;
				case (int)EventId.kImageNoEvent:
					break;
				// Only shows the footprint error label, and only in Project mode. It is hidden
				// again by SetupDisplayMode when switching to Pilot mode.
				case (int)EventId.kFootprintError:
					if (_viewportSpecificEventGroup.HasErrorsInFootprints.Data 
					    && _viewportSpecificEventGroup.UserDisplayMode.Data == DisplayMode.Project)
					{
						FootPrintErrorLabelVisibilty = Visibility.Visible;
					}
					break;
				case (int)EventId.kHasROI:
					NotifyOfPropertyChange(() => IsOrthoModeVisible);
					break;
                // A change in logging state can block or unblock capturing, so the enable state is
                // recomputed as well as the stop status and the GPS colour.
                case (int)EventId.kGpsLoggingStatusEvent:
                    CalculateStopStatus();
                    UpdateIsCapturingEnabled();
                    NotifyOfPropertyChange(() => GpsStatus);
                    break;
                case (int)EventId.kDisableCapturing:
                    UpdateIsCapturingEnabled();
                    NotifyOfPropertyChange(() => GpsStatus);
                    break;
                // The large-plan flag chooses which status model StatusViewModel returns and
                // whether replanning is offered, so the dependent buttons are refreshed together.
                case (int)EventId.kLargeFlightPlanEvent:
					NotifyOfPropertyChange(() => ShowLineArrangerButton);
					NotifyOfPropertyChange(() => ShowLineInfoButton);
					NotifyOfPropertyChange(() => ShowRePlanButton);
					NotifyOfPropertyChange(() => StatusViewModel);
					break;
                // An empty plan hides line-related buttons, the overlay button and the line status
                // panel, so every binding that reads IsEmptyFlightPlan is notified.
                case (int)EventId.kIsEmptyFlightPlan:
                    NotifyOfPropertyChange(() => IsEmptyProject);
					NotifyOfPropertyChange(() => OverlayButtonVisibilty);
					NotifyOfPropertyChange(() => IsLineStatusVisibile);
					NotifyOfPropertyChange(() => ShowLineArrangerButton);
					NotifyOfPropertyChange(() => ShowLineInfoButton);
					NotifyOfPropertyChange(() => ShowRePlanButton);
					break;
				// Reached only for an id that is subscribed above but has no case here.
				default:
					Logger.LogWarning($"Unhandled event in FlightViewModel");
					break;
			}
		}

		/// <summary>
		/// MEP results of unknown status are ignored. Any other result records success or failure for the
		/// view and blinks the capture indicator once.
		/// </summary>
		private void OnMepEvent()
		{
			if (_cameraSystemEventGroup.MepEvent.Data.Status == MepStatus.Unknown)
				return;

			IsLastCaptureSucceeded = _cameraSystemEventGroup.MepEvent.Data.Status == MepStatus.Succeeded;

			// One blink means _captureIndicatorBlinkCount starts at 0. The indicator shows at
			// once, and the first timer tick hides it and stops the timer.
			StartCaptureIndicatorSequence(1);
        }

		/// <summary>
		/// The setter raises a change notice only when the value actually differs.
		/// </summary>
		public bool IsLastCaptureSucceeded
		{
			get { return _isLastCaptureSucceeded; }
			private set
			{
				if (value == _isLastCaptureSucceeded)
				{
					return;
				}
				_isLastCaptureSucceeded = value;
				NotifyOfPropertyChange(nameof(IsLastCaptureSucceeded));
			}
		}

        /// <summary>
        /// Called by the view on size change. It recomputes the font size from the new actual
        /// dimensions.
        /// </summary>
        public void OnSizeChanged()
		{
            HandleControlResizing();
        }

        /// <summary>
        /// Maps the UI size level (an integer, taken here as 1 to 16) to a font size scaled by
        /// window size. For example, a 960x1600 view gives factors 2 and 2, clamped to 1.6, so the
        /// range is 16 to 38.4. Level 8 becomes 7, giving 16 + (22.4/15)*7 ≈ 26.45, which rounds to
        /// 26. Nothing happens until a view is attached.
        /// </summary>
        private void HandleControlResizing()
		{
            int canvasSize = (int)_flightViewEventGroup.FlightViewUiSize.Data;

            if (_flightView != null)
			{
				double heightFactor = _flightView.ActualHeight / 800.0;
				double factor = Math.Min(_flightView.ActualWidth / 480.0, heightFactor);
                // The scale factor is clamped to the range 1 to 1.6, so small windows never shrink
                // text below the base range and large ones grow it by at most 60%.
                factor = Math.Max(factor, 1);
                factor = Math.Min(factor, 1.6);
                double minSize = 10 * factor;
				double maxSize = 24 * factor;

                // Shifts the level to zero-based, so level 1 yields minSize and level 16 yields
                // maxSize.
                canvasSize = canvasSize - 1;

				int fontSize = Math.Min(Convert.ToInt32(minSize + ((maxSize - minSize) / 15) * canvasSize), 36);

				// This writes into the event that is subscribed as kFontSizeEvent, so
				// font-dependent layout follows from the resize.
				_flightViewEventGroup.FlightViewFontSize.Data = fontSize;
			}
        }

		/// <summary>
		/// Derives all font-dependent sizes from the shared font size, with 16 as the base.
		/// Example: font 24 gives a factor of 1.5, so OuterTextWidth is 90, and the arrow and
		/// deviation fonts are 24. The right grid width is max(180, 140) = 180, and the top grid
		/// height is max(120, 125) = 125.
		/// </summary>
		private void HandleFontResizing()
		{
			int fontSize = _flightViewEventGroup.FlightViewFontSize.Data;
			// The factor uses the uncapped size, so the widths and arrows keep growing even after
			// the text itself is capped at 32.
			double fontFactor = fontSize / 16.0;
			fontSize = Math.Min(fontSize, 32);

			this.FlightTopViewModel.UpperFontSize = fontSize;
			this.FlightTopViewModel.InnerFontSize = fontSize;
			this.FlightTopViewModel.OuterFontSize = fontSize;

			this.FlightTopViewModel.OuterTextWidth = 60 * fontFactor;
            this.FlightTopViewModel.InnerArrowSize = 16 * fontFactor;
            this.FlightTopViewModel.LineDeviationFontSize = 16 * fontFactor;

			if (_flightView != null)
			{
				// A button width is derived from the view width, less 65 px. For example, at an
				// 865 px width: 800/8 - 7 = 93, capped to 70; 800/18 ≈ 44.4. The font-based width
				// 67.5 falls between these bounds and is kept.
				var flightViewWidth = _flightView.ActualWidth - 65;

				var flightControlsMaxWidth = flightViewWidth / 8 - 7;
				flightControlsMaxWidth = Math.Min(flightControlsMaxWidth, 70);

				var widthFromHeight = flightViewWidth / 18;
				widthFromHeight = Math.Min(widthFromHeight, 50);

				// Wich width is the largest? The other one becomes the minimum.
				var maxWidth = Math.Max(widthFromHeight, flightControlsMaxWidth);
				var minWidth = Math.Min(widthFromHeight, flightControlsMaxWidth);

				ButtonSize = Math.Min(fontFactor * 45, maxWidth);
				ButtonSize = Math.Max(ButtonSize, minWidth);
			}

			// Runs even without a view, so it uses whatever ButtonSize was last set, initially 60.
			ButtonGridHeight = ButtonSize + 10;
			FlightViewRightGridWidth = Math.Max(fontFactor * 120, 140);
			FlightViewTopGridHeight = Math.Max(fontFactor * 80, 125);
		}

		/// <summary>
		/// Applies the current display mode to control visibility. Pilot mode shows the pilot
		/// camera button and hides the footprint error label. Project mode shows the project camera
		/// button and shows the label only if footprint errors exist. Other mode values change
		/// nothing but still raise every notice.
		/// </summary>
		private void SetupDisplayMode()
		{
			switch (_viewportSpecificEventGroup.UserDisplayMode.Data)
			{
				case DisplayMode.Pilot:
					IsFlightControlsVisible = _userDisplayEventGroup.PilotViewShowFlightControls.Data;
					_showPilotCameraBtn = true;
					FootPrintErrorLabelVisibilty = Visibility.Hidden;
					break;
				case DisplayMode.Project:
					IsFlightControlsVisible = _userDisplayEventGroup.ProjectViewShowFlightControls.Data;
					_showPilotCameraBtn = false;
					if (_viewportSpecificEventGroup.HasErrorsInFootprints.Data)
					{
						FootPrintErrorLabelVisibilty = Visibility.Visible;
					}
					break;
			}
			NotifyOfPropertyChange(nameof(IsPilotViewVisible));
			NotifyOfPropertyChange(nameof(IsNotPilotViewVisible));
			NotifyOfPropertyChange(nameof(OverlayButtonVisibilty));
			NotifyOfPropertyChange(nameof(IsPilotBtnVisible));
			NotifyOfPropertyChange(nameof(IsProjectBtnVisible));
			NotifyOfPropertyChange(nameof(TrackingCamera));
			NotifyOfPropertyChange(nameof(ProjectCamera));
		}

		/// <summary>
		/// Combines the GPS, flight plan and mount states into the overall status. All three must
		/// be good, or it becomes false (STOP). Example: GPS connected with logging in Timeout
		/// makes the GPS part false, so the overall status is false even with a good mount.
		/// </summary>
		private void CalculateStopStatus()
		{
			bool gpsCalculatedGoodStatus =
				(_flightViewEventGroup.GpsDeviceStatusDataEvent.Data != GpsState.NotConnected) &&
               (_flightViewEventGroup.GpsLoggingStatusDataEvent.Data != GpsLoggingState.Timeout);

            bool flightPlanCalculatedGoodStatus =
				(_flightViewEventGroup.FlightPlanStatusDataEvent.Data != FlightPlanState.Bad);

			// Disabled counts as good, so a system without an active mount can still capture. A
			// mount state not listed here is logged and treated as STOP.
			bool mountCalculatedGoodStatus = false;
			switch (_flightViewEventGroup.MountDeviceStatusDataEvent.Data)
			{
				// Issues to stop.
				case MountState.NotConnected:
                case MountState.Error:
                case MountState.NotReady:
					mountCalculatedGoodStatus = false;
					break;
				// The system can capture in theses situations.
				case MountState.Disabled:
				case MountState.GoodInManMode:
				case MountState.GoodInStabMode:
				case MountState.WarningInManMode:
				case MountState.WarningInStabMode:
					mountCalculatedGoodStatus = true;
					break;
				// Unhandled case.
				default:
						Logger.LogWarning("Unhandled mount state: " + _flightViewEventGroup.MountDeviceStatusDataEvent.Data);
                    mountCalculatedGoodStatus = false;
                    break;
			}
			// The result is written back to OverallStatusDataEvent, so every subscriber, this
			// class included through kStopStatusEvent, sees the new overall status.
			_flightViewEventGroup.OverallStatusDataEvent.Data = 
				gpsCalculatedGoodStatus && flightPlanCalculatedGoodStatus && mountCalculatedGoodStatus;
		}

		/// <summary>
		/// Each blink needs an on phase and an off phase, hence (n - 1) * 2 extra toggles after the
		/// initial on. Example: 3 blinks gives 4 toggles: off, on, off, on. The next tick at count
		/// 0 turns it off and stops, giving 3 visible periods. A zero blink time or count disables
		/// blinking.
		/// </summary>
		private void StartCaptureIndicatorSequence(int noOfBlinks)
        {
            int blinkTimeMs = _flightViewEventGroup.CaptureBlinkTimeMsDataEvent.Data;

            if (noOfBlinks > 0 && blinkTimeMs > 0)
            {
                _captureIndicatorBlinkCount = (noOfBlinks - 1) * 2;
                _captureIndicatorTimer.Interval = new TimeSpan(0, 0, 0, 0, blinkTimeMs);
                _captureIndicatorTimer.Start();
                _captureIndicator = true;
                NotifyOfPropertyChange(nameof(CaptureIndicator));
            }
			else
			{
				Logger.LogInformation("Capture blink disabled");
			}
        }

        /// <summary>
        /// Visibility follows the Active flag, and the text follows the Pause flag. Both notices
        /// are raised so the bound label refreshes together.
        /// </summary>
        private void UpdateGpsSimulator()
        {
			// Update visibility.
	        if (_gpsSimulatorEventGroup.Active.Data)
	        {
		        _gpsSimulatorInfoVisible = true;
	        }
            else
            {
	            _gpsSimulatorInfoVisible = false;
                _gpsSimulatorInfoText = "Simulator: Inactive";
            }

            // Update text.
            if (_gpsSimulatorEventGroup.Pause.Data)
            {
                _gpsSimulatorInfoText = "Simulator: Paused";
            }
            else
            {
                _gpsSimulatorInfoText = "Simulator: Running";
			}

            NotifyOfPropertyChange(nameof(SimulatorInfoText));
            NotifyOfPropertyChange(nameof(SimulatorInfoShow));
        }

		/// <summary>
		/// While toggles remain, each tick flips the indicator and decrements the count. At zero it
		/// forces the indicator off and stops the timer, so a sequence always ends hidden.
		/// </summary>
		private void CaptureTimerTick(object sender, EventArgs e)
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
			NotifyOfPropertyChange(nameof(CaptureIndicator));
		}

        /// <summary>
        /// When the DisableCapturing option is set, a GPS logging timeout switches capturing off
        /// and blocks the user toggle, and recovery switches it back on. Without the option,
        /// logging never blocks the toggle and EnableCapturing is left as it was.
        /// </summary>
        private void UpdateIsCapturingEnabled()
        {
            if (_gpsPortSettingsEventGroup.DisableCapturing.Data)
            {
                if (_flightViewEventGroup.GpsLoggingStatusDataEvent.Data == 
                    GpsLoggingState.Timeout)
                {
                    _flightViewEventGroup.DoesGpsLoggingEnableCapturing.Data = false;
                    _flightViewEventGroup.EnableCapturing.Data = false;
                }
                else
                {
                    _flightViewEventGroup.DoesGpsLoggingEnableCapturing.Data = true;
                    _flightViewEventGroup.EnableCapturing.Data = true;
				}
            }
            else
            {
                _flightViewEventGroup.DoesGpsLoggingEnableCapturing.Data = true;
            }

            NotifyOfPropertyChange(() => EnableCapturing);
        }

        /// <summary>
        /// Attached to LineSelectorViewModel.OnLineSelected, so choosing a line hides the selector
        /// panel.
        /// </summary>
        private void OnCloseLineSelector()
		{
			LineSelectorVisibility = false;
		}

		/// <summary>
		/// Logs each change of keyboard focus. A null focus is logged but not stored, so returning
		/// to the previously logged element is not logged again.
		/// </summary>
		private void DebugTick(object sender, EventArgs e)
		{
			var focusedElement = Keyboard.FocusedElement as UIElement;
			if (_keyboardFocusElement != focusedElement)
			{
                if (focusedElement == null)
                {
                    Logger.LogInformation("KeyboardFocus: {null}");
                    return;
                }
				Logger.LogInformation($"KeyboardFocus: {focusedElement}");
				_keyboardFocusElement = focusedElement;
			}
		}

		/// <summary>
		/// Toggles a popup. An inactive model is shown through the window manager, and an active
		/// one is deactivated with close set. In both cases, if the model has a view that is a
		/// Window, it is registered with the App as a top window.
		/// </summary>
		private void OpenWindowWithModel(Caliburn.Micro.Screen viewModel)
		{
			if (viewModel == null) return;

			Window window = null;

			// Open window if it's not open already.
			if (!viewModel.IsActive)
			{
				_windowManager.ShowWindowAsync(viewModel);
			}
			else
			{
				// If it's already open, bring it up to top and close it.
				if (window != null)
				{
					window.Activate();
				}

				Logger.LogInformation($"OpenWindow: {viewModel}");

				viewModel.DeactivateAsync(true);
			}

			window = viewModel.GetView() as Window;
			if (window != null)
			{
				var app = Application.Current as App;
				if (app != null)
				{
					app.AddTopWindow(window);
				}
			}
		}

        /// <summary>
        /// Each 100 ms tick of a held button grows the factor by 1.2, or by 2.0 for large plans,
        /// while it is below 10 (or 50). The check comes before the multiply, so it can overshoot:
        /// 1.2^12 ≈ 8.9 becomes ≈ 10.7 and then stays there. For large plans, 32 becomes 64.
        /// </summary>
        private void ZoomInTick(object sender, EventArgs e)
        {
            int maxUserZoomedIn = _flightControlEventGroup.IsLargeFlightPlan.Data ? 50 : 10;
            double zoomFactor = _flightControlEventGroup.IsLargeFlightPlan.Data ? 2.0 : 1.2;

            if (_zoomFactor < maxUserZoomedIn)
            {
                _zoomFactor *= zoomFactor;
            }

            OnButtonZoomIn();
        }

        /// <summary>
        /// Grows the factor in the same steps and with the same caps as ZoomInTick. The value is
        /// then published as a zoom-out amount.
        /// </summary>
        private void ZoomOutTick(object sender, EventArgs e)
        {
            int maxUserZoomedIn = _flightControlEventGroup.IsLargeFlightPlan.Data ? 50 : 10;
            double zoomFactor = _flightControlEventGroup.IsLargeFlightPlan.Data ? 2.0 : 1.2;

            if (_zoomFactor < maxUserZoomedIn)
            {
                _zoomFactor *= zoomFactor;
            }

            OnButtonZoomOut();
        }

        /// <summary>
        /// Signal is used when the value equals the current data, so a repeated press with the same
        /// factor still reaches subscribers.
        /// </summary>
        public void OnButtonZoomIn()
		{
			if (_viewportSpecificEventGroup.UserZoomedIn.Data == _zoomFactor)
				_viewportSpecificEventGroup.UserZoomedIn.Signal();
			else
				_viewportSpecificEventGroup.UserZoomedIn.Data = _zoomFactor;
		}

		public void OnButtonZoomOut()
		{
			if (_viewportSpecificEventGroup.UserZoomedOut.Data == _zoomFactor)
				_viewportSpecificEventGroup.UserZoomedOut.Signal();
			else
				_viewportSpecificEventGroup.UserZoomedOut.Data = _zoomFactor;
        }

        /// <summary>
        /// A pure signal with no payload, so every press triggers a reset.
        /// </summary>
        public void OnButtonZoomReset()
        {
            _viewportSpecificEventGroup.UserZoomReset.Signal();
        }

        /// <summary>
        /// Handled stays false so the routed event keeps bubbling to other handlers. The factor
        /// restarts at 1.0 on each press, so every hold begins from the smallest step.
        /// </summary>
        public void OnZoomInTouchDown(object sender, TouchEventArgs args)
        {
            args.Handled = false;
            _zoomInTimer.Start();
            _zoomFactor = 1.0;
        }

        public void OnZoomInTouchUp(object sender, TouchEventArgs args)
        {
            args.Handled = false;
            _zoomInTimer.Stop();
			_zoomFactor = 1.0;
        }

        public void OnZoomOutTouchDown(object sender, TouchEventArgs args)
        {
            args.Handled = false;
            _zoomOutTimer.Start();
            _zoomFactor = 1.0;
        }

        public void OnZoomOutTouchUp(object sender, TouchEventArgs args)
        {
            args.Handled = false;
            _zoomOutTimer.Stop();
			_zoomFactor = 1.0;
        }

        public void OnZoomInMouseDown(object sender, MouseButtonEventArgs args)
        {
            args.Handled = false;
            _zoomInTimer.Start();
			_zoomFactor = 1.0;
        }

        public void OnZoomInMouseUp(object sender, MouseButtonEventArgs args)
        {
            args.Handled = false;
            _zoomInTimer.Stop();
			_zoomFactor = 1.0;
        }

        /// <summary>
        /// Leaving the button also stops the timer, so releasing the mouse outside the button does
        /// not leave zoom running.
        /// </summary>
        public void OnZoomInMouseLeave(object sender, MouseEventArgs args)
        {
            _zoomInTimer.Stop();
			_zoomFactor = 1.0;
        }

        public void OnZoomOutMouseDown(object sender, MouseButtonEventArgs args)
        {
            args.Handled = false;
            _zoomOutTimer.Start();
            _zoomFactor = 1.0;
        }

        public void OnZoomOutMouseUp(object sender, MouseButtonEventArgs args)
        {
            args.Handled = false;
            _zoomOutTimer.Stop();
			_zoomFactor = 1.0;
        }

        public void OnZoomOutMouseLeave(object sender, MouseEventArgs args)
        {
            _zoomOutTimer.Stop();
			_zoomFactor = 1.0;
        }

        public void OnButtonRestorePanning()
        {
            _viewportSpecificEventGroup.RestorePanningOffsets.Signal();
        }

        /// <summary>
        /// Flips the help tips through the property so the change is logged and notified.
        /// </summary>
        public void OnButtonShowHelp()
		{
            ShowHelpTips = !_showHelpTips;
        }

        /// <summary>
        /// Pilot mode toggles between TrackUp and NorthUp; any other value becomes TrackUp. Other
        /// modes cycle the project camera PlanUp, LineUp, NorthUp and back to PlanUp; any value
        /// outside these three stays unchanged.
        /// </summary>
        public void OnButtonWorldOrientation()
        {
            if (_viewportSpecificEventGroup.UserDisplayMode.Data == DisplayMode.Pilot)
            {
                if (_viewportSpecificEventGroup.TrackingCameraOrientation.Data == TrackingCameraMode.TrackUp)
                    _viewportSpecificEventGroup.TrackingCameraOrientation.Data = TrackingCameraMode.NorthUp;
                else
                    _viewportSpecificEventGroup.TrackingCameraOrientation.Data = TrackingCameraMode.TrackUp;
            }
            else
            {
                switch (_viewportSpecificEventGroup.ProjectCameraOrientation.Data)
                {
                    case ProjectCameraMode.PlanUp:
                        _viewportSpecificEventGroup.ProjectCameraOrientation.Data = ProjectCameraMode.LineUp;
                        break;
                    case ProjectCameraMode.LineUp:
                        _viewportSpecificEventGroup.ProjectCameraOrientation.Data = ProjectCameraMode.NorthUp;
                        break;
                    case ProjectCameraMode.NorthUp:
                        _viewportSpecificEventGroup.ProjectCameraOrientation.Data = ProjectCameraMode.PlanUp;
                        break;
                }
            }
        }

		public string DebugTime
        {
            get
            {
                return _debugTime;
            }
            set
            {
                Set(ref _debugTime, value);
            }
        }

        public bool EnableCapturing
        {
            get { return _flightViewEventGroup.EnableCapturing.Data; }
        }

		public bool AutoZoomEnabled
		{
			get { return _userDisplayEventGroup.AutoZoomEnabled.Data; }
		}

		public bool NorthUp
		{
			get
			{
				return _viewportSpecificEventGroup.TrackingCameraOrientation.Data == TrackingCameraMode.NorthUp;
			}
		}

		public TrackingCameraMode TrackingCamera
		{
			get
			{
				return _viewportSpecificEventGroup.TrackingCameraOrientation.Data;
			}
		}


		/// <summary>
		/// IsPilotBtnVisible and IsProjectBtnVisible are driven by the same flag with opposite
		/// results, so exactly one orientation button shows.
		/// </summary>
		public Visibility IsPilotBtnVisible
		{
			get
			{
				return _showPilotCameraBtn ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		public ProjectCameraMode ProjectCamera
		{
			get
			{
				return _viewportSpecificEventGroup.ProjectCameraOrientation.Data;
			}
		}

		public Visibility IsProjectBtnVisible
		{
			get
			{
				return _showPilotCameraBtn ? Visibility.Collapsed : Visibility.Visible;
			}
		}


		/// <summary>
		/// Uses Hidden rather than Collapsed, so the indicator keeps its layout space while
		/// blinking.
		/// </summary>
		public Visibility CaptureIndicator
        {
			get { return _captureIndicator ? Visibility.Visible : Visibility.Hidden; }
        }

		/// <summary>
		/// Hidden, not Collapsed, when no address is set, so the indicator row keeps its layout.
		/// </summary>
		public Visibility HasMountExternalApp
		{
			get
			{
				return _thirdPartyAppsEventGroup.SomagAppAddress.Data != "" ? Visibility.Visible : Visibility.Hidden;
			}
		}

		public Visibility HasGpsExternalApp
        {
			get
			{
				return _thirdPartyAppsEventGroup.ApplanixAddress.Data != "" ? Visibility.Visible : Visibility.Hidden;
			}
		}

		/// <summary>
		/// This setter and the next three always raise a notice, even if the value is unchanged,
		/// because the resize methods assign them on every layout pass.
		/// </summary>
		public double ButtonSize
		{
			get { return _buttonSize; }
			set
			{
				_buttonSize = value;
				NotifyOfPropertyChange(nameof(ButtonSize));
			}
		}

		public double ButtonGridHeight
		{
			get { return _buttonGridHeight; }
			set
			{
				_buttonGridHeight = value;
				NotifyOfPropertyChange(nameof(ButtonGridHeight));
			}
		}

		public double FlightViewRightGridWidth
		{
			get { return _flightViewRightGridWidth; }
			set
			{
				_flightViewRightGridWidth = value;
				NotifyOfPropertyChange(nameof(FlightViewRightGridWidth));
			}
		}

		public double FlightViewTopGridHeight
		{
			get { return _flightViewTopGridHeight; }
			set
			{
				_flightViewTopGridHeight = value;
				NotifyOfPropertyChange(nameof(FlightViewTopGridHeight));
			}
		}

		public Visibility FootPrintErrorLabelVisibilty
		{
			get { return _footPrintErrorLabelVisibilty; }
			set { Set(ref _footPrintErrorLabelVisibilty, value, nameof(FootPrintErrorLabelVisibilty)); }
		}

		/// <summary>
		/// All buttons are disabled while a capture sequence runs.
		/// </summary>
		public bool EnableAllButtons
		{
			get { return !_flightViewEventGroup.IsInCaptureSequence.Data; }
		}

		public void OnCaptureNumVisibilty()
		{
			_viewportSpecificEventGroup.CaptureNumbersVisibility.Data = !_viewportSpecificEventGroup.CaptureNumbersVisibility.Data;
		}

		/// <summary>
		/// The user toggle works only while GPS logging permits capturing; otherwise the click is
		/// logged and ignored.
		/// </summary>
		public void OnEnableCapturing()
		{
            Logger.LogInformation("EnableCapturing");
            if (_flightViewEventGroup.DoesGpsLoggingEnableCapturing.Data)
            {
                _flightViewEventGroup.EnableCapturing.Data = !_flightViewEventGroup.EnableCapturing.Data;
            }
        }

		/// <summary>
		/// Maps GPS and logging state to a button colour. Good with no timeout gives Good. Good
		/// with a timeout gives Warning if logging still permits capturing, and otherwise Stop.
		/// Connected gives Warning, and any other state gives Stop. The getter also publishes the
		/// result to GpsOverallStatusDataEvent, so that value updates only when this property is
		/// read.
		/// </summary>
		public byte GpsStatus
		{
			get
			{
				byte status = (byte)ButtonState.Stop;
				if (_flightViewEventGroup.GpsDeviceStatusDataEvent.Data == GpsState.Good)
				{
					if (_flightViewEventGroup.GpsLoggingStatusDataEvent.Data != GpsLoggingState.Timeout)
					{
						status = (byte)ButtonState.Good;
					}
					else
					{
						if (_flightViewEventGroup.DoesGpsLoggingEnableCapturing.Data)
						{
							status = ((byte)ButtonState.Warning);
                        }
					}
				}
				else if (_flightViewEventGroup.GpsDeviceStatusDataEvent.Data == GpsState.Connected)
				{
					status = (byte)ButtonState.Warning;
				}
                _flightViewEventGroup.GpsOverallStatusDataEvent.Data = status;
                return status;
			}
		}

		/// <summary>
		/// Stabilized modes map to Good, manual modes to Warning and Disabled to Disabled; every
		/// other state maps to Stop. Like GpsStatus, reading the property publishes the result to
		/// MountOverallStatusDataEvent.
		/// </summary>
		public byte MountStatus
		{
			get
			{
				byte status = (byte)ButtonState.Disabled;
				if (_flightViewEventGroup.MountDeviceStatusDataEvent.Data == MountState.GoodInStabMode ||
					_flightViewEventGroup.MountDeviceStatusDataEvent.Data == MountState.WarningInStabMode)
				{
					status = (byte)ButtonState.Good;
				}
				else if (_flightViewEventGroup.MountDeviceStatusDataEvent.Data == MountState.GoodInManMode ||
						 _flightViewEventGroup.MountDeviceStatusDataEvent.Data == MountState.WarningInManMode)
				{
					status = (byte)ButtonState.Warning;
				}
				else if (_flightViewEventGroup.MountDeviceStatusDataEvent.Data != MountState.Disabled)
				{
					status = (byte)ButtonState.Stop;
				}
                _flightViewEventGroup.MountOverallStatusDataEvent.Data = status;
                return status;
			}
		}

		public string MountStatusFlash
		{
			get
			{
				// Reading this property updates the shared mount flash flag. It is set for
				// not-connected, error and both warning states.
				_flightViewEventGroup.MountFlashDataEvent.Data =
						_flightViewEventGroup.MountDeviceStatusDataEvent.Data == MountState.NotConnected ||
						_flightViewEventGroup.MountDeviceStatusDataEvent.Data == MountState.Error ||
						_flightViewEventGroup.MountDeviceStatusDataEvent.Data == MountState.WarningInManMode ||
						_flightViewEventGroup.MountDeviceStatusDataEvent.Data == MountState.WarningInStabMode;

				return _flightViewEventGroup.MountFlashDataEvent.Data == true ? "false" : "true";
			}
		}

		/// <summary>
		/// When hardware capture control is off, the indicator always reads as good. Otherwise only
		/// the Local or Remote I/O state counts as good.
		/// </summary>
		public bool HwControlStatus
		{
			get
			{
				if (_flightControlEventGroup.EnableHwCaptureControl.Data == false)
					return true;

				return _flightViewEventGroup.IoHardwareStateEvent.Data is IoHardwareState.Local or IoHardwareState.Remote;
			}
		}

		/// <summary>
		/// Exposes the enum value as a byte for the indicator bindings. CamerasStatus below does
		/// the same.
		/// </summary>
		public byte FlightPlanStatus
		{
			get { return (byte)_flightViewEventGroup.FlightPlanStatusDataEvent.Data; }
		}

		public byte CamerasStatus
		{
			get { return (byte)_cameraSystemEventGroup.CameraSystemStatus.Data; }
		}

		public bool StopStatus
		{
			get
			{
				return _flightViewEventGroup.OverallStatusDataEvent.Data;
			}
		}

		/// <summary>
		/// Returned as text, not bool, for the bindings that take a string flag.
		/// </summary>
		public string StopStatusFlash
		{
			get
			{
				return (_flightViewEventGroup.OverallStatusDataEvent.Data == true) ? "true" : "false";
			}
		}

		public string StopStatusText
		{
			get
			{
				return (_flightViewEventGroup.OverallStatusDataEvent.Data == true) ? "OK" : "STOP";
			}
		}

		public bool CaptureNumberVisibilty
		{
			get
			{
				return _viewportSpecificEventGroup.CaptureNumbersVisibility.Data;
			}
		}

		public bool MapVisibility
		{
			get
			{
				return _viewportSpecificEventGroup.MapLayerVisibility.Data;
			}
		}

		public bool HistoryTrailVisibility
		{
			get
			{
				return _terralensViewsEventGroup.HistoryTrailVisibility.Data;
			}
		}

		/// <summary>
		/// Writing UserDisplayMode raises kDisplayMode, which runs SetupDisplayMode. This method
		/// handles the map-image flag and the ViewMode and ortho-button notices directly.
		/// </summary>
		public void SetDisplayMode(DisplayMode mode)
		{
			_viewportSpecificEventGroup.UserDisplayMode.Data = mode;
			NotifyOfPropertyChange(nameof(ViewMode));

            if (mode == DisplayMode.Project)
            {
                _viewportSpecificEventGroup.ShowImagesOnMap.Data = _userDisplayEventGroup.OrthoViewShowFlightControls.Data;
			}
			else
            {
                _viewportSpecificEventGroup.ShowImagesOnMap.Data = false;
            }

            NotifyOfPropertyChange(nameof(IsOrthoModeVisible));
		}

		/// <summary>
		/// Clicking flips the ortho flag; the kOrthoMode handler then copies it into
		/// ShowImagesOnMap.
		/// </summary>
		public void OnOrthoModeClick()
		{
			OrthoMode = !OrthoMode;
		}

        public bool ShowHelpTips
        {
            get
            {
                return _showHelpTips;
            }
            set
            {
                _showHelpTips = value;
				Logger.LogInformation($"ShowHelpTips: {value}");
                NotifyOfPropertyChange(nameof(ShowHelpTips));
            }
        }

        public string ToolTipUpNorth
        {
			get
			{
				return "North up";
			}
        }

		/// <summary>
		/// Opens or closes the line arranger window, flips its panel flag and hides the status
		/// panel, so at most one of the two panels is flagged visible.
		/// </summary>
		public void OnLinesArranger()
		{
			OpenWindowWithModel(LinesArrangerWindowViewModel);
			LinesArrangerVisibility = !LinesArrangerVisibility;
			StatusVisibility = false;
		}

		/// <summary>
		/// Mirror of OnLinesArranger: showing status always clears the arranger flag.
		/// </summary>
		public void OnStatusVisibility()
		{
			StatusVisibility = !StatusVisibility;
			LinesArrangerVisibility = false;
		}

		/// <summary>
		/// The overlay button shows only in Pilot mode and only when the plan has lines.
		/// </summary>
		public Visibility OverlayButtonVisibilty
		{
			get
			{
				return _viewportSpecificEventGroup.UserDisplayMode.Data == DisplayMode.Pilot && !IsEmptyProject
					? Visibility.Visible 
					: Visibility.Collapsed;
			}
		}

		public Visibility IsPilotViewVisible
		{
			get
			{
				return _viewportSpecificEventGroup.UserDisplayMode.Data == DisplayMode.Pilot ?
						Visibility.Visible : Visibility.Collapsed;
			}
		}

		public Visibility IsNotPilotViewVisible
		{
			get
			{
				return _viewportSpecificEventGroup.UserDisplayMode.Data != DisplayMode.Pilot ?
						Visibility.Visible : Visibility.Collapsed;
			}
		}

		public Visibility SimulatorInfoShow
		{
			get
			{
				return _gpsSimulatorInfoVisible ? Visibility.Visible : Visibility.Hidden;
			}
		}

		public string SimulatorInfoText
		{
			get
			{
				return _gpsSimulatorInfoText;
			}
		}

		/// <summary>
		/// Logs any focus change, including a null focus, then moves keyboard focus back to the
		/// main window. The label text notice is raised again afterwards.
		/// </summary>
		public void OnSimulatorInfoClicked()
		{
			var focusedElement = Keyboard.FocusedElement as UIElement;
			if (_keyboardFocusElement != focusedElement)
			{
                if (focusedElement == null)
                {
                    Logger.LogInformation("KeyboardFocus: {null}");
                }
                else
                {
                    Logger.LogInformation($"KeyboardFocus: {focusedElement}");
                    _keyboardFocusElement = focusedElement;
                }
            }

			Keyboard.Focus(Application.Current.MainWindow);
			Application.Current.MainWindow?.Focus();

			NotifyOfPropertyChange(nameof(SimulatorInfoText));
		}

		public void OnFootPrintInfoClicked()
		{
			if (_footprintLogWindowModel == null) return;

			Logger.LogInformation("FootprintLogWindow");
			OpenWindowWithModel(_footprintLogWindowModel);
		}

		public void OnStopButton()
		{
			Logger.LogInformation("Stop");
		}

        /// <summary>
        /// The setter also notifies IsLineStatusVisibile, because that property depends on this
        /// flag.
        /// </summary>
        public bool IsFlightControlsVisible
        {
            get
            {
                return _showFlightControls;
            }
            set
            {
                _showFlightControls = value;
                NotifyOfPropertyChange(() => IsFlightControlsVisible);
                NotifyOfPropertyChange(() => IsLineStatusVisibile);
            }
        }

        /// <summary>
        /// The line status panel needs both the flight controls shown and a non-empty plan.
        /// </summary>
        public bool IsLineStatusVisibile
		{
			get
			{
				return IsFlightControlsVisible && !IsEmptyProject;
			}
		}

        public void OnOverlayButtonClicked()
        {
            if (IsFlightControlsVisible == true)
            {
                IsFlightControlsVisible = false;
            }
            else
            {
                IsFlightControlsVisible = true;
            }
        }

		public bool LinesArrangerVisibility
		{
			get { return _linesArrangerVisibility; }
			set
			{
				_linesArrangerVisibility = value;
				NotifyOfPropertyChange(nameof(LinesArrangerVisibility));
			}
		}

		/// <summary>
		/// For large plans, the line summary model is told to open or close along with the panel.
		/// For other plans, only the flag changes, because StatusViewModel returns the regular
		/// status model.
		/// </summary>
		public bool StatusVisibility
		{
			get { return _statusVisibility; }
			set
			{
				_statusVisibility = value;
				if (_flightControlEventGroup.IsLargeFlightPlan.Data)
				{
					if (_statusVisibility)
					{
						_lineSummaryViewModel.OnOpen();
					}
					else
					{
						_lineSummaryViewModel.OnClose();
					}
				}

				NotifyOfPropertyChange(nameof(StatusVisibility));
			}
		}


		public bool LineSelectorVisibility
		{
			get { return _lineSelectorVisibility; }
			set
			{
				_lineSelectorVisibility = value;
				NotifyOfPropertyChange(nameof(LineSelectorVisibility));
			}
		}

		public void OnMapLayerVisibility()
		{
			_viewportSpecificEventGroup.MapLayerVisibility.Data = !_viewportSpecificEventGroup.MapLayerVisibility.Data;
		}

		public void OnHistTrailVisibilty()
		{
			_terralensViewsEventGroup.HistoryTrailVisibility.Data = !_terralensViewsEventGroup.HistoryTrailVisibility.Data;
        }

        /// <summary>
        /// The ortho flag is stored in OrthoViewShowFlightControls. A change fires kOrthoMode,
        /// which copies it into ShowImagesOnMap.
        /// </summary>
        public bool OrthoMode
        {
            get
            {
                return _userDisplayEventGroup.OrthoViewShowFlightControls.Data;
            }
            set
			{
                _userDisplayEventGroup.OrthoViewShowFlightControls.Data = !_userDisplayEventGroup.OrthoViewShowFlightControls.Data;
				NotifyOfPropertyChange(nameof(OrthoMode));
            }
        }

        /// <summary>
        /// The ortho button shows only in Project mode, and only when a region of interest exists
        /// and the flight control requires DTM and ROI. Any other combination hides it.
        /// </summary>
        public bool IsOrthoModeVisible
        {
            get
            {
                if(_viewportSpecificEventGroup.HasROI.Data && _flightControlEventGroup.RequireDtmAndRoi.Data)
                {
                    switch (_viewportSpecificEventGroup.UserDisplayMode.Data)
                        {
                        case DisplayMode.Pilot:
                            return false;
                        case DisplayMode.Project:
                            return true;
                        }
                }

                return false;
            }
        }

        public void OnIncrementLineButton()
		{
			_userDisplayEventGroup.UserIncrementLineNumber.Signal();
		}

		public void OnDecrementLineButton()
		{
			_userDisplayEventGroup.UserDencrementLineNumber.Signal();
		}

		/// <summary>
		/// Toggles the selector panel and refreshes its content on every toggle.
		/// </summary>
		public void OnSelectLineButton()
		{
			LineSelectorVisibility = !LineSelectorVisibility;
			LineSelectorViewModel.Update();
		}

		/// <summary>
		/// Builds the label from the current line entry: Id 12 with SegmentId 3 gives "L12.3", and
		/// SegmentId 0 gives "L12".
		/// </summary>
		public string LineSelectorLabel
		{
			get
			{
				var currentImage = _flightViewEventGroup.CurrentLineNoDataEvent.Data;
				var currentSegment = _flightViewEventGroup.CurrentImageNoDataEvent.Data;

                string LineNoText = string.Empty;

                if (currentImage.SegmentId > 0)
                    LineNoText = $"L{currentImage.Id}.{currentImage.SegmentId}";
                else
                	LineNoText = $"L{currentImage.Id}";

				return LineNoText;
			}
		}

		public bool IsTemperatureDeviceVisible
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Attached to the arranger window's OnClose, so closing the window flips the panel flag
		/// back.
		/// </summary>
		public void OnLinesArrangerVisibility()
		{
			LinesArrangerVisibility = !LinesArrangerVisibility;
		}

		/// <summary>
		/// Setting popups open only when inactive. Unlike OpenWindowWithModel, clicking again while
		/// a popup is open does not close it.
		/// </summary>
		public void OnMapLayerOpacity()
		{
			if (MapOpacityViewModel.IsActive == false)
			{
				_windowManager.ShowWindowAsync(MapOpacityViewModel);
			}
		}

		public void OnCapsPointsSettings()
		{
			if (CapturePointsSettingViewModel.IsActive == false)
			{
				_windowManager.ShowWindowAsync(CapturePointsSettingViewModel);
			}
		}

		public void OnHistTrailSetting()
		{
			if (HistoryTrailSettingViewModel.IsActive == false)
			{
				_windowManager.ShowWindowAsync(HistoryTrailSettingViewModel);
			}
		}

		public void OnFlightLinesSetting()
		{
			if (FlightLinesSettingViewModel.IsActive == false)
			{
				_windowManager.ShowWindowAsync(FlightLinesSettingViewModel);
			}
		}

		/// <summary>
		/// Also attached to the altitude panel's long press in the constructor.
		/// </summary>
		public void OnAltitudeSetting()
		{
			if (AltitudeSettingViewModel.IsActive == false)
			{
				_windowManager.ShowWindowAsync(AltitudeSettingViewModel);
			}
		}

		/// <summary>
		/// Also attached to the speed panel's long press.
		/// </summary>
		public void OnSpeedSetting()
		{
			if (SpeedSettingViewModel.IsActive == false)
			{
				_windowManager.ShowWindowAsync(SpeedSettingViewModel);
			}
		}

		/// <summary>
		/// Also attached to the top panel's long press.
		/// </summary>
		public void OnDeviationPanelSetting()
		{
			if (DeviationPanelSettingViewModel.IsActive == false)
			{
				_windowManager.ShowWindowAsync(DeviationPanelSettingViewModel);
			}
		}

		public void OnOrthoSetting()
		{
			if (OrthoSettingViewModel.IsActive == false)
			{
				_windowManager.ShowWindowAsync(OrthoSettingViewModel);
			}
		}

		public void OnPilotViewClick()
		{
			SetDisplayMode(DisplayMode.Pilot);
		}

		public void OnProjectViewClick()
		{
			SetDisplayMode(DisplayMode.Project);
		}

		/// <summary>
		/// Replanning is refused during a capture sequence. The setup action runs before the view
		/// is opened, and if OpenView is not assigned nothing opens.
		/// </summary>
		public void OnReplanButtonClicked()
		{
			if (_flightViewEventGroup.IsInCaptureSequence.Data == true)
				return;

			_replanViewSetupAction?.Invoke();
			OpenView?.Invoke(_replanViewModel);
		}

		/// <summary>
		/// The device indicators reuse the launch handlers, so both paths send the same launch
		/// signal.
		/// </summary>
		public void OnGpsDeviceExternalApp()
		{
			OnApplanixClick();
		}

		public void OnMountDeviceExternalApp()
		{
			OnSomagClick();
		}

		public void OnApplanixClick()
        {
			_thirdPartyAppsEventGroup.LaunchApplanixApp.Signal();

		}

        public void OnSomagClick()
        {
			_thirdPartyAppsEventGroup.LaunchSomagApp.Signal();
		}

		// These methods are for opening some data window. ex: Log window, device status
		#region
		public void OnGpsDeviceIndicator()
		{
			// The status window models are created in the constructor, so this null guard applies
			// only if a field is cleared.
			if (_gpsDeviceWindowModel == null) return;

			Logger.LogInformation("GpsDeviceInfo");
			OpenWindowWithModel(_gpsDeviceWindowModel);
		}

		public void OnMountDeviceIndicator()
		{
			if (_mountDeviceWindowModel == null) return;

			Logger.LogInformation("MountDeviceInfo");
			OpenWindowWithModel(_mountDeviceWindowModel);
		}

		public void OnCanerasDeviceIndicator()
		{
			if (_camerasStatusWindowModel == null) return;

			Logger.LogInformation("CamerasDeviceInfo");
			OpenWindowWithModel(_camerasStatusWindowModel);
		}

		public void OnCTemperatureDeviceIndicator()
		{
			if (_temperaturesDeviceWindowModel == null) return;

			Logger.LogInformation("TemperatureDeviceInfo");
			OpenWindowWithModel(_temperaturesDeviceWindowModel);
		}

		public void OnHwControlIndicator()
		{
			if (_hwControlWindowModel == null)
				return;

			Logger.LogInformation("HwControlInfo");
			OpenWindowWithModel(_hwControlWindowModel);
		}

		public void OnFlightPlanIndicator()
		{
			if (_flightPlanWindowModel == null) return;

			Logger.LogInformation("FlightPlanInfo");
			OpenWindowWithModel(_flightPlanWindowModel);
		}

		public void OnLogIndicator()
		{
			if (_logWindowModel == null) return;

			Logger.LogInformation("LogWindow");
			OpenWindowWithModel(_logWindowModel);
		}

		#endregion

		/// <summary>
		/// Assigned from inside the assembly; OnReplanButtonClicked uses it to show the replan
		/// view.
		/// </summary>
		public Action<object> OpenView { get; internal set; }

		/// <summary>
		/// Fixed at 1.0. Scaling comes from the computed font and button sizes instead.
		/// </summary>
		public double ScaleX { get { return 1.0; } }

		public double ScaleY { get { return 1.0; } }

		public double Scaling { get { return 1.0; } }

		/// <summary>
		/// Any mode other than Project reports "Pilot".
		/// </summary>
		public string ViewMode
		{
			get
			{
				switch (_viewportSpecificEventGroup.UserDisplayMode.Data)
				{
					case DisplayMode.Pilot: return "Pilot";
					case DisplayMode.Project: return "Project";
					default: return "Pilot";
				}
			}
		}

		public bool IsEmptyProject
		{
			get { return _flightViewEventGroup.IsEmptyFlightPlan.Data; }
		}

		/// <summary>
		/// Replanning is offered only for plans that are neither empty nor large.
		/// </summary>
		public bool ShowRePlanButton
		{
			get { return !_flightViewEventGroup.IsEmptyFlightPlan.Data && !_flightControlEventGroup.IsLargeFlightPlan.Data; }	
		} 

		public bool ShowLineInfoButton
		{
			get { return !_flightViewEventGroup.IsEmptyFlightPlan.Data; }	
		} 
		
		public bool ShowLineArrangerButton
		{
			get { return !_flightViewEventGroup.IsEmptyFlightPlan.Data; }	
		}


		public TerraLensViewModel TerraLensViewModel { get; }

		public FlightTopViewModel FlightTopViewModel { get; }

		public GpsSimulatorModel GpsSimulatorModel { get; }

		public LineStatusViewModel LineStatusViewModel { get; }

		public LineTimeViewModel LineTimeViewModel { get; }

		public SpeedViewModel SpeedViewModel { get; }

		public AltitudeViewModel AltitudeViewModel { get; }

		public LineSelectorViewModel LineSelectorViewModel { get; }

		/// <summary>
		/// Large plans show the line summary model in the status panel, and other plans show the
		/// regular status model. The kLargeFlightPlanEvent handler notifies this property when the
		/// choice changes.
		/// </summary>
		public Caliburn.Micro.Screen StatusViewModel
		{
			get { return _flightControlEventGroup.IsLargeFlightPlan.Data ? _lineSummaryViewModel : _statusViewModel; }
		}

		public LinesArrangerWindowViewModel LinesArrangerWindowViewModel { get; private set; }

		public PopupSettingsWindowViewModel MapOpacityViewModel { get; private set; }

		public PopupSettingsWindowViewModel CapturePointsSettingViewModel { get; private set; }

		public PopupSettingsWindowViewModel HistoryTrailSettingViewModel { get; private set; }

		public PopupSettingsWindowViewModel FlightLinesSettingViewModel { get; private set; }

		public PopupSettingsWindowViewModel AltitudeSettingViewModel { get; private set; }

		public PopupSettingsWindowViewModel SpeedSettingViewModel { get; private set; }

		public PopupSettingsWindowViewModel DeviationPanelSettingViewModel { get; private set; }

		public PopupSettingsWindowViewModel OrthoSettingViewModel { get; private set; }

    }
}
