/*
 * Code-behind that loads the XAML layout for an IP address setting.
 */
using System.Windows.Controls;

namespace iXFlight.UiSettings.AllCamerasView.Settings;

public partial class IpCameraSettingView : UserControl
{
    public IpCameraSettingView()
    {
        InitializeComponent();
    }
}
