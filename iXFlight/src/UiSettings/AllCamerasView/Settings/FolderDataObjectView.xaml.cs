/*
 * Code-behind that loads the XAML layout for a folder setting.
 */
using System.Windows.Controls;

namespace iXFlight.UiSettings.AllCamerasView.Settings;

public partial class FolderDataObjectView : UserControl
{
    public FolderDataObjectView()
    {
        InitializeComponent();
    }
}
