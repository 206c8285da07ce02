/*
 * Caliburn window view model that hosts a separate content view model, which is exposed for the
 * view to display. When the view attaches, the window is set to size itself to its content.
 * Whenever it is deactivated, the window is forced back to visible. Exit and close both request
 * closing through TryCloseAsync without awaiting the result.
 */
using System.Windows;
using iXFlight.UiCommon;
using iXFlight.Utils;
using P1WindowsFoundation.KeyboardManager;
using Caliburn.Micro;



namespace iXFlight.UiFlightView
{


    class DeviceStatusWindowViewModel : UiWindow
    {
        private PropertyChangedBase _deviceStatusViewModel;
        private SizeToContent _windowSizeToContent;

        #region Constructors
        public DeviceStatusWindowViewModel(string windowId, string windowsTitle, IPreviewKeyboardHandler keyboardHandler, PropertyChangedBase contentsViewModel)
            : base(windowId, windowsTitle, keyboardHandler)
        {
            _deviceStatusViewModel = contentsViewModel;
            Title = windowsTitle;
        }
        #endregion

        #region Caliburn Overrides
        protected override void OnViewAttached(object view, object context)
        {
            // Set before the base call, so the window is sized to its content by the time base
            // attachment runs.
            WindowSizeToContent = SizeToContent.WidthAndHeight;
            base.OnViewAttached(view, context);
        }
        #endregion

        public void DeactivatedEvent(object view, System.EventArgs args)
        {
            // Only a non-visible window is touched, so an already visible one raises no extra
            // property change.
            if (Window.Visibility != System.Windows.Visibility.Visible)
                Window.Visibility = System.Windows.Visibility.Visible;
            return;
        }

        public string Title { get; }

        public PropertyChangedBase DeviceStatusViewModel
        {
            get { return _deviceStatusViewModel; }
            set { this.Set(ref _deviceStatusViewModel, value); }
        }

        public SizeToContent WindowSizeToContent
        {
            get { return _windowSizeToContent; }
            set { this.Set(ref _windowSizeToContent, value); }
        }

        public void OnClose()
        {
            // The returned task is not awaited, so the caller continues before the close has
            // finished.
            this.TryCloseAsync();
        }

        public void OnExit()
        {
            OnClose();
        }
    }
}
