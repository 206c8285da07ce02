/*
 * Drives the project selection screen. It mirrors ProjectManager's projects into a bindable list
 * of ProjectViewModel items and tracks the selected index. Its buttons add, remove, open or fly a
 * project, or open the settings, license and replan views through OnOpenViewDelegate. Each
 * project's flight-plan validity event is subscribed through a DataEventDispatcher bound to the
 * constructing thread's dispatcher, so HandleDataEvent runs there and refreshes the selected
 * project's status message. Changing Index makes that project current in ProjectManager and
 * updates the button-state flags. Adding a project checks the folder, rejects a duplicate name or
 * folder, handles the region-of-interest file, then registers the project and rebuilds the list.
 */
using System;
using System.Windows.Threading;
using iXFlight.ProjectManagement;
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Logics;
using iXFlight.UiReplan;
using iXFlight.FlightManagement.Plan.PopupROI;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using P1WindowsFoundation.Window;
using System.IO;
using System.Linq;
using Caliburn.Micro;
using iXFlight.Diagnostics;
using iXFlight.Replan;

namespace iXFlight.UiSelectProject
{
    class SelectProjectViewModel : ClosableViewModel, IDataEventHandler
    {
        SelectROIDialogViewModel _selectROIDialogViewModel;
        public string ToolTipFlyProject { get; } = "Open the project and start flight";
        public string ToolTipDeleteCachedData { get; } = "Delete all cached data from the plan folder";
        public string ToolTipAddProject { get; } = "Add a project to the project list by selecting a folder with a valid flightplan";
        public string ToolTipRemoveProject { get; } = "Remove a project from the list. No folders are deleted on the harddrive";
        public string ToolTipSettings { get; } = "View and change settings";
        public string ToolTipExit { get; } = "Exit the program";

        public SelectProjectViewModel(ProjectManager projectManager, PropertyChangedBase settings2Workplace, PropertyChangedBase licenseWorkplace,
            ReplanViewModel replanWorkspace, FlightControlEventGroup flightControlEventGroup, DataEvent<bool> testMode, Action onOpenProject) : base("Close")
        {
            _settings2Workplace = settings2Workplace;
            _licenseWorkplace = licenseWorkplace;            
            _replanWorkspace = replanWorkspace;
            _projectManager = projectManager;
            _flightControlEventGroup = flightControlEventGroup;
            _testMode = testMode;

            // Events passed through this dispatcher are handled on the thread that constructed the
            // view model, at Normal priority.
            _dispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
            _onOpenProject = onOpenProject;

            ProjectList = new BindableCollection<ProjectViewModel>();

            // The list is built before the loop below, which needs its items to subscribe to each
            // project's validity event.
            UpdateProjectList();

            foreach (var projectViewModel in ProjectList)
            {
                if (projectViewModel?.FlightPlanFolder != null)
                {
                    Subscribe(projectViewModel.FlightPlanFolder);
                }
            }
        }

        public void Subscribe(string flightPlanFolder)
        {
            // An unknown folder is logged as an error and skipped without subscribing.
            var projectViewModel = _projectManager.GetProject(flightPlanFolder);
            if (projectViewModel == null)
            {
                Logger.LogError($"SelectProjectViewModel: tried to subscribe to an invalid flight plan folder event group. {flightPlanFolder}");
                return;
            }
                
            // Client id 0 routes these events to the kIsFlightValid branch of HandleDataEvent.
            projectViewModel.FlightPLanEventGroup.IsFlightPlanValid.Subscribe(_dispatcher, (int) EventId.kIsFlightValid);
        }

        /// <summary>
        /// -1 means no project is selected.
        /// </summary>
        private int _index = -1;
        public int Index
        {
            get => _index;
            set
            {
                // An in-range value makes that project current and enables the report and remove
                // actions. An out-of-range value such as -1 only clears the flags and leaves
                // ProjectManager's current project unchanged.
                _index = value;
                if ((_index >= 0) && (_index < ProjectList.Count))
                {
                    var projectViewModel = ProjectList[_index];
                    _projectManager.SetCurrentProject(projectViewModel.ProjectName);
                    IsReportAvailable = projectViewModel.WasExecuted;
                    IsProjectSelected = true;
                    IsRemoveProjectButtonEnabled = true;
                }
                else
                {
                    IsReportAvailable = false;
                    IsProjectSelected = false;
                    IsRemoveProjectButtonEnabled = false;
                }

                NotifyOfPropertyChange(() => Index);
            }
        }

        // ---------- Inherited form IDataEventHandler ----------
        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            switch (clientId)
            {
                case (int)EventId.kIsFlightValid:
                    // Whichever project's validity changed, only the selected project's status is
                    // refreshed.
                    OnPreflightCheck();
                    break;

                case -1:
                    UpdateProjectList();
                    break;
            }
        }

        public void OpenProjectFolder(string projectFolder)
        {
            // The folder must already be known to ProjectManager, because the project returned
            // below is used without a null check.
            Subscribe(projectFolder);

            var project = _projectManager.GetProject(projectFolder);
            _projectManager.SetCurrentProject(project.ProjectName);
        }

        public bool IsProjectSelected
        {
            get => _isProjectSelected;
            set
            {
                _isProjectSelected = value;
                NotifyOfPropertyChange(() => IsProjectSelected);
            }
        }

        public bool IsReportAvailable
        {
            get => _isReportAvailable;
            set
            {
                _isReportAvailable = value;
                NotifyOfPropertyChange(() => IsReportAvailable);
            }
        }

        public bool IsRemoveProjectButtonEnabled
        {
            get => _isRemoveProjectButtonEnabled;
            set => Set(ref _isRemoveProjectButtonEnabled, value);
        }

        public BindableCollection<ProjectViewModel> ProjectList { get; private set; }

        void UpdateProjectList(bool forceUpdate = false)        
        {
            if (_projectManager.Projects.Count < 0) return; // there are no projects to show
            
            // save the name of the current project
            var currentProjectName = "";
            // Only a selection inside the list is kept; otherwise the selection falls back to -1
            // below.
            if ((ProjectList.Count != 0) && (Index > -1) && (Index < ProjectList.Count))
            {
                // The name is saved because the list is rebuilt below, and it is used to find the
                // same project again.
                currentProjectName = ProjectList[Index].ProjectName;
            }

            // get all projects from the project manager
            var temp = _projectManager.Projects;

            // Rebuild the whole view model
            ProjectList.Clear();

            var indx = 0;
            // Each entry's Key is compared with the saved name, so the selection follows the
            // project, not its position: if the selected project was at index 2 and an earlier one
            // was removed, Index becomes 1. Each match goes through the Index setter, which also
            // makes the project current again.
            foreach (var item in temp!)
            { 
                var viewModel = new ProjectViewModel(item.Value);
                ProjectList.Add(viewModel);

                if (item.Key == currentProjectName)
                {
                    Index = indx;
                }
                
                ++indx;
            }

            // When there was no in-range selection before, the rebuilt list comes back with
            // nothing selected and the button flags cleared.
            if (currentProjectName == "")
            {
                Index = -1;
            }

            // The Index setter only notifies when it runs; these calls refresh the bindings even
            // when no project matched.
            NotifyOfPropertyChange("ProjectList");
            NotifyOfPropertyChange("Index");
        }

        // ---------- Public Methods ----------
        public void OnFlyProject()
        {
            OnOpenProject();
        }

        public void OnOpenProjectFailed(string message)
        {
            // Reads the raw _index, so a project must be selected when a load failure is reported.
            var projectViewModel = ProjectList[_index];
            projectViewModel.LoadFailed = true;
            ProjectNotyfyAll(projectViewModel);

            PopupMessage.Show("Error", $"Unable to load project {ProjectList[_index].FlightPlanFolder}\r\n{message}");
        }

        public void OnPreflightCheck()
        {
            // The status comes from ProjectManager's current project, which the Index setter keeps
            // in step with the selected list entry.
            if ((_index >= 0) && (_index < ProjectList.Count) && (_projectManager.CurrentProject != null))
            {
                if (_projectManager.CurrentProject.FlightPLanEventGroup.IsFlightPlanValid.Data)
                {
                    ProjectList[_index].StatusMessage = "";
                }
                else
                {
                    ProjectList[_index].StatusMessage = "Is Flightplan Valid?";
                }

                ProjectNotyfyAll(ProjectList[_index]);
            }
        }

        public void OnOpenProject()
        {
            _onOpenProject.Invoke();
        }

        public void OpenProjectViewWorkplace()
        {
            OnOpenViewDelegate?.Invoke(_replanWorkspace);
        }

        public void OnAddProject()
        {
            var openFileDialog = new System.Windows.Forms.FolderBrowserDialog();
            openFileDialog.ShowNewFolderButton = false;                     
            // Any result other than OK, such as Cancel, returns without changing anything.
            if (openFileDialog.ShowDialog().ToString() != "OK")
            {                
                return;
            }

            var folder = openFileDialog.SelectedPath;
            
            if (!FlightManager.IsProjectFolderValid(folder))
            {
                PopupMessage.Show("Adding project failed", $"Invalid project folder: {folder}");
                return;
            }   
            
            // The project name is the last path segment after the final backslash, so
            // C:\Data\PlanA gives PlanA.
            var name = openFileDialog.SelectedPath.Substring(openFileDialog.SelectedPath.LastIndexOf('\\') + 1);

            if (ProjectList.Any(item => item.ProjectName == name))
            {
                PopupMessage.Show("Adding project failed", $"Project with the same name is already added:\r\n{name}");
                return;
            }
            
            if (ProjectList.Any(prj => prj.FlightPlanFolder == folder))
            {
                PopupMessage.Show("Adding project failed", $"Project with the same folder is already added:\r\n{folder}");
                return;
            }
            
            // This prepares the shared region-of-interest dialog and may show it; the project is
            // then added whatever the user does in the dialog.
            RegionOfInterestVerification(folder);

            Subscribe(folder); 

            _projectManager.AddProject(folder);

            // The list is rebuilt from ProjectManager, so the new entry appears and the previous
            // selection is kept by name.
            UpdateProjectList();
        }

        public void OnRemoveProject()
        {
            if (Index >= 0)
            {
                // The removal runs only in the Yes callback and reads Index at that moment.
                PopupMessage.ShowYesNo("Wait", "Are you sure you want to remove this project?", () =>
                {
                    var currentProjectView = ProjectList.ElementAt(Index);
                    _projectManager.DeleteProject(currentProjectView.ProjectName);

                    UpdateProjectList();
                });
            }
        }

        public void OnSettings()
        {
            OnOpenViewDelegate?.Invoke(_settings2Workplace);
        }

        public void OnDiagnosticsLogs()
        {
            DiagnosticLogsExport.ExportLogs();
        }

        public void OnLicense()
        {
            OnOpenViewDelegate?.Invoke(_licenseWorkplace);
        }

        public void OnExit()
        {
            OnClose();            
        }

        void RegionOfInterestVerification(string folder)
        {
            string roiFile = null;
            try
            {
                // Only the file name is compared, with an exact case-sensitive match; a failed
                // directory listing is logged and treated as no file.
                roiFile = Directory.GetFiles(folder).FirstOrDefault(@file => Path.GetFileName(@file) == "ROI.txt");
            }
            catch (Exception e)
            {
                Logger.LogWarning($"SelectProjectViewModel: failed searching for {folder}\\ROI.txt. {e.Message}");
            }
            
            if (roiFile == null)
            {
                // Without an ROI file the dialog only gets the folder; with one, the file content
                // is also passed in as the preselected value.
                SelectROIDialogViewModel.Folder = folder;
            }
            else
            {
                // read the roi name from it
                try
                {
                    // The whole file content, including any trailing newline, is passed on as it
                    // is.
                    var namePart = File.ReadAllText(Path.Combine(folder, "ROI.txt"));
                    SelectROIDialogViewModel.Folder = folder;
                    SelectROIDialogViewModel.SetSelectedValue(namePart);                    
                }
                catch (Exception e)
                {
                    Logger.LogWarning($"SelectProjectViewModel: failed reading {folder}\\ROI.txt. {e.Message}");
                }
            }

            // The dialog is shown only when DTM and ROI are required; otherwise the values just
            // stay on the shared dialog model.
            if (_flightControlEventGroup.RequireDtmAndRoi.Data)
            {
                PopupMessage.ShowOkWithContent("Please Select Area Of Interest Shapefile", SelectROIDialogViewModel);
            }
        }

        // notifies all property of a project
        void ProjectNotyfyAll(ProjectViewModel project)
        {
            // These property names are passed as strings, so they must match ProjectViewModel's
            // property names for the bindings to refresh.
            project.NotifyOfPropertyChange("DateCreated");
            project.NotifyOfPropertyChange("DateModified");
            
            project.NotifyOfPropertyChange("LoadFailed");
            project.NotifyOfPropertyChange("WasExecuted");
            project.NotifyOfPropertyChange("StatusMessage");
        }

        /// <summary>
        /// Created on first access and reused for every later add, so each add overwrites the
        /// previous folder.
        /// </summary>
        public SelectROIDialogViewModel SelectROIDialogViewModel => _selectROIDialogViewModel ??= new SelectROIDialogViewModel();

        #region private members

        enum EventId
        {
            kIsFlightValid = 0
        }

        private readonly PropertyChangedBase _settings2Workplace;
        private readonly PropertyChangedBase _licenseWorkplace;
        private readonly ReplanViewModel _replanWorkspace;

        private bool _isProjectSelected;
        private bool _isRemoveProjectButtonEnabled;
        private bool _isReportAvailable;

        private DataEvent<bool> _testMode;

        private readonly DataEventDispatcher _dispatcher;
        private readonly Action _onOpenProject;
        private readonly ProjectManager _projectManager;
        private readonly FlightControlEventGroup _flightControlEventGroup;

        #endregion
    }
}
