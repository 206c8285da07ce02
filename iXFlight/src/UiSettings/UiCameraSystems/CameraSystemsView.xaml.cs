/*
 * Code-behind for a WPF user control; it only initializes XAML.
 */
using System.Windows.Controls;

namespace iXFlight.UiSettings.UiCameraSystems
{
    public partial class CameraSystemsView : UserControl
    {
        public CameraSystemsView()
        {
            InitializeComponent();
        }
    }
}
