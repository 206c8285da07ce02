/*
 * Code-behind for the drop-down settings view that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace iXFlight.UiSettings.DataObjectSettings
{
    public partial class SettingsDropDownView : UserControl
    {
        public SettingsDropDownView()
        {
            InitializeComponent();
        }
    }
}
