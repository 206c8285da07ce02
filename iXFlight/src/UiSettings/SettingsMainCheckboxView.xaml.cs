using System.Windows;
using System.Windows.Controls;
using iXFlight.UiSettings;

namespace iXFlight.UiSettings
{
    /// <summary>
    /// Interaction logic for SettingsMainCheckboxView.xaml
    /// </summary>
    /// 
    //
    // SettingsMainCheckboxView: View
    //
    // dTag: KBC-GUI-FR-SETTINGS-004
    //
    // Defines the view for a checkbox presented in the simple setup tab setup
    //
    public partial class SettingsMainCheckboxView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; the checkbox binds IsChecked and IsEnabled to the view model, and
        /// the label is filled by the Title name convention.
        /// </summary>
        public SettingsMainCheckboxView()
        {
            InitializeComponent();
        }
    }
}
