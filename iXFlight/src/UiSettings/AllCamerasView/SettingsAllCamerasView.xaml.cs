/*
 * Code-behind for the all-cameras settings page; its constructor only loads the layout defined in
 * the XAML file.
 */
using System.Windows.Controls;

namespace iXFlight.UiSettings.AllCamerasView
{
    /// <summary>
    /// Interaction logic for SettingsAllCamerasView.xaml
    /// </summary>
    public partial class SettingsAllCamerasView : UserControl
    {
        public SettingsAllCamerasView()
        {
            InitializeComponent();
        }
    }
}
