/*
 * Code-behind for the restore-to-default dialog view; the constructor only loads the XAML-defined
 * layout.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace iXFlight.UiSettings.AllCamerasView.Settings
{
    /// <summary>
    /// Interaction logic for RestoreToDefaultDialogView.xaml
    /// </summary>
    public partial class RestoreToDefaultDialogView : UserControl
    {
        public RestoreToDefaultDialogView()
        {
            InitializeComponent();
        }
    }
}
