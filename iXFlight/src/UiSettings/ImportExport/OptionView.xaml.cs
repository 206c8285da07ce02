using System.Windows.Controls;

namespace iXFlight.UiSettings.ImportExport
{
    /// <summary>
    /// Interaction logic for OptionView.xaml
    /// </summary>
    public partial class OptionView : UserControl
    {
        /// <summary>
        /// Standard view constructor that loads the XAML.
        /// </summary>
        public OptionView()
        {
            InitializeComponent();
        }
    }
}
