using System.Windows.Controls;

namespace iXFlight.UiPreviews
{
   /// <summary>
   /// Interaction logic for AllImagesView.xaml
   /// </summary>
   public partial class AllImagesView : UserControl
   {
      /// <summary>
      /// Shows infrared and colour images side by side, each in a cross of front, left, centre,
      /// right and back.
      /// </summary>
      public AllImagesView()
      {
         InitializeComponent();
      }
   }
}
