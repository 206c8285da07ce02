/*
 * WPF user control code-behind whose constructor only loads the layout defined in its XAML.
 */
namespace iXFlight.UiSettings.AllCamerasView.Settings
{
    using System.Windows.Controls;

    public partial class CameraSettingAggregatorView : UserControl
    {
        public CameraSettingAggregatorView()
        {
            InitializeComponent();
        }
    }
}
