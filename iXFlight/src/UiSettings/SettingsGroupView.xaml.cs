/*
 * Code-behind for the settings group view; it only loads its XAML.
 */
using System.Windows.Controls;



namespace iXFlight.UiSettings
{
    public partial class SettingsGroupView : UserControl
    {
        public SettingsGroupView()
        {
            InitializeComponent();
        }
    }
}
