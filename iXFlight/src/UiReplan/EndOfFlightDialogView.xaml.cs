/*
 * Code-behind for the end-of-flight dialog window; its constructor only loads the window's
 * XAML-defined layout through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace iXFlight.UiReplan
{
    /// <summary>
    /// Interaction logic for EndOfFlightDialogView.xaml
    /// </summary>
    public partial class EndOfFlightDialogView : Window
    {
        public EndOfFlightDialogView()
        {
            InitializeComponent();
        }
    }
}
