using System.Windows.Controls;

namespace iXFlight.UiPreviews;

/// <summary>
/// Interaction logic for PreviewListView.xaml
/// </summary>
public partial class PreviewListView : UserControl
{
	public PreviewListView()
	{
		InitializeComponent();
	}
}
