using System.Windows;
using System.Windows.Controls;

namespace iXFlight.UiReplan
{
    /// <summary>
    /// Interaction logic for ReplanView.xaml
    /// </summary>
    public partial class ReplanView : UserControl
    {
        /// <summary>
        /// Layout and named controls are defined in the XAML.
        /// </summary>
        public ReplanView()
        {
            InitializeComponent();
        }
    }
}
