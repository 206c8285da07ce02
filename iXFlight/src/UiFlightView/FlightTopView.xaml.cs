using System.Windows;
using System.Windows.Controls;

namespace iXFlight.UiFlightView
{
    /// <summary>
    /// Interaction logic for FlightTopView.xaml
    /// </summary>
    public partial class FlightTopView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; the roll, line deviation and heading indicators and their text
        /// fields are all declared there.
        /// </summary>
        public FlightTopView()
        {
            InitializeComponent();
        }
    }
}
