using System.Windows.Controls;

namespace iXFlight.ImageSDK.Viewer
{
    /// <summary>
    /// Interaction logic for ViewerView.xaml
    /// </summary>
    public partial class ViewerView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ViewerView"/> class.
        /// </summary>
        public ViewerView()
        {
            InitializeComponent();
        }
    }
}
