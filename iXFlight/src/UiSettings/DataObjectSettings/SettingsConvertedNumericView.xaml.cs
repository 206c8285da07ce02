/*
 * Code-behind for a WPF user control whose constructor only builds the layout defined in its XAML
 * through InitializeComponent.
 */
using P1Infrastructure.DataObjects;
using P1Infrastructure.Logging;
using System.Windows;
using System.Windows.Controls;

namespace iXFlight.UiSettings.DataObjectSettings
{
    /// <summary>
    /// Interaction logic for SettingsConvertedNumericView.xaml
    /// </summary>
    public partial class SettingsConvertedNumericView : UserControl
    {
        public SettingsConvertedNumericView()
        {
            InitializeComponent();
        }
    }
}
