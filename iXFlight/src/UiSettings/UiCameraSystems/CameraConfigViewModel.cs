/*
 * Wraps one camera configuration so it can be shown and edited as an item in a list of cameras. A
 * static constructor builds option lists and looks up two brushes that all instances share. Each
 * instance subscribes to the test-mode and project-loaded events under client id 0, so a change to
 * either one re-raises IsEditable. A property-changed handler on the configuration forwards every
 * change to the view and saves all camera systems through the manager. Selecting the item swaps
 * its border brush and raises SelectedChanged, and Destruct releases the two event subscriptions.
 */
using Caliburn.Micro;
using EngineUtils;
using iXFlight.UiSettings.UiCameraSystems;
using VelvaTo.CameraSystem;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace iXFlight.UiSettings.UiCameraSystems
{
    class CameraConfigViewModel : PropertyChangedBase, IDataEventHandler
    {
        #region Constructor

        static CameraConfigViewModel()
        {
            // These lists keep their declaration order, and because they are static every instance
            // exposes the same list objects.
            Positions       = new List<CameraPosition>    { CameraPosition.Front, CameraPosition.Left, CameraPosition.Center, CameraPosition.Right, CameraPosition.Back };
            ColorTypes      = new List<CameraColor>       { CameraColor.NIR,        CameraColor.RGB };
            Orientations    = new List<CameraOrientation> { CameraOrientation.Rotate0,  CameraOrientation.Rotate90, CameraOrientation.Rotate180, CameraOrientation.Rotate270 };
            // TryFindResource gives null for a missing key and the as-cast gives null for a brush
            // that is not a SolidColorBrush, so either brush can end up null; Application.Current
            // must exist when this first runs.
            _normalBrush    = Application.Current.TryFindResource("FrameBrush")     as SolidColorBrush;
            _selectedBrush  = Application.Current.TryFindResource("SelectionBrush") as SolidColorBrush;
        }

        public CameraConfigViewModel(CameraConfiguration cameraConfiguration, 
                                     CameraSystemConfigurationManager cameraSystemConfigurationManager,
                                     DataEvent<bool>                                   isProjectLoaded,
                                     DataEvent<bool>                                   isInTestMode)
        {
            _cameraSystemConfigurationManager = cameraSystemConfigurationManager;
            CameraConfiguration               = cameraConfiguration;
            // Items start unselected, so they start with the normal frame brush.
            OuterBorderBrush              = _normalBrush;
            // While this flag is true, the getter reports visible whatever the hardware connection
            // state is.
            IsAlwaysVisible               = true;

            _isProjectLoaded = isProjectLoaded;
            _isInTestMode = isInTestMode;

            // The dispatcher is bound to the constructing thread, so the instance should be
            // created on the UI thread.
            _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher);

            // Both subscriptions use client id 0, which is the only id HandleDataEvent acts on;
            // the returned ids are kept so that Destruct can release them.
            _testModeSubscription       = _isInTestMode.Subscribe(_dataEventDispatcher, 0);
            _isProjectLoadedSubscription   = _isProjectLoaded.Subscribe(_dataEventDispatcher, 0);

            // The handler is attached once, to the configuration passed to the constructor. Each
            // change is re-raised with the same arguments, and IsAlwaysVisible is refreshed
            // because its getter reads IsConnectedToHwCamera. All systems are then saved, so every
            // single property edit causes a save.
            WeakEventHandler.PropertyChanged<CameraConfiguration, CameraConfigViewModel>(CameraConfiguration, this, (configuration, viewModel, e) =>
            {
                viewModel.OnPropertyChanged(e);
                viewModel.NotifyOfPropertyChange("IsAlwaysVisible");
                viewModel._cameraSystemConfigurationManager.SaveCameraSystems();
            });
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// The event payload is ignored because IsEditable reads both events' current Data
        /// directly.
        /// </summary>
        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            // test/edit mode
            if (clientId == 0)
                UpdateIsEditable();
        }

        /// <summary>
        /// This only ever sets the flag to true; deselection has to come from setting IsSelected to
        /// false.
        /// </summary>
        public void OnSelected()
        {
            IsSelected = true;
        }

        /// <summary>
        /// Only the two data-event subscriptions are released here; the configuration's
        /// property-changed handler is not detached.
        /// </summary>
        public void Destruct()
        {
            _isInTestMode   .Unsubscribe(_testModeSubscription);
            _isProjectLoaded.Unsubscribe(_isProjectLoadedSubscription);
        }

        #endregion Methods

        #region Private Methods

        private void UpdateIsEditable()
        {
            NotifyOfPropertyChange("IsEditable");
        }

        #endregion Private Methods

        #region Properties

        /// <summary>
        /// Assigning a new configuration does not move the constructor's change handler, which
        /// stays on the original object.
        /// </summary>
        public CameraConfiguration CameraConfiguration
        {
            get => _cameraConfiguration;
            set => Set(ref _cameraConfiguration, value);
        }

        /// <summary>
        /// An invalid name leaves the configuration unchanged and shows the validator's message in
        /// a popup. A valid name is written to the configuration, and any change event it raises
        /// reaches the constructor's handler, which saves.
        /// </summary>
        public string Name
        {
            get => _cameraConfiguration.Name;
            set
            {
                if (_cameraConfiguration.IsValidName(value, out string message))
                {
                    _cameraConfiguration.Name = value;
                }
                else
                {
                    Logger.LogWarning($"CameraConfigViewModel: Id={_cameraConfiguration.Id}. tried to se invalid name");
                    PopupMessage.Show("Error", message);
                }
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Set returns true only when the value actually changes, so re-selecting a
                // selected item neither swaps brushes nor raises SelectedChanged.
                if (Set(ref _isSelected, value))
                {
                    OuterBorderBrush = _isSelected ? _selectedBrush : _normalBrush;
                    // OuterBorderBrush is a plain auto-property that raises nothing itself, so
                    // this explicit notification is what updates the binding.
                    NotifyOfPropertyChange("OuterBorderBrush");

                    // The event is raised for deselection as well as selection; listeners read
                    // IsSelected to tell which one happened.
                    SelectedChanged?.Invoke(this);
                }
            }
        }

        public bool IsAlwaysVisible
        {
            // For example, with the flag false and a hardware camera connected, this returns true.
            get => _isAlwaysVisible || _cameraConfiguration.IsConnectedToHwCamera;
            set => Set(ref _isAlwaysVisible, value);
        }

        /// <summary>
        /// True only when no project is loaded and test mode is on; any other combination of the
        /// two flags gives false.
        /// </summary>
        public bool IsEditable => !_isProjectLoaded.Data && _isInTestMode.Data;

        public Brush OuterBorderBrush { get; set; }

        public event Action<CameraConfigViewModel> SelectedChanged;

        #endregion Properties

        #region Fields

        bool _isSelected;
        bool _isAlwaysVisible;

        CameraConfiguration _cameraConfiguration;
        static Brush _normalBrush, _selectedBrush;
        readonly CameraSystemConfigurationManager _cameraSystemConfigurationManager;

        readonly DataEvent<bool> _isInTestMode;
        readonly DataEventDispatcher _dataEventDispatcher;
        readonly int _testModeSubscription;

        readonly DataEvent<bool> _isProjectLoaded;
        readonly int _isProjectLoadedSubscription;

        /// <summary>
        /// These lists are bound statically, so they exist before any instance is created.
        /// </summary>
        public static List<CameraPosition>    Positions { get; }
        public static List<CameraColor>       ColorTypes { get; }
        public static List<CameraOrientation> Orientations { get; }

        #endregion Fields
    }
}
