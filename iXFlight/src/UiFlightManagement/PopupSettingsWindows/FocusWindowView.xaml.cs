/*
 * Code-behind for the focus window: it loads the XAML and lets the user drag the whole window by
 * pressing the left mouse button on it.
 */
using System.Windows;
using System.Windows.Input;

namespace iXFlight.UiFlightManagement.PopupSettingsWindows
{
    /// <summary>
    /// Interaction logic for FocusWindowView.xaml
    /// </summary>
    public partial class FocusWindowView : Window
    {
        public FocusWindowView()
        {
            InitializeComponent();
        }
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove works only while the left button is down, so other buttons are ignored
            // rather than starting a drag.
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }
    }
}
