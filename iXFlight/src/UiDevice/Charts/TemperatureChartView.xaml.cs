using System.Windows.Controls;
using LiveCharts.Wpf;

namespace iXFlight.UiDevice.Charts
{
    /// <summary>
    /// Interaction logic for TemperatureChartView.xaml
    /// </summary>
    public partial class TemperatureChartView : UserControl
    {
        public TemperatureChartView()
        {
            // This loads the XAML that holds the LiveCharts chart.
            InitializeComponent();
        }
    }
}
