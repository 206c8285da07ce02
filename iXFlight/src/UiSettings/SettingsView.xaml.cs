using System.Windows;
using System.Windows.Controls;

namespace iXFlight.UiSettings
{
    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsView : UserControl
    {
        /// <summary>
        /// Code-behind only builds the XAML tree; all behaviour lives in the view model.
        /// </summary>
        public SettingsView()
        {
            InitializeComponent();
        }
    }
}
