/*
 * Edits the cameras of the system that CameraSystemsViewModel passes to SetCameraSystemForEdit.
 * That call moves the SelectedChanged subscriptions from the old system's cameras to the new
 * one's, picks up a camera that is already selected, and hands the system to the layout view
 * model. OnCameraSelected keeps _selectedCamera in step with the cameras' IsSelected flags, and
 * OnRemoveCamera relies on that field. Adding, removing or renaming saves all systems through the
 * configuration manager. IsEditable is pushed in from outside.
 */
using Caliburn.Micro;
using VelvaTo.CameraSystem;
using System.Windows.Controls;

namespace iXFlight.UiSettings.UiCameraSystems
{
    /// <summary>
    /// Edits the cameras of the currently selected system and keeps at most one camera selected.
    /// </summary>
    class EditCameraSystemViewModel : PropertyChangedBase
    {
        #region Constructor

        public EditCameraSystemViewModel(CameraSystemConfigurationManager cameraSystemConfigurationManager)
        {
            _cameraSystemConfigurationManager = cameraSystemConfigurationManager;
            CameraConfigLayoutViewModel        = new UiCameraSystems.Layout.CameraConfigLayoutViewModel();
            // No system is set yet, so HasCameraSystem reads false.
            NotifyOfPropertiesChanged();
        }

        #endregion Constructor

        #region Methods

        public void SetCameraSystemForEdit(CameraSystemConfigViewModel cameraSystem)
        {
            // Unsubscribes from the previous system first, so a camera never reports to the editor
            // twice.
            if (_cameraSystem != null)
            {
                UnsubscribeToCameras();
            }

            _cameraSystem = cameraSystem;
            // If several cameras are flagged selected, the first in list order becomes current;
            // with none flagged, or no system, it is null.
            _selectedCamera = _cameraSystem?.Cameras.FirstOrDefault(c => c.IsSelected);

            if (_cameraSystem != null)
            {
                SubscribeToCameras();
            }

            // Passed through even when null, so the layout follows the editor's system.
            CameraConfigLayoutViewModel.SetCameraSystem(cameraSystem);

            NotifyOfPropertiesChanged();
        }

        /// <summary>
        /// Needs a system to be set; with none, _cameraSystem is null.
        /// </summary>
        public void OnAddCamera()
        {
            // The new camera is inserted at index 0; with cameras A, B the list becomes C, A, B.
            CameraConfigViewModel newCamera = _cameraSystem.AddCamera();
            newCamera.SelectedChanged += OnCameraSelected;
            // Set after subscribing so OnCameraSelected deselects the others and records the new
            // camera.
            newCamera.IsSelected       = true;

            _cameraSystemConfigurationManager.SaveCameraSystems();

            NotifyOfPropertyChange("Cameras");
        }

        public void OnRemoveCamera()
        {
            // With nothing selected, nothing is removed or saved.
            if (_selectedCamera == null)
                return;

            // Unhooked before removal so later selection changes of the removed camera are
            // ignored.
            _selectedCamera.SelectedChanged -= OnCameraSelected;
            // Ends the camera's test-mode and project-loaded subscriptions before it leaves the
            // list.
            _selectedCamera.Destruct();
            Cameras.Remove(_selectedCamera);
            CameraConfigLayoutViewModel.Remove(_selectedCamera);
            // Removed from the view list and layout first, then from the stored configuration,
            // which the save below persists.
            _cameraSystem.CameraSystem.RemoveCamera(_selectedCamera.CameraConfiguration);

            _cameraSystemConfigurationManager.SaveCameraSystems();

            NotifyOfPropertyChange("Cameras");
        }

        #endregion Methods

        #region Private Methods

        private void SubscribeToCameras()
        {
            foreach (var camera in _cameraSystem.Cameras)
            {
                camera.SelectedChanged += OnCameraSelected;
            }
        }

        private void UnsubscribeToCameras()
        {
            foreach (var camera in _cameraSystem.Cameras)
            {
                camera.SelectedChanged -= OnCameraSelected;
            }
        }

        /// <summary>
        /// Selecting one camera clears the others; deselecting the current one leaves none
        /// selected.
        /// </summary>
        private void OnCameraSelected(CameraConfigViewModel cam)
        {
            // Clearing another camera re-enters this handler through its SelectedChanged with
            // IsSelected false, which sets _selectedCamera to null. The assignment after the loop
            // restores it. For example, with A selected and B clicked, A's event nulls the field,
            // then the loop ends and B is stored.
            if (cam.IsSelected)
            {
                foreach (var camera in Cameras)
                {
                    if (camera != cam)
                    {
                        camera.IsSelected = false;
                    }
                }

                _selectedCamera = cam;
            }
            else
            {
                _selectedCamera = null;
            }
        }

        private void NotifyOfPropertiesChanged()
        {
            NotifyOfPropertyChange("Name");
            NotifyOfPropertyChange("Cameras");
            NotifyOfPropertyChange("HasCameraSystem");
        }

        #endregion Private Methods

        #region Properties

        public string Name
        {
            // Name and Cameras read through _cameraSystem, so bindings need HasCameraSystem to be
            // true.
            get          => _cameraSystem.Name;
            set 
            {
                _cameraSystem.Name = value;
                NotifyOfPropertyChange("Name");
                // Saves on every set, so each keystroke bound to Name causes one save.
                _cameraSystemConfigurationManager.SaveCameraSystems();
            }
        }

        public bool HasCameraSystem => _cameraSystem != null;

        public BindableCollection<CameraConfigViewModel> Cameras => _cameraSystem.Cameras;

        public bool IsEditable
        {
            get => _isEditable;
            // Set raises the change only when the value differs.
            set => Set(ref _isEditable, value);
        }

        public UiCameraSystems.Layout.CameraConfigLayoutViewModel CameraConfigLayoutViewModel { get; }

        #endregion Properties

        #region Fields

        bool _isEditable;

        /// <summary>
        /// Null when the selection index is out of range or before the first system is set.
        /// </summary>
        CameraSystemConfigViewModel _cameraSystem;
        CameraConfigViewModel       _selectedCamera;
        readonly CameraSystemConfigurationManager _cameraSystemConfigurationManager;

        #endregion Fields
    }
}
