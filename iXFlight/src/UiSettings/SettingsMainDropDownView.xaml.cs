using System.Windows;
using System.Windows.Controls;
using iXFlight.UiSettings;

namespace iXFlight.UiSettings
{
    /// <summary>
    /// Interaction logic for SettingsMainDropDownView.xaml
    /// </summary>
    /// 
    //
    // SettingsMainDropDownView: View
    //
    // dTag: KBC-GUI-FR-SETTINGS-004
    //
    // Defines the view for a drop down setting presented in the simple setup tab setup
    //
    public partial class SettingsMainDropDownView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; the combo box binds SettingsList and SettingsValue and the label
        /// binds SettingsName by name.
        /// </summary>
        public SettingsMainDropDownView()
        {
            InitializeComponent();
        }
    }
}
