/*
 * Code-behind for the post-flight user control; its constructor only loads the layout defined in
 * the XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;

namespace iXFlight.UiPostFlight
{
	// Interaction logic for PostFlightView.xaml

	public partial class PostFlightView : System.Windows.Controls.UserControl {

		public PostFlightView()
        {
            InitializeComponent();
        }
	}
}
