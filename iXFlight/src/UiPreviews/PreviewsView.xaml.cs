using System.Windows.Controls;

namespace iXFlight.UiPreviews
{
    /// <summary>
    /// Interaction logic for PreviewsView.xaml
    /// </summary>
    public partial class PreviewsView : UserControl
    {
        /// <summary>
        /// Shows the exposure controls, the selected collection's progress and info, its images and the
        /// list of received collections.
        /// </summary>
        public PreviewsView()
        {
            InitializeComponent();
        }
    }
}
