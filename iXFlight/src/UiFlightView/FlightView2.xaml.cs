/*
 * Code-behind for a WPF UserControl that only loads its XAML-defined visual tree and holds no
 * further logic.
 */
using iXFlight.EventGroups;
using iXFlight.Resources;
using iXFlight.Resources.CustomControls;
using iXFlight.Utils;
using Microsoft.Xaml.Behaviors;
using VelvaTo.FlightManagement.Helpers;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using P1Infrastructure.Utils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Position = VelvaTo.FlightManagement.Helpers.Position;

namespace iXFlight.UiFlightView
{
	/// <summary>
	/// Interaction logic for FlightView.xaml
	/// </summary>
	public partial class FlightView : UserControl
	{ 
		/// <summary>
		/// InitializeComponent builds the elements from the XAML, so it must run before any named
		/// element is used.
		/// </summary>
		public FlightView() {
			InitializeComponent();
		}

	}
}
