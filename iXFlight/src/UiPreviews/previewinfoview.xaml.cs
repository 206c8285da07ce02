using System.Windows.Controls;

namespace iXFlight.UiPreviews;

/// <summary>
/// Interaction logic for PreviewInfoView.xaml
/// </summary>
public partial class PreviewInfoView : UserControl
{
	public PreviewInfoView()
	{
		InitializeComponent();
	}
}
