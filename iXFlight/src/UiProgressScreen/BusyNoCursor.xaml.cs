using System.Windows;

namespace iXFlight.UiProgressScreen
{
   /// <summary>
   /// Interaction logic for BusyNoCursor.xaml
   /// </summary>
   public partial class BusyNoCursor : Window
   {
      /// <summary>
      /// Builds the spinner image and its rotate transform declared in the markup.
      /// </summary>
      public BusyNoCursor()
      {
         InitializeComponent();
      }
   }
}
