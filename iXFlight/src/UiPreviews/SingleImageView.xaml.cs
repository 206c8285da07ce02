using System.Windows.Controls;

namespace iXFlight.UiPreviews
{
   /// <summary>
   /// Interaction logic for SingleImageView.xaml
   /// </summary>
   public partial class SingleImageView : UserControl
   {
      /// <summary>
      /// Shows the selected image, or the live view, in the image viewer.
      /// </summary>
      public SingleImageView()
      {
         InitializeComponent();
      }
   }
}
