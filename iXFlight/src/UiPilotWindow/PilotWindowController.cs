/*
 * Shows or closes the pilot window so that it follows a shared boolean data event. The constructor
 * subscribes to that event through a DataEventDispatcher built on the current thread's dispatcher.
 * It then handles the event once, so a window that should already be open appears at once. True
 * opens the window or brings an active one to the front, and false deactivates the screen with
 * close set. Whenever the screen is deactivated, the flag is written back to false so the shared
 * state matches the window.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Caliburn.Micro;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;

namespace iXFlight.UiPilotWindow
{
    internal class PilotWindowController : IDataEventHandler
    {
        #region Variables

        DataEvent<bool> _showPilotWindow;
        Screen _viewModel;
        IWindowManager _windowManager;
        DataEventDispatcher _dataEventDispatcher;

        #endregion Variables

        public PilotWindowController(IWindowManager windowManager, DataEvent<bool> showPilotWindow, Screen viewModel)
        {
            _viewModel = viewModel;
            _showPilotWindow = showPilotWindow;
            _windowManager = windowManager;
            // The dispatcher wraps this handler and the current thread's dispatcher, and it must
            // exist before the Subscribe call below uses it.
            _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);

            _viewModel.Deactivated += OnPilotViewModelDeactivated;

            _showPilotWindow.Subscribe(_dataEventDispatcher, 0);
            HandleDataEvent(0, _showPilotWindow);
        }

        #region DataEvents

        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            // Only client id 0 is acted on, which is the id passed to Subscribe and to the initial
            // call; other ids are ignored.
            if (clientId == 0)
            {
                if (_showPilotWindow.Data)
                {
                    OpenPilotWindow();
                }
                else
                {
                    ClosePilotWindow();
                }
            }
        }

        #endregion
   
        private void OpenPilotWindow()
        {
            if(_viewModel is null)
                return;
            OpenWindowWithModel(_viewModel);
        }

        Task<bool> OnPilotViewModelDeactivated(object sender, DeactivationEventArgs e)
        {
            _showPilotWindow.Data = false;
            return Task.FromResult(true);
        }

        void ClosePilotWindow()
        {
            if(_viewModel is null)
                return;
            if (_viewModel.IsActive)
                _viewModel.DeactivateAsync(true);
        }

        void OpenWindowWithModel(Screen viewModel)
        {
            if (viewModel is null)
                return;

            // An active screen already has a view, so that window is brought to the front and
            // logged; an inactive one is shown through the window manager and returns before the
            // log line.
            if (viewModel.IsActive)
            {
                if (viewModel.GetView(null) is Window currentView)
                    currentView.Activate();
            }
            else
            {
                _windowManager.ShowWindowAsync(viewModel);
                return;
            }
            Logger.LogInformation($"OpenWindow: {viewModel}");
        }
    }
}
