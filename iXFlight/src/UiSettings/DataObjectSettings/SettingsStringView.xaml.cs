/*
 * Code-behind for the string setting editor; its constructor only loads the layout defined in the
 * XAML.
 */
using System.Windows.Controls;

namespace iXFlight.UiSettings.DataObjectSettings
{
    /// <summary>
    /// Interaction logic for SettingsStringView.xaml
    /// </summary>
    public partial class SettingsStringView : UserControl
    {
        public SettingsStringView()
        {
            InitializeComponent();
        }
    }
}
