using System.Windows.Controls;

namespace iXFlight.UiSettings.Navigation;

public partial class SettingsNavigationSectionView : UserControl
{
    /// <summary>
    /// Code-behind for a navigation section header with its groups.
    /// </summary>
    public SettingsNavigationSectionView()
    {
        InitializeComponent();
    }
}
