using System.Windows.Controls;

namespace iXFlight.UiFlightManagement
{
    /// <summary>
    ///     Interaction logic for UiFlightManagementView.xaml
    /// </summary>
    public partial class UiFlightManagementView
    {
        /// <summary>
        /// Builds the view from its XAML.
        /// </summary>
        public UiFlightManagementView()
        {
            this.InitializeComponent();
        }
    }
}
