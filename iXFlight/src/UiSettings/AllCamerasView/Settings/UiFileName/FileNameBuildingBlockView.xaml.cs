/*
 * Code-behind for one building block's view, only loading its XAML layout.
 */
namespace iXFlight.UiSettings.AllCamerasView.Settings.UiFileName
{
    using System.Windows.Controls;

    public partial class FileNameBuildingBlockView : UserControl
    {
        public FileNameBuildingBlockView()
        {
            InitializeComponent();
        }
    }
}
