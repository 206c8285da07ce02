/*
 * Wraps a flight line for data binding, showing its ID as text and its selection flag, next to the
 * code-behind for the line status control. IsSelected reads the line directly, so the view only
 * sees a selection change after Update raises the notification.
 */
using System.Windows.Controls;

namespace iXFlight.UiFlightView
{
    class LineViewModel : Caliburn.Micro.PropertyChangedBase
    {
        public readonly iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel.FlightLine Line;

        public LineViewModel(iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel.FlightLine line)
        {
            Line = line;
        }

        public void Update()
        {
            NotifyOfPropertyChange("IsSelected");
        }

        /// <summary>
        /// The ID is turned into text through interpolation, so whatever type ID has is shown by
        /// its own string conversion.
        /// </summary>
        public string LineNumber { get { return $"{Line.ID}"; } }
        public bool IsSelected { get { return Line.IsSelected; } }


    }

    /// <summary>
    /// Interaction logic for LineStatusView.xaml
    /// </summary>
    public partial class LineStatusView : UserControl
    {
        public LineStatusView()
        {
            InitializeComponent();
        }
    }
}
