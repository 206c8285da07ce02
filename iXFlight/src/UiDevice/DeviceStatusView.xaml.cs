using System.Windows;
using System.Windows.Controls;

namespace iXFlight.UiDevice;

/// <summary>
/// This component can display the status for different devices.
/// </summary>
public partial class DeviceStatusView : UserControl
{
	public DeviceStatusView()
	{
		InitializeComponent();
	}
}
