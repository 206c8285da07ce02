/*
 * Code-behind for the lines arranger window: a left-button press routed to Window_MouseDown drags
 * the window with DragMove, and other buttons are ignored.
 */
using System.Windows;
using System.Windows.Input;

namespace iXFlight.UiFlightView.LinesArranger;

/// <summary>
/// Interaction logic for LinesArrangerWindowView.xaml
/// </summary>
public partial class LinesArrangerWindowView : Window
{
    public LinesArrangerWindowView()
    {
        InitializeComponent();
    }

	private void Window_MouseDown(object sender, MouseButtonEventArgs e)
	{
		if( e.ChangedButton == MouseButton.Left )
		{
			DragMove();
		}
	}
}
