/*
 * Runs the replan screen. It holds the map viewport, the list of past mission executions, the
 * refly list and the line and capture selection, and passes the user's choices on to
 * ReplanManager. SetupScreen, or SetupScreenDuringFlight while a project is loaded, fills the
 * lists and picks a data grid model by flight plan size. SetupScreen must run before the view
 * loads, because OnViewLoaded resizes the viewport it stored. Selection changes made through
 * ReplanManager are wrapped so the data grid and the counters refresh once. Per-item handlers on
 * executions and refly items feed their changes back into the manager. OnFly then applies a
 * replan, resumes the original flight or starts a new mission, and a set of debug timers can
 * repeat that cycle on its own.
 */
using System.Windows;

namespace iXFlight.UiReplan;

using System;
using System.Linq;
using Replan;
using PostFlight;
using P1WindowsFoundation.Window;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Threading;
using UiPreFlight;
using UiPostFlight;
using TerraLensUserControlLibrary;
using SolviZa;
using P1Infrastructure.Logging;
using UiProgressScreen;
using EventGroups;
using FlightManagement.Viewports.Common.TerralensExtended;
using Caliburn.Micro;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Utils;
using System.Collections.Generic;
using FlightManagement.Logics;
using EngineUtils;

internal class ReplanViewModel : ClosableViewModel, IDataEventHandler
{
    /// <summary>
    /// Set by StartFly and cleared by OnActivateAsync once the refly limit is reached; while it is
    /// set, each reactivation of this screen schedules another automatic flight.
    /// </summary>
    private bool _debugIsFlying = false;
    public int DebugFlightTimeSeconds { get; set; } = 20;
    public int DebugFlightTimeRandomSeconds { get; set; } = 20;
    private Random _random = new Random();
    public int DebugTimeBeforeFlightSeconds { get; set; } = 10;
    /// <summary>
    /// -1 means the automatic refly loop never stops; a positive value is the number of flights
    /// compared against _debugNumberReflown in OnActivateAsync.
    /// </summary>
    public int DebugReflyCount { get; set; } = -1;
    /// <summary>
    /// Starts at 1 and is incremented by StopFlying after each automatic flight; OnActivateAsync
    /// resets it to 0 when the limit is hit.
    /// </summary>
    private int _debugNumberReflown = 1;
    public string ToolTipPreFlightCheck { get; } = "Verify the project folder, and check the flightplan";
    public string ToolTipPostFlightReport { get; } = "Generate a postflight report";
    private int _selectedMissions;
    private bool _isAnyMissionSelected;
    private string _projectName;
    private int _selectedLinesNum;
    private int _selectedPointsNum;
    private bool _isAnySelected;
    private bool _mapVisibilty;
    private bool _backgroundMapVisibility;
    private bool _capturePointsVisibility;
    public IDataViewModel DataGridViewModel { get; set; }
    private bool _allMissionsIsChecked;
    private bool _blockMissionList;
    private bool _blockReflyList;
    private BindableCollection<ReflyItem> _reflyItems;
    private bool _selectExtra = true;
    private List<IXViewport> _oldViewports = new List<IXViewport>();
    private PostFlightViewModel _postflightViewModel;
    private PreFlightViewModel _preflightWorkplace;
    private EndOfFlightDialogViewModel _endOfFlightDialogViewModel;
    private readonly FlightControlEventGroup _flightControlEventGroup;
    private DispatcherTimer _zoomInTimer = new DispatcherTimer();
    private DispatcherTimer _zoomOutTimer = new DispatcherTimer();
    private DispatcherTimer _startFlyTimer = new DispatcherTimer();
    /// <summary>
    /// Starts true, so a DebugReflyCount of 0 leaves it true and the loop stops at the first
    /// reactivation after a flight.
    /// </summary>
    private bool _isReflyCountExceeded = true;
    private BindableCollection<Execution> _executions;
    private TerraLensBlackboard _blackboard;
    private IXViewport _viewport;
    private TerralensViewsEventGroup _terralensViewsEventGroup;
    private ReplanEventGroup _replanEventGroup;
    private ReplanManager _replanManager;
    private MissionReportManager _missionReportManager;
    private TerraLensControl _terralensControl;
    private Point _origMouseDownPoint;
    private bool _panning;
    private Canvas _selectionCanvas;
    private Border _dragSelectionBorder;
    private bool _isMouseLeftBtnDown;
    private bool _isDraggingSelectionRect;
    /// <summary>
    /// Raised by SelectOrUnselectAllMissions so the per-execution IsSelected handlers do not each
    /// call UpdateMissionExecution during a bulk change.
    /// </summary>
    private volatile bool _skipUpdatingMissions = false;
    private bool _isUpdating = false;
    /// <summary>
    /// Camera range and center captured in SetupScreen and restored by OnZoomResetButton.
    /// </summary>
    private WorldDistance _defaultCameraRange;
    private GeoPoint _defaultCameraCenter;
    private readonly CaptureEngineEvents _captureEngineEvents;
    private readonly Action _onFlyMission;
    private readonly Action _onApplyReplan;
    private readonly Action _onPauseFlight;
    private readonly Action _onEndOfFlightProcedure;
    /// <summary>
    /// The narrow/wide pairs keep one splitter width per layout; IsLargeFlightPlan picks which pair
    /// MapWidth and DataGridWidth read and write.
    /// </summary>
    private GridLength _narrowMapWidth = new GridLength(1, GridUnitType.Star);
    private GridLength _wideMapWidth = new GridLength(1, GridUnitType.Star);
    private GridLength _narrowDataGridWidth = new GridLength(0.15, GridUnitType.Star);
    private GridLength _wideDataGridWidth = new GridLength(1, GridUnitType.Star);
    private readonly PostFlightEventGroup _postFlightEventGroup;
    private readonly IWindowManager _windowManager;
    private readonly Action _onArchiveMissions;
    private DataEventDispatcher _dataEventDispatcher;

    public ReplanViewModel(
        TerralensViewsEventGroup terralensViewsEventGroup,
        ReplanEventGroup replanEventGroup,
        ReplanManager replanManager,
        MissionReportManager missionReportManager,
        CaptureEngineEvents captureEngineEvents,
        PostFlightViewModel postflightWorkplace,
        PreFlightViewModel preflightWorkplace,
        FlightControlEventGroup flightControlEventGroup,
        PostFlightEventGroup postFlightEventGroup,
        IWindowManager windowManager,
        Action onFlyMission,
        Action onApplyReplan,
        Action onPauseFlight,
        Action onEndOfFlightProcedure,
        Action onArchiveMissions
    ) :
        base("Close")
    {
        _terralensViewsEventGroup = terralensViewsEventGroup;
        _replanEventGroup = replanEventGroup;
        _replanManager = replanManager;
        _missionReportManager = missionReportManager;
        _captureEngineEvents = captureEngineEvents;
        _postflightViewModel = postflightWorkplace;
        _preflightWorkplace = preflightWorkplace;
        _flightControlEventGroup = flightControlEventGroup;
        _postFlightEventGroup = postFlightEventGroup;
        _windowManager = windowManager;
        _onFlyMission = onFlyMission;
        _onApplyReplan = onApplyReplan;
        _onPauseFlight = onPauseFlight;
        _onEndOfFlightProcedure = onEndOfFlightProcedure;
        _onArchiveMissions = onArchiveMissions;
        Lines = new BindableCollection<ReplanLine>();

        // Events reach HandleDataEvent through a dispatcher bound to the thread that builds this
        // view model, at Normal priority.
        _dataEventDispatcher = new DataEventDispatcher(this, System.Windows.Threading.Dispatcher.CurrentDispatcher, System.Windows.Threading.DispatcherPriority.Normal);
        // Client id 0 is the id HandleDataEvent checks before copying the background color.
        _terralensViewsEventGroup.MapBackgroundColor.Subscribe(_dataEventDispatcher, 0);

        // Stops map rendering as soon as termination begins.
        Termination.OnBeginTerminate += StopUpdatingViewport;

        _zoomInTimer.Tick += ZoomInTick;
        _zoomOutTimer.Tick += ZoomOutTick;
        // While a zoom button is held, its timer repeats the single-step zoom every 100 ms.
        _zoomInTimer.Interval = _zoomOutTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
    }

    /// <summary>
    /// Schedules an automatic flight in two halves of DebugTimeBeforeFlightSeconds: after the first
    /// half ClearAllMissionsChecked runs, then the same timer restarts and StartFly runs after the
    /// second half. With 10 seconds that is 5 s plus 5 s; integer division turns 11 into 5 plus 5.
    /// </summary>
    public void StartDelayedFlying()
    {
        _startFlyTimer.Interval = new TimeSpan(0, 0, 0, DebugTimeBeforeFlightSeconds / 2);
        // Removing StartFly first keeps a handler from an earlier cycle from firing on the first
        // tick.
        _startFlyTimer.Tick -= StartFly;
        _startFlyTimer.Tick += ClearAllMissionsChecked;
        _startFlyTimer.Start();
    }

    /// <summary>
    /// First tick of the delayed flight: unchecks all missions, then swaps this handler for
    /// StartFly and restarts the timer.
    /// </summary>
    private void ClearAllMissionsChecked(object sender, EventArgs e)
    {
        AllMissionsIsChecked = false;
        _startFlyTimer.Stop();
        _startFlyTimer.Tick -= ClearAllMissionsChecked;
        _startFlyTimer.Tick += StartFly;
        _startFlyTimer.Start();
    }

    /// <summary>
    /// Second tick: stops the timer, flies through OnFly and schedules the landing.
    /// </summary>
    private void StartFly(object sender, EventArgs e)
    {
        (sender as DispatcherTimer)?.Stop();
        OnFly();
        _debugIsFlying = true;
        // Value is in seconds. With 20 plus a random 0..19 it lands between 20 and 39 seconds; a
        // total of 0 or less schedules no landing.
        int flightTimeMS = DebugFlightTimeSeconds;
        if (DebugFlightTimeRandomSeconds > 0)
        {
            flightTimeMS += _random.Next(DebugFlightTimeRandomSeconds);
        }

        if (flightTimeMS > 0)
        {
            Logger.LogDebug($"Flying {flightTimeMS} seconds");
            StopDelayedFlying(flightTimeMS);
        }
    }

    /// <summary>
    /// Each call creates its own timer; StopFlying stops it on its first tick, so it fires once.
    /// </summary>
    public void StopDelayedFlying(int seconds)
    {
        DispatcherTimer t = new DispatcherTimer() { Interval = new TimeSpan(0, 0, 0, seconds) };
        t.Tick += StopFlying;
        t.Start();
    }

    /// <summary>
    /// Closes the flight workplace, which brings this screen back and lets OnActivateAsync decide
    /// whether to fly again.
    /// </summary>
    private void StopFlying(object sender, EventArgs e)
    {
        (sender as DispatcherTimer)?.Stop();
        FlightWorkplace.OnClose();
        _debugNumberReflown++;
    }

    private void CloseProject(object sender, EventArgs e)
    {
        (sender as DispatcherTimer)?.Stop();
        OnClose();
    }

    public void HandleDataEvent(int clientId, DataEventBase dataEvent)
    {
        // Only the map background color subscription (id 0) is handled, and only once a viewport
        // exists.
        if (clientId == 0 && _viewport != null)
        {
            var color = _terralensViewsEventGroup.MapBackgroundColor.Data;
            _viewport.BackgroundColor = new SolviZa.Color(color.R, color.G, color.B, color.A);
        }
    }

    protected override void OnViewLoaded(object view)
    {
        base.OnViewLoaded(view);

        if (view is ReplanView replanView)
        {
            // Looks the map control up by its element name in the view.
            var replanTerralglensControl = (TerraLensControl)replanView.FindName("TerraLensReview");
            if (replanTerralglensControl != null)
            {
                _terralensControl = replanTerralglensControl;
                // Uses the blackboard stored by SetupScreen. If SetupScreen ran earlier, this is
                // the first Initialize the control gets, because the control did not exist then.
                _terralensControl.Initialize(_blackboard, "TerraLensReplan");
                _terralensControl.ShowDebugText = _terralensViewsEventGroup.ShowUps;
                // Relies on SetupScreen having set _viewport. It sizes the viewport to the
                // control's current pixel size.
                _viewport.ViewPort.onSize((int)_terralensControl.ActualWidth, (int)_terralensControl.ActualHeight);
                // StartUpdatingViewport may have been called before the control existed;
                // _isUpdating remembers that so rendering starts now.
                if (_isUpdating)
                {
                    _terralensControl.Start();
                }
            }

            _selectionCanvas = replanView.dragSelectionCanvas;
            _dragSelectionBorder = replanView.dragSelectionBorder;
        }
    }

    protected override System.Threading.Tasks.Task OnDeactivateAsync(bool close,
        System.Threading.CancellationToken cancellationToken)
    {
        // Map rendering is paused while the screen is not active; OnActivateAsync starts it again.
        _terralensControl.Stop();

        return base.OnDeactivateAsync(close, cancellationToken);
    }

    protected override System.Threading.Tasks.Task OnActivateAsync(System.Threading.CancellationToken cancellationToken)
    {
        // Refly loop: with DebugReflyCount 3 and the counter at 1, the first return after a flight
        // sees 2 < 3 and flies again. The next sees 3 >= 3, so it resets the counter and stops
        // flying.
        if (DebugReflyCount == -1)
        {
            _isReflyCountExceeded = false;
        }
        else if (DebugReflyCount > 0)
        {
            _isReflyCountExceeded = _debugNumberReflown >= DebugReflyCount;
        }

        // Unchecking all missions before the delayed flight leaves only the line selection to
        // drive OnFly.
        if (_debugIsFlying && !_isReflyCountExceeded)
        {
            AllMissionsIsChecked = false;
            StartDelayedFlying();
        }
        else if (_debugIsFlying && _isReflyCountExceeded)
        {
            _isReflyCountExceeded = false;
            _debugNumberReflown = 0;
            _debugIsFlying = false;
        }

        _terralensControl?.Start();


        return base.OnActivateAsync(cancellationToken);
    }

    /// <summary>
    /// Used while a project is loaded. It keeps Lines if present, refills them from ReplanManager
    /// by line id if empty, and unchecks every mission.
    /// </summary>
    public void SetupScreenDuringFlight()
    {
        SelectedMissions = 0;
        if (!Lines.Any())
        {
            Lines.AddRange(_replanManager.Lines.OrderBy(l => l.LineId));
        }

        AllMissionsIsChecked = false;
        UpdateSelectionCounters();
        BlockReflyList = true;
        BlockMissionList = true;
        NotifyAll();
    }

    /// <summary>
    /// Sets up the screen for a project and reports four progress steps. The order matters:
    /// Executions must exist before AllMissionsIsChecked is set, because that setter walks it.
    /// DataGridViewModel must be assigned before SelectExtra and the counters run, because
    /// ChangeSelectionWithoutNotifying resubscribes through it.
    /// </summary>
    public void SetupScreen(
        TerraLensBlackboard blackboard,
        IXViewport viewport,
        string projectName,
        IProgress progress,
        List<Mission> missionList,
        List<ReflyItem> reflyItems)
    {
        // Only re-initializes a control left over from an earlier load; a control created later is
        // initialized in OnViewLoaded.
        if (_terralensControl != null)
        {
            _terralensControl.Initialize(blackboard, "TerraLensReplan");
        }

        _blackboard = blackboard;
        _viewport = viewport;
        Lines.Clear();
        SelectedMissions = 0;
        ProjectName = projectName;

        progress.ProgressText = "Update mission list";
        progress.IncrementProgress = 1;
        if (missionList != null)
        {
            UpdateMissionsList(missionList);
        }
        else
        {
            // An empty collection rather than null, so the Executions setter and the later
            // select-all loop have something to iterate.
            Executions = new BindableCollection<Execution>();
        }

        progress.ProgressText = "Update refly list";
        progress.IncrementProgress = 1;
        if (reflyItems != null && reflyItems.Count > 0)
        {
            ReflyItems = new BindableCollection<ReflyItem>(reflyItems);
        }
        else
        {
            ReflyItems = new BindableCollection<ReflyItem>();
        }

        progress.ProgressText = "Update lines";
        progress.IncrementProgress = 1;
        Lines.AddRange(_replanManager.Lines.OrderBy(l => l.LineId));

        // Stays null if the camera is not ready yet, and OnZoomResetButton would then restore
        // nulls.
        _defaultCameraRange = _viewport.Camera?.Range;
        _defaultCameraCenter = _viewport.Camera?.Center;

        progress.ProgressText = "Update selected items";
        progress.IncrementProgress = 1;
        // Detaches the previous grid model from capture selection before it is dropped.
        DataGridViewModel?.UnsubscribeToCaptureSelection();
        DataGridViewModel = null;
        // Above the threshold only a lines grid is built, and NotifyAll hides capture points;
        // otherwise both lines and captures are shown.
        if (_replanManager.CapturesCount > _flightControlEventGroup.LargeFlightPlanThreshold.Data)
        {
            _flightControlEventGroup.IsLargeFlightPlan.Data = true;
            DataGridViewModel = new LinesDataViewModel(this, _replanManager);
        }
        else
        {
            _flightControlEventGroup.IsLargeFlightPlan.Data = false;
            DataGridViewModel = new LinesAndCapturesDataViewModel(this, _replanManager);
        }

        NotifyOfPropertyChange(nameof(MapWidth)); // depends on IsLargeFlightPlan
        NotifyOfPropertyChange(nameof(DataGridWidth)); // depends on IsLargeFlightPlan
        NotifyOfPropertyChange(nameof(DataGridViewModel));
        // Selects every execution, which also pushes the mission folders to ReplanManager through
        // UpdateMissionExecution.
        AllMissionsIsChecked = true;
        // Selects the untaken capture points plus extras, even when SelectExtra was already true,
        // because the setter always runs the selection.
        SelectExtra = true;
        UpdateSelectionCounters();
        BlockReflyList = true;
        BlockMissionList = true;
        _flightControlEventGroup.ProjectName.Data = projectName;
        NotifyAll();
        _preflightWorkplace.Setup();
    }

    /// <summary>
    /// Builds the execution list from every mission not flagged as new, orders it with
    /// Execution.Comparator and replaces Executions, which subscribes to each item.
    /// </summary>
    public void UpdateMissionsList(List<Mission> missions)
    {
        var missionsList = new List<Execution>();
        foreach (var mission in missions)
        {
            if (!mission.IsNewMission)
            {
                var execution = new Execution
                {
                    TimeStr = mission.Presentation, Time = VelvaTo.FlightManagement.PostFlight.LogLineParsers.BasicLogLineParser.Time.FromDateTime(mission.Time),
                    FolderPath = mission.MissionFolder
                };
                missionsList.Add(execution);
            }
        }

        missionsList.Sort(Execution.Comparator);
        Executions = new BindableCollection<Execution>(missionsList);
    }

    /// <summary>
    /// Recomputes the two visibility flags and raises change events for the computed properties
    /// that have no backing field.
    /// </summary>
    private void NotifyAll()
    {
        BackgroundMapVisibility = HasBackgroundMap;
        // Capture points are hidden for large flight plans; setting this also passes the value on
        // to ReplanManager.
        CapturePointsVisibility = !_flightControlEventGroup.IsLargeFlightPlan.Data;
        NotifyOfPropertyChange(nameof(IsInFlightReplan));
        NotifyOfPropertyChange(nameof(HasMoreThenOneMission));
        NotifyOfPropertyChange(nameof(IsInFlight));
        NotifyOfPropertyChange(nameof(CloseButtonTitle));
        NotifyOfPropertyChange(nameof(ShowMissionList));
        NotifyOfPropertyChange(nameof(ShowReflyList));
        NotifyOfPropertyChange(nameof(HasBackgroundMap));
        NotifyOfPropertyChange(nameof(AllMissionsCheckedTitle));
        NotifyOfPropertyChange(nameof(HasAnyMissions));
    }

    public void Close()
    {
        _flightControlEventGroup.ProjectName.Data = "";
    }

    /// <summary>
    /// Entry point of the fly button. While a project is loaded: if the whole plan is selected the
    /// original flight resumes; if the selection changed, a JSON replan is written, applied and the
    /// flight workplace reopened; with no change the screen just closes.
    /// </summary>
    public void OnFly()
    {
        if (_replanEventGroup.IsProjectLoaded.Data)
        {
            if (IsEntirePlanSelected)
            {
                OnResumeOriginal();
            }
            else if (_replanManager.HasSelectionChanged)
            {
                _replanManager.GenerateJsonReplanOutput();
                _onApplyReplan();
                OnCloseDelegate?.Invoke(FlightWorkplace);
            }
            else
            {
                OnClose();
            }
        }
        else // Fly mission
        {
            // Not in flight: a new mission starts only when every live camera has a configuration.
            // Lines are cleared so SetupScreenDuringFlight reloads them later.
            if (DoesAllCamerasHasCameraConfiguration())
            {
                _onFlyMission();
                Lines.Clear();
            }
        }
    }

    public void OpenFlightViewWorkplace()
    {
        OnOpenViewDelegate?.Invoke(FlightWorkplace);
    }


    /// <summary>
    /// Checks only cameras whose IsCameraLive is true. The first live camera without a
    /// configuration shows a message and returns false; with no cameras at all it returns true.
    /// </summary>
    bool DoesAllCamerasHasCameraConfiguration()
    {
        foreach (CameraSettingsEventGroup e in _captureEngineEvents.GetAllCamerasSettingsEventGroups())
        {
            if (e.IsCameraLive.Data)
            {
                if (e.CameraConfiguration == null)
                {
                    PopupMessage.Show("Wait", "Please select camera position for all cameras");
                    return false;
                }
            }
        }

        return true;
    }

    public void OnPreflightCheck()
    {
        // change or fill the content of the view before opening it
        _preflightWorkplace.Project = _replanManager.Project;
        OnOpenViewDelegate?.Invoke(_preflightWorkplace);
    }

    /// <summary>
    /// Does nothing without executions. The report screen gets clones of the executions rather than
    /// the instances this list has handlers on.
    /// </summary>
    public void OnGenerateReport()
    {
        if (Executions == null || Executions.Count == 0)
        {
            return;
        }

        var missions = Executions.Select(exec => exec.Clone()).ToList();
        _missionReportManager.SetupReportScreen(ProjectName, missions);

        OnOpenViewDelegate?.Invoke(_postflightViewModel);
    }


    /// <summary>
    /// The manager change and the refresh run only if the user answers Yes.
    /// </summary>
    public void OnDeleteMissions()
    {
        PopupMessage.ShowYesNo("Wait",
            "Are you sure you want to delete the selected missions?\r\nThis action cannot be reversed",
            delegate
            {
                _replanManager.DeleteSelectedMissions();
                UpdateMissionExecution();
                UpdateSelectionCounters();
            });
    }

    public void OnArchiveMissions()
    {
        PopupMessage.ShowYesNo("Wait",
            "Are you sure you want to archive the selected missions?\r\nThis action cannot be reversed",
            delegate
            {
                _onArchiveMissions();
                UpdateMissionExecution();
                UpdateSelectionCounters();
            });
    }

    public void OnSelectAll()
    {
        ChangeSelectionWithoutNotifying(delegate
        {
            _replanManager.SelectAll();
        });
    }

    /// <summary>
    /// Clears the line selection before resuming the original flight, then applies and closes the
    /// screen.
    /// </summary>
    public void OnResumeOriginal()
    {
        ChangeSelectionWithoutNotifying(delegate
        {
            _replanManager.ClearSelection();
        });
        _replanManager.ResumeOriginalFlight();
        _onApplyReplan();
        OnClose();
    }

    public void OnClearAll()
    {
        ChangeSelectionWithoutNotifying(delegate
        {
            _replanManager.ClearSelection();
        });
    }

    public void OnPauseFlight()
    {
        _onPauseFlight();
    }

    public void OnEndOfFlight()
    {
        _windowManager.ShowDialogAsync(EndOfFlightDialogViewModel);
    }

    /// <summary>
    /// Marks only the first execution whose folder path matches. That IsSelected change goes
    /// through the execution's handler, which runs UpdateMissionExecution unless a bulk change is
    /// in progress.
    /// </summary>
    public void SelectMissionByFolderPath(string folderPath)
    {
        if (folderPath == null)
        {
            return;
        }

        foreach (var entry in Executions)
        {
            if (entry.FolderPath == folderPath)
            {
                entry.IsSelected = true;
                return; // found it
            }
        }
    }

    /// <summary>
    /// Ctrl plus left button starts a rubber-band selection on the selection canvas; a plain left
    /// button starts panning. The sender captures the mouse so moves outside it still arrive.
    /// </summary>
    public void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
    {
        if (_viewport.Camera == null) // not ready yet
        {
            return;
        }

        Point origPoint = args.GetPosition(_terralensControl?.Map);
        _origMouseDownPoint = origPoint;
        if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
        {
            _isMouseLeftBtnDown = true;
            _selectionCanvas.CaptureMouse();
            args.Handled = true;
        }
        else
        {
            _panning = true;
        }

        (sender as UIElement).CaptureMouse();
    }

    public void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
    {
        // Panning always ends on release; a drawn rectangle is applied before the drag flags are
        // cleared.
        _panning = false;
        if (_isDraggingSelectionRect)
        {
            ApplyDragSelectionRect();
            args.Handled = true;
        }

        if (_isMouseLeftBtnDown)
        {
            _selectionCanvas.ReleaseMouseCapture();
            args.Handled = true;
        }

        _isMouseLeftBtnDown = false;
        _isDraggingSelectionRect = false;
        (sender as UIElement).ReleaseMouseCapture();
    }

    public void OnMouseMove(MouseEventArgs args)
    {
        if (_viewport.Camera == null) // not ready yet
        {
            return;
        }

        Point curMouseDownPoint = args.GetPosition(_terralensControl?.Map);

        // Pans by the pixel difference since the last move, then moves the origin, so each move
        // pans only its own delta. From (100,50) to (90,60) it pans by (10,-10).
        if (_panning)
        {
            var wpanX = new ScreenDistance((int)(_origMouseDownPoint.X - curMouseDownPoint.X));
            var wpanY = new ScreenDistance((int)(_origMouseDownPoint.Y - curMouseDownPoint.Y));
            _viewport.Camera.panViewCenter(wpanX, wpanY);
            _origMouseDownPoint = curMouseDownPoint;
        }
        else if (_isDraggingSelectionRect)
        {
            var pt3 = curMouseDownPoint;
            UpdateDragSelectionRect(_origMouseDownPoint, pt3);
            args.Handled = true;
        }
        else if (_isMouseLeftBtnDown)
        {
            var pt3 = curMouseDownPoint;
            _isDraggingSelectionRect = true;
            _dragSelectionBorder.Visibility = Visibility.Visible;
            UpdateDragSelectionRect(_origMouseDownPoint, pt3);
            args.Handled = true;
        }
    }

    public void OnMouseWheel(MouseWheelEventArgs args)
    {
        if (_viewport.Camera == null) // not ready yet
        {
            return;
        }

        // One standard wheel notch (Delta 120) multiplies Range by 2^0.25, about 1.19, and -120 by
        // about 0.84; four notches double or halve it.
        double zoomFactor = System.Math.Pow(2, args.Delta / 480.0);

        _viewport.Camera.Range *= zoomFactor;
    }

    /// <summary>
    /// Hides the rectangle, turns its four screen corners into geo points and selects the captures
    /// inside them. The order top-left, top-right, bottom-right, bottom-left walks around the edge,
    /// so the polygon does not cross itself.
    /// </summary>
    private void ApplyDragSelectionRect()
    {
        _dragSelectionBorder.Visibility = Visibility.Collapsed;
        int x = (int)Canvas.GetLeft(_dragSelectionBorder);
        int y = (int)Canvas.GetTop(_dragSelectionBorder);
        int w = (int)_dragSelectionBorder.Width;
        int h = (int)_dragSelectionBorder.Height;
        var p1 = _viewport.GetGeoPoint(new ScreenPoint(x, y));
        var p2 = _viewport.GetGeoPoint(new ScreenPoint(x + w, y));
        var p3 = _viewport.GetGeoPoint(new ScreenPoint(x, y + h));
        var p4 = _viewport.GetGeoPoint(new ScreenPoint(x + w, y + h));
        var points = new List<GeoPoint>() { p1, p2, p4, p3 };
        ChangeSelectionWithoutNotifying(() =>
        {
            _replanManager.SelectPointsAt(points);
        });
    }

    /// <summary>
    /// Normalizes the two corners so the rectangle can be dragged in any direction: (50,80) to
    /// (20,100) gives left 20, top 80, width 30, height 20.
    /// </summary>
    private void UpdateDragSelectionRect(Point pt1, Point pt2)
    {
        double x = System.Math.Min(pt1.X, pt2.X);
        double y = System.Math.Min(pt1.Y, pt2.Y);
        double w = System.Math.Abs(pt1.X - pt2.X);
        double h = System.Math.Abs(pt1.Y - pt2.Y);
        Canvas.SetLeft(_dragSelectionBorder, x);
        Canvas.SetTop(_dragSelectionBorder, y);
        _dragSelectionBorder.Width = w;
        _dragSelectionBorder.Height = h;
    }

    public void OnMapLayerVisibility()
    {
        // Toggles the local flag and passes the new value on to ReplanManager.
        BackgroundMapVisibility = !BackgroundMapVisibility;
        _replanManager.SetBackgroundMapVisibility(BackgroundMapVisibility);
    }

    public void OnCapturePointsVisibility()
    {
        CapturePointsVisibility = !CapturePointsVisibility;
    }

    /// <summary>
    /// Each call and each 100 ms timer tick sets Zoom to 0.95; the zoom-in button uses 1.05.
    /// </summary>
    public void OnZoomOutButton()
    {
        _viewport.Camera.Zoom = 0.95;
    }

    public void OnZoomInButton()
    {
        _viewport.Camera.Zoom = 1.05;
    }

    public void OnZoomResetButton()
    {
        _viewport.Camera.Range = _defaultCameraRange;
        _viewport.Camera.Center = _defaultCameraCenter;
    }

    public void OnZoomInTouchDown(object sender, TouchEventArgs args)
    {
        // Left unhandled so the touch event still reaches other handlers.
        args.Handled = false;
        _zoomInTimer.Start();
    }

    public void OnZoomInTouchUp(object sender, TouchEventArgs args)
    {
        args.Handled = false;
        _zoomInTimer.Stop();
    }

    public void OnZoomOutTouchDown(object sender, TouchEventArgs args)
    {
        args.Handled = false;
        _zoomOutTimer.Start();
    }

    public void OnZoomOutTouchUp(object sender, TouchEventArgs args)
    {
        args.Handled = false;
        _zoomOutTimer.Stop();
    }

    public void OnZoomInMouseDown(object sender, MouseButtonEventArgs args)
    {
        args.Handled = false;
        _zoomInTimer.Start();
    }

    public void OnZoomInMouseUp(object sender, MouseButtonEventArgs args)
    {
        args.Handled = false;
        _zoomInTimer.Stop();
    }

    /// <summary>
    /// Leaving the button while it is held stops the repeat, because the release may never reach
    /// it.
    /// </summary>
    public void OnZoomInMouseLeave(object sender, MouseEventArgs args)
    {
        _zoomInTimer.Stop();
    }

    public void OnZoomOutMouseDown(object sender, MouseButtonEventArgs args)
    {
        args.Handled = false;
        _zoomOutTimer.Start();
    }

    public void OnZoomOutMouseUp(object sender, MouseButtonEventArgs args)
    {
        args.Handled = false;
        _zoomOutTimer.Stop();
    }

    public void OnZoomOutMouseLeave(object sender, MouseEventArgs args)
    {
        _zoomOutTimer.Stop();
    }

    private void ZoomInTick(object sender, EventArgs e)
    {
        OnZoomInButton();
    }

    private void ZoomOutTick(object sender, EventArgs e)
    {
        OnZoomOutButton();
    }

    /// <summary>
    /// Resubscribing and then calling SelectionChanged once makes the grid refresh a single time
    /// after the manager change.
    /// </summary>
    private void ChangeSelectionWithoutNotifying(Action doSomething)
    {
        // do not notify replan manager until the end, so the map and numbers can be updated at once
        DataGridViewModel?.UnsubscribeToCaptureSelection();
        doSomething(); // operations on replan manager automatically notify terralens backdend
        UpdateSelectionCounters();
        DataGridViewModel?.SubscribeToCaptureSelection();
        DataGridViewModel?.SelectionChanged();
    }

    /// <summary>
    /// Collects the folder paths of the selected executions, updates the counters and flags, and
    /// sends the paths to ReplanManager.
    /// </summary>
    private void UpdateMissionExecution()
    {
        using (new BusyCursor())
        {
            var selectedFolderPaths = Executions.Where(e => e.FolderPath != null && e.IsSelected == true)
                .Select(e => e.FolderPath).ToList();
            SelectedMissions = selectedFolderPaths.Count();
            IsAnyMissionSelected = SelectedMissions > 0;
            if (!IsAnyMissionSelected)
            {
                // Writing the field directly skips the setter, which would run
                // SelectOrUnselectAllMissions and call this method again.
                _allMissionsIsChecked = false; // prevent re-selecting all
                NotifyOfPropertyChange(nameof(AllMissionsIsChecked));
                NotifyOfPropertyChange(nameof(AllMissionsCheckedTitle));
                NotifyOfPropertyChange(nameof(ShowMissionList));
            }

            // The refly list stays blocked whenever no mission is selected.
            BlockReflyList = !IsAnyMissionSelected; // when no mission is selected/loaded, we cannot really do anything with refly
            NotifyOfPropertyChange(nameof(ShowReflyList));
            NotifyOfPropertyChange(nameof(HasMoreThenOneMission));
            _replanManager.UpdateMissionExecution(selectedFolderPaths);
            UpdateSelectionCounters();
        }
    }

    /// <summary>
    /// Null goes back to the full plan and blocks the mission list. A refly item instead becomes
    /// the only selected item, unblocks the mission list, unchecks all missions and loads its
    /// subplan file.
    /// </summary>
    private void UpdateSelectedRefly(ReflyItem reflyItem)
    {
        using (new BusyCursor())
        {
            if (reflyItem == null)
            {
                // Unselect SubPlan at the C# level (not the eventGroup)
                _replanManager.SelectAll();
                BlockMissionList = true;
                NotifyOfPropertyChange(nameof(ShowMissionList));
            }
            else
            {
                // Deselecting the other items makes the choice exclusive; those changes go through
                // the ReflyItems handler, and the steps after the loop then set the state for the
                // chosen item.
                foreach (ReflyItem entry in ReflyItems)
                {
                    if (entry != reflyItem)
                    {
                        entry.IsSelected = false;
                    }
                }

                BlockMissionList = false;
                NotifyOfPropertyChange(nameof(ShowMissionList));
                AllMissionsIsChecked = false;
                _replanManager.UseSubplan(reflyItem.FileName);
            }
        }
    }

    /// <summary>
    /// Reads the selected capture and line counts from ReplanManager and refreshes the two
    /// properties computed from them.
    /// </summary>
    public void UpdateSelectionCounters()
    {
        SelectedPointsNum = _replanManager.SelectedCaptures;
        SelectedLinesNum = _replanManager.GetSelectedLinesNumber();
        IsAnySelected = SelectedPointsNum > 0;
        NotifyOfPropertyChange(nameof(IsEntirePlanSelected));
        NotifyOfPropertyChange(nameof(FlyButtonTitle));
    }

    /// <summary>
    /// Records the request in _isUpdating so a control created later is started in OnViewLoaded.
    /// </summary>
    public void StartUpdatingViewport()
    {
        _isUpdating = true;
        _terralensControl?.Start();
        MapVisibility = true;
    }

    public void StopUpdatingViewport()
    {
        MapVisibility = false;
        _terralensControl?.Stop();
        _isUpdating = false;
    }

    public int SelectedMissions
    {
        get => _selectedMissions;
        set => Set(ref _selectedMissions, value);
    }

    public bool IsAnyMissionSelected
    {
        get => _isAnyMissionSelected;
        set => Set(ref _isAnyMissionSelected, value);
    }

    public string ProjectName
    {
        get => _projectName;
        set => Set(ref _projectName, value);
    }

    public int SelectedLinesNum
    {
        get => _selectedLinesNum;
        set => Set(ref _selectedLinesNum, value);
    }

    public int SelectedPointsNum
    {
        get => _selectedPointsNum;
        set => Set(ref _selectedPointsNum, value);
    }

    public bool IsAnySelected
    {
        get => _isAnySelected;
        set => Set(ref _isAnySelected, value);
    }

    public bool MapVisibility
    {
        get => _mapVisibilty;
        set => Set(ref _mapVisibilty, value);
    }

    public bool BackgroundMapVisibility
    {
        get => _backgroundMapVisibility;
        set => Set(ref _backgroundMapVisibility, value);
    }

    public bool CapturePointsVisibility
    {
        get => _capturePointsVisibility;
        set
        {
            Set(ref _capturePointsVisibility, value);
            // Passed on to ReplanManager on every assignment, even when the value is unchanged.
            _replanManager.SetCapturePointsVisibility(CapturePointsVisibility);
        }
    }

    /// <summary>
    /// Every assignment, even of the same value, sets each execution to that value and recomputes
    /// the counters, so Executions must not be null.
    /// </summary>
    public bool AllMissionsIsChecked
    {
        get => _allMissionsIsChecked;
        set
        {
            // make sure it's before the update below, otherwise UI shows wrong selection
            Set(ref _allMissionsIsChecked, value);
            NotifyOfPropertyChange(nameof(AllMissionsCheckedTitle));
            SelectOrUnselectAllMissions(value);
            UpdateSelectionCounters();
        }
    }

    public bool HasMoreThenOneMission
    {
        get => Executions != null && Executions.Count() > 1;
    }

    public string AllMissionsCheckedTitle
    {
        get => AllMissionsIsChecked ? "Unselect All" : "Select All";
    }

    public string CloseButtonTitle
    {
        get => IsInFlight ? "Back To Flying" : "Back To Project List";
    }

    public bool HasAnyMissions
    {
        get => Executions != null && Executions.Any();
    }

    public bool IsInFlight
    {
        get => _replanEventGroup.IsProjectLoaded.Data;
    }

    public bool IsInFlightReplan
    {
        get => _replanEventGroup.IsProjectLoaded.Data && _replanEventGroup.IsFlyingASubPlan.Data;
    }

    public bool HasBackgroundMap
    {
        get => _replanManager.HasBackgroundMap;
    }

    public bool IsEntirePlanSelected
    {
        get => _replanManager.IsAllPointsSelected;
    }

    public bool BlockMissionList
    {
        get => _blockMissionList;
        set => Set(ref _blockMissionList, value);
    }

    public bool ShowMissionList
    {
        get => !IsInFlight && Executions != null && Executions.Any();
    }

    public bool BlockReflyList
    {
        get => _blockReflyList;
        set => Set(ref _blockReflyList, value);
    }

    public bool ShowReflyList
    {
        get => !IsInFlight && ReflyItems != null && ReflyItems.Any();
    }

    /// <summary>
    /// Created on first use and reused for each later end-of-flight dialog.
    /// </summary>
    EndOfFlightDialogViewModel EndOfFlightDialogViewModel => _endOfFlightDialogViewModel ??= new EndOfFlightDialogViewModel(
        _postFlightEventGroup,
        _onEndOfFlightProcedure
    );

    public string FlyButtonTitle
    {
        // Entire plan gives "Fly Entire Plan..."; three selected lines give "Fly 3 Lines...".
        get => "Fly " + (IsEntirePlanSelected ? "Entire Plan" : $"{SelectedLinesNum} Lines") + "...";
    }

    public BindableCollection<ReplanLine> Lines { get; }

    public BindableCollection<Execution> Executions
    {
        get => _executions;
        // Registers an IsSelected handler on each item through WeakEventHandler, with this view
        // model passed as c, before storing the collection. The value must not be null, because it
        // is iterated.
        private set
        {
            foreach (Execution e in value)
            {
                WeakEventHandler.PropertyChanged(e, this, (prop, c, args) =>
                {
                    // The handler is skipped while a bulk select is running, so that change makes
                    // one update rather than one per execution.
                    if (args.PropertyName == nameof(Execution.IsSelected) && !_skipUpdatingMissions)
                        c.UpdateMissionExecution();
                });
            }

            Set(ref _executions, value);
        }
    }

    /// <summary>
    /// With five executions this runs UpdateMissionExecution once instead of five times.
    /// </summary>
    private void SelectOrUnselectAllMissions(bool selection)
    {
        _skipUpdatingMissions = true;
        foreach (var execution in Executions)
        {
            execution.IsSelected = selection;
        }

        _skipUpdatingMissions = false;
        UpdateMissionExecution(); // missions are only updates when the selection has changed
    }

    public BindableCollection<ReflyItem> ReflyItems
    {
        get => _reflyItems;
        set
        {
            if (value == null)
            {
                _reflyItems = null;
            }
            else
            {
                foreach (ReflyItem reflyItem in value)
                {
                    WeakEventHandler.PropertyChanged(reflyItem, this, (prop, c, args) =>
                    {
                        if (args.PropertyName == nameof(ReflyItem.IsSelected))
                        {
                            // Selecting an item switches to its subplan; deselecting one returns
                            // to the full plan through UpdateSelectedRefly(null).
                            if (prop.IsSelected)
                            {
                                c.UpdateSelectedRefly(prop);
                            }
                            else if (c.ReflyItems.Any(item => !item.IsSelected))
                            {
                                c.UpdateSelectedRefly(null);
                            }
                        }
                    });
                }

                Set(ref _reflyItems, value);
            }
        }
    }

    public ClosableViewModel FlightWorkplace { get; set; }

    /// <summary>
    /// True selects the untaken capture points plus extra points; false selects only the untaken
    /// points. Both go through ChangeSelectionWithoutNotifying.
    /// </summary>
    public bool SelectExtra
    {
        get => _selectExtra;
        set
        {
            Set(ref _selectExtra, value);
            if (SelectExtra)
            {
                ChangeSelectionWithoutNotifying(() =>
                {
                    _replanManager.SelectAllUntakenExtra();
                });
            }
            else
            {
                ChangeSelectionWithoutNotifying(() =>
                {
                    _replanManager.SelectAllUntaken();
                });
            }

            NotifyOfPropertyChange(() => SelectExtraText);
        }
    }

    /// <summary>
    /// The text names the selection that the other value of SelectExtra applies, so it describes
    /// what toggling will do.
    /// </summary>
    public string SelectExtraText
    {
        get
        {
            if (SelectExtra)
            {
                return $"Select All Untaken Capture Points";
            }
            else
            {
                var points = _flightControlEventGroup.ExtraPoints.Data;
                return $"Select All Untaken and {points} Extra Points";
            }
        }
    }

    /// <summary>
    /// Large plans default to a grid of 0.15* next to a 1* map, so the map gets 1/1.15, about 87%,
    /// of the width; other plans split it 1:1. The setter stores a resize in the slot for the
    /// current layout only.
    /// </summary>
    public GridLength DataGridWidth
    {
        get => _flightControlEventGroup.IsLargeFlightPlan.Data ? _narrowDataGridWidth : _wideDataGridWidth;
        set
        {
            if (_flightControlEventGroup.IsLargeFlightPlan.Data == true)
            {
                _narrowDataGridWidth = value;
            }
            else
            {
                _wideDataGridWidth = value;
            }
        }
    }

    /// <summary>
    /// Paired with DataGridWidth. Both are re-read after SetupScreen changes IsLargeFlightPlan.
    /// </summary>
    public GridLength MapWidth
    {
        get => _flightControlEventGroup.IsLargeFlightPlan.Data ? _narrowMapWidth : _wideMapWidth;
        set
        {
            if (_flightControlEventGroup.IsLargeFlightPlan.Data == true)
            {
                _narrowMapWidth = value;
            }
            else
            {
                _wideMapWidth = value;
            }
        }
    }
}
