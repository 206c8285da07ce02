using System.Windows.Controls;

namespace iXFlight.UiDevice.Charts
{
    /// <summary>
    /// Interaction logic for ChartLegendView.xaml
    /// </summary>
    public partial class ChartLegendView : UserControl
    {
        public ChartLegendView()
        {
            // This loads the XAML layout that binds LegendColor and Text.
            InitializeComponent();
        }
    }
}
