/*
 * Code-behind for the focus control; its constructor only loads the XAML-defined content via
 * `InitializeComponent`.
 */
using System.Windows;
using System.Windows.Controls;
using AppEngine.Contract;
using P1Infrastructure.DataEvents;

using P1WindowsFoundation.KeyboardManager;

namespace iXFlight.UiFlightManagement
{
    public partial class FocusView : UserControl
    {
        public FocusView()
        {
            InitializeComponent();
        }
    }

}
