/*
 * Code-behind for the more-info user control; the constructor only builds the layout defined in
 * the XAML.
 */
using iXFlight.UiPreFlight.ChecklistItems;
using System.Windows.Controls;

namespace iXFlight.UiPreFlight.ChecklistItems
{
    // Interaction logic for MoreInfoView.xaml

    public partial class MoreInfoView : UserControl
    {
        public MoreInfoView()
        {
            InitializeComponent();
        }
    }
}
