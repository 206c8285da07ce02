/*
 * Drives an exposure control panel for a set of open cameras. Camera open and close callbacks keep
 * `_cameraList` (always under `_cameraListLock`) and the linked steppers up to date. Data events
 * are routed through one dispatcher into `HandleDataEvent`, keyed by `EventId`. A selected
 * position (configuration id) is resolved by `FindCameraAndUpdateSelectedCameraString` to a camera
 * id in `_selectedCameraId`. That id's event then lets `SelectCamera` bind the stepper, toggle and
 * focus controls to that camera's properties and recolor them by group. The time-trigger blink
 * storyboard is only built in `AttachView`, so a view must be attached before triggering starts or
 * stops.
 */
using AppEngine.Contract;

using Caliburn.Micro;

using iXFlight.CameraManagement;
using iXFlight.EventGroups;

using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;

using P1WindowsFoundation.KeyboardManager;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace iXFlight.UiFlightManagement;

internal class ExposureControlViewModel : PropertyChangedBase, IOpenCameraObserver, IDataEventHandler, IViewAware
{
    #region Attribute

    /// <summary>
    /// Client ids passed to every Subscribe call and cast back in `HandleDataEvent`. Values count
    /// up from 1, and any id not listed here only reaches the default branch's debug log.
    /// </summary>
    private enum EventId
	{
		kSelectedCameraIdEvent = 1,
		kSelectedCameraPositionEvent,
    	kChangeSkinEvent,
    	kCameraPropertyChangedEvent,
		kUnloadProject,
		kLinkCameras,
        kTimeTriggeringMode
    }

    /// <summary>
    /// Option indices of the camera's `ExposureProgram`. The toggle maps "Auto" and "Man" to them,
    /// and `IsManualMode` is true when `CurrentIndex` equals `kManualIndex`.
    /// </summary>
    private const int kAutoIndex = 1;
    private const int kManualIndex = 0;

	private IWindowManager _windowManager;
	private CameraSystemSettingsEventGroup _cameraSystemSettingsEvents;

    /// <summary>
    /// Every read and write of `_cameraList` in this class takes this lock, including iteration in
    /// `UpdateLinkedGroups`, `FindCamera`, `OnCamera1` and the id-event handler.
    /// </summary>
    private readonly object _cameraListLock = new object();
    private List<IAppCamera> _cameraList = new List<IAppCamera>();

    /// <summary>
    /// Holds a `CameraId`, not an index. It starts as "None" and is set to "" whenever no single
    /// camera can be chosen.
    /// </summary>
    private DataEvent<string> _selectedCameraId; 
	/// <summary>
	/// Configuration (position) id of the selected camera. A value of -1 means an undefined
	/// position and clears the selection.
	/// </summary>
	private DataEvent<int> _selectedCameraConfiguration; 
	private IAppCamera _selectedCamera;

    private CaptureEngineEvents _captureEngineEvents;

    private DataEventDispatcher _dataEventDispatcher;

    private bool _isEnabled;
    /// <summary>
    /// Blue only until the first `SelectCamera` or `SetupColors` call replaces it with a group
    /// color or Transparent.
    /// </summary>
    private Brush _groupColor = Brushes.Blue;
    private bool _isManualMode = true;
    private bool _hasFocusLens;

    /// <summary>
    /// The on/off brushes are looked up again in each `SetupColors` call, so a skin change swaps
    /// them before `PLAN_ColorBrush` and `TIME_ColorBrush` are re-notified.
    /// </summary>
    private Brush _onBrush;
    private Brush _offBrush;
    private double _triggerPointOpacity;
    private Rectangle _triggerBlinkPoint;
    private Storyboard _blinkStoryboard;

    public ToggleViewModel ExposureProgramControl { get; } = new ToggleViewModel("Auto", "Man", kAutoIndex, kManualIndex);
    public StepperViewModel IsoControl { get; } = new StepperViewModel("ISO", false);
    public StepperViewModel ShutterTimeControl { get; } = new StepperViewModel("Shutter", true);
    
    public StepperViewModel ApertureControl { get; } = new StepperViewModel("Aperture", false);
    public StepperViewModel ExposureCompensationControl { get; } = new StepperViewModel("EV", false);


    /// <summary>
    /// Unlike the plain steppers, these get one `AddCamera` entry per open camera and are refreshed
    /// for all of them in `UpdateLinkedGroups`.
    /// </summary>
    public LinkedStepperViewModel LinkedIsoControl { get; } = new LinkedStepperViewModel("ISO", false);
    public LinkedStepperViewModel LinkedShutterTimeControl { get; } = new LinkedStepperViewModel("Shutter", true);

    public LinkedStepperViewModel LinkedApertureControl { get; } = new LinkedStepperViewModel("Aperture", false);
    public LinkedStepperViewModel LinkedExposureCompensationControl { get; } = new LinkedStepperViewModel("EV", false);


    private DataEvent<bool> _isLiveViewEnabled;
    private TriggerEvent _requestTrigger;
    private TriggerEvent _unloadProject;
    private DataEvent<bool> _markedBad;
    private DataEvent<bool> _testMode;
    private DataEvent<bool> _linkCameras;

    #endregion


    #region Constructor / Destructor

    public ExposureControlViewModel(IWindowManager windowManager, IPreviewKeyboardHandler keyboardHandler, CaptureEngineEvents captureEngineEvents, 
        CameraSystemSettingsEventGroup cameraSystemsettingsEvents, DataEvent<string> currentSkinName, DataEvent<int> selectedCamera, TriggerEvent requestTrigger,
        TriggerEvent unloadProject, DataEvent<bool> markedBad, DataEvent<bool> liveView, DataEvent<bool> testMode, DataEvent<bool> linkCameras)
    {
        _windowManager = windowManager;
        _captureEngineEvents = captureEngineEvents;
        _cameraSystemSettingsEvents = cameraSystemsettingsEvents;
        _requestTrigger = requestTrigger;
        _unloadProject = unloadProject;
        _markedBad = markedBad;
        _isLiveViewEnabled = liveView;
        _testMode = testMode;
        _linkCameras = linkCameras;

        // `TryFindResource` returns null for a missing key, so either brush can be null until the
        // resource exists.
        _onBrush = Application.Current.TryFindResource("TimeTriggerOnBrush") as Brush;
        _offBrush = Application.Current.TryFindResource("TimeTriggerOffBrush") as Brush;

        // Keeps the blinking trigger point invisible until `StartTimeTrigerring` begins the
        // storyboard.
        TriggerPointOpacity = 0;

        // create a dispatcher that pipes the data-event into the main-thread
        _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);

        // The focus window model is created first because `FocusViewModel` receives it as a
        // constructor argument.
        FocusWindowViewModel = new PopupSettingsWindows.FocusWindowViewModel(keyboardHandler);
        FocusControl = new FocusViewModel("Focus", _windowManager, FocusWindowViewModel);

        // the selected camera (actual id, not index)
        _selectedCameraId = new DataEvent<string>("SelectedCameraId", "None");
        _selectedCameraId.Subscribe(_dataEventDispatcher, (int) EventId.kSelectedCameraIdEvent);
        _selectedCameraConfiguration = selectedCamera;
        _selectedCameraConfiguration.Subscribe(_dataEventDispatcher, (int)EventId.kSelectedCameraPositionEvent);

        _cameraSystemSettingsEvents.TimeTriggeringMode.Subscribe(_dataEventDispatcher, (int) EventId.kTimeTriggeringMode);
        
        // monitor history of skin-changes
        currentSkinName.Subscribe(_dataEventDispatcher, (int)EventId.kChangeSkinEvent);

        unloadProject.Subscribe(_dataEventDispatcher, ((int) EventId.kUnloadProject));
        linkCameras.Subscribe(_dataEventDispatcher, ((int)EventId.kLinkCameras));

        // Adding or removing a group property runs the same handler, which recolors the selected
        // camera and re-evaluates the linked state of every open camera.
        _cameraSystemSettingsEvents.GroupSettingsDictionary.PropertyAdded += OnGroupSettingsDictionaryChanged;
        _cameraSystemSettingsEvents.GroupSettingsDictionary.PropertyRemoved += OnGroupSettingsDictionaryChanged;

        // Adds the camera to the list before signalling the position event. This way the position
        // handler's `FindCamera` can match it: if position 3 was selected with no camera, a newly
        // opened camera whose configuration id is 3 becomes selected.
        OnCameraOpened = (camera =>
        {
            lock (_cameraListLock)
            {
                _cameraList.Add(camera);
            }

            _selectedCameraConfiguration.Signal();

            // subscribe to a bunch of camera-events
            var cameraSettingsGroup = _captureEngineEvents.GetCameraSettingsEventGroup(camera.CameraId);
            // All three camera settings share one client id. A change to group, orientation or
            // link therefore takes the `kCameraPropertyChangedEvent` path, which re-resolves the
            // selection and refreshes colors and links.
            cameraSettingsGroup.GroupId.Subscribe(_dataEventDispatcher, (int) EventId.kCameraPropertyChangedEvent);
            cameraSettingsGroup.InstalledOrientation.Subscribe(_dataEventDispatcher, (int) EventId.kCameraPropertyChangedEvent);
            cameraSettingsGroup.Link.Subscribe(_dataEventDispatcher, (int) EventId.kCameraPropertyChangedEvent);

            var groupId = cameraSettingsGroup.GroupId.Data;
            var isLinked = cameraSettingsGroup.Link.Data;

            var properties = _cameraSystemSettingsEvents.GroupSettingsDictionary.GetProperties(groupId);
            // A group without settings yields null properties, which the null-conditional turns
            // into false ("not shared by the group").
            LinkedIsoControl.AddCamera(camera.ISO, groupId, camera.CameraId, properties?.Contains("ISO") ?? false, isLinked);
            LinkedShutterTimeControl.AddCamera(camera.ShutterSpeed, groupId, camera.CameraId, properties?.Contains("ShutterSpeed") ?? false, isLinked);
            LinkedApertureControl.AddCamera(camera.Aperture, groupId, camera.CameraId, properties?.Contains("Aperture") ?? false, isLinked);
            LinkedExposureCompensationControl.AddCamera(camera.ExposureComp, groupId, camera.CameraId, properties?.Contains("ExposureComp") ?? false, isLinked);
            SetupColors();
        });
        // Mirrors `OnCameraOpened`. It drops the camera from the list, clears the selection if it
        // was selected, and undoes the three subscriptions and the linked-stepper entries.
        OnCameraClosed = (camera, wasRemoved) =>
        {
            lock (_cameraListLock)
            {
                _cameraList.Remove(camera);
            }

            // if we're closing the currently selected camera, we need to 
            // default back to "None" selected
            if (camera == _selectedCamera)
            {
                // Clears all bindings and disables the panel. The following `Signal` then re-runs
                // position resolution against the shortened list.
                SelectCamera(null);

                // and we need to tell the engine about the changed position
                _selectedCameraConfiguration.Signal();
            }

            // unsubscribe from camera events
            var cameraSettingsGroup = _captureEngineEvents.GetCameraSettingsEventGroup(camera.CameraId);
            // Must use the same dispatcher and client id as the matching Subscribe calls in
            // `OnCameraOpened`.
            cameraSettingsGroup.GroupId.Unsubscribe(_dataEventDispatcher, (int)EventId.kCameraPropertyChangedEvent);
            cameraSettingsGroup.InstalledOrientation.Unsubscribe(_dataEventDispatcher, (int)EventId.kCameraPropertyChangedEvent);
            cameraSettingsGroup.Link.Unsubscribe(_dataEventDispatcher, (int)EventId.kCameraPropertyChangedEvent);

            LinkedIsoControl.RemoveCamera(camera.CameraId);
            LinkedShutterTimeControl.RemoveCamera(camera.CameraId);
            LinkedApertureControl.RemoveCamera(camera.CameraId);
            LinkedExposureCompensationControl.RemoveCamera(camera.CameraId);
        };

		// subscribe to our camera-source
        captureEngineEvents.SubscribeForCameraOpened(this);

		// fake-handle a selected camera change to make sure we're consistent from the
		// get go
		HandleDataEvent((int) EventId.kSelectedCameraPositionEvent, _selectedCameraConfiguration);
    }

    #endregion


    #region Methods

    /// <summary>
    /// Both arguments are ignored; the handler recomputes colors and linked state for all cameras
    /// rather than just the changed group.
    /// </summary>
    private void OnGroupSettingsDictionaryChanged(int groupId, string propertyId)
    {
        SetupColors();
        UpdateLinkedGroups();
    }

    /// <summary>
    /// Colors each control with the selected camera's group color where that group shares the
    /// control's property, and Transparent otherwise. The group picks one of seven "CameraColor"
    /// resources by remainder: group 9 gives 9 % 7 = 2, "CameraColor2". With no selected camera
    /// only the time-trigger brushes are refreshed.
    /// </summary>
    private void SetupColors()
    {
        if (_selectedCamera != null)
        {
            var groupId = _captureEngineEvents.GetCameraSettingsEventGroup(_selectedCamera.CameraId).GroupId.Data;

            int colorNumber = groupId % 7;

            GroupColor = (SolidColorBrush)Application.Current.Resources["CameraColor" + colorNumber];

            var properties = _cameraSystemSettingsEvents.GroupSettingsDictionary.GetProperties(groupId);

            if (properties != null)
            {
                IsoControl.Color = properties.Contains("ISO") ? GroupColor : Brushes.Transparent;
                ShutterTimeControl.Color = properties.Contains("ShutterSpeed") ? GroupColor : Brushes.Transparent;
                ApertureControl.Color = properties.Contains("Aperture") ? GroupColor : Brushes.Transparent;
                ExposureCompensationControl.Color = properties.Contains("ExposureComp") ? GroupColor : Brushes.Transparent;

                // The exposure program toggle is keyed by "PropertyId" and focus by
                // "FocusDriveEncoderTarget". Both keys differ from the camera property names used
                // for the steppers.
                ExposureProgramControl.Color = properties.Contains("PropertyId") ? GroupColor : Brushes.Transparent;
                FocusControl.Color = properties.Contains("FocusDriveEncoderTarget") ? GroupColor : Brushes.Transparent;


                LinkedIsoControl.Color = properties.Contains("ISO") ? GroupColor : Brushes.Transparent;
                LinkedShutterTimeControl.Color = properties.Contains("ShutterSpeed") ? GroupColor : Brushes.Transparent;
                LinkedApertureControl.Color = properties.Contains("Aperture") ? GroupColor : Brushes.Transparent;
                LinkedExposureCompensationControl.Color = properties.Contains("ExposureComp") ? GroupColor : Brushes.Transparent;
            }
            else
            {
                IsoControl.Color = Brushes.Transparent;
                ShutterTimeControl.Color = Brushes.Transparent;
                ApertureControl.Color = Brushes.Transparent;
                ExposureCompensationControl.Color = Brushes.Transparent;

                ExposureProgramControl.Color = Brushes.Transparent;
                FocusControl.Color = Brushes.Transparent;


                LinkedIsoControl.Color = Brushes.Transparent;
                LinkedShutterTimeControl.Color = Brushes.Transparent;
                LinkedApertureControl.Color = Brushes.Transparent;
                LinkedExposureCompensationControl.Color = Brushes.Transparent;
            }
        }

        _onBrush = Application.Current.TryFindResource("TimeTriggerOnBrush") as Brush;
        _offBrush = Application.Current.TryFindResource("TimeTriggerOffBrush") as Brush;

        NotifyOfPropertyChange(nameof(PLAN_ColorBrush));
        NotifyOfPropertyChange(nameof(TIME_ColorBrush));
    }

    /// <summary>
    /// For every open camera, passes the current group id, link flag and per-property group
    /// membership to the four linked steppers. It is the refresh counterpart of the `AddCamera`
    /// calls in `OnCameraOpened`.
    /// </summary>
    private void UpdateLinkedGroups()
    {
        // This iterates _cameraList under _cameraListLock, like the other readers of the list.
        lock (_cameraListLock)
        foreach (var camera in _cameraList)
        {
            var cameraSettingsGroup = _captureEngineEvents.GetCameraSettingsEventGroup(camera.CameraId);

            var groupId = cameraSettingsGroup.GroupId.Data;
            var isLinked = cameraSettingsGroup.Link.Data;

            var properties = _cameraSystemSettingsEvents.GroupSettingsDictionary.GetProperties(groupId);

            LinkedIsoControl.UpdateCamera(camera.ISO, groupId, camera.CameraId, properties?.Contains("ISO") ?? false, isLinked);
            LinkedShutterTimeControl.UpdateCamera(camera.ShutterSpeed, groupId, camera.CameraId, properties?.Contains("ShutterSpeed") ?? false, isLinked);
            LinkedApertureControl.UpdateCamera(camera.Aperture, groupId, camera.CameraId, properties?.Contains("Aperture") ?? false, isLinked);
            LinkedExposureCompensationControl.UpdateCamera(camera.ExposureComp, groupId, camera.CameraId, properties?.Contains("ExposureComp") ?? false, isLinked);
        }
    }

    /// <summary>
    /// Selects the first camera in open order by writing its id. The `kSelectedCameraIdEvent`
    /// handling then binds it. Does nothing if no camera is open.
    /// </summary>
    public void OnCamera1()
    {
        lock (_cameraListLock)
        {
            if (_cameraList.Count > 0)
            {
                _selectedCameraId.Data = _cameraList[0].CameraId;
            }
        }
    }

    /// <summary>
    /// An empty id matches no camera unless one has an empty `CameraId`, so the id event then ends
    /// in `SelectCamera(null)`.
    /// </summary>
    public void OnNoCamera()
    {
        _selectedCameraId.Data = "";
    }

    /// <summary>
    /// Flips the mode first, so the check below reads the new value. Switching the mode off while a
    /// timed run is active also stops that run and its blinking.
    /// </summary>
    public void OnTimeTrigerring()
    {
        _cameraSystemSettingsEvents.TimeTriggeringMode.Data = !_cameraSystemSettingsEvents.TimeTriggeringMode.Data;

        if (!_cameraSystemSettingsEvents.TimeTriggeringMode.Data && _cameraSystemSettingsEvents.TimeTriggeringStartStop.Data)
        {
            StopTimeTrigerring();
        }
    }

    /// <summary>
    /// Assigned once in the constructor and get-only afterwards.
    /// </summary>
    public Action<IAppCamera> OnCameraOpened { get; } 
	public Action<IAppCamera, bool> OnCameraClosed { get; } 

	/// <summary>
	/// `id` is a configuration id. A color is returned only when exactly one open camera has that
	/// configuration; -1, no match or several matches all give Transparent.
	/// </summary>
	public Brush GetCameraColor(int id)
	{
		var camera = FindCamera(id, out var count);

		if (count == 1 && camera != null)
		{
			var colorNumber = _captureEngineEvents.GetCameraSettingsEventGroup(camera.CameraId).GroupId.Data % 7;

			return (SolidColorBrush)Application.Current.Resources["CameraColor" + colorNumber];
		}

		return Brushes.Transparent;
	}

	/// <summary>
	/// Rebinds every control to the given camera, or clears them all and disables the panel for
	/// null. The previous camera's `ExposureProgram` handler is removed first, so its changes can
	/// no longer flip `IsManualMode`.
	/// </summary>
	private void SelectCamera(IAppCamera camera)
	{
		if (_selectedCamera != null)
		{
			_selectedCamera.ExposureProgram.PropertyChanged -= OnExposureProgramChanged;
		}

		_selectedCamera = camera;

		// disable

		if (_selectedCamera == null)
		{
            IsEnabled = false;
            GroupColor = Brushes.Transparent;
            ExposureProgramControl.Property = null;
            IsoControl.Property = null;
            ShutterTimeControl.Property = null;
            ApertureControl.Property = null;
            ExposureCompensationControl.Property = null;

            LinkedIsoControl.Property = null;
            // Group 0 and unlinked are the reset values used whenever nothing is selected.
            LinkedIsoControl.Group = 0;
            LinkedIsoControl.IsLinked = false;

            LinkedShutterTimeControl.Property = null;
            LinkedShutterTimeControl.Group = 0;
            LinkedShutterTimeControl.IsLinked = false;

            LinkedApertureControl.Property = null;
            LinkedApertureControl.Group = 0;
            LinkedApertureControl.IsLinked = false;

            LinkedExposureCompensationControl.Property = null;
            LinkedExposureCompensationControl.Group = 0;
            LinkedExposureCompensationControl.IsLinked = false;

            FocusControl.Property = null;
            FocusControl.ReadProperty = null;
            FocusWindowViewModel.SetProperties(null, null);
            HasFocusLens = false;

			return;
		}
		_selectedCamera.ExposureProgram.PropertyChanged += OnExposureProgramChanged;
		// Initialised here because `OnExposureProgramChanged` only fires on later changes.
		IsManualMode = (_selectedCamera.ExposureProgram.CurrentIndex == kManualIndex);

		// set the camera controller's item-sources to the camera's corresponding properties
		ExposureProgramControl.Property = _selectedCamera.ExposureProgram;
		IsoControl.Property = _selectedCamera.ISO;
		ShutterTimeControl.Property = _selectedCamera.ShutterSpeed;
		ApertureControl.Property = _selectedCamera.Aperture;
		ExposureCompensationControl.Property = _selectedCamera.ExposureComp;

        // `camera` is the same object as `_selectedCamera` at this point, so both names refer to
        // the new selection.
        var cameraSettingsGroup = _captureEngineEvents.GetCameraSettingsEventGroup(camera.CameraId);

        LinkedIsoControl.Property = _selectedCamera.ISO;
        LinkedIsoControl.Group = cameraSettingsGroup.GroupId.Data;
        LinkedIsoControl.IsLinked = cameraSettingsGroup.Link.Data;

        LinkedShutterTimeControl.Property = _selectedCamera.ShutterSpeed;
        LinkedShutterTimeControl.Group = cameraSettingsGroup.GroupId.Data;
        LinkedShutterTimeControl.IsLinked = cameraSettingsGroup.Link.Data;

        LinkedApertureControl.Property = _selectedCamera.Aperture;
        LinkedApertureControl.Group = cameraSettingsGroup.GroupId.Data;
        LinkedApertureControl.IsLinked = cameraSettingsGroup.Link.Data;

        LinkedExposureCompensationControl.Property = _selectedCamera.ExposureComp;
        LinkedExposureCompensationControl.Group = cameraSettingsGroup.GroupId.Data;
        LinkedExposureCompensationControl.IsLinked = cameraSettingsGroup.Link.Data;

		// A camera without a focus drive target leaves the focus control bound to its previous
		// property values. Only `HasFocusLens` is cleared.
		if (_selectedCamera.FocusDriveEncoderTarget != null)
		{
			FocusControl.Property = _selectedCamera.FocusDriveEncoderTarget;
			FocusControl.ReadProperty = _selectedCamera.FocusDriveDistanceCurrent;
			FocusWindowViewModel.SetProperties(_selectedCamera.FocusDriveEncoderTarget, _selectedCamera.FocusDriveDistanceCurrent);
			HasFocusLens = _selectedCamera.FocusDriveEncoderTarget.IsEnabled;
		}
		else
		{
			HasFocusLens = false;
		}

		// Colors are set before `IsEnabled` becomes true, so the panel turns on with all bindings
		// and colors already in place.
		SetupColors();
		
		IsEnabled = true;
	}

	/// <summary>
	/// The `dataEvent` argument is not used; each case reads the current value from this class's
	/// own fields. The constructor also calls this directly with the position id to resolve an
	/// initial selection.
	/// </summary>
	public void HandleDataEvent(int clientId, DataEventBase dataEvent)
	{
		var eventId = (EventId) clientId;
		switch (eventId)
		{
			case EventId.kUnloadProject:
				// The close task is discarded and not awaited, so this handler returns before the
				// focus window has closed.
				_ = FocusWindowViewModel.TryCloseAsync();
				break;
			case EventId.kChangeSkinEvent:
				SetupColors();
                break;
			case EventId.kCameraPropertyChangedEvent:
				// A group, orientation or link change can change which camera matches the selected
				// position, so the position event is re-signalled to resolve it again.
				_selectedCameraConfiguration.Signal();
				SetupColors();

                UpdateLinkedGroups();
				break;
			case EventId.kSelectedCameraPositionEvent:
				FindCameraAndUpdateSelectedCameraString(_selectedCameraConfiguration.Data);
				NotifyOfPropertyChange(nameof(SelectedPosition));
				SetupColors();
				break;
			case EventId.kSelectedCameraIdEvent:
                var selectedCamera = _selectedCameraId.Data;
                lock (_cameraListLock)
                {
                    foreach (var camera in _cameraList)
                    {
                        if (camera.CameraId == selectedCamera)
                        {
                            // Returning from inside the lock releases it and leaves the method,
                            // skipping the fallback `SelectCamera(null)` below.
                            SelectCamera(camera);
                            return;
                        }
                    }
                }

                // otherwise assume no camera was found and selected
                SelectCamera(null);

				break;
            case EventId.kLinkCameras:
                // Only a notification is needed because `LinkCameraProperties` reads
                // `_linkCameras` directly.
                NotifyOfPropertyChange<bool>(() => LinkCameraProperties);
                break;
            case EventId.kTimeTriggeringMode:
                NotifyTimeTrigerringElements();
                break;
            default:
				Logger.LogDebug($"{nameof(ExposureControlViewModel)}: Unhandled data-event id {clientId}");
				break;
		}
	}

	/// <summary>
	/// Counts open cameras whose configuration id equals `id`, skipping cameras without a
	/// configuration. A camera is returned only for exactly one match: two cameras at id 4 give
	/// null with a count of 2. For -1 the list is not searched and the count stays 0.
	/// </summary>
	private IAppCamera? FindCamera(int id, out int noOfMatches)
	{
		noOfMatches = 0;

		if (id == -1)
		{
			return null;
		}
        IAppCamera? singleMatchingCamera = null;
        lock (_cameraListLock)
        {
            foreach (var camera in _cameraList)
            {
                var cameraSettingsGroup = _captureEngineEvents.GetCameraSettingsEventGroup(camera.CameraId);
                if (cameraSettingsGroup.CameraConfiguration != null && cameraSettingsGroup.CameraConfiguration.Id == id)
                {
                    singleMatchingCamera = camera;
                    ++noOfMatches;
                }
            }
        }

        if (noOfMatches == 1)
			return singleMatchingCamera;

        return null;
	}

	/// <summary>
	/// Turns a position into a selected camera id. An undefined position, no match or an ambiguous
	/// match all log a warning and clear the selection with "".
	/// </summary>
	private void FindCameraAndUpdateSelectedCameraString(int cameraConfigurationId)
	{
		if (cameraConfigurationId == -1)
		{
            Logger.LogWarning($"Trying to select a camera with undefined position - makes no sense");
            _selectedCameraId.Data = "";
            return;
		}

        var camera = FindCamera(cameraConfigurationId, out var noOfMatches);
        if (noOfMatches == 1)
        {
            // `camera` is non-null here because `FindCamera` returns a camera whenever it reports
            // exactly one match.
            _selectedCameraId.Data = camera.CameraId;
        }
        else if (noOfMatches == 0)
	    {
	        Logger.LogWarning($"No camera matching given orientation {cameraConfigurationId} found in camera-list");
	        _selectedCameraId.Data = "";
	    }
	    else
	    {
	        Logger.LogWarning($"Too many ({noOfMatches}) cameras matching given orientation {cameraConfigurationId}");
            _selectedCameraId.Data = "";
        }
	}

	/// <summary>
	/// Subscribed only to the currently selected camera by `SelectCamera`. The null check covers a
	/// change arriving after the selection was cleared.
	/// </summary>
	private void OnExposureProgramChanged(object sender, PropertyChangedEventArgs e)
	{
        if (_selectedCamera != null)
		{
            var currentIndex = _selectedCamera.ExposureProgram.CurrentIndex;
			IsManualMode = (currentIndex == kManualIndex);
		}
	}

    /// <summary>
    /// In time-triggering mode the capture button starts or stops the timed run instead of
    /// capturing. Otherwise it signals the engine's trigger event once.
    /// </summary>
    public void OnCapture()
    {
        if (IsTimeTrigerringActive)
        {
            // instead of triggering we start the trigger-timer
            if (_cameraSystemSettingsEvents.TimeTriggeringStartStop.Data)
            {
                StopTimeTrigerring();
            }
            else
            {
                StartTimeTrigerring();
            }
        }
        else
        {
            // someone clicked on the manual trigger button - pass this along to the engine
            Logger.LogInformation("Request Manual Capture");
            _requestTrigger?.Signal();
        }
    }

    /// <summary>
    /// Assumes `AttachView` already built `_blinkStoryboard`. WPF's `Stop(_view)` only affects a
    /// storyboard begun as controllable on that same object, which `StartTimeTrigerring` does.
    /// </summary>
    private void StopTimeTrigerring()
    {
        Logger.LogDebug("Stop Time Triggering!");
        _cameraSystemSettingsEvents.TimeTriggeringStartStop.Data = false;
        _blinkStoryboard.Stop(_view);
        // Resets the point to hidden after the animation stops.
        TriggerPointOpacity = 0;
    }

    /// <summary>
    /// The storyboard is begun with `_view` as its containing object and `isControllable` true,
    /// which the later `Stop(_view)` call requires.
    /// </summary>
    private void StartTimeTrigerring()
    {
        Logger.LogDebug("Start Time Triggering!");
        _cameraSystemSettingsEvents.TimeTriggeringStartStop.Signal();
        _blinkStoryboard.Begin(_view, true);
        _cameraSystemSettingsEvents.TimeTriggeringStartStop.Data = true;
    }

    public void OnLiveView()
    {
        // Goes through the property so the view gets the change notification raised by its setter.
        IsLiveViewEnabled = !IsLiveViewEnabled;
    }

    public void OnMarkBadImage()
    {
        _markedBad.Data = !_markedBad.Data;
    }

    /// <summary>
    /// Mode changes affect the active flag and both mode brushes, so all three are re-notified
    /// together.
    /// </summary>
    private void NotifyTimeTrigerringElements()
    {
        NotifyOfPropertyChange(nameof(IsTimeTrigerringActive));
        NotifyOfPropertyChange(nameof(PLAN_ColorBrush));
        NotifyOfPropertyChange(nameof(TIME_ColorBrush));
    }

    #endregion


    #region IViewAware

    private ExposureControlView _view;

    public event EventHandler<ViewAttachedEventArgs> ViewAttached;
    /// <summary>
    /// Only an `ExposureControlView` is accepted; any other view is ignored and `ViewAttached` is
    /// not raised. The blink fades opacity from 0 to 1 in 0.5 s and back, a 1 s cycle repeated
    /// forever. The animation targets the trigger point by name, so that element needs a name
    /// resolvable from `_view`.
    /// </summary>
    public void AttachView(object view, object context = null)
    {
        if (view is ExposureControlView control)
        {
            _view = control;
            _triggerBlinkPoint = _view.TriggerPoint;

            //Create the animation
            var myDoubleAnimation = new DoubleAnimation
            {
                From = 0,
                To = 1,
                Duration = new Duration(TimeSpan.FromSeconds(.5)),
                AutoReverse = true,
                RepeatBehavior = RepeatBehavior.Forever
            };

            //Configure the animation to target the property to animate and apply it
            _blinkStoryboard = new Storyboard();
            _blinkStoryboard.Children.Add(myDoubleAnimation);
            Storyboard.SetTargetName(myDoubleAnimation, _triggerBlinkPoint.Name);
            Storyboard.SetTargetProperty(myDoubleAnimation, new PropertyPath(UIElement.OpacityProperty));

            ViewAttached?.Invoke(this, null);
        }
    }

    /// <summary>
    /// Returns null until `AttachView` has received an `ExposureControlView`.
    /// </summary>
    public object GetView(object context = null)
    {
        return _view;
    }

    #endregion


    #region Properties
    /// <summary>
    /// Return the currently selected camera's ID
    /// </summary>
    public string SelectedCamera => _selectedCameraId.Data;
    /// <summary>
    /// Caliburn's `Set` updates the field and raises a change notification only when the value
    /// differs.
    /// </summary>
    public bool IsEnabled
    {
        get => _isEnabled;
        set => Set(ref _isEnabled, value);
    }

    public bool IsManualMode
    {
        get => _isManualMode;
        set => Set(ref _isManualMode, value);
    }

    public Brush GroupColor
    {
        get => _groupColor;
        set => Set(ref _groupColor, value);
    }

	/// <summary>
	/// Formatted from the configuration id, so an undefined position shows as "-1".
	/// </summary>
	public string SelectedPosition => _selectedCameraConfiguration.Data.ToString();

    /// <summary>
    /// Writes go straight into the shared data event. The view is notified when that event comes
    /// back as `kLinkCameras`.
    /// </summary>
    public bool LinkCameraProperties
    {
        get => _linkCameras.Data;
        set => _linkCameras.Data = value;
    }

    public FocusViewModel FocusControl { get; private set; }
    public PopupSettingsWindows.FocusWindowViewModel FocusWindowViewModel { get; private set; }
    public bool HasFocusLens
    {
	    get => _hasFocusLens;
        set => Set(ref _hasFocusLens, value);
    }

    /// <summary>
    /// Backed by the shared data event rather than a field, so the setter raises the notification
    /// itself.
    /// </summary>
    public bool IsLiveViewEnabled
    {
	    get => _isLiveViewEnabled.Data;
	    set
	    {
            _isLiveViewEnabled.Data = value;
            NotifyOfPropertyChange(nameof(IsLiveViewEnabled));
	    }
    }

    public string TestButtonContent => "Crash";
    public bool IsTestButtonEnabled => _testMode.Data;
    public bool LiveViewButtonVisible => _testMode.Data;


    public bool IsTimeTrigerringActive => _cameraSystemSettingsEvents.TimeTriggeringMode.Data;

    /// <summary>
    /// Active time triggering shows `TIME` with the on brush and `PLAN` with the off brush; the
    /// inactive mode swaps them. Either brush can be null if its resource is missing.
    /// </summary>
    public Brush PLAN_ColorBrush => IsTimeTrigerringActive ? _offBrush : _onBrush;
    public Brush TIME_ColorBrush => IsTimeTrigerringActive ? _onBrush : _offBrush;

    /// <summary>
    /// 0 hides the trigger point. `StopTimeTrigerring` resets it to 0 after the blink animation
    /// ends.
    /// </summary>
    public double TriggerPointOpacity
    {
        get => _triggerPointOpacity;
        set => Set(ref _triggerPointOpacity, value);
    }



    #endregion
}
