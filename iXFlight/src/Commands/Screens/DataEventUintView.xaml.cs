/*
 * Code-behind for the uint row view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace iXFlight.Commands.Screens
{
	public partial class DataEventUintView : UserControl
	{
		public DataEventUintView()
		{
			InitializeComponent();
		}
	}
}
