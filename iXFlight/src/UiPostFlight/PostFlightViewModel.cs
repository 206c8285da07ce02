/*
 * Backs the post-flight screen where executions are picked and a report or zip is started. The
 * execution list is rebuilt on assignment, with a leading Select All row when there is more than
 * one entry, and any selection change updates the selected count and the generate button. Option
 * properties translate between the strings shown in the view and values stored in
 * PostFlightEventGroup data events. The generate commands disable the button, reset progress and
 * raise an event for whoever does the work. Progress then arrives through Progress or
 * IncrementProgress, FinishedReportGeneration restores the idle state, and while progress is
 * nonzero the close button cancels instead of closing.
 */
using System.Collections.Generic;
using System.Windows;
using Caliburn.Micro;
using iXFlight.EventGroups;
using iXFlight.ProjectManagement;
using VelvaTo.FlightManagement.PostFlight.LogLineParsers;
using P1Infrastructure.Logging;
using P1WindowsFoundation.Utils;
using P1WindowsFoundation.Window;
using EngineUtils;
using System.Linq;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using BasicLogLineParser = VelvaTo.FlightManagement.PostFlight.LogLineParsers.BasicLogLineParser;

namespace iXFlight.UiPostFlight
{
    internal class PostFlightViewModel : ClosableViewModel
    {
        #region Variables

        private string _projectName;
        private string _projectDirectory;

        /// <summary>
        /// Upper bound for the progress bar; Progress itself is not clamped to it.
        /// </summary>
        public int MaxProgress { get; set; } = 100;

        private int _progress;

        public string[] ReportTypeOptions { get; } = new[] { "Long", "Short" };
        public string[] BackgroundTypeOptions { get; } = new[] { "Geo Tiff", "Project Area" };
        private string[] _backgroundTiffMapOptions;
        public string[] LineTimesTypeOptions { get; } = new[]{ "GPS UTC", "Weeks:Seconds" };
        /// <summary>
        /// Cache behind LimitOptions, filled on first read.
        /// </summary>
        public List<string> _LimitOptions;

        private string _progressText = "";
        private BindableCollection<Execution> _executions;

        private bool _generateButtonEnabled = true;
        private string _closeButtonTitle;
        private PostFlightEventGroup _postFlightEventGroup;
        private readonly GpsPortSettingsEventGroup _gpsPortSettingsEventGroup;
        private readonly ProjectManager _projectManager;

        #endregion

        #region Events

        /// <summary>
        /// Handlers return a Task, but the commands below do not await it; the optional parameters
        /// are never passed there, so their defaults apply.
        /// </summary>
        public delegate Task StartReportGeneration(
            string name, List<Execution> executions,
            string projectDir, string destinationFolder,
            CancellationTokenSource cancellation = null,
            bool showWhenFinished = true);

        public event StartReportGeneration OnStartReportGeneration;

        public delegate Task StartZipGeneration(
            string name,
            List<Execution> executions,
            string projectDir,
            Project project,
            bool skipSysInfo = false,
            CancellationTokenSource cancellation = null,
            bool openFile = true);
            
        public event StartZipGeneration OnStartZipGeneration;

        #endregion

        #region Commands

        public void OnGenerateReport()
        {
            // Rows whose time text contains "All" are the Select All entry and are dropped, so
            // only real executions are passed on.
            var selectedExecutions = Executions
                .Where(s => s.IsSelected)
                .Where(s => !s.TimeStr.Contains("All"))
                .ToList();

            // With nothing selected only a message is shown; the button and progress stay as they
            // were.
            if (selectedExecutions.Count == 0)
            {
                PopupMessage.Show("Wait", "Please select at least one mission execution");
                return;
            }

            // The button stays disabled until FinishedReportGeneration or ClearData runs
            // ValidateNeededData again.
            GenerateButtonEnabled = false;
            ClearProgress();

            // The report goes to the current project's documents reports folder; the remaining
            // parameters keep their defaults.
            var currentProject = _projectManager.CurrentProject;
            OnStartReportGeneration?.Invoke(
                ProjectName,
                selectedExecutions,
                ProjectDirectory,
                currentProject.DocumentsReportsFolder);
        }
        
        /// <summary>
        /// Same selection rule as OnGenerateReport, but it awaits its dialogs and may ask for
        /// confirmation first.
        /// </summary>
        public async void OnGenerateZip()
        {
            var selectedExecutions = Executions
                .Where(s => s.IsSelected)
                .Where(s => !s.TimeStr.Contains("All"))
                .ToList();

            if (selectedExecutions.Count == 0)
            {
                await PopupMessage.Show("Wait", "Please select at least one mission execution");
                return;
            }

            bool startExport = true;
            // While the GPS logging flag is set, the user must confirm; the cancel callback clears
            // startExport, so nothing below runs.
            if (_gpsPortSettingsEventGroup.GpsApplanixLoggingIsRunning.Data)
            {
                await PopupMessage.ShowOKCancel("Attention", "Creating the report stops GPS data collection in iX Flight Pro.\r\nCollection of data on the Applanix GNSS device is not effected.\r\nClick 'OK' to generate the report or 'Cancel' to stop generating the report", null, () => startExport = false);
            }

            if (startExport)
            {
                GenerateButtonEnabled = false;
                ClearProgress();

                var currentProject = _projectManager.CurrentProject;
                // The zip receives the project object itself rather than a destination folder.
                OnStartZipGeneration?.Invoke(
                    ProjectName,
                    selectedExecutions,
                    ProjectDirectory,
                    currentProject);
            }
        }

        #endregion

        /// <summary>
        /// The close button reads "Cancel" while a report or zip is being made: then it cancels
        /// that run; otherwise it closes the screen.
        /// </summary>
        public void OnCloseOrCancel()
        {
            // Progress of 0 is the idle state, the same test the Progress setter uses to label the
            // button Close.
            if (Progress == 0)
            {
                OnClose();
            }
            else
            {
                // Only signals the cancel event; progress, label and button are not reset here.
                _postFlightEventGroup.CancelPostFlightOperation.Signal();
            }
        }

        public PostFlightViewModel(
            PostFlightEventGroup postFlightEventGroup, 
            GpsPortSettingsEventGroup gpsPortSettingsEventGroup,
            ProjectManager projectManager)
            : base("Close")
        {
            _projectManager = projectManager;
            _postFlightEventGroup = postFlightEventGroup;
            _gpsPortSettingsEventGroup = gpsPortSettingsEventGroup;
        }

        /// <summary>
        /// Resets progress, recomputes the button state and refreshes the count and long-report
        /// bindings.
        /// </summary>
        public void ClearData()
        {
            ClearProgress();
            ValidateNeededData();
            NotifyOfPropertyChange("SelectedExecutionsCount");
            NotifyOfPropertyChange(nameof(IsLongReport));
        }

        /// <summary>
        /// Clearing progress turns the label back to Close, and the button is enabled again only if
        /// something is still selected.
        /// </summary>
        public void FinishedReportGeneration()
        {
            ClearProgress();
            ValidateNeededData();
        }

        void ClearProgress()
        {
            // The Progress setter already refreshes visibility and the close button label; the
            // notification below repeats that for visibility.
            Progress = 0;
            ProgressText = "";
            NotifyOfPropertyChange(nameof(ProgressBarVisibility));
        }

        void ValidateNeededData()
        {
            // Enables generation only when at least one real execution is selected.
            if (GetSelectedExecutionsCount() > 0)
            {
                GenerateButtonEnabled = true;
                return;
            }

            GenerateButtonEnabled = false;
        }

        int GetSelectedExecutionsCount()
        {
            // Counts selected rows that are not the Select All entry; a null list counts as 0.
            return Executions?.Where(e => !e.TimeStr.Contains("All") && e.IsSelected).Count() ?? 0;
        }

        #region Values

        public string ProjectName 
        {
            get { return _projectName; }
            set { Set(ref _projectName, value); }
        }

        public string ProjectDirectory 
        { 
            get { return _projectDirectory; }
            set { Set(ref _projectDirectory, value); }
        }

        public string ProgressText
        {
            get { return _progressText; }
            set { Set(ref _progressText, value);} 
        }

        /// <summary>
        /// Write-only step: with Progress at 30, assigning 5 makes it 35 and runs the full Progress
        /// setter.
        /// </summary>
        public int IncrementProgress
        {
            set { Progress += value; }
        }

        public int Progress 
        { 
            get { return _progress; }
            // Visibility and the button label are refreshed even when the value is unchanged, so
            // the title always matches Progress: 0 gives Close, anything else Cancel.
            set 
            { 
                Set(ref _progress, value);
                NotifyOfPropertyChange(nameof(ProgressBarVisibility));
                CloseButtonTitle = Progress == 0 ? "Close" : "Cancel";
            }
        }

        public Visibility ProgressBarVisibility
        {
            get
            {
                return Progress == 0 ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public bool GenerateButtonEnabled
        {
            get { return _generateButtonEnabled; }
            set { Set(ref _generateButtonEnabled, value); }
        }

        public string CloseButtonTitle
        {
            get { return _closeButtonTitle; }
            private set { Set(ref _closeButtonTitle, value); }
        }

        /// <summary>
        /// The getter always returns -1 and the setter raises a change for it, so the list's
        /// selection is cleared after every click, and clicking the same row again toggles it
        /// again.
        /// </summary>
        public int ExecutionSelectedIndex
        {
            get
            {
                return -1;
            }
            set
            {
                // Indexes outside the list, including the -1 written back after the reset, skip
                // the toggle but still refresh the count and button.
                if (Executions.Count > 0 && value > -1 && value < Executions.Count)
                {
                    var clickedItem = Executions[value];
                    clickedItem.IsSelected = !clickedItem.IsSelected;
                    // For the Select All row, every row including itself takes its new state; that
                    // row also has its own handler from the Executions setter, and the label
                    // written here is the last one applied.
                    if (clickedItem.TimeStr.Contains("All"))
                    {
                        foreach (var item in Executions)
                        {
                            item.IsSelected = clickedItem.IsSelected;
                        }
                        clickedItem.TimeStr = clickedItem.IsSelected ? "Remove All" : "Select All";
                    }
                }
                NotifyOfPropertyChange(nameof(ExecutionSelectedIndex));
                NotifyOfPropertyChange(nameof(SelectedExecutionsCount));
                ValidateNeededData();
            }
        }
        public string SelectedExecutionsCount
        {
            get
            {
                return $"{GetSelectedExecutionsCount()} Selected";
            }
        }
        /// <summary>
        /// Reads and writes the event group directly, without raising a change notification of its
        /// own.
        /// </summary>
        public bool IncludeSettings
        {
            get {  return _postFlightEventGroup.IncludeSettings.Data; }
            set { _postFlightEventGroup.IncludeSettings.Data = value; }
        }
        public string ReportType {
            get {
                // An enum value with no matching text shows as "ERROR"; unknown strings in the
                // setter change nothing but still refresh IsLongReport.
                return _postFlightEventGroup.MissionReportType.Data switch
                {
                    MissionDebriefTypes.Short => "Short",
                    MissionDebriefTypes.Long => "Long",
                    _ => "ERROR"
                };
            }
            set
            {
                if (value == "Long")
                {
                    _postFlightEventGroup.MissionReportType.Data = MissionDebriefTypes.Long;
                }
                else if (value == "Short")
                {
                    _postFlightEventGroup.MissionReportType.Data = MissionDebriefTypes.Short;
                }
                NotifyOfPropertyChange(nameof(IsLongReport));
            }
        }
        /// <summary>
        /// Recomputed on each read, so ReportType's setter and ClearData notify for it by name.
        /// </summary>
        public bool IsLongReport => _postFlightEventGroup.MissionReportType.Data == MissionDebriefTypes.Long;

        public string BackgroundType {
            get {
                // Same mapping pattern as ReportType: unmatched values read as "ERROR" and the
                // setter ignores unknown strings.
                return _postFlightEventGroup.GeneratedMapsBackground.Data switch
                {
                    MapsBackground.GeoTiff => "Geo Tiff",
                    MapsBackground.ProjectArea => "Project Area",
                    _ => "ERROR"
                };
            }
            set
            {
                if (value == "Geo Tiff")
                {
                    _postFlightEventGroup.GeneratedMapsBackground.Data = MapsBackground.GeoTiff;
                }
                else if (value == "Project Area")
                {
                    _postFlightEventGroup.GeneratedMapsBackground.Data = MapsBackground.ProjectArea;
                }
            }
        }
        public string[] BackgroundTiffMapOptions
        {
            get { return _backgroundTiffMapOptions; }
            set { 
                Set(ref _backgroundTiffMapOptions, value);
                // Also notifies BackgroundTiffMap, so the bound current map is re-read against the
                // new option list.
                NotifyOfPropertyChange(nameof(BackgroundTiffMap));
            }
        }
        public string BackgroundTiffMap {
            get
            {
                // The stored map name is passed through unchanged and is not checked against
                // BackgroundTiffMapOptions.
                return _postFlightEventGroup.PDFReportSelectedBackgroundMap.Data;
            }
            set
            {
                _postFlightEventGroup.PDFReportSelectedBackgroundMap.Data = value;
            }
        }
        /// <summary>
        /// Built once from ChartLimits: a limit of 10 becomes "±10°", and later changes to
        /// ChartLimits are not picked up.
        /// </summary>
        public List<string> LimitOptions => _LimitOptions ??=
            _postFlightEventGroup.ChartLimits.Select(d => $"±{d}°").ToList();
        public string RollLimit {
            get
            {
                // Formats the stored integer the same way as LimitOptions, so it matches an entry
                // when the value is one of the chart limits.
                return $"±{_postFlightEventGroup.RollChartLimit.Data}°";
            }
            set
            {
                // Only strings from LimitOptions are accepted; the symbols are stripped before
                // parsing, so "±15°" stores 15, and anything else is logged and leaves the limit
                // as it was.
                if (LimitOptions.Contains(value))
                {
                    if (int.TryParse(value.Replace("±", "").Replace("°", ""), out int lim))
                    {
                        _postFlightEventGroup.RollChartLimit.Data = lim;
                    }
                    else
                    {
                        Logger.LogError("PostFlightViewModel: RollLimit - value not int. value=" + value);
                    }
                }
                else
                {
                    Logger.LogError("PostFlightViewModel: RollLimit - value not in list. value=" + value);
                }
            }
        }
        public string PitchLimit
        {
            get
            {
                return $"±{_postFlightEventGroup.PitchChartLimit.Data}°";
            }
            set
            {
                // Same validation and parsing as RollLimit, writing to the pitch limit instead.
                if (LimitOptions.Contains(value))
                {
                    if (int.TryParse(value.Replace("±", "").Replace("°", ""), out int lim))
                    {
                        _postFlightEventGroup.PitchChartLimit.Data = lim;
                    }
                    else
                    {
                        Logger.LogError("PostFlightViewModel: PitchLimit - value not int. value=" + value);
                    }
                }
                else
                {
                    Logger.LogError("PostFlightViewModel: PitchLimit - value not in list. value=" + value);
                }
            }
        }

        public string LineTimesType
        {
            get
            {
                // Maps the time style to its display text; unmatched values read as "ERROR", and
                // the setter ignores strings it does not know.
                return _postFlightEventGroup.LineExecutionTimesStyle.Data switch
                {
                    LinesTimeStyle.UTC => "GPS UTC",
                    LinesTimeStyle.WeeksSeconds => "Weeks:Seconds",
                    _ => "ERROR"
                };
            }
            set
            {
                if (value == "GPS UTC")
                {
                    _postFlightEventGroup.LineExecutionTimesStyle.Data = LinesTimeStyle.UTC;
                }
                else if (value == "Weeks:Seconds")
                {
                    _postFlightEventGroup.LineExecutionTimesStyle.Data = LinesTimeStyle.WeeksSeconds;
                }
            }
        }

        public BindableCollection<Execution> Executions
        {
            get
            {
                return _executions;
            }
            set
            {
                // A null assignment is ignored and keeps the current list.
                if(value != null)
                {
                    // A new collection is built each time, but the rows in it are the caller's own
                    // objects, not copies.
                    var newExecs = new BindableCollection<Execution>();
                    // The Select All row is only added for two or more executions; a single
                    // execution gets no such row.
                    if (value.Count > 1)
                    {
                        var selectAll = new Execution { TimeStr = "Select All", };
                        WeakEventHandler.PropertyChanged(selectAll, this, (prop, d, args) =>
                        {
                            // When this row is toggled, each row in the current list, including
                            // this one, takes its state, and its label flips between Unselect All
                            // and Select All.
                            if(args.PropertyName == nameof(Execution.IsSelected) && args.PropertyName == nameof(Execution.IsSelected))
                            {
                                foreach (var item in d.Executions)
                                {
                                    item.IsSelected = prop.IsSelected;
                                }
                                prop.TimeStr = prop.IsSelected ? "Unselect All" : "Select All";
                            }
                        });
                        newExecs.Add(selectAll);
                    }
                    foreach (var item in value)
                    {
                        // Each real row refreshes the selected count and button whenever its
                        // IsSelected changes, including changes made through the Select All row.
                        WeakEventHandler.PropertyChanged(item, this, (prop, d, args) =>
                        {
                            if(args.PropertyName == nameof(Execution.IsSelected))
                            {
                                d.NotifyOfPropertyChange(nameof(SelectedExecutionsCount));
                                d.ValidateNeededData();
                            }
                        });
                    }
                    // Added after the Select All row, so that row is always at index 0 when
                    // present.
                    newExecs.AddRange(value);
                    Set(ref _executions, newExecs);
                }
            }
        }
        #endregion
    }
}
