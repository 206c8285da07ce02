/*
 * Code-behind that only loads the control's XAML layout.
 */
using System.Windows.Controls;

namespace iXFlight.UiSettings.AllCamerasView.Settings
{
  public partial class BoolDataObjectView : UserControl
  {
    public BoolDataObjectView()
    {
      InitializeComponent();
    }
  }
}
