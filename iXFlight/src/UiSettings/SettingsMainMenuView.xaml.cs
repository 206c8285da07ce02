using System.Windows;
using System.Windows.Controls;

namespace iXFlight.UiSettings
{
    /// <summary>
    /// Interaction logic for SettingsMainMenuView.xaml
    /// </summary>
    /// 
    //
    // SettingsMainMenuView: View
    //
    // dTag: KBC-GUI-FR-SETTINGS-004
    //
    // Defines the view for a setting containing a menu presented in the simple setup tab setup
    //
    public partial class SettingsMainMenuView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; the PopupMenu resource is looked up by key from the view model, so
        /// the key must stay as it is.
        /// </summary>
        public SettingsMainMenuView()
        {
            InitializeComponent();
        }
    }
}
