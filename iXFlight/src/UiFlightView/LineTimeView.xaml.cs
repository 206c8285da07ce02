using System.Windows;
using System.Windows.Controls;

namespace iXFlight.UiFlightView
{
    /// <summary>
    /// Interaction logic for LineTimeView.xaml
    /// </summary>
    public partial class LineTimeView : UserControl
    {
        /// <summary>
        /// Code-behind only builds the XAML; the indicator is bound to LineTimeViewModel.
        /// </summary>
        public LineTimeView()
        {
            InitializeComponent();
        }
    }
}
