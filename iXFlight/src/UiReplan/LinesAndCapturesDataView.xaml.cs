/*
 * Code-behind for the lines-and-captures control; it only loads the XAML layout, whose
 * CapturesScroller and LinesScroller the view model reads.
 */
using iXFlight.Resources.CustomControls;
using System.Windows.Controls;

namespace iXFlight.UiReplan
{
    /// <summary>
    /// Interaction logic for LinesAndCapturesDataView.xaml
    /// </summary>
    public partial class LinesAndCapturesDataView : UserControl
    {
        public LinesAndCapturesDataView()
        {
            InitializeComponent();
        }
    }
}
