using System.Windows.Controls;

namespace iXFlight
{
    /// <summary>
    /// Interaction logic for HistogramView.xaml
    /// </summary>
    public partial class HistogramView : UserControl
    {
        /// <summary>
        /// Draws the data context's histogram paths.
        /// </summary>
        public HistogramView()
        {
            InitializeComponent();
        }
    }
}
