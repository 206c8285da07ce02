using System.Windows;

namespace iXFlight.UiProgressScreen
{
   /// <summary>
   /// Interaction logic for ProgressScreen.xaml
   /// </summary>
   public partial class ProgressScreen : Window
   {
      /// <summary>
      /// Builds the title, message, bar and progress text fields that ProgressBarThread fills in.
      /// </summary>
      public ProgressScreen()
      {
         InitializeComponent();
      }
   }
}
