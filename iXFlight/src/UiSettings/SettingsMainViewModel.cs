/*
 * Hosts the simple setup tab. Three settings view models become conductor items, and GoToView
 * activates one of them, sets TabNo and copies its ButtonItems into the shared ButtonItems list.
 * Two data events are subscribed through one DataEventDispatcher, using client ids that
 * HandleDataEvent switches on. The project-loaded event turns import and export off while a
 * project is loaded, and the active camera system event rebinds the displayed camera system name.
 * Export checks the installed orientation of each live camera and refuses to export while any of
 * them is empty.
 */
using P1WindowsFoundation.Window;
using System;
using Caliburn.Micro;
using P1Infrastructure.DataEvents;
using VelvaTo.CameraSystem;
using P1Infrastructure.Logging;
using System.Windows.Input;
using iXFlight.EventGroups;

namespace iXFlight.UiSettings
{
    //
    // SettingsMainViewModel: ViewModel
    //
    // dTag: KBC-GUI-FR-SETTINGS-002
    //
    // This class define the Simple setup tab
    //
    internal class SettingsMainViewModel : ClosableViewModel , IDataEventHandler
    {
        /// <summary>
        /// Buttons of the view currently shown, refilled by GoToView on each switch.
        /// </summary>
        public BindableCollection<PropertyChangedBase> ButtonItems { get; set; } = new BindableCollection<PropertyChangedBase>();

        private SettingsViewBase _settingsViewModel;
        private SettingsViewBase _allCamerasSettingsViewModel;
        private SettingsViewBase _cameraSystemsViewModel;
        private iXFlight.UiCredits.UiCreditsViewModel _creditsViewModel;
        private ClosableViewModel _restoreToDefaultViewModel;
        private ClosableViewModel _importViewModel;
        private ImportExport.ImportExportViewModel _exportViewModel;
        /// <summary>
        /// Index of the selected tab; GoToView sets it to 0, 2 or 3.
        /// </summary>
        private int _tabNo;
        private string _activeCameraSystem;
        private bool _isImportExportEnabled = true;
        private readonly DataEvent<bool> _isProjectLoadedEvent;
        private readonly DataEvent<CameraSystemConfiguration> _activeCameraSystemDataEvent;
        private CameraSystemConfiguration _cameraSystem;
        private readonly CameraSystemConfigurationManager _cameraSystemConfigurationManager;
        private readonly CaptureEngineEvents _captureEngineEvents;
        private readonly DataEvent<bool> _isInTestMode;

        public SettingsMainViewModel(SettingsViewBase settingsViewModel, SettingsViewBase allCamerasSettingsViewModel,  SettingsViewBase cameraSystemsViewModel, 
            iXFlight.UiCredits.UiCreditsViewModel creditsViewModel, ClosableViewModel restoreToDefaultViewModel, ClosableViewModel importViewModel,
            ImportExport.ImportExportViewModel  exportViewModel, DataEvent<CameraSystemConfiguration> activeCameraSystemDataEvent, DataEvent<bool> isProjectLoadedEvent,
            CameraSystemConfigurationManager cameraSystemConfigurationManager, CaptureEngineEvents captureEngineEvents, DataEvent<bool> isInTestMode) : base("Close")
        {
            _settingsViewModel = settingsViewModel;
            _allCamerasSettingsViewModel = allCamerasSettingsViewModel;
            _cameraSystemsViewModel = cameraSystemsViewModel;
            _creditsViewModel = creditsViewModel;
            _isInTestMode = isInTestMode;
            Items.Add(_settingsViewModel);
            Items.Add(_allCamerasSettingsViewModel);
            Items.Add(_cameraSystemsViewModel);
            _restoreToDefaultViewModel = restoreToDefaultViewModel;
            _importViewModel = importViewModel;
            _exportViewModel = exportViewModel;

            // Events are delivered through the dispatcher of the thread that builds this object,
            // at Normal priority.
            DataEventDispatcher dataEventDispatcher = new DataEventDispatcher(this, System.Windows.Threading.Dispatcher.CurrentDispatcher, System.Windows.Threading.DispatcherPriority.Normal);
            _cameraSystemConfigurationManager = cameraSystemConfigurationManager;
            _captureEngineEvents = captureEngineEvents;
            _activeCameraSystemDataEvent = activeCameraSystemDataEvent;
            // Client id 1 routes to OnCameraSystemChanged in HandleDataEvent.
            _activeCameraSystemDataEvent.Subscribe(dataEventDispatcher, 1);
            // Called once directly so the name is shown before the first event arrives.
            OnCameraSystemChanged(_activeCameraSystemDataEvent);

            GoToView(_settingsViewModel, 0);
            _isProjectLoadedEvent = isProjectLoadedEvent;
            // Client id 0 routes to the import/export enable update.
            _isProjectLoadedEvent.Subscribe(dataEventDispatcher, 0);
            // Import and export are enabled only while no project is loaded.
            IsImportExportEnabled = !isProjectLoadedEvent.Data;
        }

        /// <summary>
        /// clientId is the number given at Subscribe; ids other than 0 and 1 are ignored.
        /// </summary>
        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            switch (clientId)
            {
                case 0:
                    IsImportExportEnabled = !_isProjectLoadedEvent.Data;
                    break;
                case 1:
                    OnCameraSystemChanged(dataEvent);
                    break;
            }
        }

        public void OnRestoreToDefault()
        {
            GoToView(_restoreToDefaultViewModel);
        }

        public void OnImport()
        {
            GoToView(_importViewModel);
        }

        public void OnExport()
        {
            // The Ctrl shortcut is honoured only in test mode; in other modes, holding Ctrl falls
            // through to the normal export.
            if(_isInTestMode.Data)
            {
                // Holding Ctrl exports the camera systems configuration list
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    // Returns here so that the orientation check and the normal export are
                    // skipped.
                    _exportViewModel.OnExportCameraSystemConfigurationList();
                    return;
                }
            }

            // Check that all cameras have an installedOrientation
            var cameraOrientations = new System.Collections.Generic.Dictionary<string, string>();
            // Maps installed orientation to camera serial, so a second live camera with an
            // orientation already seen is logged and skipped rather than stored.
            foreach (CameraSettingsEventGroup cameraSettings in _captureEngineEvents.GetAllCamerasSettingsEventGroups())
            {
                // Check only the installedOrientation for the cameras that are actually enabled
                if(cameraSettings.IsCameraLive.Data)
                {
                    // A camera whose settings throw while being read is logged and left out, and
                    // the check goes on with the remaining cameras.
                    try
                    {
                        if (!cameraOrientations.ContainsKey(cameraSettings.InstalledOrientation.Data))
                        {
                            cameraOrientations.Add(cameraSettings.InstalledOrientation.Data, cameraSettings.Serial.Data);
                        }
                        else
                        {
                            Logger.LogWarning("More than one camera with the same installed orientation");
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogWarning("Could not get installed orientation for all cameras. " + ex.Message);
                    }
                }
            }

            // The emtpy string would be the same settings as not having any value
            if (cameraOrientations.ContainsKey(""))
            {
                // Example: live cameras with orientations "Front" and "" give the keys "Front" and
                // "", so this popup shows and nothing is exported; cameras that are not live are
                // never checked.
                PopupMessage.Show("Export", "Please make sure that all cameras have a Camera Position before exporting");
                return;
            }

            // Reached only when no live camera has an empty orientation; duplicate orientations
            // produced only a warning.
            _exportViewModel.OnExport(false);
        }

        public void OnReturn()
        {
            OnClose();
        }

        public void OnSettings()
        {
            GoToView(_settingsViewModel, 0);
        }
        public void OnAllCameraSettings()
        {
            GoToView(_allCamerasSettingsViewModel, 2);
        }

        public void OnCameraSystemsTab()
        {
            GoToView(_cameraSystemsViewModel, 3);
        }

        public void ShowCredits()
        {
            GoToView(_creditsViewModel);
        }

        private void GoToView(SettingsViewBase view, int tabNo)
        {
            // The view is activated before TabNo and the buttons change, and the list is cleared
            // first so buttons of the previous view never linger.
            Activate(view);
            TabNo = tabNo;
            ButtonItems.Clear();
            foreach (var item in view.ButtonItems)
            {
                ButtonItems.Add(item);
            }

            NotifyOfPropertyChange(() => ButtonItems);
        }

        private void OnCameraSystemChanged(DataEventBase dataEvent)
        {
            // Detaches from the old configuration so that its later renames no longer update the
            // shown name.
            if(_cameraSystem != null)
            {
                _cameraSystem.PropertyChanged -= CameraSystemOnPropertyChanged;
            }

            _cameraSystem = _cameraSystemConfigurationManager.ActiveCameraSystem;
            // If no camera system is active, ActiveCameraSystem keeps the last name it had.
            if (_cameraSystem != null)
            {
                ActiveCameraSystem = _cameraSystem.Name;
                _cameraSystem.PropertyChanged += CameraSystemOnPropertyChanged;
            }
        }

        private void CameraSystemOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a Name change of the tracked configuration updates the shown name; other
            // property changes are ignored.
            if (e.PropertyName == nameof(CameraSystemConfiguration.Name))
            {
                ActiveCameraSystem = _cameraSystem.Name;
            }
        }

        public string ActiveCameraSystem
        {
            get { return _activeCameraSystem; }
            // Set raises a property change only when the value actually differs.
            set { Set(ref _activeCameraSystem, value); }
        }

        public int TabNo
        {
            get => _tabNo;
            set => this.Set(ref _tabNo, value);
        }

        public bool IsImportExportEnabled
        {
            get => _isImportExportEnabled;
            set => this.Set(ref _isImportExportEnabled, value);
        }
    }
}
