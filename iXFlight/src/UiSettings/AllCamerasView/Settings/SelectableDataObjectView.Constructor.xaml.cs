/*
 * Code-behind for the selectable data object view. Its constructor only loads the XAML-defined
 * layout through InitializeComponent.
 */
using System.Windows.Controls;

namespace iXFlight.UiSettings.AllCamerasView.Settings
{
    /// <summary>
    /// Interaction logic for SelectableDataObjectView.xaml
    /// </summary>
    public partial class SelectableDataObjectView
    {
        #region Constructors

        public SelectableDataObjectView()
        {
            InitializeComponent();
        }

        #endregion Constructors
    }
}
