using System.Windows.Controls;

namespace iXFlight.UiFlightManagement
{
    /// <summary>
    /// Interaction logic for UiPreviewView.xaml
    /// </summary>
    public partial class UiPreviewView : UserControl
    {
        /// <summary>
        /// View for the camera preview pane.
        /// </summary>
        public UiPreviewView()
        {
            InitializeComponent();
        }
    }
}
