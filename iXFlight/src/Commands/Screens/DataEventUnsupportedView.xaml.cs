/*
 * Code-behind for the unsupported row view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace iXFlight.Commands.Screens
{
	public partial class DataEventUnsupportedView : UserControl
	{
		public DataEventUnsupportedView()
		{
			InitializeComponent();
		}
	}
}
