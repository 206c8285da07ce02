using System.Windows.Controls;

namespace iXFlight.UiFlightManagement
{
	/// <summary>
	///     Interaction logic for LinkedStepperView.xaml
	/// </summary>
	public partial class LinkedStepperView : UserControl
	{
		/// <summary>
		/// Builds the control from its XAML.
		/// </summary>
		public LinkedStepperView()
		{
			InitializeComponent();
		}
	}
}
