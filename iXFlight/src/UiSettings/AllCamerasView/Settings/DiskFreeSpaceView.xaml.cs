/*
 * WPF user control code-behind; constructing it does nothing beyond loading its XAML-defined
 * layout.
 */
namespace iXFlight.UiSettings.AllCamerasView.Settings
{
    using System.Windows.Controls;

    public partial class DiskFreeSpaceView : UserControl
    {
        public DiskFreeSpaceView()
        {
            this.InitializeComponent();
        }
    }
}
