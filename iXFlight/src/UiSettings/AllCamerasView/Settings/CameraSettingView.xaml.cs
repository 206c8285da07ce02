/*
 * Code-behind that loads the XAML layout for one camera setting.
 */
using System.Windows.Controls;

namespace iXFlight.UiSettings.AllCamerasView.Settings;

public partial class CameraSettingView : UserControl
{
    public CameraSettingView()
    {
        InitializeComponent();
    }
}
