using System.Windows.Controls;

namespace iXFlight.UiPreviews
{
		/// <summary>
		/// Interaction logic for ImageView.xaml
		/// </summary>
		public partial class ImageView : UserControl
		{
				public ImageView()
				{
						InitializeComponent();
				}
		}
}
