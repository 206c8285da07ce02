using System.Windows.Controls;

namespace iXFlight.UiFlightView
{
    /// <summary>
    /// Interaction logic for SpeedView.xaml
    /// </summary>
    public partial class SpeedView : UserControl
    {
        /// <summary>
        /// Code-behind only builds the XAML; speed values come from the bound view model.
        /// </summary>
        public SpeedView()
        {
            InitializeComponent();
        }
    }
}
