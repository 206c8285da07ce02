using System.Windows.Controls;

namespace iXFlight.FlightManagement.Plan.PopupROI;

/// <summary>
/// Interaction logic for SelectROIDialogView.xaml
/// </summary>
public partial class SelectROIDialogView : UserControl
{
    /// <summary>
    /// Markup is empty; content comes from the bound view model.
    /// </summary>
    public SelectROIDialogView()
    {
        InitializeComponent();
    }
}
