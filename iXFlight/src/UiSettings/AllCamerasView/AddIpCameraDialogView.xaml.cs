/*
 * Code-behind for the add-IP-camera dialog; its constructor only loads the layout defined in the
 * XAML.
 */
using System.Windows.Controls;

namespace iXFlight.UiSettings.AllCamerasView
{
    /// <summary>
    /// Interaction logic for AddIpCameraDialogView.xaml
    /// </summary>
    public partial class AddIpCameraDialogView : UserControl
    {
        public AddIpCameraDialogView()
        {
            InitializeComponent();
        }
    }
}
