using System.Windows;
using System.Windows.Controls;

namespace iXFlight.UiFlightView.LinesArranger;

/// <summary>
/// Interaction logic for LineSelectionView.xaml
/// </summary>
public partial class LineSelectionView : UserControl
{
	/// <summary>
	/// Code-behind only loads the XAML; behaviour lives in the view model.
	/// </summary>
	public LineSelectionView()
	{
		InitializeComponent();
	}
}
