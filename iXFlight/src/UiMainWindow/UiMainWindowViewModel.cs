/*
 * Drives the main window. The constructor picks the first screen from the view models it was
 * given, and OpenView/OnOpenView then navigate by giving each ClosableViewModel close and open
 * callbacks and activating it in the MainView conductor. Flight-mode settings are subscribed
 * through a DataEventDispatcher, and each event id is mapped back to a property change that
 * refreshes the simulation banner texts. Exit requests go through a confirmation and an optional
 * GPS-logging prompt before OnClose starts shutdown once. Window moves, resizes and loading
 * publish the window rectangle to a shared data event.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using iXFlight.EventGroups;
using iXFlight.Replan;
using iXFlight.UiCommon;
using iXFlight.UiLicense;
using iXFlight.UiLogView;
using iXFlight.UiPostFlight;
using iXFlight.UiPreFlight;
using iXFlight.UiReplan;
using iXFlight.UiSelectProject;
using iXFlight.UiSettings;
using iXFlight.UiTitleBar;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.Window;
using Caliburn.Micro;
using System.Windows;

namespace iXFlight.UiMainWindow
{
    //=============================================================================================================================
    internal class UiMainWindowViewModel : UiWindow, IDataEventHandler
    {
        //-------------------------------------------------------------------------------------------------------------------------
        public delegate void TeminateDelegate();

        //-------------------------------------------------------------------------------------------------------------------------
        public UiMainWindowViewModel(
            IPreviewKeyboardHandler keyboardHandler,
            Action Terminate,
            FlightModeSettingsEventGroup flightModeSettingsGroup,
            GpsPortSettingsEventGroup gpsPortSettingsGroup,
            LicenseViewModel licenseViewModel,
            SelectProjectViewModel selectProjectViewModel,
            SettingsMainViewModel settingsViewModel,
            ClosableViewModel flightManagementViewModel,
            PreFlightViewModel preFlightViewModel,
            PostFlightViewModel postFlightViewModel,
            DataEvent<Rect> windowPositionEvent,
            ReplanManager replanManager,
            ReplanViewModel replanViewModel,
            Action onEndMission,
            Action onApplicationShutdown
        )
            : base("MainWindow", "iX Flight Pro", keyboardHandler)
        {
            // Invoked from OnDeactivateAsync, which is separate from the shutdown callback invoked
            // by OnClose.
            _terminate = Terminate;

            MainView = new UiMainViewModel();

            _licenseViewModel = licenseViewModel;
            _selectProjectViewModel = selectProjectViewModel;
            _settingsViewModel = settingsViewModel;
            _flightManagementViewModel = flightManagementViewModel;
            _preFlightViewModel = preFlightViewModel;
            _postFlightViewModel = postFlightViewModel;
            _windowPositionEvent = windowPositionEvent;

            _replanManager = replanManager;
            _gpsPortSettingsGroup = gpsPortSettingsGroup;
            _replanViewModel = replanViewModel;

            _onEndMission = onEndMission;
            _onApplicationShutdown = onApplicationShutdown;

            // With all three view models present, project selection is the root screen. Its close
            // action runs the exit confirmation, and the license and settings screens close by
            // going back.
            if (_selectProjectViewModel != null && _settingsViewModel != null && _flightManagementViewModel != null)
            {
                _licenseViewModel.OnCloseDelegate = OnCloseGoBack;
                _licenseViewModel.OnCloseText = "Close";
                _settingsViewModel.OnCloseDelegate = OnCloseGoBack;
                _settingsViewModel.OnCloseText = "Close";

                MainView.Items.Add(_selectProjectViewModel);
                // Close text "Close" and OnExit become its close behaviour, and OnOpenView handles
                // the screens it asks to open.
                OpenView(_selectProjectViewModel, "Close", OnExit, OnOpenView);
                MainView.Activate(_selectProjectViewModel);
            }
            else if (_settingsViewModel != null && _flightManagementViewModel != null)
            {
                _licenseViewModel.OnCloseDelegate = OnCloseGoBack;
                _licenseViewModel.OnCloseText = "Close";
                _settingsViewModel.OnCloseDelegate = OnCloseGoBack;
                _settingsViewModel.OnCloseText = "Close";

                MainView.Items.Add(_flightManagementViewModel);
                OpenView(_flightManagementViewModel, "Exit", OnExit, OnOpenView);
                MainView.Activate(_flightManagementViewModel);
            }
            else
            {
                // Fallback when settings or flight management is missing: only the license screen
                // is shown. Its "Exit" action ends the application only when there is no project
                // selection view model.
                licenseViewModel.OnCloseDelegate = OnLicenseViewClose;
                licenseViewModel.OnCloseText = "Exit";

                MainView.Items.Add(licenseViewModel);
                MainView.Activate(licenseViewModel);
            }

            // The dispatcher is built with this object as its handler and with the constructing
            // thread's dispatcher at Normal priority. It must exist before the subscriptions
            // below, which pass it in.
            _dataEventDispatcher = new DataEventDispatcher(
                clientHandler: this,
                dispatcher: System.Windows.Threading.Dispatcher.CurrentDispatcher,
                dispatcherPriority: System.Windows.Threading.DispatcherPriority.Normal
            );

            _flightModeSettingsGroup = flightModeSettingsGroup;

            // Each subscription passes an EventId as its client id, and HandleDataEvent switches
            // on that same id to pick the property to refresh.
            _flightModeSettingsGroup.IsSimulationActive.Subscribe(_dataEventDispatcher, (int)EventId.kIsSimActive);
            _flightModeSettingsGroup.SimGpsDeviceType.Subscribe(_dataEventDispatcher, (int)EventId.kSimGpsDeviceType);
            _flightModeSettingsGroup.SimGpsPort.Subscribe(_dataEventDispatcher, (int)EventId.kSinGpsPort);
            _flightModeSettingsGroup.SimMountDeviceType.Subscribe(_dataEventDispatcher, (int)EventId.kSimMountDeviceType);
            _flightModeSettingsGroup.SimMountPort.Subscribe(_dataEventDispatcher, (int)EventId.kSimMountPort);
            _flightModeSettingsGroup.FakeCapturePipelineAmount.Subscribe(_dataEventDispatcher, (int)EventId.kFakeCapture);
        }

        //-------------------------------------------------------------------------------------------------------------------------
        protected override void OnViewLoaded(object view)
        {
            // Created when the view has loaded. Its close action runs the same exit confirmation
            // as the root screen. TitleBar has a plain private setter, so the change is announced
            // by hand.
            TitleBar = new TitleBarViewModel(this, () => OnExit(this));
            NotifyOfPropertyChange(nameof(TitleBar));

            base.OnViewLoaded(view);
        }

        //-------------------------------------------------------------------------------------------------------------------------
        public void OnClose(CancelEventArgs e)
        {
            // Cancel closing main window from system menubar
            e.Cancel = true;

            // The close is always cancelled here, and the shutdown callback runs only on the first
            // request. Later requests, such as a second exit confirmation or the system menu, do
            // nothing.
            if (!_isTerminating)
            {
                Logger.LogDebug("=========Terminating the application=========");
                _isTerminating = true;
                _onApplicationShutdown.Invoke();
            }
        }

        //-------------------------------------------------------------------------------------------------------------------------
        protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            Logger.LogInformation("Terminating application");
            // Runs the terminate action before the base deactivation logic.
            _terminate();
            return base.OnDeactivateAsync(close, cancellationToken);
        }

        //-------------------------------------------------------------------------------------------------------------------------
        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            // Turns the client id back into the EventId used when subscribing and raises a change
            // for the matching display property, which then re-reads the settings group. Ids not
            // in the switch are ignored.
            switch ((EventId)clientId)
            {
                case EventId.kIsSimActive:
                    NotifyOfPropertyChange(nameof(SimulationModeBar));
                    break;
                case EventId.kSimGpsDeviceType:
                    NotifyOfPropertyChange(nameof(SimGpsDevice));
                    break;
                case EventId.kSinGpsPort:
                    NotifyOfPropertyChange(nameof(SimGpsPort));
                    break;
                case EventId.kSimMountDeviceType:
                    NotifyOfPropertyChange(nameof(SimMountDevice));
                    break;
                case EventId.kSimMountPort:
                    NotifyOfPropertyChange(nameof(SimMountPort));
                    break;
                case EventId.kFakeCapture:
                    NotifyOfPropertyChange(nameof(FakeCameras));
                    break;
            }
        }

        //-------------------------------------------------------------------------------------------------------------------------
        // Functions 
        //-------------------------------------------------------------------------------------------------------------------------
        private void OnLicenseViewClose(PropertyChangedBase model)
        {
            // Only in the license-only setup without project selection does closing the license
            // screen start shutdown. A fresh CancelEventArgs is passed only because OnClose
            // expects one.
            if (_selectProjectViewModel == null) OnClose(new CancelEventArgs());
        }

        //-------------------------------------------------------------------------------------------------------------------------
        private void OnExit(PropertyChangedBase model)
        {
            PopupMessage.ShowYesNo("Wait", "Are you sure you want to exit iX Flight Pro?",
                async () =>
                {
                    // Captured by the cancel callback below; clearing it stops the exit after the
                    // prompt.
                    var shouldClose = true;

                    // Only when GPS logging is running is there a second question. Yes sets the
                    // stop request to true, No sets it to false, and Cancel clears shouldClose so
                    // the application keeps running.
                    if (_gpsPortSettingsGroup.GpsApplanixLoggingIsRunning.Data)
                    {
                        await PopupMessage.ShowYesNoCancel(
                            "GPS Logging",
                            "Do you want to stop GPS logging?\r\nIf not, GPS logging should be stopped manually through the GPS application",
                            () => _gpsPortSettingsGroup.GpsApplanixLoggingShouldStop.Data = true,
                            () => _gpsPortSettingsGroup.GpsApplanixLoggingShouldStop.Data = false,
                            () => shouldClose = false
                        );
                    }

                    // Awaited prompt above has finished, so shouldClose reflects the user's last
                    // answer.
                    if (shouldClose)
                        OnClose(new CancelEventArgs());
                });
        }

        //-------------------------------------------------------------------------------------------------------------------------
        private void OnCloseGoBack(PropertyChangedBase model)
        {
            // Every "go back" close action, including the wrapped ones, ends here.
            MainView.GoBack();
        }

        //-------------------------------------------------------------------------------------------------------------------------
        private void OnOpenView(Object model)
        {
            // Models are matched by reference against the known view models first. This order
            // matters because flight management and the others are also ClosableViewModels and
            // would otherwise fall into the generic branch and lose their special close actions.
            if (model == _licenseViewModel)
            {
                // The license screen gets no open delegate, so it cannot open further screens
                // through this method.
                OpenView(_licenseViewModel, "Close", OnCloseGoBack);
                return;
            }
            else if (model == _settingsViewModel)
            {
                OpenView(_settingsViewModel, "Close", OnCloseGoBack, OnOpenView);
                return;
            }
            else if (model == _flightManagementViewModel)
            {
                // Closing flight management first runs the end-mission callback and then goes
                // back.
                OpenView(_flightManagementViewModel, "Close", (c) => { _onEndMission(); OnCloseGoBack(c); }, OnOpenView);
                return;
            }
            else if (model == _preFlightViewModel)
            {
                OpenView(_preFlightViewModel, "Close", OnCloseGoBack, OnOpenView);
                return;
            }
            else if (model == _postFlightViewModel)
            {
                OpenView(_postFlightViewModel, "Close", OnCloseGoBack, OnOpenView);
                return;
            }
            else if (model == _replanViewModel)
            {
                // Closing the replan screen first closes the replan manager and then goes back.
                OpenView(_replanViewModel, "Close", (d) => { _replanManager.Close(); OnCloseGoBack(d); }, OnOpenView);
                return;
            }
            else if (model as ClosableViewModel is ClosableViewModel generic)
            {
                Logger.LogInformation("Open an generic view");
                OpenView(generic, "Close", OnCloseGoBack, OnOpenView);
                return;
            }
            else if (model as PropertyChangedBase is PropertyChangedBase baseModel)
            {
                Logger.LogWarning("Trying to open an ViewModel");
                MainView.Activate(baseModel);
                return;
            }

            // Anything else is logged and not shown.
            Logger.LogWarning("Trying to open an unsupported view");
        }

        //-------------------------------------------------------------------------------------------------------------------------
        private void OpenView(ClosableViewModel viewModel, String? closeText, CloseDelegate? closeDelegate, OpenViewDelegate? openDelegate = null)
        {
            // A null argument leaves the view model's existing setting as it was, so a view
            // reopened without an open delegate keeps the one it had before.
            if (closeText != null)        viewModel.OnCloseText         = closeText;
            if (closeDelegate != null)    viewModel.OnCloseDelegate     = closeDelegate;
            if (openDelegate != null)     viewModel.OnOpenViewDelegate  = openDelegate;

            MainView.Activate(viewModel);
        }

        //-------------------------------------------------------------------------------------------------------------------------
        private void SavePosition(object view)
        {
            // Only the main window view is recorded; any other object is ignored.
            var e = view as UiMainWindowView;
            if (e == null)
                return;

            // Example: a window at left 100, top 50 with an actual size of 1280 by 800 is
            // published as Rect(100, 50, 1280, 800). Actual sizes are used so the rectangle
            // matches what is on screen.
            Rect aPos = new Rect();
            aPos.X = e.Left;
            aPos.Y = e.Top;
            aPos.Width = e.ActualWidth;
            aPos.Height = e.ActualHeight;

            // Written on every move, resize and load, so the event always holds the latest
            // rectangle.
            _windowPositionEvent.Data = aPos;
        }

        //-------------------------------------------------------------------------------------------------------------------------
        public void OnLocationChanged(object view)
        {
            // All three window callbacks share SavePosition.
            SavePosition(view);
        }

        //-------------------------------------------------------------------------------------------------------------------------
        public void OnSizeChanged(object view)
        {
            SavePosition(view);
        }

        //-------------------------------------------------------------------------------------------------------------------------
        public void OnWindowLoaded(object view)
        {
            SavePosition(view);
        }

        //-------------------------------------------------------------------------------------------------------------------------
        // Properties
        //-------------------------------------------------------------------------------------------------------------------------
        public ConductorEx<PropertyChangedBase> MainView { get; }

        //-------------------------------------------------------------------------------------------------------------------------
        public Visibility SimulationModeBar { get { return _flightModeSettingsGroup.IsSimulationActive.Data ? Visibility.Visible : Visibility.Collapsed; } }

        //-------------------------------------------------------------------------------------------------------------------------
        public string SimGpsDevice { get { return $"GPS Device: {_flightModeSettingsGroup.SimGpsDeviceType.Data.ToString()}"; } }

        //-------------------------------------------------------------------------------------------------------------------------
        public string SimGpsPort { get { return $"GPS Connection: {_flightModeSettingsGroup.SimGpsPort.Data}"; } }

        //-------------------------------------------------------------------------------------------------------------------------
        public string SimMountDevice { get { return $"Mount Device: {_flightModeSettingsGroup.SimMountDeviceType.Data.ToString()}"; } }

        //-------------------------------------------------------------------------------------------------------------------------
        public string SimMountPort { get { return $"Mount Connection: {_flightModeSettingsGroup.SimMountPort.Data}"; } }

        //-------------------------------------------------------------------------------------------------------------------------
        public string FakeCameras { get { return $"Simulated Cameras: {_flightModeSettingsGroup.FakeCapturePipelineAmount.Data}"; } }


        //-------------------------------------------------------------------------------------------------------------------------
        public bool IsEnabled { get => _isEnabled; set => Set(ref _isEnabled, value); }


        //-------------------------------------------------------------------------------------------------------------------------
        public TitleBarViewModel TitleBar { get; private set; }


        //-------------------------------------------------------------------------------------------------------------------------
        // Local variables
        //-------------------------------------------------------------------------------------------------------------------------
        enum EventId
        {
            /// <summary>
            /// Values 0 to 5 serve as subscription client ids; they must stay in step with the
            /// subscriptions in the constructor and the cases in HandleDataEvent.
            /// </summary>
            kIsSimActive,
            kSimGpsDeviceType,
            kSinGpsPort,
            kSimMountDeviceType,
            kSimMountPort,
            kFakeCapture
        }

        private bool _isEnabled = true;

        private Action _terminate;

        private DataEventDispatcher _dataEventDispatcher;

        private FlightModeSettingsEventGroup _flightModeSettingsGroup;

        private SelectProjectViewModel _selectProjectViewModel;

        private LicenseViewModel _licenseViewModel;

        private SettingsMainViewModel _settingsViewModel;

        private ClosableViewModel _flightManagementViewModel;

        private PreFlightViewModel _preFlightViewModel;

        private PostFlightViewModel _postFlightViewModel;

        private DataEvent<Rect> _windowPositionEvent;

        /// <summary>
        /// Set on the first OnClose so the shutdown callback is invoked at most once.
        /// </summary>
        private bool _isTerminating;

        private readonly ReplanManager _replanManager;

        private readonly GpsPortSettingsEventGroup _gpsPortSettingsGroup;

        private readonly ReplanViewModel _replanViewModel;

        private readonly Action _onEndMission;

        private readonly Action _onApplicationShutdown;
    }
}
