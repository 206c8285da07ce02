/*
 * Code-behind for the selectable camera setting view; the constructor only loads the XAML-defined
 * layout.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace iXFlight.UiSettings.AllCamerasView.Settings
{
    /// <summary>
    /// Interaction logic for SelectableCameraSettingView.xaml
    /// </summary>
    public partial class SelectableCameraSettingView : UserControl
    {
        public SelectableCameraSettingView()
        {
            InitializeComponent();
        }
    }
}
