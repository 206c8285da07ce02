/*
 * Code-behind for a window that the user can drag by pressing the left mouse button anywhere on
 * it.
 */
using System.Windows;
using System.Windows.Input;

using System.Windows.Controls;


namespace iXFlight.UiFlightView
{
    /// <summary>
    /// Interaction logic for DeviceStatusWindowView.xaml
    /// </summary>
    public partial class DeviceStatusWindowView : Window
    {
        public DeviceStatusWindowView()
        {
            InitializeComponent();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Other mouse buttons are ignored. DragMove is only valid while the left button is
            // held.
            if (e.ChangedButton == MouseButton.Left)
            {
                this.DragMove();
            }
        }
    }
}
