/*
 * Code-behind for the settings popup window: it builds a view model holding a speed settings panel
 * fed from Props data events, a generated window id and a keyboard handler for this window, and
 * sets it as the DataContext. The button routes to OnExit, and windowEntry records the position
 * for restoring.
 */
using System.Windows;
using P1Infrastructure.DataEvents;
using P1WindowsFoundation;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.RestoreWindowPlace;

namespace iXFlight.UiFlightView.PopupSettingWindows
{
    /// <summary>
    /// Interaction logic for PopupSettingsWindow.xaml
    /// </summary>
    public partial class PopupSettingsWindow : Window
    {
       PopupSettingsWindowViewModel viewModel;

        public PopupSettingsWindow()
        {
            InitializeComponent();

			this.viewModel = new PopupSettingsWindowViewModel(new SpeedSettingViewModel(Props.targetSpeed, Props.maxAllowedFps, Props.unitOfSpeedMode), WindowIdGenerator.getId(), new WindowsKeyboardHandler(this));


	        DataContext = viewModel;
		}

	    private void Button_Click(object sender, RoutedEventArgs e)
	    {
		    viewModel.OnExit();
	    }

		public RestoreWindowEntry windowEntry
	    {
		    get
		    {
			    // Cuts the RADIO_POPUP prefix length from the window id, so m_windowId must be at
			    // least that long or Substring throws ArgumentOutOfRangeException.
			    var id = WindowIdGenerator.RADIO_POPUP.Length;
			    var subwindowId = this.viewModel.m_windowId.Substring(id);
				return new RestoreWindowEntry
			    {
				    Left = this.Left,
				    Top = this.Top,
				    subWindowID = subwindowId,
				    viewModelType = this.viewModel.GetType().FullName
			    };
		    }
	    }

    }
}
