/*
 * Code-behind for a position layout view; it only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace iXFlight.UiSettings.UiCameraSystems.Layout;

public partial class PositionLayoutView : UserControl
{
    public PositionLayoutView()
    {
        InitializeComponent();
    }
}
