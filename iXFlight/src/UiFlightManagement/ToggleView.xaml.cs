using System.Windows.Controls;

namespace iXFlight.UiFlightManagement
{
    /// <summary>
    /// Interaction logic for ToggleView.xaml
    /// </summary>
    public partial class ToggleView : UserControl
    {
        /// <summary>
        /// Builds the control from its XAML.
        /// </summary>
        public ToggleView()
        {
            InitializeComponent();
        }
    }
}
