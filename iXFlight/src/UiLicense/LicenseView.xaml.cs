/*
 * Code-behind for a WPF user control whose only job is to load its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace iXFlight.UiLicense
{
    //=============================================================================================================================
    public partial class LicenseView : UserControl
    {
        //-------------------------------------------------------------------------------------------------------------------------
        public LicenseView()
        {
            // Creates the markup-defined content of the control.
            InitializeComponent();
        }
    }
}
