using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace iXFlight.UiSettings.AllCamerasView.Settings
{
    /// <summary>
    /// Interaction logic for SelectableDataObjectView.xaml
    /// </summary>
    public partial class SelectableDataObjectView : UserControl
    {
        /// <summary>
        /// Loads the XAML: a combobox over the setting's value list.
        /// </summary>
        public SelectableDataObjectView()
        {
            InitializeComponent();
        }
    }
}
