/*
 * Runs the application's top-level lifecycle. At startup it recovers or clears an interrupted
 * mission and offers to resume a paused project. It then opens a project, starts and flies a
 * mission, ends it, and runs the end-of-flight post-processing and shutdown. A single state value
 * is published through a data event and the StateChanged event, and the methods below move it
 * through initializing, idle, opening, open, starting, flying, ending and back to idle. Flag files
 * in the execution folder ("IsFlying.json" read at startup, "IsPaused.txt" written on pause) carry
 * mission and pause information across restarts. Ending a mission is a staged sequence that a
 * dispatcher timer drives while it waits for unsaved images, before the project is unloaded and
 * the mission finished.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using iXFlight.EventGroups;
using iXFlight.ProjectManagement;
using iXFlight.PostFlight;
using iXFlight.FlightManagement.Logics;
using iXFlight.FlightManagement.Viewports.Common.TerralensExtended;
using iXFlight.FlightManagement.Viewports.EventDriven.Operator;
using iXFlight.FlightManagement.Viewports.EventDriven;
using VelvaTo.FlightManagement.TerralensExtension;
using iXFlight.FlightManagement.Viewports.EventDriven.Pilot;
using iXFlight.UiMainWindow;
using iXFlight.UiPostFlight;
using iXFlight.UiPreviews;
using iXFlight.UiProgressScreen;
using iXFlight.UiSelectProject;
using iXFlight.Replan;
using VelvaTo.CameraSystem;
using iXFlight.UiFlightView;
using iXFlight.UiReplan;
using System.Windows;
using System.Windows.Threading;
using System.Diagnostics;
using VelvaTo.FlightManagement.PostFlight;
using System.Text.Json;
using Krugertech.IO.Smart;
using TerraLensUserControlLibrary;
using P1Infrastructure.Logging;
using P1Infrastructure.Utils;
using P1Infrastructure.DataEvents;

namespace iXFlight.Main
{
    /// <summary>
    /// Implements IDataEventHandler so that changes to the render-type data event arrive in
    /// HandleDataEvent, delivered through the dispatcher created in the constructor.
    /// </summary>
    internal class IXFlightManager : IDataEventHandler
    {

        /// <summary>
        /// Lifecycle states in their normal order of use; every change goes through UpdateState,
        /// which assigns State and so raises StateChanged.
        /// </summary>
        public enum IXFlightState
        {
            kInitializing,
            kRecoveringAMission,
            kIdle,
            kOpeningProject,
            kProjectOpen,
            kStartingMission,
            kFlyingMission,
            kEndingMission
        }

        /// <summary>
        /// Raised on every assignment to State, even when the new value equals the old one.
        /// </summary>
        public event EventHandler<IXFlightState> StateChanged;

        /// <summary>
        /// Backing store for State, starting at kInitializing; other components can subscribe to it
        /// under the name "IXFlightState".
        /// </summary>
        public DataEvent<IXFlightState> IXFlightStateDataEvent = new DataEvent<IXFlightState>("IXFlightState", IXFlightState.kInitializing);

        /// <summary>
        /// Client ids passed to Subscribe and matched in HandleDataEvent to tell subscriptions
        /// apart.
        /// </summary>
        private enum EventId
        {
            kRenderingId,
        }

        /// <summary>
        /// Stages of ending a mission. Their declared order matters because HandleEndMissionStage
        /// advances from the start stage to the waiting stage with an increment.
        /// </summary>
        private enum EndMissionStage
        {
            kStartEndMission,
            kWaitForOutstandingImages,
            kFinalizeEndMission
        }

        /// <summary>
        /// Read-only from outside. The private setter first updates the data event and then raises
        /// StateChanged, so subscribers of both see the same value.
        /// </summary>
        public IXFlightState State
        {
            get
            {
                return IXFlightStateDataEvent.Data;
            }
            private set
            {
                IXFlightStateDataEvent.Data = value;

                // Copying the delegate to a local means a handler removed between the null check
                // and the call cannot cause a null reference.
                var handler = StateChanged;
                handler?.Invoke(this, value);
            }
        }

        /// <summary>
        /// Nothing in this class assigns the collaborators below, so they must be set before the
        /// methods that use them run; most are dereferenced without null checks.
        /// </summary>
        public UiMainWindowViewModel MainView { get; set; }

        public FlightManager FlightManager { get; set; }

        public MissionReportManager MissionReportManager { get; set; }

        public ReplanManager ReplanManager { get; set; }

        public CameraSystemConfigurationManager CameraSystemConfigurationManager { get; set; }

        public ProjectManager ProjectManager { get; set; }

        /// <summary>
        /// Receives the operator blackboard and viewport through SetBlackboard each time a flight
        /// is loaded.
        /// </summary>
        public TerraLensViewModel TerraLensOperatorViewModel { get; set; }

        /// <summary>
        /// Receives the pilot blackboard and viewport through SetBlackboard each time a flight is
        /// loaded.
        /// </summary>
        public TerraLensPilotViewModel TerraLensPilotViewModel { get; set; }

        public PreviewsViewModel PreviewsViewModel { get; set; }

        public PostFlightViewModel PostFlightViewModel { get; set; }

        public SelectProjectViewModel SelectProjectViewModel { get; set; }
        public ReplanViewModel ReplanViewModel { get; set; }

        public FlightControlEventGroup FlightControlEventGroup { get; set; }

        public UserDisplayEventGroup UserDisplayEventGroup { get; set; }

        /// <summary>
        /// The operator and pilot viewports take the same event group type; each viewport gets its
        /// own instance.
        /// </summary>
        public ViewportSpecificEventGroup OperatorViewDisplayEventGroup { get; set; }

        public ViewportSpecificEventGroup PilotViewDisplayEventGroup { get; set; }

        public TerralensViewsEventGroup TerralensViewsEventGroup { get; set; }

        public GpsPortSettingsEventGroup GpsPortSettingsEventGroup { get; set; }

        public PostFlightEventGroup PostFlightEventGroup { get; set; }

        #region Private Members
        /// <summary>
        /// OnEndMission ignores requests unless this is at kStartEndMission. HandleEndMissionStage
        /// sets it back to the start stage once finalization completes.
        /// </summary>
        private EndMissionStage _onEndMissionStage = EndMissionStage.kStartEndMission;

        /// <summary>
        /// Progress screen for the image-waiting stage only. It is created when unsaved images are
        /// found and closed either when they are all saved or when the wait gives up.
        /// </summary>
        private ProgressScreenController _progress;

        /// <summary>
        /// Drives HandleEndMissionStage every 250 ms while images are being saved. A
        /// DispatcherTimer raises Tick on the dispatcher thread it belongs to.
        /// </summary>
        private readonly DispatcherTimer _waitForImagesTimer = new DispatcherTimer(DispatcherPriority.Normal);

        /// <summary>
        /// Stops OnEndOfFlightProcedure from running twice at once; the finally block clears it.
        /// </summary>
        private bool _endOfFlightIsRunning;

        /// <summary>
        /// Exact file names copied from a mission's top-level folder when it is archived. Files
        /// with any other name are left behind and deleted with the mission folder, while the
        /// Cameras folder is moved separately.
        /// </summary>
        private readonly string[] _logsToArchive = new string[]
        {
            "ImageLog.txt",
            "MissionExecutionLog.txt",
            "CameraSystem.json",
            "MatchedImagesLog.txt"
        };

        /// <summary>
        /// Null until SetupDataEvents runs. OnOpenProject and FlightManagerLoadProject read it to
        /// pick the render mode for newly created viewports.
        /// </summary>
        DataEvent<iXFlight.EventGroups.RenderType> _renderDataEvent;

        /// <summary>
        /// Time the unsaved-image count last changed. If the count stays the same for more than 12
        /// seconds, the wait is abandoned.
        /// </summary>
        DateTime _stuckTime;

        /// <summary>
        /// Unsaved-image count seen on the previous timer tick. It starts at 0 and is never reset,
        /// so the first tick with a positive count always restarts the stuck timer.
        /// </summary>
        int _noOfUnsavedImages;

        /// <summary>
        /// Set when shutdown is requested while a mission is flying or ending.
        /// HandleEndMissionStage shuts the application down after finalization instead of returning
        /// to normal use.
        /// </summary>
        private bool _requestShutdown;

        /// <summary>
        /// The three blackboards are created on first use and then reused. The viewports are
        /// replaced every time a project is opened or a flight is loaded.
        /// </summary>
        private IXBlackBoard _replanBlackboard;

        private IXBlackBoard _operatorBlackboard;

        private IXBlackBoard _pilotBlackboard;

        private IXViewport _replanViewport;

        private PilotViewport _pilotViewport;

        private OperatorViewport _operatorViewport;

        #endregion

        #region Constructors and Initialization

        /// <summary>
        /// DispatcherTimer and Dispatcher.CurrentDispatcher both bind to the constructing thread,
        /// so the instance must be built on the UI thread for ticks and data events to run there.
        /// </summary>
        public IXFlightManager()
        {
            _waitForImagesTimer.Tick += OnEndMissionTimerTick;
            _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Assigned once in the constructor and used when subscribing to data events.
        /// </summary>
        private readonly DataEventDispatcher _dataEventDispatcher;

        public void OnInitializationDone()
        {
            // A flight resumed by -ContinueCrash during start-up keeps its flying state.
            if (State != IXFlightState.kFlyingMission)
                UpdateState(nameof(OnInitializationDone), IXFlightState.kIdle);
        }

        /// <summary>
        /// SetupDataEvents work before startup automation.
        /// Therefore, the render type is set in startup automation
        /// </summary>
        /// <param name="renderDataEvent"></param>
        public void SetupDataEvents(DataEvent<iXFlight.EventGroups.RenderType> renderDataEvent)
        {
            // The render event is kept so that viewports created later can read its current value.
            _renderDataEvent = renderDataEvent;

            // Updates are marshalled through the dispatcher and reported to HandleDataEvent with
            // this client id.
            _renderDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kRenderingId);
        }
        #endregion

        #region DataEvent Handler
        /// <summary>
        /// Applies a render-type change to every blackboard that already exists. Any value other
        /// than DirectX maps to Win2D. The null-conditional calls skip blackboards not created yet,
        /// and those read the event's value when they are created.
        /// </summary>
        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            if(clientId == (int)EventId.kRenderingId)
            {
                Logger.LogDebug("OperatorRendering changed");

                if (_renderDataEvent.Data != iXFlight.EventGroups.RenderType.DirectX)
                {
                    _operatorBlackboard?.SetRenderMode(TerraLensBlackboard.RenderType.Win2D);
                    _pilotBlackboard?.SetRenderMode(TerraLensBlackboard.RenderType.Win2D);
                    _replanBlackboard?.SetRenderMode(TerraLensBlackboard.RenderType.Win2D);
                }
                else
                {
                    _operatorBlackboard?.SetRenderMode(TerraLensBlackboard.RenderType.Directx11);
                    _pilotBlackboard?.SetRenderMode(TerraLensBlackboard.RenderType.Directx11);
                    _replanBlackboard?.SetRenderMode(TerraLensBlackboard.RenderType.Directx11);
                }
            }
        }

        #endregion

        #region Recover Mission
        /// <summary>
        /// Runs at startup and does nothing unless the IsFlying flag file exists and parses.
        /// Otherwise the state becomes kRecoveringAMission and one of three paths runs:
        /// -ContinueCrash recovers the mission and resumes flying, -RecoverCrashOnly only recovers
        /// it, and with neither argument the user chooses between recovering and deleting the
        /// mission.
        /// </summary>
        public async void CheckIfRecoveryNeeded()
        {
             if (!TryGetMissionMetaData(out FlightManagement.Logics.Mission.MissionMetaData missionMetaData))
            {
                return;
            }

            ProgramArguments programArguments = ((App)Application.Current).CommandLineArguments;

            UpdateState(nameof(CheckIfRecoveryNeeded), IXFlightState.kRecoveringAMission);

            if (programArguments.IsNamedParameter("-ContinueCrash"))
            {
                ContinueFlyingAfterCrash(missionMetaData);
            }
            else if (programArguments.IsNamedParameter("-RecoverCrashOnly"))
            {
                TryRecoverMission(missionMetaData);
            }
            else
            {
                // Yes recovers the mission; No deletes its folders and the flag file.
                await PopupMessage.ShowYesNo("Wait",
                    "We found an unfinished mission\r\nWould you like to recover the mission?\r\nIf not, the mission will be deleted",
                    () => TryRecoverMission(missionMetaData),
                    () => ClearMissionFolders(missionMetaData));
            }
        }

        /// <summary>
        /// Returns false quietly when there is no flag file. When the file exists but cannot be
        /// read or deserialized, it logs, shows an error and returns false, and the out value stays
        /// null.
        /// </summary>
        private bool TryGetMissionMetaData(out FlightManagement.Logics.Mission.MissionMetaData metadata)
        {
            metadata = null;

            var iXflightFolder = ((App)Application.Current).ExecutionFolder;
            var isFlyingFile = Path.Combine(iXflightFolder, "IsFlying.json");

            if (!File.Exists(isFlyingFile))
            {
                return false;
            }

            try
            {
                var fileContent = File.ReadAllText(isFlyingFile);
                metadata = JsonSerializer.Deserialize<FlightManagement.Logics.Mission.MissionMetaData>(fileContent);
                return true;
            }
            catch (Exception e)
            {
                Logger.LogDebug($"iXFlightManager: failed getting mission metadata. {e.Message}");
                PopupMessage.Show("Error", "iX Flight Pro couldn't recover the mission. Can't read mission meta data");
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the mission from its metadata and finishes it, reporting progress. The flag
        /// file is removed only if Finish succeeds. On any failure it logs, shows an error and
        /// returns null. The progress screen is closed in every case.
        /// </summary>
        private FlightManagement.Logics.Mission TryRecoverMission(FlightManagement.Logics.Mission.MissionMetaData missionMetaData)
        {
            ProgressScreenController progress = new ProgressScreenController("Recovery", "Recovering unsaved mission...");
            progress.MaxProgress = 5;
            FlightManagement.Logics.Mission mission = null;
            try
            {
                mission = new FlightManagement.Logics.Mission(missionMetaData);
                mission.Finish(progress);

                RemoveIsFlyingFlag();
            }
            catch (Exception e)
            {
                Logger.LogError($"iXFlightManager: Unable to recover mission project. {e.Message}", missionMetaData.ProjectFolder);
                PopupMessage.Show("Error", "iX Flight Pro couldn't recover the mission");
                return null;
            }
            finally
            {
                progress.Close();
            }
            return mission;
        }

        /// <summary>
        /// The "?" placeholder gives the error message a value if the execution-folder lookup
        /// throws before the path is built. Failures are reported to the user and do not propagate.
        /// </summary>
        private void RemoveIsFlyingFlag()
        {
            string isFlyingFile = "?";

            try
            {
                var iXflightFolder = ((App)Application.Current).ExecutionFolder;
                isFlyingFile = Path.Combine(iXflightFolder, "IsFlying.json");
                File.Delete(isFlyingFile);
            }
            catch (Exception e)
            {
                Logger.LogError($"iXFlightManager: could not remove is flying flag. {e.Message}");
                PopupMessage.ShowFileError($"Could not delete \"{isFlyingFile}\". Please delete it manually.");
            }
        }

        /// <summary>
        /// Resumes a crashed flight. It recovers the mission, selects and opens its project,
        /// restarts the recovered mission object rather than creating a new one, and loads the
        /// flight. It then marks the captures already taken in the crashed run, so they show as
        /// captured, and switches to the flight view. Exceptions after recovery are only logged, so
        /// the state stays wherever the failing step left it.
        /// </summary>
        private void ContinueFlyingAfterCrash(FlightManagement.Logics.Mission.MissionMetaData missionMetaData)
        {
            FlightManagement.Logics.Mission mission = TryRecoverMission(missionMetaData);
            if (mission == null)
            {
                return;
            }

            try
            {
                UpdateSelectedProject(missionMetaData.FlightPlanName);

                OnOpenProject();
                mission = InitializeAndStartMissionForFlying(mission);
                FlightManagerLoadProject(mission);

                // When the execution log cannot be parsed, the flight continues without updated
                // capture states.
                if(TryParseMissionExecution(missionMetaData, out MissionExecution missionExecution))
                {
                    ProjectManager.GetFlightPlan(missionMetaData.ProjectFolder).UpdateCaptureStatesBasedOnCrashedMission(missionExecution);
                }
                ReplanViewModel.OpenFlightViewWorkplace();
                UpdateState(nameof(ContinueFlyingAfterCrash), IXFlightState.kFlyingMission);
            }
            catch (Exception e)
            {
                Logger.LogError($"iXFlightManager: Unable to load project. {e.Message}", missionMetaData.ProjectFolder);
            }
        }

        /// <summary>
        /// Finds the first project whose name exactly equals the flight plan name and selects its
        /// index. When no project matches, the selection is left unchanged.
        /// </summary>
        private void UpdateSelectedProject(string flightPlanName)
        {
            Caliburn.Micro.BindableCollection<ProjectViewModel> projectList = SelectProjectViewModel.ProjectList;
            ProjectViewModel updatedMission = projectList.FirstOrDefault(item => item.ProjectName == flightPlanName);
            if(updatedMission != null)
            {
                SelectProjectViewModel.Index = projectList.IndexOf(updatedMission);
            }
        }

        /// <summary>
        /// Builds the execution record from the mission directory with a single folder. Any
        /// exception is logged and returns false with a null out value.
        /// </summary>
        private bool TryParseMissionExecution(FlightManagement.Logics.Mission.MissionMetaData missionMetaData, out MissionExecution missionExecution)
        {
            missionExecution = null;
            try
            {
                missionExecution = new MissionExecution(missionMetaData.MissionDirectory, new List<string>() { missionMetaData.FullMissionFolderPath });
                return true;
            }
            catch (Exception e)
            {
                Logger.LogError($"iXFlightManager: failed parsing mission execution. {e.Message}", missionMetaData.ProjectFolder);
            }
            return false;
        }

        /// <summary>
        /// Logging is suspended while the mission folders are deleted and resumed in finally, so it
        /// continues even when a delete fails. The flag file is removed only when both deletions
        /// succeed; otherwise it stays and recovery is offered again at the next start.
        /// </summary>
        private void ClearMissionFolders(FlightManagement.Logics.Mission.MissionMetaData missionMetaData)
        {
            ApplicationLog.TerminateAll();
            BinaryLog.TerminateMissionLogs();
            var missionFolder = ((App)Application.Current).MissionFolder;

            try
            {
                FileUtil.DeleteDirectoryContent(missionFolder);
                FileUtil.DeleteDirectory(missionMetaData.FullMissionFolderPath);
                RemoveIsFlyingFlag();
            }
            catch (Exception e)
            {
                Logger.LogWarning($"Unable to delete mission folder, {e.Message}");
            }
            finally
            {
                ApplicationLog.ContinueAll();
            }
        }

        #endregion

        #region Open Project

        /// <summary>
        /// Runs synchronously on the calling thread. It refreshes the mission list, creates a fresh
        /// replan viewport with the current render type, and hands everything to ReplanManager,
        /// which advances the shared progress screen. On failure the project gets a status message
        /// and the selection page is told. The progress screen is always closed.
        /// </summary>
        public void OnOpenProject()
        {
            UpdateState(nameof(OnOpenProject), IXFlightState.kOpeningProject);

            Project project = ProjectManager.CurrentProject;

            ProgressScreenController progress = new ProgressScreenController("Open Project", "Load project");
            progress.MaxProgress = 9; // 8 from replanManager
            try
            {
                progress.IncrementProgress = 1;
                progress.ProgressText = "Updating mission list";
                project.UpdateMissionList();

                progress.IncrementProgress = 1;
                progress.ProgressText = "Creating map";

                // Note: We keep the logic that OnOpenProject and OnFlyMission will be
                // executed in the main thread to avoid any racing conditions
                // with viewports.
                bool useDirectX = (_renderDataEvent.Data == RenderType.DirectX);
                // Must come before ReplanManager.Setup, which receives the blackboard and viewport
                // this call creates.
                CreateNewReplanViewport(useDirectX);

                ReplanManager.Setup(_replanBlackboard, _replanViewport, project,
                                    project.MissionList, progress);

                SelectProjectViewModel.OpenProjectViewWorkplace();
            }
            catch (Exception e)
            {
                Logger.LogError("iXFlightManager: Cannot open Project " + project.FlightPlanFolder, e);
                project.StatusMessage = "Failed to Open Project";
                // Restart Discover page
                SelectProjectViewModel.OnOpenProjectFailed(e.Message);
            }
            finally
            {
                progress.Close();
            }
            UpdateState(nameof(OnOpenProject), IXFlightState.kProjectOpen);
        }

        /// <summary>
        /// Resumes a paused project by selecting and opening it, ticking all missions plus extras,
        /// and starting the flight. OnFlyMission catches its own errors, so the catch here mainly
        /// covers selecting and opening.
        /// </summary>
        private void ContinueFlyingAfterPause(string flightPlanName)
        {
            try
            {
                UpdateSelectedProject(flightPlanName);

                OnOpenProject();

                ReplanViewModel.AllMissionsIsChecked = true;
                ReplanViewModel.SelectExtra = true;
                OnFlyMission();
            }
            catch (Exception e)
            {
                Logger.LogError($"iXFlightManager: Unable to continue paused project. {e.Message}");
            }
        }

        #endregion

        #region Pause

        /// <summary>
        /// Only a Yes answer acts. It writes the pause flag, stops GPS logging and shuts down.
        /// WriteIsPausedFlag reports its own errors, so the shutdown goes ahead even when the flag
        /// could not be written.
        /// </summary>
        public async void OnPauseFlight()
        {
            var result = await PopupMessage.ShowYesNo("Pausing Project", "Pausing project will shutdown iX Flight Pro\r\n" +
                                                                         "and will ask to continue the same flight plan at the next startup" +
                                                                         "\r\n\r\nAre you sure you want to pause the current project?");
            if (result == MessageBoxResult.Yes)
            {
                WriteIsPausedFlag();

                StopGpsLogging();
                
                ApplicationShutdown();
            }
        }

        /// <summary>
        /// Stores the current project name as the entire content of IsPaused.txt and overwrites any
        /// earlier flag.
        /// </summary>
        private void WriteIsPausedFlag()
        {
            var isPausedFilePath = "?";

            try
            {
                var flightPlanName = ProjectManager.CurrentProject.ProjectName;
                
                var iXflightFolder = ((App)Application.Current).ExecutionFolder;
                isPausedFilePath = Path.Combine(iXflightFolder, "IsPaused.txt");

                File.WriteAllText(isPausedFilePath, flightPlanName);
            }
            catch (Exception e)
            {
                var popupMessage = $"Couldn't pause the flight. Unable to write \"{isPausedFilePath}\"";
                Logger.LogError($"{popupMessage}. {e.Message}");
                PopupMessage.ShowFileError(popupMessage);
            }
        }

        /// <summary>
        /// Runs at startup. The flag is read and deleted before the user is asked, so declining
        /// means the question does not come back. An empty name, whether from an empty file or a
        /// failed read or delete, shows an error instead of the question.
        /// </summary>
        public async void CheckIfContinueAfterPauseNeeded()
        {
            var iXflightFolder = ((App)Application.Current).ExecutionFolder;
            var isPausedFilePath = Path.Combine(iXflightFolder, "IsPaused.txt");

            if (File.Exists(isPausedFilePath))
            {
                string flightPlanName = GetPausedFlightPlanNameAndDelete(isPausedFilePath);

                if(flightPlanName == "")
                {
                    await PopupMessage.ShowFileError("Failed to continue paused flight");
                    return;
                }

                await PopupMessage.ShowYesNo("Found Paused Project", $"Would you like to continue flying project:\r\n{flightPlanName}",
                    () => ContinueFlyingAfterPause(flightPlanName));
            }
        }

        /// <summary>
        /// Returns "" on any failure. Because the delete comes after the read inside the same try,
        /// a file that is read but cannot be deleted also yields "" and the name is dropped.
        /// </summary>
        private string GetPausedFlightPlanNameAndDelete(string isPausedFilePath)
        {
            try
            {
                string flightPlanName = File.ReadAllText(isPausedFilePath);
                File.Delete(isPausedFilePath);
                return flightPlanName;
            }
            catch(Exception e)
            {
                Logger.LogError($"iXFlightManager: Unable to get paused flight plan name. {e.Message}");
                return "";
            }            
        }

        #endregion

        /// <summary>
        /// Reuses the replan blackboard across project opens but creates a new viewport each time.
        /// The render mode is set before the viewport is created, and both use the same type. The
        /// background is a light grey, with each channel at 220.
        /// </summary>
        private void CreateNewReplanViewport(bool useDirectX = true)
        {
            if (_replanBlackboard == null)
            {
                _replanBlackboard = new IXBlackBoard("ReplanBlackboard");
            }

            if (useDirectX == true)
            {
                _replanBlackboard.SetRenderMode(TerraLensBlackboard.RenderType.Directx11);
                _replanViewport = _replanBlackboard.CreateIXViewport(TerraLensBlackboard.RenderType.Directx11);
            }
            else
            {
                _replanBlackboard.SetRenderMode(TerraLensBlackboard.RenderType.Win2D);
                _replanViewport = _replanBlackboard.CreateIXViewport(TerraLensBlackboard.RenderType.Win2D);
            }

            _replanViewport.BackgroundColor = new SolviZa.Color(220, 220, 220);
            _replanViewport.Visibility = true;
        }

        /// <summary>
        /// Clears the previous pilot blackboard and viewport when both exist. The render mode is
        /// checked before it is switched, so the old viewport is disposed only when it was created
        /// under Win2D. The blackboard is then set to the requested mode, wrapped in a new
        /// PilotViewport, and passed to the pilot view model.
        /// </summary>
        private void CreateNewPilotViewport(bool useDirectX)
        {
            if (_pilotBlackboard != null && _pilotViewport != null)
            {
                _pilotBlackboard.ClearViewport();
                _pilotViewport.Clear();

                if (_pilotBlackboard.RenderMode == TerraLensBlackboard.RenderType.Win2D)
                {
                    _pilotViewport.Dispose();
                }
            }

            if (_pilotBlackboard == null)
            {
                _pilotBlackboard = new IXBlackBoard("PilotBlackboard");
            }
            _pilotBlackboard.SetRenderMode(useDirectX == true ? TerraLensBlackboard.RenderType.Directx11 : TerraLensBlackboard.RenderType.Win2D);

            SolviZa.Viewport2D viewport = _pilotBlackboard.Viewport;
            _pilotViewport = new PilotViewport(_pilotBlackboard, viewport,
                                                FlightControlEventGroup, UserDisplayEventGroup,
                                                PilotViewDisplayEventGroup, ProjectManager, TerralensViewsEventGroup
                                                );

            TerraLensPilotViewModel.SetBlackboard(_pilotBlackboard, _pilotViewport);
        }

        /// <summary>
        /// Same sequence as the pilot viewport except that the previous operator viewport is
        /// cleared but not disposed, and the new one also receives the camera system configuration.
        /// </summary>
        private void CreateNewOperatorViewport(bool useDirectX)
        {
            if (_operatorBlackboard != null && _operatorViewport != null)
            {
                _operatorBlackboard.ClearViewport();
                _operatorViewport.Clear();
            }

            if (_operatorBlackboard == null)
            {
                _operatorBlackboard = new IXBlackBoard("OperatorBlackboard");
            }
            _operatorBlackboard.SetRenderMode(useDirectX == true ? TerraLensBlackboard.RenderType.Directx11 : TerraLensBlackboard.RenderType.Win2D);

            SolviZa.Viewport2D viewport = _operatorBlackboard.Viewport;
            _operatorViewport = new OperatorViewport(_operatorBlackboard, viewport,
                                                            FlightControlEventGroup, UserDisplayEventGroup,
                                                            OperatorViewDisplayEventGroup, ProjectManager, TerralensViewsEventGroup,
                                                            CameraSystemConfigurationManager);

            TerraLensOperatorViewModel.SetBlackboard(_operatorBlackboard, _operatorViewport);
        }

        #region Fly Mission

        /// <summary>
        /// After a caught error the state is set to kIdle and the method returns. An invalid plan
        /// also returns early at idle.
        /// </summary>
        public void OnFlyMission()
        {
            // Moving to kStartingMission first marks the transition; every exit path then moves on
            // to either kIdle or kFlyingMission.
            UpdateState(nameof(OnFlyMission), IXFlightState.kStartingMission);

            Mission mission = null;

            try
            {
                var plan = ProjectManager.CurrentProject.FlightPLan;
                // A plan that fails validation ends the attempt before any mission folder or
                // viewport is created.
                if (!plan.CheckIfPlanIsValid(out string message))
                {
                    PopupMessage.Show("Error", "Cannot fly, plan is not valid. " + message);
                    UpdateState(nameof(OnFlyMission), IXFlightState.kIdle);
                    return;
                }

                CreateSubPlanIfNeeded();

                // Called with no argument, so a new mission is created in the project's flight
                // plan folder.
                mission = InitializeAndStartMissionForFlying();

                FlightManagerLoadProject(mission);

                // Runs after the flight manager has loaded, so the replan lines are set up against
                // the loaded flight.
                ReplanManager.InitSelectedReplanLines();

                ReplanViewModel.OpenFlightViewWorkplace();
            }
            catch (Exception e)
            {
                UpdateState(nameof(OnFlyMission), IXFlightState.kIdle);
                Logger.LogError("iXFlightManager: Cannot fly mission " + mission?.MissionFolder, e);
                return;
            }

            UpdateState(nameof(OnFlyMission), IXFlightState.kFlyingMission);
        }

        private void CreateSubPlanIfNeeded()
        {
            ReplanManager.CreateSubplanFileIfNeeded();
        }

        /// <summary>
        /// A recovered mission is passed in and reused. A new one is created only when none is
        /// given, and only new missions join the project's list. Errors are logged and rethrown.
        /// </summary>
        private Mission InitializeAndStartMissionForFlying(Mission mission = null)
        {
            try
            {
                Project project = ProjectManager.CurrentProject;

                // A recovered mission is passed in. Only a fresh start creates a new one here.
                if (mission == null)
                {
                    mission = new Mission(project.FlightPlanFolder);
                }

                if (mission.IsNewMission)
                {
                    project.MissionList.Add(mission);
                }

                // CurrentMission is set before Start; FinishMission later reads it to finish and
                // clear the mission.
                ProjectManager.CurrentMission = mission;
                mission.IsInReplanDuringFlight = false;
                mission.IsInReplanDuringFlight = false;
                mission.Start();
            }
            catch (Exception e)
            {
                Logger.LogError("iXFlightManager: Cannot init and start mission " + mission?.MissionFolder, e);
                PopupMessage.Show("Error", "iX Flight Pro could not start mission");
                throw;
            }

            return mission;
        }

        /// <summary>
        /// Builds new operator and pilot viewports, loads the mission into the flight manager, and
        /// then loads the plan and own ship into both viewports. The viewports need
        /// FlightManager.OwnShip, so they are loaded after FlightManager.LoadProject. When a
        /// Subplan.json exists in the flight plan folder, it is passed to the flight manager.
        /// Errors are shown and rethrown, and the progress screen is always closed.
        /// </summary>
        private void FlightManagerLoadProject(Mission mission)
        {
            ProgressScreenController progress = new ProgressScreenController("Start", "Load project..");
            progress.MaxProgress = 4; // 3 from FlightManager + 1 from CreateNewViewports().

            try
            {
                bool useDirectX = _renderDataEvent.Data == iXFlight.EventGroups.RenderType.DirectX;
                CreateNewOperatorViewport(useDirectX);
                CreateNewPilotViewport(useDirectX);

                string subplanPath = Path.Combine(ProjectManager.CurrentProject.FlightPlanFolder, "Subplan.json");
                if (File.Exists(subplanPath))
                {
                    FlightManager.LoadProject(mission, progress, subplanPath);
                }
                else
                {
                    FlightManager.LoadProject(mission, progress);
                }
                _operatorViewport.LoadProject(ProjectManager.CurrentProject.FlightPLan, FlightManager.OwnShip);
                _pilotViewport.LoadProject(ProjectManager.CurrentProject.FlightPLan, FlightManager.OwnShip);
            }
            catch (Exception e)
            {
                Logger.LogError("iXFlightManager: Cannot fly mission " + mission?.MissionFolder, e);
                PopupMessage.Show("Error", "iX Flight Pro could not fly mission");
                throw;
            }
            finally
            {
                progress.Close();
            }
        }

        public void SetupReplanScreenDuringFlight()
        {
            Dictionary<int, List<int>> lineNumberWithCapturedIndexes = new Dictionary<int, List<int>>();

            var allCaptures = ProjectManager.CurrentProject.FlightPLan.Captures;
            
            foreach (var capture in allCaptures)
            {
                if (capture.State == FlightManagement.Common.PositionedModels.CaptureModel.CaptureState.Captured)
                {
                    if (!lineNumberWithCapturedIndexes.ContainsKey(capture.LineNumber))
                    {
                        lineNumberWithCapturedIndexes.Add(capture.LineNumber, new List<int>());
                    }
                    lineNumberWithCapturedIndexes[capture.LineNumber].Add(capture.OriginalIndex);
                }
            }

            string subplanPath = Path.Combine(ProjectManager.CurrentProject.FlightPlanFolder, "Subplan.json");
            if (!File.Exists(subplanPath))
            {
                subplanPath = null;
            }

            ReplanManager.SetupDuringFlight(lineNumberWithCapturedIndexes, subplanPath, ReplanManager.GetSelectedItems());
        }

        /// <summary>
        /// The replan counts as a subplan only when some but not all points are selected. With no
        /// selection, or with every point selected, it is applied as a full plan.
        /// </summary>
        public void OnApplyReplanDuringFlight()
        {
            bool isSubPlan = ReplanManager.GetSelectedItems().Count > 0;
            if (ReplanManager.IsAllPointsSelected)
            {
                isSubPlan = false;
            }
            FlightManager.ApplyReplanDelegate(ReplanManager.SubplanFilename, isSubPlan);
        }

        #endregion

        #region End Mission

        /// <summary>
        /// Ending starts only from the start stage. Repeated calls while waiting or finalizing are
        /// logged and ignored, so the ROI polygons are cleared once per mission end.
        /// </summary>
        public void OnEndMission()
        {
            if (_onEndMissionStage == EndMissionStage.kStartEndMission)
            {
            
                FootPrintCalculator.Instance.ClearRoiPolygons();
                HandleEndMissionStage();
            }
            else
            {
                Logger.LogDebug("OnEndMission already in progress");
            }

        }

        private void OnEndMissionTimerTick(object sender, EventArgs e)
        {
            HandleEndMissionStage();
        }

        /// <summary>
        /// First called directly by OnEndMission and then on every timer tick. The start stage
        /// disables the main window and stops capture. If images are still unsaved, it moves to the
        /// waiting stage and returns. Otherwise it goes straight on to finalize in the same call.
        /// Finalizing unloads the project, notifies the previews and replan manager, resets the
        /// stage, returns to kIdle and re-enables the window, or shuts down if that was requested.
        /// </summary>
        private void HandleEndMissionStage()
        {

            if (_onEndMissionStage == EndMissionStage.kStartEndMission)
            {
                MainView.IsEnabled = false;

                TerminateCaptureLogic();

                // First let all outstanding images be finished to write..

                int unsavedImages = GetNumberOfUnsavedImages();

                if (unsavedImages > 0)
                {
                    // Increments kStartEndMission to kWaitForOutstandingImages, relying on the
                    // enum's declared order.
                    _onEndMissionStage++;
                    _stuckTime = DateTime.Now;
                    _progress = new ProgressScreenController("Waiting", "Wait for unsaved images..");
                    _progress.MaxProgress = unsavedImages;

                    _waitForImagesTimer.Interval = TimeSpan.FromMilliseconds(250);
                    _waitForImagesTimer.Start();
                    return;
                }
            }

            // Every timer tick arrives here. Each tick either returns while images are still being
            // saved, or stops the timer and drops through to finalize.
            if (_onEndMissionStage == EndMissionStage.kWaitForOutstandingImages)
            {
                int unsavedImages = GetNumberOfUnsavedImages();
                if (unsavedImages > 0)
                {
                    bool showMessage = false;
                    // A changed count restarts the stuck timer. Only an unchanged count is checked
                    // against the timeout.
                    if (_noOfUnsavedImages != unsavedImages)
                    {
                        _noOfUnsavedImages = unsavedImages;
                        _stuckTime = DateTime.Now;
                    }
                    else
                    {
                        // After 12 seconds with the same count, the user is warned and ending
                        // continues without the remaining images.
                        if ((DateTime.Now - _stuckTime).TotalMilliseconds > 12000)
                        {
                            PopupMessage.Show("Ending Mission", $"We cannot save all images ({_noOfUnsavedImages} not saved)\nCheck connection to cameras and hard drives");
                            showMessage = true;
                        }
                    }

                    if (unsavedImages > 1)
                    {
                        _progress.ProgressText = $"{unsavedImages} images to save";
                    }
                    else
                    {
                        _progress.ProgressText = "1 image to save";
                    }

                    if (showMessage)
                    {
                        _progress.Close();
                        _waitForImagesTimer.Stop();
                    }
                    else
                    {
                        // Shows how many images have been saved since waiting began. For example,
                        // with 10 unsaved at first and 4 left now, progress is 10 - 4 = 6.
                        _progress.Progress = _progress.MaxProgress - unsavedImages;
                        return;
                    }
                }
                else
                {
                    _progress.Close();
                    _waitForImagesTimer.Stop();
                }
            }
            // Setting the finalize stage here means OnEndMission calls that arrive during
            // finalization are ignored.
            _onEndMissionStage = EndMissionStage.kFinalizeEndMission;

            ProgressScreenController progress;

            progress = new ProgressScreenController("Saving", "Saving mission..")
            {
                MaxProgress = 16, // 7  (EndReplan) + 8 GoogleReport + 1 (Replan report)
                ProgressText = ""
            };

            UpdateState(nameof(HandleEndMissionStage), IXFlightState.kEndingMission);

            UnloadProjectFromFlightManager(progress);

            if (PreviewsViewModel != null)
            {
                PreviewsViewModel.OnMissionEnd();
            }

            progress.ProgressText = "Calculate plan coverage";
            progress.IncrementProgress = 1;

            if (ReplanManager != null)
            {
                ReplanManager.OnMissionEnd(_replanViewport, progress);
            }

            // The stage is reset before returning to idle, so the next mission can be ended.
            _onEndMissionStage = EndMissionStage.kStartEndMission;

            UpdateState(nameof(HandleEndMissionStage), IXFlightState.kIdle);
            progress.Close();

            if (_requestShutdown)
            {
                Application.Current.Shutdown();
            }
            MainView.IsEnabled = true;
        }

        /// <summary>
        /// Runs the end-of-flight steps selected in PostFlightEventGroup in order: report, zip,
        /// copy to drive, archive, then shutdown. The zip step always runs. A second call while one
        /// is running returns immediately. The post-flight view model's progress is mirrored onto
        /// this progress screen while the procedure runs, and the finally block cancels any work
        /// still tied to the source, unhooks the mirror and closes the screen.
        /// </summary>
        public async void OnEndOfFlightProcedure()
        {
            CancellationTokenSource cancellation = null;
            ProgressScreenWithCancelController progress = null;

            if (_endOfFlightIsRunning)
            {
                return;
            }
            cancellation = CreateProgressScreenWithCancellation("End of Flight", "Collecting all needed information", out progress);

            try
            {
                _endOfFlightIsRunning = true;

                // Subscribes a local function. It captures this call's progress screen, and the
                // matching unsubscribe in finally removes the same closure.
                PostFlightViewModel.PropertyChanged += OnPostFlightPropertyChanged;

                StopGpsLogging();

                GetPlanAndMissionsInfo(out List<Execution> executions, out string projectName, out string projectDirectory);

                if (PostFlightEventGroup.EndOfFlightGenerateReport.Data)
                {
                    await GenerateReport(executions, projectName, projectDirectory, cancellation, progress);
                }

                // The setting is forced off only for this zip and then restored to the value it
                // had before.
                bool includeSysInfoToZip = PostFlightEventGroup.IncludeSysInfoToZip.Data;
                PostFlightEventGroup.IncludeSysInfoToZip.Data = false;
                // ZipFlightData throws if cancel was already pressed. The zip runs on this source,
                // which the cancel button reaches; the report ran on a linked one, because starting
                // the zip cancels and disposes the source of the run before it.
                await ZipFlightData(executions, projectName, projectDirectory, cancellation, progress);
                PostFlightEventGroup.IncludeSysInfoToZip.Data = includeSysInfoToZip;

                if (PostFlightEventGroup.EndOfFlightCopyDataToDrive.Data)
                {
                    CopyZipFile(cancellation, progress);
                }

                if (PostFlightEventGroup.EndOfFlightArchiveMissions.Data)
                {
                    ArchiveMissions(executions, progress);
                }

                if (PostFlightEventGroup.EndOfFlightApplicationShutdown.Data)
                {
                    ShutdownApplicationWithProgress(progress);
                }

                executions = null;
                projectName = null;
                projectDirectory = null;
            }
            catch (Exception e)
            {
                // Cancel disposes the source, so a later use of its token can raise
                // ObjectDisposedException as well as OperationCanceledException; both count as a
                // cancel. The popup is started on the thread pool and not awaited, so cleanup runs
                // at once.
                if (e is ObjectDisposedException or OperationCanceledException)
                {
                    Task.Run(() => PopupMessage.Show("Canceled", "End of flight procedure canceled")).ConfigureAwait(false);
                    Logger.LogDebug("iXFlightManager: canceled end of flight procedure. " + e.Message);
                }
                else
                {
                    Logger.LogDebug("iXFlightManager: failed end of flight procedure. " + e.Message);
                }
            }
            finally
            {
                try
                {
                    // The cancel button disposes the source and nulls only its own captured copy,
                    // so this reference can still point to a disposed source. Cancel then throws
                    // ObjectDisposedException, which is ignored.
                    cancellation?.Cancel();
                    cancellation?.Dispose();
                }
                catch (ObjectDisposedException) { }

                _endOfFlightIsRunning = false;
                PostFlightViewModel.PropertyChanged -= OnPostFlightPropertyChanged;
                progress.Close();
            }

            // Copies the view model's text. Each Progress change advances the screen by one step,
            // whatever the new value is.
            void OnPostFlightPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                switch (e.PropertyName)
                {
                    case nameof(PostFlightViewModel.ProgressText):
                        progress.ProgressText = PostFlightViewModel.ProgressText;
                        break;
                    case nameof(PostFlightViewModel.Progress):
                        progress.IncrementProgress = 1;
                        break;
                }
            }
        }

        /// <summary>
        /// Returns a new cancellation source tied to a cancelable progress screen with 30 steps.
        /// The cancel button cancels and disposes the source and then nulls the lambda's own
        /// reference, so a second press does nothing.
        /// </summary>
        private CancellationTokenSource CreateProgressScreenWithCancellation(string title, string message, 
            out ProgressScreenWithCancelController progress)
        {
            var cancellation = new CancellationTokenSource();
            progress = new ProgressScreenWithCancelController(title, message, () =>
            {
                try
                {
                    cancellation?.Cancel();
                    cancellation?.Dispose();
                }
                catch (ObjectDisposedException) { }
                cancellation = null;
            })
            {
                MaxProgress = 30,
                ProgressText = ""
            };

            return cancellation;
        }

        /// <summary>
        /// Signals GPS logging to stop by setting the data event's flag; this method does not wait
        /// for it to stop.
        /// </summary>
        private void StopGpsLogging()
        {
            GpsPortSettingsEventGroup.GpsApplanixLoggingShouldStop.Data = true;
        }

        /// <summary>
        /// Only executions the user selected are taken. The project name and folder come from the
        /// current project at the moment of the call.
        /// </summary>
        private void GetPlanAndMissionsInfo(out List<Execution> executions, out string projectName, 
            out string projectDirectory)
        {
            // Need to clone executions because they will be modified on other threads..
            executions = ReplanViewModel.Executions.Where(exec => exec.IsSelected).Select(exec => exec.Clone()).ToList();
            projectName = ProjectManager.CurrentProject.ProjectName;
            projectDirectory = ProjectManager.CurrentProject.FlightPlanFolder;
        }

        /// <summary>
        /// Passes a source linked to the caller's token. A cancel on the caller's source reaches
        /// the report, while the report's own source is separate from the one the zip step uses.
        /// </summary>
        private Task GenerateReport(List<Execution> executions, string projectName, string projectDirectory, 
            CancellationTokenSource cancellation, IProgress progress)
        {
            Logger.LogDebug("iXFlightManager: generating report...");

            progress.IncrementProgress = 1;
            progress.ProgressText = "Generating report";

            Project project = ProjectManager.CurrentProject;

            return MissionReportManager.OnStartReportGeneration(projectName, executions, projectDirectory, project.DocumentsReportsFolder, CancellationTokenSource.CreateLinkedTokenSource(cancellation.Token), false);
        }

        /// <summary>
        /// Checks for cancellation before starting. The last argument is true only when copying to
        /// a drive is turned off.
        /// </summary>
        private Task ZipFlightData(List<Execution> executions, string projectName, string projectDirectory, CancellationTokenSource cancellation, 
            IProgress progress)
        {
            Logger.LogDebug("iXFlightManager: generating zip...");

            progress.IncrementProgress = 1;
            progress.ProgressText = "Collecting flight data";
            cancellation.Token.ThrowIfCancellationRequested();

            Project project = ProjectManager.CurrentProject;

            return MissionReportManager.OnZipFileGenerationAsync(projectName, executions, projectDirectory, project, true, cancellation, 
                                                                              !PostFlightEventGroup.EndOfFlightCopyDataToDrive.Data);
        }
        
        /// <summary>
        /// Copies the last generated zip into the configured destination folder and then opens
        /// Explorer with the source zip selected. A missing destination is logged and skipped.
        /// File.Copy does not overwrite, so an existing file of the same name fails the copy, and
        /// any copy failure is shown in the progress text and logged rather than thrown.
        /// </summary>
        private void CopyZipFile(CancellationTokenSource cancellation, IProgress progress)
        {
            string zipPath = PostFlightEventGroup.LastZipGeneratedPath.Data;
            string destination = PostFlightEventGroup.EndOfFlightCopyDataToDriveName.Data;
            string zipFileName = Path.GetFileName(zipPath);

            progress.ProgressText = "Copying flight data to " + destination;
            progress.IncrementProgress = 1;

            if (Directory.Exists(destination) == false)
            {
                Logger.LogError("iXFlightManager: try to copy to drive that do not exist");
                return;
            }

            try
            {
                File.Copy(zipPath, Path.Combine(destination, zipFileName));
                progress.ProgressText = "Copied flight data to " + destination;
                progress.IncrementProgress = 1;

                string argument = "/select, \"" + zipPath + "\"";
                Process.Start("explorer.exe", argument);
            }
            catch (Exception e)
            {
                string message = "failed copying flight data to different drive. " + e.Message;
                progress.ProgressText = message;
                progress.IncrementProgress = 1;

                Logger.LogError($"iXFlightManager: {message}");
            }
        }

        /// <summary>
        /// Standalone entry point with its own cancelable progress screen. It archives the
        /// currently selected executions outside the end-of-flight procedure.
        /// </summary>
        public void ArchiveMissions()
        {
            var cancellation = CreateProgressScreenWithCancellation("Archive Missions", "Archiving selected missions", 
                                                                    out ProgressScreenWithCancelController progress);
            try
            {
                GetPlanAndMissionsInfo(out List<Execution> executions, out string projectName, out string projectDirectory);
                ArchiveMissions(executions, progress);
            }
            catch (Exception e)
            {
                if (e is ObjectDisposedException or OperationCanceledException)
                {
                    Task.Run(() => PopupMessage.Show("Canceled", "Archiving missions canceled"), cancellation.Token).ConfigureAwait(false);
                    Logger.LogDebug("iXFlightManager: canceled archiving missions. " + e.Message);
                }
                else
                {
                    Logger.LogDebug("iXFlightManager: failed archiving missions. " + e.Message);
                }
            }
            finally
            {
                try
                {
                    cancellation?.Cancel();
                    cancellation?.Dispose();
                }
                catch (ObjectDisposedException) { }
                progress.Close();
            }
        }

        /// <summary>
        /// Archives each selected execution that is not already inside the project's Documents
        /// Missions folder, advancing progress once per archived mission, and then refreshes the
        /// replan mission list.
        /// </summary>
        private void ArchiveMissions(List<Execution> executions, iXFlight.UiProgressScreen.IProgress progress)
        {
            progress.IncrementProgress = 1;
            progress.ProgressText = "Archiving missions...";
            Logger.LogDebug("iXFlightManager: archiving missions...");

            Project project = ProjectManager.CurrentProject;
            var documentsProjectMissions = Path.Combine(project.DocumentsProjectFolder, "Missions");
            // Uses a substring test, so any folder path that contains the archive folder path
            // counts as already archived.
            bool IsNotArchived(Execution execution)
            {
                return !execution.FolderPath.Contains(documentsProjectMissions);
            }
            foreach (var execution in executions)
            {
                if (IsNotArchived(execution))
                {
                    ArchiveMission(execution.FolderPath, documentsProjectMissions);
                    progress.IncrementProgress = 1;
                }
            }
            ReplanManager.UpdateMissionList();
        }

        /// <summary>
        /// Creates the archive folder, copies the listed log files, moves the Cameras folder, and
        /// only then deletes the original mission folder. A failure at any step is logged and the
        /// remaining missions continue; a failure before the delete leaves the original folder in
        /// place.
        /// </summary>
        private void ArchiveMission(string missionFolder, string destinationFolder)
        {
            try
            {
                var missionFolderName = Path.GetFileName(missionFolder);
                var archivedMissionFolder = Path.Combine(destinationFolder, missionFolderName);

                FileUtil.CreateDirectoryIfNeeded(archivedMissionFolder);
                
                CopyLogFiles(missionFolder, archivedMissionFolder);
                CopyCamerasFolder(missionFolder, archivedMissionFolder);

                FileUtil.DeleteDirectory(missionFolder);
            }
            catch(Exception e)
            {
                Logger.LogDebug($"IXFlightManager: failed archiving mission {missionFolder}. {e.Message}");
            }
        }

        /// <summary>
        /// Looks only at top-level files and copies those whose names exactly match the archive
        /// list. File.Copy does not overwrite, so an existing copy throws and ArchiveMission stops
        /// archiving that mission.
        /// </summary>
        private void CopyLogFiles(string missionFolder, string archivedMissionFolder)
        {
            foreach(string sourcePath in Directory.GetFiles(missionFolder)) 
            {
                var fileName = Path.GetFileName(sourcePath);
                if (_logsToArchive.Contains(fileName))
                {
                    var destinationPath = Path.Combine(archivedMissionFolder, fileName);
                    File.Copy(sourcePath, destinationPath);
                }
            }
        }

        /// <summary>
        /// The Cameras folder is moved rather than copied, so its contents leave the mission folder
        /// before that folder is deleted.
        /// </summary>
        private void CopyCamerasFolder(string missionFolder, string archivedMissionFolder)
        {
            var camerasFolder = Path.Combine(missionFolder, "Cameras");
            var archivedCamerasFolder = Path.Combine(archivedMissionFolder, "Cameras");
            FileUtil.MoveDirectory(camerasFolder, archivedCamerasFolder);
        }

        private void ShutdownApplicationWithProgress(IProgress progress)
        {
            Logger.LogDebug("iXFlightManager: shutting down..");

            progress.IncrementProgress = 1;
            progress.ProgressText = "Shutting down...";

            ApplicationShutdown();
        }

        /// <summary>
        /// During a flight the mission is ended first, and the shutdown happens when finalization
        /// completes. While a mission is already ending, the request is only recorded. In every
        /// other state the application shuts down at once.
        /// </summary>
        public void OnApplicationShutdown()
        {
            switch (State)
            {
                case IXFlightState.kFlyingMission:
                    _requestShutdown = true;
                    OnEndMission();
                    break;

                case IXFlightState.kEndingMission:
                    _requestShutdown = true;
                    break;

                default:
                    ApplicationShutdown();
                    break;
            }
        }

        /// <summary>
        /// Stops capture and unloads the project, including finishing any current mission, before
        /// the application shuts down.
        /// </summary>
        private void ApplicationShutdown()
        {
            ProgressScreenController progress = new ProgressScreenController("Exiting", "Unload project..")
            {
                MaxProgress = 9,
                ProgressText = "Unload"
            };

            TerminateCaptureLogic();
            UnloadProjectFromFlightManager(progress);
            progress.Close();
            Application.Current.Shutdown();
        }

        private void TerminateCaptureLogic()
        {
            if (FlightManager != null)
            {
                FlightManager.TerminateCaptureLogic();
            }
        }

        #region Logic

        /// <summary>
        /// FinishMission runs even when there is no flight manager, so the current mission is still
        /// finished and the flag file removed.
        /// </summary>
        private void UnloadProjectFromFlightManager(IProgress progress)
        {
            if (FlightManager != null)
            {
                FlightManager.UnloadProjectAsync(progress);
            }

            FinishMission(progress);
        }

        /// <summary>
        /// Finishes the current mission, publishes its folder through MissionIsFinished and clears
        /// it, so a second call finds no mission. The IsFlying flag is removed even when there was
        /// no mission to finish.
        /// </summary>
        private void FinishMission(IProgress progress)
        {
            progress.ProgressText = "Finish mission";
            progress.IncrementProgress = 1;

            if (ProjectManager != null && ProjectManager.CurrentMission != null)
            {
                ProjectManager.CurrentMission.Finish(progress);
                FlightControlEventGroup.MissionIsFinished.Data = ProjectManager.CurrentMission.MissionFolder;

                ProjectManager.CurrentMission = null;
            }

            RemoveIsFlyingFlag();
        }

        #endregion

        #endregion

        #region Utility
        
        /// <summary>
        /// Returns 0 when there is no project manager or no current project, which lets ending go
        /// straight to finalizing.
        /// </summary>
        private int GetNumberOfUnsavedImages()
        {
            int noOfImages = 0;
            if (ProjectManager != null && ProjectManager.CurrentProject != null)
            {
                noOfImages = ProjectManager.CurrentProject.FlightPLan.GetNumberOfUnsavedImages();
            }

            return noOfImages;
        }

        /// <summary>
        /// Every state change goes through here, so StateChanged and the state data event always
        /// stay in step.
        /// </summary>
        private void UpdateState(string eventName, IXFlightState newState)
        {
            State = newState;
        }

        #endregion

    }
}
