using iXCapture.FlightArea;
using iXFlight.CaptureComponent.CaptureIndicator;
using iXFlight.CaptureComponent.CapturePlayback;
using iXFlight.CaptureComponent.CaptureService;
using iXFlight.CaptureComponent.IviRemote;
using iXFlight.CaptureComponent.MountService;
using iXFlight.CaptureComponent.SimulatorService;
using iXFlight.EventGroups;
using iXFlight.Export;
using iXFlight.Flight;
using iXFlight.HardwareComponent.GpsService;
using iXFlight.Logging;
using iXFlight.Platform;
using iXFlight.ProjectInfo;
using iXFlight.ProjectInfo.ExistingFlightPlansControl.YesNoDialog;
using iXFlight.Properties;
using iXFlight.Resources;
using iXFlight.Resources.CustomControls;
using iXFlight.Utils;
using iXFlight.View;
using iXFlight.View.IviSettingsView;
using iXFlight.Windows.Toolbar;
using Microsoft.Xaml.Behaviors;
using VelvaTo.FlightManagement.Helpers;
using VelvaTo.FlightManagement.Primitives;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using P1Infrastructure.Messaging;
using P1Infrastructure.Time;
using P1Infrastructure.Utils;
using P1WindowsFoundation.Forms;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using NumColors = iXCapture.FlightArea.FlightPlan.NumColors;
using Position = VelvaTo.FlightManagement.Helpers.Position;

namespace iXFlight.UiFlightView
{
	/// <summary>
	/// Interaction logic for FlightView.xaml
	/// </summary>
	public partial class FlightView : UserControl
	{ 
		/// <summary>
		/// Code-behind only loads the XAML. Caliburn.Micro's naming convention binds each x:Name to
		/// the same-named member of the view model, so renaming an element breaks its binding
		/// silently.
		/// </summary>
		public FlightView() {
			InitializeComponent();
		}

	}
}
