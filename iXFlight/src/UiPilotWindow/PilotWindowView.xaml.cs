/*
 * Code-behind for the pilot window; it only loads the XAML-defined layout.
 */
using System.Windows;

namespace iXFlight.UiPilotWindow
{
    public partial class PilotWindowView : Window
    {
        public PilotWindowView()
        {
            InitializeComponent();
        }
    }
}
