using System.Windows.Controls;

namespace iXFlight.UiPreviews;

/// <summary>
/// Interaction logic for PreviewListItemView.xaml
/// </summary>
public partial class PreviewListItemView : UserControl
{
	public PreviewListItemView()
	{
		InitializeComponent();
	}
}
