/*
 * Code-behind for the file-name building view, only loading its XAML-defined layout.
 */
namespace iXFlight.UiSettings.AllCamerasView.Settings.UiFileName
{
    using System.Windows;
    using System.Windows.Controls;

    public partial class FileNameBuildingView : UserControl
    {
        public FileNameBuildingView()
        {
            InitializeComponent();
        }
    }
}
