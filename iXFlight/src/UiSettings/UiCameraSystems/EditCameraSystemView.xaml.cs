/*
 * XAML-backed WPF user control; its constructor only initializes the components.
 */
using System.Windows.Controls;

namespace iXFlight.UiSettings.UiCameraSystems
{
    public partial class EditCameraSystemView : UserControl
    {
        public EditCameraSystemView()
        {
            InitializeComponent();
        }
    }
}
