/*
 * WPF user control code-behind whose constructor only loads its XAML layout.
 */
using System.Windows.Controls;

namespace iXFlight.UiSettings.UiCameraSystems
{
    public partial class CameraConfigView : UserControl
    {
        public CameraConfigView()
        {
            InitializeComponent();
        }
    }
}
