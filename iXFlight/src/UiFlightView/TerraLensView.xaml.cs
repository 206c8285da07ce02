using System.Windows.Controls;

namespace iXFlight.UiFlightView
{
    /// <summary>
    /// Interaction logic for TerraLensView.xaml
    /// </summary>
    public partial class TerraLensView : UserControl
    {
        /// <summary>
        /// The TerraLens control inside is handed to TerraLensPilotViewModel through its
        /// TerralensControl property.
        /// </summary>
        public TerraLensView()
        {
            InitializeComponent();
        }
    }
}
