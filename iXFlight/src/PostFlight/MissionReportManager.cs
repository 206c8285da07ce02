/*
 * Builds two post-flight outputs for a mission: a PDF debrief and a zip export of the flight data.
 * The PDF is assembled from parsed flight logs, generated maps and per-line charts. The
 * constructor hooks the view model's report and zip requests to OnStartReportGeneration and
 * OnZipFileGenerationAsync. It also subscribes to unload and cancel events, which reach
 * HandleDataEvent through a dispatcher. Each generation path replaces the shared _cancelCreation
 * source and runs on a background task, and UpdateProgress checks that token between steps so a
 * cancel event stops the run. A report run goes GenerateReport → MissionExecution →
 * CreateReportViewport, which fills the map path fields, and then back to GenerateReport to lay
 * out the PDF.
 */
using Caliburn.Micro;
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Logics;
using iXFlight.FlightManagement.Plan;
using iXFlight.FlightManagement.Viewports.Report;
using iXFlight.ProjectManagement;
using iXFlight.UiPostFlight;
using iXFlight.Utils;
using VelvaTo.CameraSystem;
using VelvaTo.FlightManagement.Models.ImageModel;
using VelvaTo.FlightManagement.PostFlight;
using VelvaTo.FlightManagement.PostFlight.LogLineParsers;
using VelvaTo.FlightManagement.TerralensExtension;
using P1Infrastructure.DataEvents;
using P1Infrastructure.DataEventStorage;
using P1Infrastructure.Logging;
using P1WindowsFoundation.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace iXFlight.PostFlight
{
    /// <summary>
    /// Implements IDataEventHandler so the dispatcher created in the constructor can route
    /// subscribed events here by client id.
    /// </summary>
    internal class MissionReportManager : IDataEventHandler
    {
        /// <summary>
        /// Builds zip archives and reports its progress back through the callback passed in the
        /// constructor.
        /// </summary>
        private readonly ZipGenratorEventHandler _zipGenratorEventHandler;
        private readonly DataEventStorage _storage;
        private readonly ProjectManager _projectManager;
        /// <summary>
        /// Tagged with the application's major, minor and build numbers and used to export the
        /// settings file when IncludeSettings is on.
        /// </summary>
        private DataEventStorageFile _storageFile = new DataEventStorageFile(SemanticVersion.Version.Major, SemanticVersion.Version.Minor, SemanticVersion.Version.Build);
        private PostFlightViewModel _postFlightViewModel;
        private PostFlightEventGroup _postFlightEventGroup;
        private ViewportSpecificEventGroup _viewportSpecificEventGroup;
        private FlightPlanDataEventGroup _flightPlanGroup;
        private DataEventDispatcher _dataEventDispatcher;
        /// <summary>
        /// Renders the report maps and reports its own progress through UpdateProgress.
        /// </summary>
        private ReportViewport _viewport;
        /// <summary>
        /// Every captured image of the current report run, kept after map generation so
        /// GenerateReport can list the images inside the area of interest.
        /// </summary>
        private List<FlightImage> _reportImages;
        /// <summary>
        /// Shared by report and zip generation: each start cancels and disposes the previous source
        /// and stores a new one, and the kCancelCreation event cancels whichever is current.
        /// </summary>
        private CancellationTokenSource _cancelCreation;

        /// <summary>
        /// Client ids given to Subscribe; the dispatcher passes them back to HandleDataEvent to
        /// tell the two subscriptions apart.
        /// </summary>
        private const int kUpdateMissions = 2;
        private const int kCancelCreation = 3;

        private ApplicationLog _flightPlanLog;
        private MissionExecution _mission;
        /// <summary>
        /// Pairs of (camera name, map file path), filled by CreateReportViewport and read by
        /// GenerateReport in the same run.
        /// </summary>
        private List<Tuple<string, string>> _capturedPaths;
        private List<Tuple<string, string>> _overlapPaths;
        /// <summary>
        /// Path of the missed-images map, or "" when the mission has no missed captures;
        /// GenerateReport adds the page only when this is not "".
        /// </summary>
        private string _missed = null;
        /// <summary>
        /// Unit of progress increment. It is 16 for zip export, and 6 for long reports or 11 for
        /// short ones, so the final report step of 16 × step is 96 or 176.
        /// </summary>
        private int _progressStep = 12;

        public MissionReportManager(
            ReportViewport viewport,
            ProjectManager projectManager,
            PostFlightEventGroup postFlightEventGroup,
            PostFlightViewModel postFlightViewModel,
            ApplicationLog flightPlanlog,
            DataEventStorage storage)
        {
            _postFlightEventGroup = postFlightEventGroup;
            _flightPlanLog = flightPlanlog;
            _viewport = viewport;
            _projectManager = projectManager;
            // Viewport progress goes through the cancellation check in UpdateProgress, so a
            // cancelled run can throw out of viewport work at its next progress call.
            _viewport.UpdateProgress = (string txt) => UpdateProgress(txt);
            _postFlightViewModel = postFlightViewModel;
            // The zip handler adds one _progressStep per incremented message and nothing
            // otherwise. It bypasses the cancellation check, so zip progress updates never throw
            // here.
            _zipGenratorEventHandler = new ZipGenratorEventHandler(postFlightEventGroup, (string msg, bool increment) => UpdateProgress(msg, increment ? _progressStep : 0, true));
            _storage = storage;
            _capturedPaths = new List<Tuple<string, string>>();
            _overlapPaths = new List<Tuple<string, string>>();

            _postFlightViewModel.OnStartReportGeneration += OnStartReportGeneration;
            _postFlightViewModel.OnStartZipGeneration += OnZipFileGenerationAsync;
            // These render settings are fixed once here and handed to the viewport in
            // CreateReportViewport through LoadProject.
            _viewportSpecificEventGroup = new ViewportSpecificEventGroup("Report");
            _viewportSpecificEventGroup.FlightLineWidth.Data = 5;
            _viewportSpecificEventGroup.CapturePointSize.Data = 35;
            _viewportSpecificEventGroup.TerralensFontSize.Data = 20;
            _viewportSpecificEventGroup.UserDisplayMode.Data = DisplayMode.None;

            // Events are delivered on the dispatcher of the thread that constructs this object, at
            // Normal priority, so HandleDataEvent runs there rather than on the publisher's
            // thread.
            _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);

            _postFlightEventGroup.UnloadProject.Subscribe(_dataEventDispatcher, kUpdateMissions);

            _postFlightEventGroup.CancelPostFlightOperation.Subscribe(_dataEventDispatcher, kCancelCreation);

            // Runs an initial scan at construction; the same scan runs again whenever a project is
            // unloaded.
            UpdateExecutedFlightPlans();

        }

        /// <summary>
        /// Called by the dispatcher with the client id given at subscription; ids other than the
        /// two constants are ignored.
        /// </summary>
        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            switch (clientId)
            {
                case kUpdateMissions:
                    UpdateExecutedFlightPlans();
                    break;
                case kCancelCreation:
                    // Nothing to cancel when no generation has started yet.
                    _cancelCreation?.Cancel();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Prepares the view model for one mission: it resolves the mission's flight plan folder,
        /// loads the executions, resets earlier data and offers the folder's GeoTIFFs as background
        /// maps.
        /// </summary>
        public void SetupReportScreen(string mission, List<Execution> executions)
        {
            // Needs a current project; its flight plan event group is cached for later use.
            _flightPlanGroup = _projectManager.CurrentProject.FlightPLanEventGroup;

            string missionFolder = GetMissionPlanFolder(mission);
            _postFlightViewModel.ProjectDirectory = missionFolder;
            _postFlightViewModel.Executions = new BindableCollection<Execution>(executions);
            _postFlightViewModel.ClearData();
            _postFlightViewModel.ProjectName = mission;
            UpdateTiffMapOptions(missionFolder);
        }

        /// <summary>
        /// Offers every ".tif" file in the folder as a background map, except those whose path
        /// contains "SRTM". The extension check is case-sensitive, so ".TIF" or ".tiff" files are
        /// not offered.
        /// </summary>
        private void UpdateTiffMapOptions(string folder)
        {
            // Get file names (no extention) for all tif files in project (except SRTM files)
            string[] allFiles = Directory.GetFiles(folder);
            List<string> fileNames = new List<string>();
            foreach (var fullpath in allFiles)
            {
                // For example, "ortho.tif" and "SRTM_N32.tif" yield just ["ortho"], and so does a
                // folder path that contains "SRTM" anywhere.
                if (Path.GetExtension(fullpath) == ".tif" && !fullpath.Contains("SRTM"))
                {
                    fileNames.Add(Path.GetFileNameWithoutExtension(fullpath));
                }
            }

            // If the project has tif file(s) beside the SRTM files
            if (fileNames.Count > 0)
            {
                fileNames.Distinct();
                _postFlightEventGroup.PDFReportBackgroundMapList.Data = fileNames;
                // The first name in Directory.GetFiles order becomes the default background map.
                _postFlightEventGroup.PDFReportSelectedBackgroundMap.Data = fileNames[0];
                _postFlightViewModel.BackgroundTiffMapOptions = fileNames.ToArray();
            }
        }

        /// <summary>
        /// Start zip file creation of the flight data
        /// </summary>
        public Task OnZipFileGenerationAsync(string name, List<Execution> executions, string projectDir, Project project, bool skipSysInfo = false, CancellationTokenSource cancellation = null, bool openFile = true)
        {
            _postFlightViewModel.GenerateButtonEnabled = false;
            _postFlightEventGroup.GenerateProgramDataZip.Signal();
            _progressStep = 16;

            try
            {
                // Cancelling or disposing an already disposed source throws
                // ObjectDisposedException. That is ignored so that a stale source does not block a
                // new run.
                _cancelCreation?.Cancel();
                _cancelCreation?.Dispose();
            }
            catch (ObjectDisposedException)
            {
            }

            // A source supplied by the caller becomes the current one and is cancelled and
            // disposed when the next run starts.
            _cancelCreation = cancellation is null ? new CancellationTokenSource() : cancellation;
            if (skipSysInfo)
            {
                return Task.Factory.StartNew(() =>
                {
                    // Holds the text shown by the final progress update, whether the run succeeds,
                    // is cancelled or fails.
                    var message = "";
                    try
                    {
                        if (_postFlightEventGroup.IncludeSettings.Data)
                        {
                            // The file name is stamped to the second, with hyphens instead of
                            // colons because Windows file names cannot contain colons.
                            string settingsFilePath = $"{project.DocumentsSettingsFolder}\\settings {DateTime.Now:yyyy-MM-dd HH-mm-ss}.set";
                            // A failed settings export is only logged, and the zip is still
                            // generated.
                            _storageFile.Export(_storage.DataEventList, settingsFilePath);
                            Logger.LogDebug(_storageFile.Message);
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.LogDebug(e.Message);
                    }
                    try
                    {
                        // The returned message becomes the final progress text; the token lets a
                        // cancel event stop the archive part way through.
                        message = _zipGenratorEventHandler.GenerateZipFile(name, projectDir, project, executions, _cancelCreation.Token);
                        if (openFile)
                        {
                            string path = _postFlightEventGroup.LastZipGeneratedPath.Data;
                            // Explorer's "/select," argument opens the containing folder with the
                            // file highlighted; the path is quoted so spaces survive.
                            string argument = "/select, \"" + path + "\"";
                            Process.Start("explorer.exe", argument);
                        }
                    }
                    catch (OperationCanceledException e)
                    {
                        // Cancellation and other failures replace the message but are not
                        // rethrown, so the task itself always completes normally.
                        message = "Canceled exporting flight data";
                        Logger.LogDebug("MissionReportManager: " + message, e);
                    }
                    catch (Exception e)
                    {
                        message = "Failed exporting flight data";
                        Logger.LogDebug("MissionReportManager: " + message, e);
                    }
                    finally
                    {
                        // Bypasses the cancellation check so the final update and the UI reset run
                        // even after a cancel, adding 16 × 6 = 96 progress units.
                        UpdateProgress(message, _progressStep * 6, true);
                        // Re-enables the UI whatever the outcome.
                        _postFlightViewModel.FinishedReportGeneration();
                    }
                });
            }

            Task ret = Task.CompletedTask;
            // Prefer to wait, but allow rendering
            PopupMessage.ShowYesNoCancel("Zip File Generation",
                "Include System Information?\nCould take up to 10 minutes",
                () =>
                {
                    // Yes: the system information choice is stored in the event group before the
                    // export starts.
                    _postFlightEventGroup.IncludeSysInfoToZip.Data = true;
                    ret = Task.Factory.StartNew(() =>
                    {
                        var message = "";
                        try
                        {
                            if (_postFlightEventGroup.IncludeSettings.Data)
                            {
                                string settingsFilePath = $"{project.DocumentsSettingsFolder}\\settings {DateTime.Now:yyyy-MM-dd HH-mm-ss}.set";
                                _storageFile.Export(_storage.DataEventList, settingsFilePath);
                                Logger.LogDebug(_storageFile.Message);
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.LogDebug(e.Message);
                        }
                        try
                        {
                            message = _zipGenratorEventHandler.GenerateZipFile(name, projectDir, project, executions, _cancelCreation.Token);
                            if (openFile)
                            {
                                string path = _postFlightEventGroup.LastZipGeneratedPath.Data;
                                string argument = "/select, \"" + path + "\"";
                                Process.Start("explorer.exe", argument);
                            }
                        }
                        catch (OperationCanceledException e)
                        {
                            message = "Canceled exporting flight data";
                            Logger.LogDebug("MissionReportManager: " + message, e);
                        }
                        catch (Exception e)
                        {
                            message = "Failed exporting flight data";
                            Logger.LogDebug("MissionReportManager: " + message, e);
                        }
                        finally
                        {
                            UpdateProgress(message, _progressStep * 6, true);
                            _postFlightViewModel.FinishedReportGeneration();
                        }
                    });
                },
                () => {
                    // No: the same export runs with the system information flag cleared.
                    _postFlightEventGroup.IncludeSysInfoToZip.Data = false;
                    ret = Task.Factory.StartNew(() =>
                    {
                        var message = "";
                        try
                        {
                            if (_postFlightEventGroup.IncludeSettings.Data)
                            {
                                string settingsFilePath = $"{project.DocumentsSettingsFolder}\\settings {DateTime.Now:yyyy-MM-dd HH-mm-ss}.set";
                                _storageFile.Export(_storage.DataEventList, settingsFilePath);
                                Logger.LogDebug(_storageFile.Message);
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.LogDebug(e.Message);
                        }
                        try
                        {
                            message = _zipGenratorEventHandler.GenerateZipFile(name, projectDir, project, executions, _cancelCreation.Token);
                            if (openFile)
                            {
                                string path = _postFlightEventGroup.LastZipGeneratedPath.Data;
                                string argument = "/select, \"" + path + "\"";
                                Process.Start("explorer.exe", argument);
                            }
                        }
                        catch (OperationCanceledException e)
                        {
                            message = "Canceled exporting flight data";
                            Logger.LogDebug("MissionReportManager: " + message, e);
                        }
                        catch (Exception e)
                        {
                            message = "Failed exporting flight data";
                            Logger.LogDebug("MissionReportManager: " + message, e);
                        }
                        finally
                        {
                            UpdateProgress(message, _progressStep * 6, true);
                            _postFlightViewModel.FinishedReportGeneration();
                        }
                    });
                },
                () =>
                {
                    // Cancel starts no work and only restores the UI, so ret stays the completed
                    // task.
                    _postFlightViewModel.FinishedReportGeneration();
                });
            return ret;
        }

        /// <summary>
        /// Start pdf creation with user configurations
        /// </summary>
        public Task OnStartReportGeneration(string name, List<Execution> executions, string projectDir, string destinationFolder, CancellationTokenSource cancellation = null, bool showWhenFinished = true)
        {
            try
            {
                _cancelCreation?.Cancel();
                _cancelCreation?.Dispose();
            }
            catch (ObjectDisposedException)
            {
            }

            // As in the zip path, a caller-supplied source becomes shared state and is disposed
            // when the next run starts.
            _cancelCreation = cancellation is null ? new CancellationTokenSource() : cancellation;

            // Passing the token to Task.Run means that if the source is already cancelled, the
            // task ends cancelled without running the body.
            return Task.Run(() =>
            {
                string message = "Done";
                try
                {
                    // A long report has many more progress steps, so each one advances less.
                    if (_postFlightEventGroup.MissionReportType.Data == MissionDebriefTypes.Long)
                    {
                        _progressStep = 6;
                    }
                    else
                    {
                        _progressStep = 11;
                    }
                    UpdateProgress("Collecting data from flight plan folder..", _progressStep);
                    // When the folder yields no flight plan, nothing is generated and the run
                    // still finishes with "Done".
                    var flightPlan = _projectManager.GetFlightPlan(projectDir);
                    if (flightPlan != null)
                    {
                        Logger.LogDebug("Start Rendering Mission report - {0}", name);
                        // Each execution contributes its log folder to the mission being parsed.
                        var missionReportPath = GenerateReport(name, executions.Select(e => e.FolderPath).ToList(), flightPlan, destinationFolder);
                        if (showWhenFinished)
                        {
                            try
                            {
                                Thread.Sleep(500);
                                // UseShellExecute lets the OS pick the application registered for
                                // the PDF; a failure to open is only logged.
                                Process.Start(new ProcessStartInfo(missionReportPath) { UseShellExecute = true });
                            }
                            catch (Exception e)
                            {
                                Logger.LogDebug(e.Message);
                            }
                        }
                    }
                }
                catch (OperationCanceledException ex)
                {
                    // A cancel during generation shows a popup, while an ObjectDisposedException
                    // from a source disposed by a newer run ends quietly as "Canceled".
                    PopupMessage.Show("Canceled Report Generation", ex.Message);
                    message = "Canceled";
                }
                catch (ObjectDisposedException)
                {
                    message = "Canceled";
                }
                catch (Exception ex)
                {
                    PopupMessage.Show("Failed Report Generation", ex.Message);
                    message = "Failed";
                }
                finally
                {
                    UpdateProgress(message, _progressStep * 16, true); // we finished with 100%
                    _postFlightViewModel.FinishedReportGeneration();
                }
            }, _cancelCreation.Token);
        }

        /// <summary>
        /// Needs _mission from GenerateReport. It reloads the area-of-interest polygons into the
        /// shared FootPrintCalculator and builds FlightImage objects for captured and missed
        /// points. It then writes one captured map and one overlap map per camera configuration,
        /// plus a missed map when there are missed points.
        /// </summary>
        private void CreateReportViewport(FlightPlan flightPlan)
        {
            Logger.LogDebug("Creating report viewport");
            // Clearing keeps maps from an earlier run out of this report.
            _capturedPaths.Clear();
            _overlapPaths.Clear();
            // The calculator is a singleton, so the polygons of any earlier plan are dropped
            // before this plan's are added.
            FootPrintCalculator.Instance.ClearRoiPolygons();

            foreach (var item in flightPlan.RoiPolygons)
            {
                FootPrintCalculator.Instance.AddRoiPolygon(item);
            }

            // Create flight images for all captured points
            _reportImages = new List<FlightImage>();
            List<CameraConfiguration> cameraConfigurations = new List<CameraConfiguration>();
            foreach (BasicLogLineParser.LoggedImage loggedImage in _mission.LoggedImages.Values)
            {
                // Cancellation is checked for each captured image; the missed-image loop below has
                // no such check.
                _cancelCreation?.Token.ThrowIfCancellationRequested();
                if (loggedImage == null)
                {
                    continue;
                }

                CameraConfiguration cameraConfiguration = loggedImage.CameraConfiguration;
                // Images without a camera configuration appear neither in a map nor in the image
                // lists.
                if (cameraConfiguration == null)
                {
                    continue;
                }

                // Collects each configuration once, in order of first appearance and by the type's
                // own equality; that order sets the order of the map pages.
                if (!cameraConfigurations.Contains(cameraConfiguration))
                {
                    cameraConfigurations.Add(cameraConfiguration);
                }
                FlightImage flightImage = new FlightImage(loggedImage, cameraConfiguration);
                _reportImages.Add(flightImage);
            }

            List<FlightImage> missedImages = new List<FlightImage>();

            // Create flight images for all missed points
            foreach (BasicLogLineParser.LoggedImage loggedImage in _mission.MissedCaptures.Values)
            {
                if (loggedImage == null)
                {
                    continue;
                }

                // Missed points have no camera data, so they are built from position, line number
                // and index in line alone.
                FlightImage flightImage = new FlightImage(loggedImage.Position, loggedImage.LineNum, loggedImage.NumInLine);
                missedImages.Add(flightImage);
            }

            _viewport.LoadProject(flightPlan, _viewportSpecificEventGroup, _cancelCreation?.Token);

            // Create maps
            MapsBackground backgroundMap = _postFlightEventGroup.GeneratedMapsBackground.Data;
            string tiffBackgroundMap = _postFlightEventGroup.PDFReportSelectedBackgroundMap.Data;
            // Only captured images are prepared here; missed images are passed directly to the
            // missed map call.
            _viewport.PrepareForMapGenerations(_reportImages, backgroundMap, tiffBackgroundMap);
            Logger.LogDebug("Creating captured map");
            // image maps
            foreach (var cameraConfiguration in cameraConfigurations)
            {
                UpdateProgress("Generating " + cameraConfiguration.Name + " captured map..", _progressStep);
                // The camera name later becomes the map's page heading in the PDF.
                _capturedPaths.Add(new Tuple<string, string>(cameraConfiguration.Name, _viewport.GenerateMap(ReportViewport.MapType.Captured, cameraConfiguration.Id, backgroundMap, null)));
            }
            Logger.LogDebug("Creating overlap maps");
            foreach (var cameraConfiguration in cameraConfigurations)
            {
                UpdateProgress("Generating " + cameraConfiguration.Name + " overlap map..", _progressStep);
                _overlapPaths.Add(new Tuple<string, string>(cameraConfiguration.Name, _viewport.GenerateMap(ReportViewport.MapType.Overlap, cameraConfiguration.Id, backgroundMap, null)));
            }
            // missed map
            if (missedImages.Any())
            {
                Logger.LogDebug("Creating missed map");
                UpdateProgress("Generating missed map..", _progressStep);
                // The missed map receives -1 instead of a camera id, together with the missed
                // images list.
                _missed = _viewport.GenerateMap(ReportViewport.MapType.MissedAndBad, -1, backgroundMap, missedImages);
            }
            else
            {
                UpdateProgress("No missed map..", _progressStep);
                Logger.LogDebug("no missed map, no missed images found");
                // "" is the sentinel GenerateReport checks to skip the missed map page.
                _missed = "";
            }

            try
            {
                // The maps are already written at this point, so a cleanup failure only logs a
                // warning and the report continues.
                _viewport.Cleanup();
            }
            catch (Exception e)
            {
                Logger.LogWarning("MissionReportManager: CreateReportViewport error: " + e.Message);
            }
        }

        /// <summary>
        /// find flight plans which have missions
        /// </summary>
        private List<string> FindExecutedFlightPlans()
        {
            ICollection<Project> projects = _projectManager.Projects.Values;

            List<string> missionsWithReport = new List<string>();
            foreach (var item in projects)
            {
                try
                {
                    // find if missions exists
                    string missionsFolder = Path.Combine(item.FlightPlanFolder, "Missions");
                    if (Directory.Exists(missionsFolder))
                    {
                        // find if there are any missions
                        if (Directory.GetDirectories(missionsFolder).Any())
                        {
                            missionsWithReport.Add(item.ProjectName);
                            continue;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogDebug("Mission Report Manager: error in find available missions: " + ex.Message);
                }
            }
            return missionsWithReport;
        }

        /// <summary>
        /// Returns the flight plan folder of the first project with an exactly matching name, or ""
        /// when none matches.
        /// </summary>
        private string GetMissionPlanFolder(string mission)
        {
            return _projectManager.Projects.Values.FirstOrDefault(item => item.ProjectName == mission)?.FlightPlanFolder ?? "";
        }


        /// <summary>
        /// Turns non-new missions into executions that show the mission's presentation text, time
        /// and folder, sorted by Execution.Comparator.
        /// </summary>
        private BindableCollection<Execution> FindMissionExecutions(List<Mission> missions)
        {
            List<Execution> executions = new List<Execution>();
            foreach (Mission mission in missions)
            {
                if (!mission.IsNewMission) // we do not include the action of new mission since it is without data
                {
                    Execution exe = new Execution
                    {
                        TimeStr = mission.Presentation,
                        Time = BasicLogLineParser.Time.FromDateTime(mission.Time),
                        FolderPath = mission.MissionFolder
                    };
                    executions.Add(exe);
                }
            }
            executions.Sort(Execution.Comparator);
            return new BindableCollection<Execution>(executions);
        }

        private void UpdateExecutedFlightPlans()
        {
            FindExecutedFlightPlans();
        }

        /// <summary>
        /// The order of steps matters: _mission must be parsed before the document is created,
        /// because the title uses its plan name and start time, and before CreateReportViewport.
        /// The PDF gets captured maps, then the missed map, then overlap maps. Long reports add
        /// per-line charts and tables, and the method returns the saved PDF's path.
        /// </summary>
        private string GenerateReport(string name, List<string> logFolders, FlightPlan flightPlan, string destinationFolder)
        {
            // Collect data
            UpdateProgress("Collecting data from flight logs..", _progressStep);
            _mission = new MissionExecution(name, logFolders);
            Logger.LogDebug("collected all logged information, start generating pdf..");
            PDFReportCreator reportCreator = new PDFReportCreator();
            reportCreator.CreateDocument("iX Flight Pro", destinationFolder, _postFlightEventGroup.MissionReportType.Data, _mission.PlanName, _mission.ExecutionStart.ToDateTime(DateTimeKind.Utc), null);

            UpdateProgress("Collecting data..", _progressStep);
            CreateReportViewport(flightPlan);
            Logger.LogDebug("Adding maps to pdf");

            // One footnote list serves every map page; the missed map uses it as it is.
            List<string> imagesFootnotes = new List<string>()
            {
                "(Line Number, Image Index)",
                "Yellow Polygon - Area Of Interest"
            };
            // This flag is read after map generation, so it reflects any footprint errors found
            // while drawing.
            if (_viewportSpecificEventGroup.HasErrorsInFootprints.Data)
            {
                imagesFootnotes.Add("Incomplete elevation data. some images could be missing from the map");
            }

            // Add images to pdf
            foreach ((string cameraId, string imagePath) in _capturedPaths)
            {
                reportCreator.AddImage(imagePath, cameraId + " Images Map", imagesFootnotes);
            }

            if (_missed != "")
            {
                reportCreator.AddImage(_missed, "Missed Or Marked Bad Images Map", imagesFootnotes);
            }

            // Drops "(Line Number, Image Index)" so the overlap maps carry only the remaining
            // footnotes.
            imagesFootnotes.RemoveAt(0);

            foreach ((string cameraId, string imagePath) in _overlapPaths)
            {
                reportCreator.AddImage(imagePath, cameraId + " Overlap Map", imagesFootnotes);
            }

            // Charts and tables are built only for long reports; a short report holds just the
            // maps.
            if (_postFlightEventGroup.MissionReportType.Data == MissionDebriefTypes.Long)
            {
                Logger.LogDebug("Adding charts to pdf");
                UpdateProgress("Adding charts to pdf..", _progressStep);
                reportCreator.AddParagraph("Charts");

                // Only the first charted line starts a new page; later lines follow on without a
                // break.
                bool shouldAddPageBreak = true;
                DistanceUnit distanceUnit = _postFlightEventGroup.DistanceDisplayUnit.Data;
                DistanceUnit altUnit = _postFlightEventGroup.AltitudeDisplayUnit.Data;
                string distUnitName = StandardToUiUnitConverter.GetDistanceUnitFullName(distanceUnit); //distance unit display name
                string altUnitName = StandardToUiUnitConverter.GetDistanceUnitFullName(altUnit); //altitude unit display name
                int pitchLimit = _postFlightEventGroup.PitchChartLimit.Data;
                int rollLimit = _postFlightEventGroup.RollChartLimit.Data;

                List<string> gpsWeeksStart = new List<string>();
                List<string> gpsWeeksEnd = new List<string>();
                List<string> firstGPSEIDs = new List<string>();
                List<string> lastGPSEIDs = new List<string>();
                List<string> errorEIDs = new List<string>();
                // Lines without a usable image timeline are removed after the loop, not inside it,
                // because the loop is enumerating the same collection.
                List<MissionExecution.LoggedLine> badLines = new List<MissionExecution.LoggedLine>();
                foreach (MissionExecution.LoggedLine loggedLine in _mission.LoggedLines)
                {
                    _cancelCreation?.Token.ThrowIfCancellationRequested();

                    // Skip exceptions
                    if (loggedLine.Info == null)
                    {
                        continue;
                    }

                    MissionExecution.LoggedLineInfo ll = loggedLine.Info;
                    (int[] times, int[] indices) = FindImagesTimeline(loggedLine);
                    // A line needs at least two distinct image indices to get charts; otherwise it
                    // goes to badLines and leaves all four table columns.
                    if ((times, indices).Equals(default(ValueTuple<int[], int[]>)) || indices.Length < 2)
                    {
                        badLines.Add(loggedLine);
                        continue;
                    }
                    // Holds the line id as the row header of the times table; it is filled only
                    // for lines that are kept, which matches the rows of the time columns.
                    gpsWeeksStart.Add($"{ll.Id}");
                    // Images with EventId 0 are ignored; first and last follow Images.Values
                    // order, and "?" fills the cell when no image has an event id.
                    BasicLogLineParser.LoggedImage firstPictured = loggedLine.Images.Values.Where(c => c.EventId != 0).FirstOrDefault();
                    BasicLogLineParser.LoggedImage lastPictured = loggedLine.Images.Values.Where(c => c.EventId != 0).LastOrDefault();
                    if (firstPictured != null)
                    {
                        firstGPSEIDs.Add($"{firstPictured.EventId}");
                    }
                    else
                    {
                        firstGPSEIDs.Add("?");
                    }
                    if (lastPictured != null)
                    {
                        lastGPSEIDs.Add($"{lastPictured.EventId}");
                    }
                    else
                    {
                        lastGPSEIDs.Add($"?");
                    }

                    // Add line title; the first line starts a new page
                    reportCreator.AddParagraphTitle($"Line {ll.Id} - {ll.Start.GPSHours:D2}:{ll.Start.GPSMinutes:D2}", shouldAddPageBreak);
                    shouldAddPageBreak = false;

                    // Create charts
                    // Orientation
                    reportCreator.AddChart("Pitch", ll.Pitch.ToArray(), times, indices, 0, -pitchLimit, pitchLimit, pitchLimit / 2d, "Degrees");
                    reportCreator.AddChart("Roll", ll.Roll.ToArray(), times, indices, 0, -rollLimit, rollLimit, rollLimit / 2d, "Degrees");
                    // Yaw and ground track are centred on the rounded ground track target ±10°; a
                    // target of 87.6 gives 88, with a range of 78 to 98 in steps of 5.
                    double avgYawTarget = Math.Round(ll.GroundTrackTarget);
                    reportCreator.AddChart("Yaw", ll.Yaw.ToArray(), times, indices, avgYawTarget, Math.Round(avgYawTarget - 10), Math.Round(avgYawTarget + 10), 5, "Degrees");
                    reportCreator.AddChart("Ground Track", ll.GroundTrack.ToArray(), times, indices, avgYawTarget, Math.Round(avgYawTarget - 10), Math.Round(avgYawTarget + 10), 5, "Degrees");

                    // Altitude
                    var avgAltitude = Math.Round(StandardToUiUnitConverter.GetDistance(ll.AltitudeTarget, altUnit));
                    double[] altitudeValues = ll.Altitude.Select(alt => StandardToUiUnitConverter.GetDistance(alt, altUnit)).ToArray();
                    reportCreator.AddChart("Altitude", altitudeValues, times, indices, avgAltitude, Math.Round(avgAltitude - 200), Math.Round(avgAltitude + 200), 100, altUnitName);

                    // Statistics
                    var statDistAvg = Math.Round(StandardToUiUnitConverter.GetDistance(ll.DistanceAvg, distanceUnit), 1);
                    var statDistMax = Math.Round(StandardToUiUnitConverter.GetDistance(ll.DistanceMax, distanceUnit), 1);
                    var statDistStdev = Math.Round(StandardToUiUnitConverter.GetDistance(ll.DistanceStdev, distanceUnit), 1);
                    // The mean altitude in display units minus the rounded target, to one decimal;
                    // a mean of 123.46 against a target of 120 gives 3.5.
                    var statAlt = Math.Round(StandardToUiUnitConverter.GetDistance(ll.Altitude.Average(), altUnit) - avgAltitude, 1);
                    string[] columnNames = { "Average Horizontal Distance From Line", "Maximum Horizontal Distance From Line", "Standard Deviation Of Horizontal Distance From Line", "Avarage Vertical Distance From Line" };
                    string[] columnValues = { $"{statDistAvg} {distUnitName}", $"{statDistMax} {distUnitName}", $"{statDistStdev} {distUnitName}", $"{statAlt} {altUnitName}" };
                    reportCreator.Add2ColTable("Statistics", columnNames, columnValues);

                }
                foreach (var badLine in badLines)
                {
                    _mission.LoggedLines.Remove(badLine);
                }

                string[] startLineTimes;
                string[] endLineTimes;
                // UTC style prints each line's start and end as hh:mm:ss from the GPS time fields.
                if (_postFlightEventGroup.LineExecutionTimesStyle.Data == LinesTimeStyle.UTC)
                {
                    startLineTimes = _mission.LoggedLines
                        .Where(l => l.Info != null).Select(item => $"{item.Info.Start.GPSHours:D2}:{item.Info.Start.GPSMinutes:D2}:{item.Info.Start.GPSSeconds:D2}")
                        .ToArray();
                    endLineTimes = _mission.LoggedLines
                        .Where(l => l.Info != null).Select(item => $"{item.Info.End.GPSHours:D2}:{item.Info.End.GPSMinutes:D2}:{item.Info.End.GPSSeconds:D2}")
                        .ToArray();
                }
                else
                {
                    // The first remaining line with Info decides the time format for all rows. First()
                    // throws if every line was removed as bad, which sends the run to the failure
                    // branch.
                    BasicLogLineParser.Time loggedTime = _mission.LoggedLines.First(l => l.Info != null).Info.Start;
                    if (loggedTime.GpsWeeks != 0)
                    {
                        startLineTimes = _mission.LoggedLines.Where(l => l.Info != null).Select(item => item.Info.Start.GpsWeeks + ":" + item.Info.Start.GPSWeekSeconds).ToArray();
                        endLineTimes = _mission.LoggedLines.Where(l => l.Info != null).Select(item => item.Info.End.GpsWeeks + ":" + item.Info.End.GPSWeekSeconds).ToArray();
                    }
                    else
                    {
                        startLineTimes = _mission.LoggedLines.Where(l => l.Info != null).Select(item => item.Info.Start.ToWeeksSeconds()).ToArray();
                        endLineTimes = _mission.LoggedLines.Where(l => l.Info != null).Select(item => item.Info.End.ToWeeksSeconds()).ToArray();
                    }
                }

                string[] columns = { "Line Number", "Start", "End", "First GPS EID", "Last GPS EID" };
                string tableTitle = "Times " + (_postFlightEventGroup.LineExecutionTimesStyle.Data == LinesTimeStyle.UTC ? "UTC" : "Weeks:Seconds");
                reportCreator.AddParagraphTitle("Lines Execution Times", false);
                // The row headers are the line ids and the value columns are start, end and first
                // and last event ids, all built from the same kept lines in the same order.
                reportCreator.AddTable(tableTitle, gpsWeeksStart.ToArray(), columns, new List<string[]> { startLineTimes, endLineTimes, firstGPSEIDs.ToArray(), lastGPSEIDs.ToArray() });
                // Images the viewport marked bad are listed by camera name, then line, then index
                // in line, with relative column widths of 3, 3 and 7.
                if (_viewport.BadImages != null && _viewport.BadImages.Any())
                {
                    IOrderedEnumerable<FlightImage> badImages = _viewport.BadImages.OrderBy(i => i.Configuration.Name).ThenBy(i => i.LineNumber).ThenBy(i => i.NumberInLine);
                    string[] columns1 = { "Line Number", "Number In Line", "Image Id" };
                    if (badImages != null)
                    {
                        string[] lines = badImages.Select(i => $"{i.LineNumber}").ToArray();
                        string[] numbersInLine = badImages.Select(i => $"{i.NumberInLine}").ToArray();
                        string[] imageIds = badImages.Select(i => $"{i.ImageID} ({i.Configuration.Name} Camera)").ToArray();
                        List<string[]> values = new List<string[]>() { numbersInLine, imageIds };
                        reportCreator.AddParagraphTitle("Images That Had Errors in Footprints", false);
                        reportCreator.AddTable($"{lines.Length} images. Occurred because of incomplete elevation data", lines, columns1, values, new List<double>() { 3, 3, 7 });
                    }
                }

                // Add list of images within the area of interest to the PDF report
                if (_reportImages != null)
                {
                    // Images inside the area of interest get one table per camera name, showing
                    // line, index and raw file path, with "" when no path is known.
                    List<FlightImage> imagesInROI = _reportImages.Where(img => img.IsInROI).ToList();
                    if (imagesInROI != null && imagesInROI.Count > 0)
                    {
                        // Group images by camera configuration
                        var imagesByCameraConfig = imagesInROI.GroupBy(img => img.Configuration.Name);
                        string[] columns2 = { "Line Number", "Number In Line", "File" };

                        // Add images grouped by camera configuration
                        foreach (var cameraConfigGroup in imagesByCameraConfig)
                        {
                            var lines = cameraConfigGroup.Select(img => $"{img.LineNumber}").ToArray();
                            var numbersInLine = cameraConfigGroup.Select(img => $"{img.NumberInLine}").ToArray();
                            var rawFilePaths = cameraConfigGroup.Select(img => img.RawFilePath ?? "").ToArray();
                            List<string[]> values = new List<string[]>() { numbersInLine, rawFilePaths };

                            reportCreator.AddParagraphTitle($"Images Within Area Of Interest - {cameraConfigGroup.Key} Camera", false);
                            reportCreator.AddTable($"{lines.Length} images", lines, columns2, values);
                        }
                    }
                }

            }
            // Adds step × step progress units here: 36 for a long report, 121 for a short one.
            UpdateProgress("Finish up..", _progressStep * _progressStep);
            // The document is saved only here, so a cancel or failure earlier leaves no finished
            // PDF path to open.
            string fullpath = reportCreator.CloseDocument();
            Logger.LogDebug("saved report pdf {0}", fullpath);
            return fullpath;
        }

        /// <summary>
        /// Maps each distinct image index on a line to a sample position on the line's pitch
        /// series, so the charts can mark where each image was taken. The earliest capture time for
        /// that index is offset from the line start and clamped to the line's duration. It is then
        /// scaled to the range 0 to Pitch.Count − 1 and truncated, and results come back in order
        /// of first appearance.
        /// </summary>
        private (int[], int[]) FindImagesTimeline(MissionExecution.LoggedLine loggedLine)
        {
            var startTime = loggedLine.Info.Start.ToDateTime(DateTimeKind.Utc);
            double totalMillSeconds = (loggedLine.Info.End.ToDateTime(DateTimeKind.Utc) - startTime).TotalMilliseconds;
            List<int> times = new List<int>();
            List<int> indices = new List<int>();

            foreach (var loggedImage in loggedLine.Images.Values)
            {
                // Several images can share an index in the line, for example one per camera; only
                // the first occurrence is kept.
                if (indices.Contains(loggedImage.NumInLine))
                {
                    continue;
                }

                // A 100 s line with 51 pitch samples and an image at 37 s gives 0.37 × 50 = 18.5.
                double relativeTime = Math.Max((new DateTime(loggedLine.Images.Values.Where(cap => cap.NumInLine == (loggedImage.NumInLine)).Min(cap => cap.Time.ToDateTime(DateTimeKind.Utc).Ticks)) - startTime).TotalMilliseconds, 0);
                relativeTime = Math.Min(relativeTime, totalMillSeconds);
                relativeTime /= totalMillSeconds;
                relativeTime *= loggedLine.Info.Pitch.Count - 1;
                // ToZero truncates, so the 18.5 in the example becomes sample 18.
                times.Add((int)Math.Round(relativeTime, 0, MidpointRounding.ToZero));
                indices.Add(loggedImage.NumInLine);
            }

            return (times.ToArray(), indices.ToArray());
        }

        /// <summary>
        /// Update the progress bar and steps
        /// </summary>
        /// <param name="text"></param>
        private void UpdateProgress(string text, int step = 0, bool bypassThrowIfCancel = false)
        {
            if (!bypassThrowIfCancel)
            {
                if (_cancelCreation.IsCancellationRequested)
                {
                    Logger.LogDebug("");
                }
                _cancelCreation?.Token.ThrowIfCancellationRequested();
            }

            _postFlightViewModel.ProgressText = text;
            if (step != 0)
            {
                _postFlightViewModel.IncrementProgress = step;
            }
        }
    }
}
