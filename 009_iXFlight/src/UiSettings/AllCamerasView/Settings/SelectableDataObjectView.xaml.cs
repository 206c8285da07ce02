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
        /// Loads the XAML with a bare combobox that has no bindings of its own.
        /// </summary>
        public SelectableDataObjectView()
        {
            InitializeComponent();
        }
    }
}
