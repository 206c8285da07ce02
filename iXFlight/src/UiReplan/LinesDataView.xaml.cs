/*
 * Code-behind for the lines data user control; its constructor just loads the control's XAML
 * layout through InitializeComponent.
 */
using iXFlight.Resources.CustomControls;
using System.Windows;
using System.Windows.Controls;

namespace iXFlight.UiReplan
{
    /// <summary>
    /// Interaction logic for LinesDataView.xaml
    /// </summary>
    public partial class LinesDataView : UserControl
    {
        public LinesDataView()
        {
            InitializeComponent();
        }
    }
}
