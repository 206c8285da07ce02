/*
 * Code-behind for a WPF layout user control, doing nothing beyond XAML initialization.
 */
using System.Windows.Controls;

namespace iXFlight.UiSettings.UiCameraSystems.Layout
{
    public partial class CameraConfigLayoutView : UserControl
    {
        public CameraConfigLayoutView()
        {
            InitializeComponent();
        }
    }
}
