/*
 * Code-behind for a settings navigation group view; it only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace iXFlight.UiSettings.Navigation;

public partial class SettingsNavigationGroupView : UserControl
{
    public SettingsNavigationGroupView()
    {
        InitializeComponent();
    }
}
