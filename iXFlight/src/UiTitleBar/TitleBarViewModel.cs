/*
 * Backs a custom window title bar: it mirrors the hosted window's state into visibility properties
 * for the maximize and restore buttons, and turns button clicks into WindowState changes or a
 * caller-supplied close action. Both the Loaded and the StateChanged subscriptions end in
 * RefreshMaximizeRestoreButton, so the two visibilities are opposite after every refresh. Title
 * and icon are read on demand.
 */
namespace iXFlight.UiTitleBar
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Runtime.ExceptionServices;
    using System.Windows;
    using System.Windows.Interop;
    using System.Windows.Media.Imaging;
    using Caliburn.Micro;
    using iXFlight.UiCommon;
    using P1Infrastructure.Logging;

    internal class TitleBarViewModel : PropertyChangedBase
    {
        /// <summary>
        /// Both visibility fields start at Visible, the default Visibility value, so until the
        /// first refresh the view shows both buttons.
        /// </summary>
        private Visibility _maximizeButtonVisibility;
        private Visibility _restoreButtonVisibility;
        private Action _closeButtonDelegate;
        private UiWindow _uiWindow;

        public TitleBarViewModel(UiWindow uiWindow, Action closeButtonDelegate)
        {
            this._uiWindow = uiWindow;
            this._closeButtonDelegate = closeButtonDelegate;

            this._uiWindow.Window.Loaded += this.Window_Loaded;
            this._uiWindow.Window.StateChanged += this.Window_StateChanged;
            // Loaded does not fire again for a window that has already loaded, so in that case the
            // first refresh is done here.
            if (this._uiWindow.Window.IsLoaded)
            {
                this.RefreshMaximizeRestoreButton();
            }
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            this.OnStateChanged();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.RefreshMaximizeRestoreButton();
        }

        public void OnMinimizeButtonClick()
        {
            this._uiWindow.Window.WindowState = WindowState.Minimized;
        }

        public void OnMaximizeRestoreButtonClick()
        {
            // Only Maximized goes back to Normal; Normal and Minimized both become Maximized. The
            // buttons are updated afterwards by the StateChanged handler, not here.
            if (this._uiWindow.Window.WindowState == WindowState.Maximized)
            {
                this._uiWindow.Window.WindowState = WindowState.Normal;
            }
            else
            {
                this._uiWindow.Window.WindowState = WindowState.Maximized;
            }
        }

        public void OnCloseButtonClick()
        {
            // With no delegate supplied, the close button does nothing.
            this._closeButtonDelegate?.Invoke();
        }

        private void RefreshMaximizeRestoreButton()
        {
            // For example, a minimized window is treated like a normal one and shows the maximize
            // button.
            if (this._uiWindow.Window.WindowState == WindowState.Maximized)
            {
                this.MaximizeButtonVisibility = Visibility.Collapsed;
                this.RestoreButtonVisibility = Visibility.Visible;
            }
            else
            {
                this.MaximizeButtonVisibility = Visibility.Visible;
                this.RestoreButtonVisibility = Visibility.Collapsed;
            }
        }

        public void OnStateChanged()
        {
            this.RefreshMaximizeRestoreButton();
        }

        public Visibility MaximizeButtonVisibility
        {
            get { return this._maximizeButtonVisibility; }
            // Set raises PropertyChanged only when the value differs, so repeated refreshes do not
            // re-notify the view.
            set { this.Set(ref this._maximizeButtonVisibility, value); }
        }

        public Visibility RestoreButtonVisibility
        {
            get { return this._restoreButtonVisibility; }
            set { this.Set(ref this._restoreButtonVisibility, value); }
        }

        public string WindowTitle
        {
            get
            {
                // Read from the UiWindow on every get; this class never raises PropertyChanged for
                // it.
                return this._uiWindow.WindowTitle;
            }
        }

        public BitmapSource IconImageSource
        {
            get
            {
                try
                {
                    // The icon file is looked up in the process's current working directory, and a
                    // new bitmap is built on every read.
                    string executablePath = Directory.GetCurrentDirectory();
                    string iconFileName = executablePath + "/iXFlightLogo.ico";
                    using (Icon icon = Icon.ExtractAssociatedIcon(iconFileName))
                    {
                        return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    }
                }
                catch (Exception)
                {
                    // Any failure, such as a missing icon file, is logged and yields null, which
                    // leaves the view without an icon.
                    Logger.LogError("MainWindowViewModel: failed getting the application icon");
                    return null;
                }
            }
        }
    }
}
