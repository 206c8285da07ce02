using System.Windows.Controls;

namespace iXFlight.UiFlightManagement
{
    /// <summary>
    /// Interaction logic for ExposureControlView.xaml
    /// </summary>
    public partial class ExposureControlView : UserControl
    {
        public ExposureControlView()
        {
            // Loads the XAML so named elements like TriggerPoint exist before any code touches
            // them.
            InitializeComponent();
        }
    }
}
