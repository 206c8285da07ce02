using System.Windows;

namespace iXFlight.UiProgressScreen
{
   /// <summary>
   /// Interaction logic for ProgressScreenWithCancel.xaml
   /// </summary>
   public partial class ProgressScreenWithCancel : Window
   {
      /// <summary>
      /// Builds the progress fields plus the cancel button that ProgressBarWithCancelThread wires
      /// up.
      /// </summary>
      public ProgressScreenWithCancel()
      {
         InitializeComponent();
      }
   }
}
