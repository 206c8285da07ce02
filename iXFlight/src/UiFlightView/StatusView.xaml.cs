/*
 * Code-behind for the status user control; it only loads the XAML layout.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace iXFlight.UiFlightView
{
    public partial class StatusView : UserControl
    {
        public StatusView()
        {
            InitializeComponent();
        }
    }
}
