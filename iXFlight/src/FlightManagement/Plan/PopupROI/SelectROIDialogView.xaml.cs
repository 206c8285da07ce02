using System.Windows.Controls;

namespace iXFlight.FlightManagement.Plan.PopupROI;

/// <summary>
/// Interaction logic for SelectROIDialogView.xaml
/// </summary>
public partial class SelectROIDialogView : UserControl
{
    /// <summary>
    /// A list of the plan folder's shapefiles bound to the view model's AvailableShapeFiles and
    /// SelectedValue.
    /// </summary>
    public SelectROIDialogView()
    {
        InitializeComponent();
    }
}
