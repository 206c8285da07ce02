/*
 * Wraps one CameraSystemConfiguration for binding. At construction it builds a
 * CameraConfigViewModel for each stored camera, in stored order, and hands each the shared
 * configuration manager plus the project-loaded and test-mode events. AddCamera asks the
 * configuration for a new camera and wraps it the same way, then inserts it first in Cameras and
 * raises CameraAdded. Name reads and writes straight through to the configuration, and
 * CameraSystem exposes it to callers that remove, activate or edit the system.
 */
using Caliburn.Micro;
using iXFlight.UiSettings.UiCameraSystems;
using VelvaTo.CameraSystem;
using P1Infrastructure.DataEvents;
using System;

namespace iXFlight.UiSettings.UiCameraSystems
{
    /// <summary>
    /// Wraps one camera system and holds a view model per camera, in the configuration's order.
    /// </summary>
    class CameraSystemConfigViewModel : PropertyChangedBase
    {
        #region Constructor

        public CameraSystemConfigViewModel(CameraSystemConfiguration cameraSystemConfiguration, 
                                           CameraSystemConfigurationManager     cameraSystemConfigurationManager,
                                           DataEvent<bool>                                   isProjectLoaded,
                                           DataEvent<bool>                                   isInTestMode)
        {
            _cameraSystemConfigurationManager = cameraSystemConfigurationManager;
            _cameraSystemConfiguration        = cameraSystemConfiguration;
            // Created before InitCameras, which fills this collection.
            Cameras                           = new BindableCollection<CameraConfigViewModel>();
            _isInTestMode                     = isInTestMode;
            _isProjectLoaded                  = isProjectLoaded; 

            InitCameras();
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// The new camera goes to the top of the list, unlike cameras loaded at start, which keep
        /// their stored order.
        /// </summary>
        public CameraConfigViewModel AddCamera()
        {
            CameraConfiguration cameraConfig = _cameraSystemConfiguration.AddNewCamera();
            // Arguments go in the constructor's order, project-loaded before test-mode; swapping
            // them would invert IsEditable in each camera.
            CameraConfigViewModel cameraConfigViewModel = new CameraConfigViewModel(cameraConfig, _cameraSystemConfigurationManager, _isProjectLoaded, _isInTestMode);
            Cameras.Insert(0, cameraConfigViewModel);

            // Raised after insertion so handlers already see the camera in Cameras.
            CameraAdded?.Invoke(cameraConfigViewModel);

            return cameraConfigViewModel;
        }

        #endregion Methods

        #region Private Methods

        private void InitCameras()
        {
            foreach (CameraConfiguration cameraConfig in _cameraSystemConfiguration.Cameras)
            {
                // Each camera view model subscribes to both events on creation, so every camera of
                // every system built here holds two subscriptions until Destruct.
                CameraConfigViewModel cameraConfigWnd = new CameraConfigViewModel(cameraConfig, _cameraSystemConfigurationManager, _isProjectLoaded, _isInTestMode);
                Cameras.Add(cameraConfigWnd);
            }
        }

        #endregion Private Methods

        #region Properties

        public string Name
        {
            get => _cameraSystemConfiguration.Name;
            set 
            {
                // No save happens here, unlike the editor's Name setter, which saves after writing
                // through this property.
                _cameraSystemConfiguration.Name = value;
                // Raised even when the value is unchanged.
                NotifyOfPropertyChange("Name");
            }
        }

        /// <summary>
        /// CameraSystemsViewModel uses this to remove and activate the system, and the editor uses
        /// it to remove cameras from the configuration.
        /// </summary>
        public CameraSystemConfiguration CameraSystem => _cameraSystemConfiguration;

        public BindableCollection<CameraConfigViewModel> Cameras { get; }

        public event Action<CameraConfigViewModel> CameraAdded;

        #endregion Properties

        #region Fields

        readonly CameraSystemConfiguration _cameraSystemConfiguration;
        readonly CameraSystemConfigurationManager _cameraSystemConfigurationManager;

        readonly DataEvent<bool> _isInTestMode;
        readonly DataEvent<bool> _isProjectLoaded;

        #endregion Fields
    }
}
