using System.Windows.Controls;

namespace iXFlight.UiSettings.About
{
    /// <summary>
    /// Interaction logic for SettingsAboutView.xaml
    /// </summary>
    public partial class SettingsAboutView : UserControl
    {
        /// <summary>
        /// Loads the XAML layout for the about items list.
        /// </summary>
        public SettingsAboutView()
        {
            InitializeComponent();
        }
    }
}
