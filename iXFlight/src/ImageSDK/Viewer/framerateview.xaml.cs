using System.Windows.Controls;

namespace iXFlight.ImageSDK.Viewer
{
    /// <summary>
    /// Interaction logic for FrameRateView.xaml
    /// </summary>
    public partial class FrameRateView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FrameRateView"/> class.
        /// </summary>
        public FrameRateView()
        {
            InitializeComponent();
        }
    }
}
