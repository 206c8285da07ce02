/*
 * Code-behind for the string data object view. Its constructor only loads the XAML-defined layout
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace iXFlight.UiSettings.AllCamerasView.Settings
{
    /// <summary>
    /// Interaction logic for StringDataObjectView.xaml
    /// </summary>
    public partial class StringDataObjectView
    {
        #region Constructors

        public StringDataObjectView()
        {
            InitializeComponent();
        }

        #endregion Constructors
    }
}
