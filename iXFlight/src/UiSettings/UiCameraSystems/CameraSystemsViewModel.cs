/*
 * Maintains the list of camera systems shown in settings: one CameraSystemConfigViewModel per
 * system held by the manager, plus a selected index. Every index assignment passes the selected
 * item to the edit view model and makes it the manager's active system. Adding asks the manager
 * for a new system and selects it. Removing asks for confirmation, deletes the system from both
 * the manager and the list, and moves the selection. When the manager restores cameras the list is
 * rebuilt, and the previous selection is found again by name. Test-mode and project-loaded events
 * refresh editability.
 */
using Caliburn.Micro;
using iXFlight.EventGroups;
using VelvaTo.CameraSystem;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using System;
using System.Windows.Threading;

namespace iXFlight.UiSettings.UiCameraSystems
{
    class CameraSystemsViewModel : SettingsViewBase, IDataEventHandler
    {
        #region Constructor

        /// <summary>
        /// Systems and EditCameraSystemViewModel have to exist before InitCameraSystems runs,
        /// because it fills Systems and the index setter passes the selection to the editor.
        /// </summary>
        public CameraSystemsViewModel(CameraSystemConfigurationManager cameraSystemConfigurationManager, CameraSystemSettingsEventGroup cameraSystemSettingsEventGroup, DataEvent<bool> isProjectLoaded, DataEvent<bool> isInTestMode)
        {
            _cameraSystemSettingsEventGroup = cameraSystemSettingsEventGroup;
            _isInTestMode = isInTestMode;
            _isProjectLoaded = isProjectLoaded;

            _cameraSystemConfigurationManager = cameraSystemConfigurationManager;
            EditCameraSystemViewModel          = new EditCameraSystemViewModel(cameraSystemConfigurationManager);
            Systems                            = new BindableCollection<CameraSystemConfigViewModel>();
  
            InitCameraSystems();

            // After a restore the whole list is rebuilt, so view models held from before the
            // restore no longer belong to Systems.
            _cameraSystemConfigurationManager.OnCamerasRestored += InitCameraSystems;

            _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher);
            _isInTestMode.Subscribe(_dataEventDispatcher)   ;
            _isProjectLoaded.Subscribe(_dataEventDispatcher);
            // No event has arrived yet at this point, so this call sets the initial editability
            // and copies it into the editor.
            UpdateIsEditable();
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Only client id 0 is handled, and the data-event payload is ignored.
        /// </summary>
        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            // test/edit mode
            if (clientId == 0)
                UpdateIsEditable();
        }

        public void OnAddSystem()
        {
            // The new system is appended, so with 3 systems it gets index 3; selecting it there
            // also makes it active and loads it into the editor.
            CameraSystemConfiguration newSystemConfiguration = _cameraSystemConfigurationManager.NewCameraSystem();
            Systems.Add(new CameraSystemConfigViewModel(newSystemConfiguration, _cameraSystemConfigurationManager, _isProjectLoaded, _isInTestMode));
            SelectedSystemIndex = Systems.Count - 1;
        }

        public void OnRemoveSystem()
        {
            // Nothing happens when there is no valid selection.
            if (GetSelectedSystem(out CameraSystemConfigViewModel systemToRemove))
            {
                // Removal waits for a Yes answer, and it removes the view model captured now even
                // if the selection changes before the user answers.
                PopupMessage.ShowYesNo("Wait", $"Are you sure you want to remove {systemToRemove.Name}?", () => RemoveCameraSystem(systemToRemove));
            }
        }

        #endregion Public Methods

        #region Private Methods

        private void RemoveCameraSystem(CameraSystemConfigViewModel systemToRemove)
        {
            _cameraSystemConfigurationManager.RemoveSystem(systemToRemove.CameraSystem);
            Systems.Remove(systemToRemove);

            // When the list is empty it is rebuilt from the manager. If the manager is empty too,
            // index 0 is set, GetSelectedSystem fails, the editor receives null and the active
            // system is left unchanged.
            if (Systems.Count == 0)
            {
                InitCameraSystems();
                return;
            }

            // The selection moves up by one: removing index 2 of 3 items selects index 1.
            if (SelectedSystemIndex > 0)
            {
                SelectedSystemIndex--;
            }
            else
            {
                // Reassigning 0 still runs the whole setter, so the item that moved into slot 0
                // becomes active and goes into the editor.
                SelectedSystemIndex = 0;
            }
        }

        /// <summary>
        /// On every false return cameraSystem is null; out-of-range indices and null entries are
        /// logged, but an empty list is not.
        /// </summary>
        public bool GetSelectedSystem(out CameraSystemConfigViewModel cameraSystem)
        {
            cameraSystem = null;

            if (Systems.Count == 0)
                return false;

            if (SelectedSystemIndex < 0 || SelectedSystemIndex >= Systems.Count)
            {
                Logger.LogWarning($"CameraSystemsViewModel: SelectedSystemIndex is out of range! index {SelectedSystemIndex}, Count {Systems.Count}");
                return false;
            }

            cameraSystem = Systems[SelectedSystemIndex];

            if (cameraSystem == null)
            {
                Logger.LogWarning("CameraSystemsViewModel: system in the selected index");
                return false;
            }

            return true;
        }

        private void InitCameraSystems()
        {
            int selectedIdx = 0;
            // Capture the selected system's name before Clear, so the selection can be found again
            // in the rebuilt list.
            string selectedCameraSystemName = "";

            if (_cameraSystemSettingsEventGroup.SelectedCameraSystemConfiguration.Data != null)
            {
                selectedCameraSystemName = _cameraSystemSettingsEventGroup.SelectedCameraSystemConfiguration.Data.Name;
            }

            Systems.Clear();

            for (int i = 0; i < _cameraSystemConfigurationManager.CameraSystems.Count; i++)
            {
                CameraSystemConfiguration systemConfiguration = _cameraSystemConfigurationManager.CameraSystems[i];
                Systems.Add(new CameraSystemConfigViewModel(systemConfiguration, _cameraSystemConfigurationManager, _isProjectLoaded, _isInTestMode));

                // Systems are matched by name; with duplicate names the last match wins, and with
                // no match index 0 is kept.
                if (systemConfiguration.Name == selectedCameraSystemName)
                {
                    selectedIdx = i;
                }
            }

            // Assigned even when the value is unchanged, so that the editor and the active system
            // follow the rebuilt items.
            SelectedSystemIndex = selectedIdx;
        }

        private void UpdateIsEditable()
        {
            NotifyOfPropertyChange("IsEditable");
            NotifyOfPropertyChange("IsSystemSelectionEnabled");
            // The editor's flag is assigned a copy of the value, so this method has to run on
            // every change.
            EditCameraSystemViewModel.IsEditable = IsEditable;
        }

        #endregion Private Methods

        #region Properties

        public int SelectedSystemIndex
        {
            get => _selectedSystemIndex;
            set
            {
                // WPF selectors report -1 when they have no selection; it is ignored so that the
                // last valid index stays in place.
                if (value == -1)
                    return;

                // The rest of the setter runs whether or not Set saw a change.
                Set(ref _selectedSystemIndex, value);

                GetSelectedSystem(out CameraSystemConfigViewModel cameraSystem);

                // When the index is invalid or the list is empty, the editor receives null.
                EditCameraSystemViewModel.SetCameraSystemForEdit(cameraSystem);

                // The manager's active system changes only when the selection is valid.
                if (cameraSystem != null)
                    _cameraSystemConfigurationManager.SetActiveCameraSystem(cameraSystem.CameraSystem);
            }
        }

        public bool IsEditable => !_isProjectLoaded.Data && _isInTestMode.Data;

        /// <summary>
        /// Unlike IsEditable, this ignores test mode: a project being loaded is the only thing that
        /// locks the system choice.
        /// </summary>
        public bool IsSystemSelectionEnabled => !_isProjectLoaded.Data;

        public BindableCollection<CameraSystemConfigViewModel> Systems { get; }

        public EditCameraSystemViewModel EditCameraSystemViewModel  { get; }

        #endregion Properties

        #region Fields

        int                 _selectedSystemIndex;
        DataEventDispatcher _dataEventDispatcher;
        readonly CameraSystemConfigurationManager _cameraSystemConfigurationManager;
        readonly DataEvent<bool> _isInTestMode;
        readonly CameraSystemSettingsEventGroup _cameraSystemSettingsEventGroup;
        readonly DataEvent<bool> _isProjectLoaded;

        #endregion Fields
    }
}
