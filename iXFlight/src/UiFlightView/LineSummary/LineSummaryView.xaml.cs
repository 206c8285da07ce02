using System.Windows.Controls;

namespace iXFlight.UiFlightView.LineSummary;

/// <summary>
/// Interaction logic for LineSummaryView.xaml
/// </summary>
public partial class LineSummaryView : UserControl
{
    /// <summary>
    /// Code-behind only loads the XAML; behaviour lives in the view model.
    /// </summary>
    public LineSummaryView()
    {
        InitializeComponent();
    }
}
