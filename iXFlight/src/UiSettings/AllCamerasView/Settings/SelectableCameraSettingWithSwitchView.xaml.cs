/*
 * Code-behind for the switch-style selectable setting view; the constructor only loads the
 * XAML-defined layout.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace iXFlight.UiSettings.AllCamerasView.Settings
{
    /// <summary>
    /// Interaction logic for SelectableCameraSettingWithSwitchView.xaml
    /// </summary>
    public partial class SelectableCameraSettingWithSwitchView : UserControl
    {
        public SelectableCameraSettingWithSwitchView()
        {
            InitializeComponent();
        }
    }
}
