/*
 * Code-behind for the WPF control that displays log lines; it only loads its XAML layout.
 */
using P1Infrastructure.Logging;
using System.Windows;
using System.Windows.Controls;

namespace iXFlight.UiLogView
{
    //=============================================================================================================================
    public partial class LogView : UserControl
    {
        //---------------------------------------------------------------------------------------------------------------------
        public LogView()
        {
            // Builds the XAML-declared content, including whatever elements the view model's
            // bindings attach to.
            InitializeComponent();
        }
    }
}
