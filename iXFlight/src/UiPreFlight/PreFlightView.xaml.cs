/*
 * Code-behind for the pre-flight user control; its constructor only builds the layout defined in
 * the matching XAML.
 */
using System.Windows;
using System.Windows.Controls;
using P1Infrastructure.Logging;
using iXFlight.FlightManagement;
using iXFlight.UiPreFlight.ChecklistItems;

namespace iXFlight.UiPreFlight {
	// Interaction logic for PreFlightView.xaml

	public partial class PreFlightView : System.Windows.Controls.UserControl {

		public PreFlightView()
        {
            InitializeComponent();
        }
 
    }
}
