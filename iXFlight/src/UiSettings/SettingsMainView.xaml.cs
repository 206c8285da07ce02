using System.Windows;
using System.Windows.Controls;

namespace iXFlight.UiSettings
{
    /// <summary>
    /// Interaction logic for SettingsMainView.xaml
    /// </summary>
    /// 
    //
    // SettingsMainView: View
    //
    // dTag: KBC-GUI-FR-SETTINGS-004
    //
    // Defines the main view of the Simple setup tab
    //
    public partial class SettingsMainView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; buttons map by name to the On methods of SettingsMainViewModel.
        /// </summary>
        public SettingsMainView()
        {
            InitializeComponent();
        }
    }
}
