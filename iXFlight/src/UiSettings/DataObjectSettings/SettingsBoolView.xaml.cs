using System.Windows.Controls;

namespace iXFlight.UiSettings.DataObjectSettings
{
    /// <summary>
    /// Interaction logic for SettingsBoolView.xaml
    /// </summary>
    public partial class SettingsBoolView : UserControl
    {
        /// <summary>
        /// Standard view constructor that loads the XAML.
        /// </summary>
        public SettingsBoolView()
        {
            InitializeComponent();
        }
    }
}
