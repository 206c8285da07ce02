/*
 * Code-behind for the restore-to-default button view; the constructor only loads the XAML-defined
 * layout.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace iXFlight.UiSettings.AllCamerasView.Settings
{
    /// <summary>
    /// Interaction logic for RestoreToDefaultButtonView.xaml
    /// </summary>
    public partial class RestoreToDefaultButtonView : UserControl
    {
        public RestoreToDefaultButtonView()
        {
            InitializeComponent();
        }
    }
}
