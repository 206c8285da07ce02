/*
 * Code-behind for the popup settings window; besides loading the XAML, it lets the user drag the
 * window by pressing the left mouse button on it.
 */
using Caliburn.Micro;
using iXFlight.UiFlightView.PopupSettingWindows;
using iXFlight.Utils;
using iXFlight.UiFlightView.PopupSettingWindows.PopupSettings;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Utils;
using P1WindowsFoundation.KeyboardManager;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace iXFlight.UiFlightView.PopupSettingWindows
{
    /// <summary>
    /// Interaction logic for PopupSettingsWindowView.xaml
    /// </summary>
    public partial class PopupSettingsWindowView : Window
    {
        public PopupSettingsWindowView()
        {
            InitializeComponent();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // WPF's DragMove throws unless the left button is pressed, so other buttons are
            // filtered out here.
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }
    }
}
