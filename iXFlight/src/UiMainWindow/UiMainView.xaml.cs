using System.Windows.Controls;

namespace iXFlight.UiMainWindow;

/// <summary>
/// Interaction logic for UiMainView.xaml
/// </summary>
public partial class UiMainView : UserControl
{
    /// <summary>
    /// Host for the main window's active item.
    /// </summary>
    public UiMainView()
    {
        InitializeComponent();
    }
}
