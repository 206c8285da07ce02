/*
 * Code-behind for the settings browse control; its constructor only loads the XAML-defined layout
 * through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace iXFlight.UiSettings.DataObjectSettings
{
    /// <summary>
    /// Interaction logic for SettingsBrowseView.xaml
    /// </summary>
    public partial class SettingsBrowseView : UserControl
    {
        public SettingsBrowseView()
        {
            InitializeComponent();
        }
    }
}
