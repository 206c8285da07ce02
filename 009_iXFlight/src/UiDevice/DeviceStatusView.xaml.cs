using System.Windows;
using System.Windows.Controls;

namespace iXFlight.UiDevice;

/// <summary>
/// This component can display the status for different devices.
/// </summary>
public partial class DeviceStatusView : UserControl
{
	/// <summary>
	/// Markup defines no content, so this control shows nothing until children or a template are
	/// supplied.
	/// </summary>
	public DeviceStatusView()
	{
		InitializeComponent();
	}
}
