/*
 * Code-behind for a WPF user control; its content comes entirely from the paired XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace iXFlight.UiSettings.DataObjectSettings
{
    /// <summary>
    /// Interaction logic for SettingsNumericView.xaml
    /// </summary>
    public partial class SettingsNumericView : UserControl
    {
        public SettingsNumericView()
        {
            // Builds the XAML content; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
