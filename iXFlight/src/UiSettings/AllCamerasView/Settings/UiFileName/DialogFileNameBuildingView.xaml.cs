/*
 * Code-behind for the dialog view that only loads its XAML-defined layout.
 */
namespace iXFlight.UiSettings.AllCamerasView.Settings.UiFileName
{
    using System.Windows.Controls;

    public partial class DialogFileNameBuildingView : UserControl
    {
        public DialogFileNameBuildingView()
        {
            this.InitializeComponent();
        }
    }
}
