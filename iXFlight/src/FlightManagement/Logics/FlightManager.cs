/*
 * Runs the in-flight side of a mission: loading a project's flight plan for flying, building the
 * per-mission logic objects, feeding the GPS simulator a start point and unloading it all again.
 * Data events from the event groups arrive on this handler thread as numbered client IDs and are
 * routed to plan navigation, extrapolator start/stop, manual captures and a periodic capture
 * timer. LoadProject must run before the replan and capture paths do useful work, because they
 * depend on _flightPlan, the plan's event group and the IsProjectLoaded flag that LoadProject sets
 * and UnloadProjectAsync clears. Static helpers check project folders on disk without needing a
 * loaded project.
 */
using iXFlight.FlightManagement.Common.PositionedModels.AircraftModel;
using iXFlight.FlightManagement.Common.PositionedModels.CaptureModel;
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using iXFlight.FlightManagement.Extrapolator;
using iXFlight.FlightManagement.Plan;
using iXFlight.FlightManagement.Viewports.Common.TerralensExtended;
using iXFlight.ProjectManagement;
using iXFlight.Replan;
using iXFlight.UiProgressScreen;
using iXFlight.Utils;
using VelvaTo.FlightManagement.Helpers;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using P1Infrastructure.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Windows.Threading;
using static iXFlight.EventGroups.CameraSystemEvents;
using static iXFlight.EventGroups.UserDisplayEventGroup;
using Timer = iXFlight.Utils.Timer;

namespace iXFlight.FlightManagement.Logics
{
    /// <summary>
    /// Event-driven manager on its own handler thread; most state is created in LoadProject and
    /// torn down in UnloadProjectAsync, while the extrapolator survives unloads and is reused by
    /// the next load.
    /// </summary>
    internal class FlightManager : EventHandlerThread
    {
        /// <summary>
        /// Periodic capture timer; null whenever time triggering is off. It holds only a weak
        /// reference to this manager, so a pending tick cannot keep the manager alive.
        /// </summary>
        private iXFlight.Utils.Timer<WeakReference<iXFlight.FlightManagement.Logics.FlightManager>>? _timerTriggerTimer;

        private readonly EventGroups.CameraSystemSettingsEventGroup _cameraSystemSettingsGroup;
        private readonly EventGroups.FlightControlEventGroup _flightControlGroup;
        private readonly EventGroups.FlightViewEventGroup _flightViewGroup;
        private readonly EventGroups.TerralensViewsEventGroup _terralensViewsGroup;
        private EventGroups.FlightPlanDataEventGroup _flightPlanEventGroup;
        private readonly EventGroups.FlightModeSettingsEventGroup _flightModeSettingsEventGroup;
        private readonly EventGroups.UserDisplayEventGroup _userDisplayGroup;
        private readonly EventGroups.GpsDataEventGroup _gpsDataGroup;
        private readonly EventGroups.GpsSimulatorEventGroup _gpsSimulatorEventGroup;
        private readonly EventGroups.ReplanEventGroup _replanEventGroup;
        private readonly ReplanManager _replanManager;
        private readonly EventGroups.CameraSystemEvents _cameraSystemEvents;
        private EventGroups.WebProtocolEvents _webProtocolEvents;
        private EventGroups.PostFlightEventGroup _postFlightEventGroup;
        private readonly EventGroups.CaptureEngineEvents _captureEngineEvents;
        private readonly EventGroups.MountDataEventGroup _mountDataEventGroup;
        private readonly ApplicationLog _flightPlanLog;
        private readonly ApplicationLog _operationLog;
        private readonly ApplicationLog _missionExecutionLog;


        /// <summary>
        /// Plan currently being flown; null before the first load and after unload, which is why
        /// the event handlers use null-conditional calls.
        /// </summary>
        private FlightPlan _flightPlan;
        private CaptureLogic? _captureLogic;
        private TimeAndDistanceLogic? _timeAndDistLogic;
        private AutoZoomLogic _autoZoomLogic;
        private MissionStatisticsLogic? _missionStatisticsLogic;
        private PositionExtrapolator? _extrapolator;
        /// <summary>
        /// Subplan file name given at load time outside a replan; restored when a replan selection
        /// is cleared in ApplyReplanDelegate.
        /// </summary>
        private string? _originalSubPlan;
        /// <summary>
        /// Last replan selection applied, compared by reference so the same selection object is not
        /// applied twice; reset on a fresh load and when the selection is cleared.
        /// </summary>
        private Dictionary<int, List<int>>? _currentReplanSelection = null;
        private readonly ProjectManager _projectManager;

        /// <summary>
        /// Raised as the last step of LoadProject, after IsProjectLoaded is set.
        /// </summary>
        public event Action OnStartMission;

        /// <summary>
        /// Raised early in UnloadProjectAsync, even when no project is loaded.
        /// </summary>
        public event Action OnEndMission;

        public FlightManager(EventGroups.FlightControlEventGroup flightControlGroup, EventGroups.FlightViewEventGroup flightViewGroup, EventGroups.FlightModeSettingsEventGroup flightModeSettingsEventGroup, EventGroups.TerralensViewsEventGroup terralensViewSettingsGroup, EventGroups.UserDisplayEventGroup userDisplayGroup, EventGroups.GpsDataEventGroup gpsDataGroup, EventGroups.GpsSimulatorEventGroup gpsSimulatorGroup, EventGroups.CameraSystemSettingsEventGroup cameraSystemSettingsEventGroup, EventGroups.CameraSystemEvents cameraSystemEvents, EventGroups.WebProtocolEvents webProtocolEvents, EventGroups.PostFlightEventGroup postFlightEventGroup, EventGroups.CaptureEngineEvents captureEngineEvents, EventGroups.MountDataEventGroup mountDataEventGroup, EventGroups.ReplanEventGroup replanEventGroup, ReplanManager replanManager, ProjectManager projectManager, ApplicationLog flightPlanLog, ApplicationLog operationLog, ApplicationLog missionExecutionLog)
            : base("FlightManager", ThreadPriority.AboveNormal, true)
        {
            _flightControlGroup = flightControlGroup;
            _flightViewGroup = flightViewGroup;
            _terralensViewsGroup = terralensViewSettingsGroup;
            _flightPlanLog = flightPlanLog;
            _flightModeSettingsEventGroup = flightModeSettingsEventGroup;
            _userDisplayGroup = userDisplayGroup;
            _captureEngineEvents = captureEngineEvents;
            _projectManager = projectManager;
            _gpsDataGroup = gpsDataGroup;
            _mountDataEventGroup = mountDataEventGroup;
            _gpsSimulatorEventGroup = gpsSimulatorGroup;
            _replanEventGroup = replanEventGroup;
            _replanManager = replanManager;
            _cameraSystemEvents = cameraSystemEvents;
            _webProtocolEvents = webProtocolEvents;
            _operationLog = operationLog;
            _missionExecutionLog = missionExecutionLog;
            _cameraSystemSettingsGroup = cameraSystemSettingsEventGroup;
            _postFlightEventGroup = postFlightEventGroup;

            // Subscriptions are made at construction, so events can arrive before any project is
            // loaded; the handlers cope with a null plan or extrapolator.
            SubscribeToDataEvents();
        }
        /// <summary>
        /// Client IDs passed with each subscription and cast back in HandleDataEvent; numbering
        /// starts at 1 and each value must match one Subscribe call.
        /// </summary>
        private enum EventID
        {
            kUserIncFlightLine =1,
            kUserDecFlightLine,
            kGpsSimulatorActive,
            kGpsSimulatorPlaybackActive,
            kFlightLineReversed,
            kFlightLineSelected,
            kUserTrigger,
            kTimeTrigger,
            kTimeTriggerInterval,
            kTargetAltitudeReset
        }

        /// <summary>
        /// Only the capture logic is stopped here; the other logic objects are terminated by
        /// UnloadProjectAsync.
        /// </summary>
        protected override void OnTerminate()
        {
            _captureLogic?.Terminate();
        }


        /// <summary>Forwarding the data events to the functions.</summary>
        /// <param name="clientId">Client Id - unique across the application.</param>
        /// <param name="dataEvent">The data event.</param>
        public override void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            // clientId is the EventID given in SubscribeToDataEvents; kFlightLineSelected has no
            // case, so that event falls through without action.
            switch ( (EventID) clientId )
            {
                case EventID.kUserIncFlightLine:
                    _flightPlan?.SelectNextFlightLine();
                    break;

                case EventID.kUserDecFlightLine:
                    _flightPlan?.SelectPrevFlightLine();
                    break;

                // Both flags are read again whichever one changed, so extrapolation runs only
                // while neither live simulation nor playback is active; the extrapolator is
                // created lazily if no project load has created it yet.
                case EventID.kGpsSimulatorActive:
                case EventID.kGpsSimulatorPlaybackActive:
                    if ( _gpsSimulatorEventGroup.Active.Data || _gpsSimulatorEventGroup.PlaybackActive.Data )
                    {
                        _extrapolator?.StopExtrapolation();
                    }
                    else
                    {
                        if ( _extrapolator == null )
                        {
                            _extrapolator = new PositionExtrapolator(_gpsDataGroup, _flightControlGroup, _mountDataEventGroup);
                        }
                        _extrapolator.StartExtrapolation();
                    }
                    break;

                

                case EventID.kFlightLineReversed:
                    _flightPlan?.ReselectFlightLine();
                    break;

                case EventID.kUserTrigger:
                    RequestManualCapture();
                    break;

                // The start/stop setting decides whether the timer is created or torn down.
                case EventID.kTimeTrigger:
                    StartOrStopTimeTriggering(_cameraSystemSettingsGroup.TimeTriggeringStartStop.Data);
                    break;

                // An interval change restarts the timer with the new period, but only while time
                // triggering is on; otherwise the new value is picked up at the next start.
                case EventID.kTimeTriggerInterval:
                    if ( _cameraSystemSettingsGroup.TimeTriggeringStartStop.Data)
                        StartOrStopTimeTriggering(true);
                    break;

                case EventID.kTargetAltitudeReset:
                    FlightPlan?.ResetTargetAltitude();
                    break;
            };
        }

        /// <summary>
        /// Creates or tears down the periodic capture timer under a lock on this instance, so
        /// concurrent start/stop requests cannot leave two timers running.
        /// </summary>
        private void StartOrStopTimeTriggering(bool startTimer)
        {
            // Tick handler that never touches the manager directly: it resolves the weak reference
            // and skips the capture if the manager is gone or the timer was stopped between
            // scheduling and delivery.
            void TimerTick(iXFlight.Utils.Timer<WeakReference<FlightManager>> sender, EventArgs args)
            {
                if (!sender.Context.TryGetTarget(out var flightManager))
                    return;

                if (!sender.IsRunning)
                    return;
                flightManager.RequestManualCapture();
            }
            // Stops, detaches, disposes and clears the timer so that a later start always builds a
            // fresh one.
            void StopTimer()
            {
                if (_timerTriggerTimer != null)
                {
                    _timerTriggerTimer.Stop();
                    _timerTriggerTimer.Tick -= TimerTick;
                    _timerTriggerTimer.Dispose();
                    _timerTriggerTimer = null;
                }
            }

            lock (this)
            {
                if (startTimer)
                {
                    // Any existing timer is removed first, so a restart with a new interval
                    // replaces the old timer instead of adding a second one.
                    StopTimer();
                    _timerTriggerTimer = Timer.Create(new WeakReference<FlightManager>(this));
                    _timerTriggerTimer.Mode = TimerMode.Periodic;
                    // The interval setting is multiplied by 1000 and truncated to an int; for
                    // example an interval of 2.5 gives a period of 2500.
                    _timerTriggerTimer.Period = (int)(_cameraSystemSettingsGroup.TimeTriggeringInterval.Data * 1000);
                    _timerTriggerTimer.Tick += TimerTick;
                    _timerTriggerTimer.Start();
                }
                else
                    StopTimer();

            }
        }
        /// <summary>
        /// Records an unplanned capture at the current extrapolated position and announces it; used
        /// by the user trigger and by each timer tick.
        /// </summary>
        private void RequestManualCapture()
        {
            // The work runs through Invoker.DispatchNow rather than directly on the caller's
            // thread.
            Invoker.DispatchNow(() =>
            {
                var captureInfo = new EventGroups.CaptureInfo
                {
                    LineNumber = FlightLineId.Default,
                    When = DateTime.Now,
                    IsManual =true
                };

                // Without an extrapolator there is no position to capture at, so the request is
                // dropped silently.
                var extrapolator = Extrapolator;
                if (extrapolator == null)
                    return;
                var currentPosition = extrapolator.GetCurrentExtrapolatedPosition(false);
                var capture = new Capture(_flightPlan, currentPosition.Position);
                capture.Cleanup();
                capture.TriggerPosition = currentPosition.Position;
                capture.TriggerTime = captureInfo.When;
                // Unplanned captures carry line number 0; their place in the plan comes from the
                // index returned below.
                capture.LineNumber = 0;
                // The capture event is raised only when a plan exists to hold the capture; the
                // plan's returned index becomes both OriginalIndex and the event's NumberInLine.
                if (_flightPlan != null)
                {
                    var index = _flightPlan.AddUnplannedCaptureAndReturnIndex(capture);
                    capture.OriginalIndex = index;
                    captureInfo.NumberInLine = index;
                    _cameraSystemEvents.RaiseCaptureEvent(captureInfo);
                }
            });
        }
        /// <summary>
        /// Prepares the current project's flight plan for the given mission and starts the flying
        /// state; throws if a project is already marked loaded. Progress is advanced by one step at
        /// the start and one near the end.
        /// </summary>
        public void LoadProject(Mission mission, IProgress progress, string subPlanFilename = null)
        {
            if (IsFlyingMission)
            {
                Logger.LogWarning("Project loaded while another project is already loaded -- will unload previous project");
                throw new Exception("LoadProject without unloading - this should not happen!! fixme");
            }

            progress.ProgressText = "Start loading project";
            progress.IncrementProgress = 1;

            // During a replan the original subplan and selection are kept, so clearing the replan
            // later can return to them.
            if (!_replanEventGroup.IsFlyingASubPlan.Data)
            {
                _originalSubPlan = subPlanFilename;
                _currentReplanSelection = null;
            }

            // The plan is initialized for the mission before the subplan is applied and before it
            // is stored in _flightPlan.
            var flightPlan = _projectManager.CurrentProject.FlightPLan;
            flightPlan.InitializeForFlying(mission);
            flightPlan.UseSubPlanIfNeeded(subPlanFilename, _flightControlGroup.SubPlanIgnoreCaptureHoles.Data);
            _flightPlanEventGroup = flightPlan.FlightPlanEventGroup;
            var cameraSystemConfig = _cameraSystemSettingsGroup.SelectedCameraSystemConfiguration.Data;
            // The selected camera system configuration is serialized to JSON and stored with the
            // mission.
            mission.SaveCameraSystem(JsonSerializer.Serialize(cameraSystemConfig));
            _flightPlan = flightPlan;
            // OwnShip must exist before InitializeManagers, because CaptureLogic is built with it;
            // its speed comes from the OwnShipSpeed value in meters per second.
            OwnShip = new Aircraft(_flightControlGroup)
            {
                HorizontalSpeed = new SolviZa.Knots()
                {
                    MetersPerSecondValue = _flightControlGroup.OwnShipSpeed.Data
                },
            };
            Mission = mission;
            // For an empty plan no logic objects are created, but the simulator start point and
            // the extrapolator are still set up.
            if (!_flightPlan.IsEmptyFlightPlan)
            {
                InitializeManagers(mission.MetaData.FlightPlanName);
            }
            InitializeGPSSimulator();
            if (_extrapolator == null)
            {
                _extrapolator = new PositionExtrapolator(_gpsDataGroup, _flightControlGroup, _mountDataEventGroup);
            }

            // Only the live simulator flag is checked here, not playback; later changes to either
            // flag go through HandleDataEvent.
            if (!_gpsSimulatorEventGroup.Active.Data)
                _extrapolator.StartExtrapolation();

            // Listeners get the new plan before IsProjectLoaded turns true, and setting that flag
            // is what makes IsFlyingMission report true.
            _flightControlGroup.NewFlightPlan.Invoke(_flightPlan);
            _flightControlGroup.IsProjectLoaded.Data = true;

            progress.ProgressText = "Start loading visual elements";
            progress.IncrementProgress = 1;

            OnStartMission?.Invoke();
        }

        /// <summary>
        /// Checks the area of interest of a plan; a null projectDir means the current project's
        /// plan. Checks run in order: no plan, empty shape file title, no polygons, and the first
        /// failure sets and logs the message.
        /// </summary>
        public bool CheckIfROIIsValid(string projectDir, out string? resultMessage)
        {
            FlightPlan hold;
            if (projectDir != null)
            {
               hold = _projectManager.GetFlightPlan(projectDir);
            }
            else
            {
                hold = _projectManager.CurrentProject.FlightPLan;
            }

            if (hold == null)
            {
                resultMessage = "No flightplan";
                Logger.LogError(resultMessage);
                return false;
            }

            if (hold.ROIShapeFileTitle == "")
            {
                resultMessage = "AOI is not specified";
                Logger.LogError(resultMessage);
                return false;
            }
            else if (!hold.RoiPolygons.Any())
            {
                resultMessage = "AOI not found";
                Logger.LogError(resultMessage);
                return false;
            }

            resultMessage = "Successfully found AOI";
            return true;
        }

        /// <summary>
        /// Checks whether a plan opens and passes its own validity check; a null projectDir means
        /// the current project. Any exception on the way becomes a false result whose message
        /// includes the exception text.
        /// </summary>
        public bool CheckIfPlanIsValid(string projectDir, out string? resultMessage)
        {
            try
            {
                FlightPlan hold;

                if (projectDir != null)
                {
                    hold = _projectManager.GetFlightPlan(projectDir);
                }
                else
                {
                    hold = _projectManager.CurrentProject.FlightPLan;
                }
                _projectManager.UpdateFlightPlan(hold);
                if (hold == null)
                {
                    resultMessage = "Plan isn't valid";
                    Logger.LogError(projectDir + " - cannot open plan");
                    return false;
                }
                // The plan's own check supplies resultMessage on failure, which is logged with the
                // directory.
                if (!hold.CheckIfPlanIsValid(out resultMessage))
                {
                    Logger.LogError($"{projectDir} - {resultMessage}");
                    return false;
                }
            }
            catch (Exception ex)
            {
                resultMessage = $"Plan isn't valid {ex.Message}";
                Logger.LogError($"{projectDir} - {resultMessage}");
                return false;
            }
            resultMessage = "Successfully loaded plan";
            return true;
        }

        /// <summary>
        /// Switches the flying plan to a replan subplan or back to the original one, then signals
        /// ReplanEvent; it does nothing when no mission is being flown.
        /// </summary>
        public void ApplyReplanDelegate(string? subplan, bool hasSelection)
        {
            if (IsFlyingMission is false)
                return;

            if (hasSelection)
            {
                // A selection without a subplan file is ignored, and nothing is signaled.
                if (subplan == null)
                    return;

                var selection = _replanManager.GetSelectedItems();
                // The comparison is by reference, so a new dictionary with the same content is
                // still applied again.
                if (_currentReplanSelection != null && ReferenceEquals(selection, _currentReplanSelection))
                    return;

                _currentReplanSelection = selection;
                // The mission is flagged as in-flight replanning before the plan is initialized
                // again, and stays flagged while the subplan is flown.
                _flightPlan.UseSubPlanIfNeeded(subplan, _flightControlGroup.SubPlanIgnoreCaptureHoles.Data);
                _projectManager.CurrentMission.IsInReplanDuringFlight = true;
                _replanEventGroup.IsFlyingASubPlan.Data = true;
                _flightPlan.InitializeForFlying(_projectManager.CurrentMission);
            }
            else
            {
                _currentReplanSelection = null;
                // Clearing the selection restores the subplan given at load time; the replan flag
                // is set only for the duration of InitializeForFlying and cleared straight after.
                _flightPlan.UseSubPlanIfNeeded(_originalSubPlan, _flightControlGroup.SubPlanIgnoreCaptureHoles.Data);
                _projectManager.CurrentMission.IsInReplanDuringFlight = true;
                _flightPlan.InitializeForFlying(_projectManager.CurrentMission);
                _projectManager.CurrentMission.IsInReplanDuringFlight = false;
                _replanEventGroup.IsFlyingASubPlan.Data = false;
            }

            // Reached by both branches, so listeners learn of switches to and from a subplan
            // alike.
            _flightPlanEventGroup.ReplanEvent.Signal();
        }

        /// <summary>
        /// Terminates the capture logic while holding the viewport lock, which is released when the
        /// method returns.
        /// </summary>
        public void TerminateCaptureLogic()
        {
            using var _ = new IXViewPortLock();
            if (_captureLogic != null)
            {
                _captureLogic.Terminate();
                _captureLogic = null;
            }
        }

        /// <summary>
        /// Tears down the loaded mission on the UI thread under the viewport lock. OwnShip and
        /// OnEndMission are handled even when nothing is loaded; then progress jumps by 9 in one
        /// step and the method returns.
        /// </summary>
        public void UnloadProjectAsync(IProgress progress)
        {
            UIWorker.ValidateIsUIThread();

            using var _ = new IXViewPortLock();

            OwnShip?.Dispose();
            OwnShip = null;

            OnEndMission?.Invoke();

            if (IsFlyingMission is false)
            {
                progress.IncrementProgress = 9;
                // Unload project when no project is loaded.
                return;
            }

            // Clearing IsProjectLoaded first makes IsFlyingMission false, so ApplyReplanDelegate
            // becomes a no-op while teardown continues.
            _flightControlGroup.IsProjectLoaded.Data = false;
            _replanEventGroup.IsFlyingASubPlan.Data = false;

            // _flightPlan is cleared here, but _flightPlanEventGroup is still held and its Status
            // is used further down.
            _flightPlan = null;


            progress.ProgressText = "Preparing mission";
            progress.IncrementProgress = 1;

            progress.ProgressText = "Unload project";
            progress.IncrementProgress = 1;
            _userDisplayGroup.UnloadProject.Signal();

            // Each logic object is terminated and its field nulled, so the next LoadProject builds
            // new ones.
            TerminateCaptureLogic();

            progress.ProgressText = "Close time/distance logic";
            progress.IncrementProgress = 1;
            if (_timeAndDistLogic != null)
            {
                _timeAndDistLogic.Terminate();
                _timeAndDistLogic = null;
            }

            progress.ProgressText = "Close mission statistics";
            progress.IncrementProgress = 1;
            if (_missionStatisticsLogic != null)
            {
                _missionStatisticsLogic.Terminate();
                _missionStatisticsLogic = null;
            }

            progress.ProgressText = "Close autozoom logic";
            progress.IncrementProgress = 1;
            if (_autoZoomLogic != null)
            {
                _autoZoomLogic.Terminate();
                _autoZoomLogic = null;
            }

            progress.ProgressText = "Close extrapolation";
            progress.IncrementProgress = 1;
            // The extrapolator is only stopped, not discarded; LoadProject and the simulator
            // handler reuse it.
            if (_extrapolator != null)
            {
                _extrapolator.StopExtrapolation();
            }

            // The plan status is cleared and flight-control values reset before Mission is cleared
            // as the last step.
            _flightPlanEventGroup.Status.Data = false;
            _flightControlGroup.SetAllToDefault();

            progress.ProgressText = "Cleanup plan";
            progress.IncrementProgress = 1;
            Mission = null;
        }

        /// <summary>
        /// A folder counts as a project if it holds one complete set of plan files: the JSON plan,
        /// then the two GeoJSON files, then the eight shapefile parts, checked in that order. A
        /// null or missing folder is invalid.
        /// </summary>
        public static bool IsProjectFolderValid(string folder)
        {
            string[] fpSourceFilesRaw =
            {
                "FlightLines.dbf",
                "FlightLines.prj",
                "FlightLines.shp",
                "FlightLines.shx",
                "ImageCenters.dbf",
                "ImageCenters.prj",
                "ImageCenters.shp",
                "ImageCenters.shx"
            };

            string[] fpSourceFilesGeoJSON =
            {
                "FlightLines.geojson",
                "ImagePosition.geojson",
            };


            string[] fpSourceFilesJson =
            {
                "FlightPlan.json",
            };

            if (folder == null || !Directory.Exists(folder))
            {
                return false;
            }

            if (IsAllFilesExists(folder, fpSourceFilesJson))
            {
                return true;
            }
            if (IsAllFilesExists(folder, fpSourceFilesGeoJSON))
            {
                return true;
            }
            if (IsAllFilesExists(folder, fpSourceFilesRaw))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false at the first missing file; an empty list would return true.
        /// </summary>
        private static bool IsAllFilesExists(string folder, string[] lookupFiles)
        {
            foreach (var file in lookupFiles)
            {
                if (!File.Exists(Path.Combine(folder, file)))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A project is taken as empty when the flight-line shapefile index yields an undefined map
        /// data type. A null or missing folder returns false, meaning not empty.
        /// </summary>
        public static bool IsEmptyProject(string folder)
        {
            if (folder == null)
            {
                return false;
            }
            else if (!Directory.Exists(folder))
            {
                return false;
            }
            var mapSource = new SolviZa.MapSource(Path.Combine(folder, "FlightLines.shx"));
            return mapSource.SourceInformation.DataType == SolviZa.MapSourceInfo.MapDataType.MapDataType_Undefined;
        }

        public Aircraft OwnShip { get; set; }

        /// <summary>
        /// Null until the first project load or simulator state change creates it.
        /// </summary>
        public PositionExtrapolator Extrapolator => _extrapolator;
        public FlightPlan FlightPlan => _flightPlan;

        public Mission Mission { get; private set; }

        /// <summary>
        /// Reads the flag set by LoadProject and cleared by UnloadProjectAsync.
        /// </summary>
        public bool IsFlyingMission => _flightControlGroup.IsProjectLoaded.Data;

        public EventGroups.CameraSystemSettingsEventGroup CameraSystemSettingsGroup => _cameraSystemSettingsGroup;

        /// <summary>
        /// Builds the four per-mission logic objects over the current plan and shared event groups;
        /// called from LoadProject only for non-empty plans, after OwnShip is set.
        /// </summary>
        private void InitializeManagers(string planName)
        {
            _captureLogic = new CaptureLogic(OwnShip, _flightPlan, this, _cameraSystemEvents, _flightControlGroup,
               _userDisplayGroup, _gpsDataGroup, _flightViewGroup, _operationLog, _missionExecutionLog
                );
            _timeAndDistLogic = new TimeAndDistanceLogic(_flightPlan, _flightControlGroup, _userDisplayGroup, _flightViewGroup, _flightModeSettingsEventGroup, _cameraSystemSettingsGroup);
            _autoZoomLogic = new AutoZoomLogic(_flightPlan, _flightControlGroup, _userDisplayGroup, _terralensViewsGroup);
            _missionStatisticsLogic = new MissionStatisticsLogic(planName, _flightControlGroup, _gpsDataGroup, _flightViewGroup, _missionExecutionLog);
        }

        /// <summary>
        /// Places the GPS simulator before the selected flight line, or over the centre of the area
        /// of interest when no line is selected, and sets its speed and ground track. It also
        /// selects the first capture of the selected line.
        /// </summary>
        private void InitializeGPSSimulator()
        {
            var flightLine = _flightPlan.GetSelectedFlightLine();
            _flightPlan.SelectCaptureFromSelectedLineByIndex(0);

            // Simulator speed is taken from the configured knots value, and the ground track
            // defaults to 0 for the no-line case.
            _gpsSimulatorEventGroup.HorizontalSpeed.Data = _gpsSimulatorEventGroup.SimulatorSpeedKnots.Data;
            _gpsSimulatorEventGroup.GroundTrack.Data = 0.0;

            // The spacing value times the speed in meters per second; for example 10 at 100 knots
            // (about 51.44 m/s) gives roughly 514.4.
            var distance = _gpsSimulatorEventGroup.SimulatorDistanceBetweenInflightPoints.Data * new SolviZa.Knots(_gpsSimulatorEventGroup.HorizontalSpeed.Data).MetersPerSecondValue;

            Position startPosition = null;
            if (flightLine != null)
            {
                // Asks for three points on the approach to the line at that spacing; the
                // configured start index is used when it is within the returned count, otherwise
                // index 2.
                var inFlightPoints = _flightPlan.GetInFlightPointsToLine(flightLine, 3, distance);
                if (inFlightPoints.Count > _gpsSimulatorEventGroup.SimulatorStartPointIndex.Data)
                    startPosition = inFlightPoints[_gpsSimulatorEventGroup.SimulatorStartPointIndex.Data];
                else
                    startPosition = inFlightPoints[2];

                _gpsSimulatorEventGroup.GroundTrack.Data = flightLine.GetGroundTrack();
            }
            else
            {
                // With no selected line, the start is the centre of the region extent at a fixed
                // 2000 feet, converted to meters.
                var aoi = _flightPlan.RoiExtent;
                var center = aoi.Center;
                startPosition =
                    new Position
                    {
                        Latitude = center.Latitude.Degrees,
                        Longitude = center.Longitude.Degrees,
                        Altitude = new SolviZa.Foot(2000).MeterValue
                    }; 
            }


            // The start position is written field by field, and Update is set last.
            _gpsSimulatorEventGroup.Latitude.Data = startPosition.Latitude;
            _gpsSimulatorEventGroup.Longitude.Data = startPosition.Longitude;
            _gpsSimulatorEventGroup.Altitude.Data = startPosition.Altitude;
            _gpsSimulatorEventGroup.Update.Data = true;
        }

        /// <summary>
        /// Registers each data event with the dispatcher under its EventID; HandleDataEvent relies
        /// on these pairs matching.
        /// </summary>
        private void SubscribeToDataEvents()
        {
            _userDisplayGroup.UserIncrementLineNumber.Subscribe(DataEventDispatcher, (int)EventID.kUserIncFlightLine);
            _userDisplayGroup.UserDencrementLineNumber.Subscribe(DataEventDispatcher, (int)EventID.kUserDecFlightLine);
            _gpsSimulatorEventGroup.Active.Subscribe(DataEventDispatcher, (int)EventID.kGpsSimulatorActive);
            _gpsSimulatorEventGroup.PlaybackActive.Subscribe(DataEventDispatcher, (int)EventID.kGpsSimulatorPlaybackActive);
            _flightControlGroup.FlightLineReversed.Subscribe(DataEventDispatcher, (int)EventID.kFlightLineReversed);
            _flightControlGroup.FlightLineSelected.Subscribe(DataEventDispatcher, (int)EventID.kFlightLineSelected);
            _flightControlGroup.UserRequestTrigger.Subscribe(DataEventDispatcher, (int)EventID.kUserTrigger);
            _cameraSystemSettingsGroup.TimeTriggeringStartStop.Subscribe(DataEventDispatcher, (int)EventID.kTimeTrigger);
            _cameraSystemSettingsGroup.TimeTriggeringInterval.Subscribe(DataEventDispatcher, (int)EventID.kTimeTriggerInterval);
            _flightViewGroup.ResetTargetAltitudeDataEvent.Subscribe(DataEventDispatcher, (int)EventID.kTargetAltitudeReset);
        }
    }
}
