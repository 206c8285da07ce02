using System.Windows.Controls;

namespace iXFlight.UiSettings.AllCamerasView.Settings
{
  /// <summary>
  /// Camera Setting UI for displaying a ButtonAction.
  /// </summary>
  /// <remarks>This button performs a user-action, when pressed</remarks>
  public partial class CameraSettingButtonActionView : UserControl
  {
    public CameraSettingButtonActionView()
    {
      InitializeComponent();
    }
  }
}
