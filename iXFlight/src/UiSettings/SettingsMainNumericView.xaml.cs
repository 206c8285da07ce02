using System.Windows.Controls;
using iXFlight.UiSettings;

namespace iXFlight.UiSettings
{
    /// <summary>
    /// Interaction logic for SettingsMainNumericView.xaml
    /// </summary>
    /// 
    //
    // SettingsMainNumericView: View
    //
    // dTag: KBC-GUI-FR-SETTINGS-004
    //
    // Defines the view for numeric setting presented in the simple setup tab setup
    //
    public partial class SettingsMainNumericView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; the text box and labels bind by name to SettingsValue, SettingsName
        /// and Unit.
        /// </summary>
        public SettingsMainNumericView()
        {
            InitializeComponent();
        }
    }
}
