/*
 * Code-behind for the read-only camera setting view; the constructor only loads the XAML-defined
 * layout.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace iXFlight.UiSettings.AllCamerasView.Settings
{
    /// <summary>
    /// Interaction logic for ReadOnlyCameraSettingView.xaml
    /// </summary>
    public partial class ReadOnlyCameraSettingView : UserControl
    {
        public ReadOnlyCameraSettingView()
        {
            InitializeComponent();
        }
    }
}
