using System.Windows.Controls;

namespace iXFlight.UiPreviews
{
    /// <summary>
    /// Interaction logic for PreviewsView.xaml
    /// </summary>
    public partial class PreviewsView : UserControl
    {
        /// <summary>
        /// Shows a progress bar above a count of unsaved images.
        /// </summary>
        public PreviewsView()
        {
            InitializeComponent();
        }
    }
}
