using System.Windows.Controls;

namespace iXFlight.UiFlightManagement
{
    /// <summary>
    /// Interaction logic for StepperView.xaml
    /// </summary>
    public partial class StepperView : UserControl
    {
        /// <summary>
        /// Builds the control from its XAML.
        /// </summary>
        public StepperView()
        {
            InitializeComponent();
        }
    }
}
