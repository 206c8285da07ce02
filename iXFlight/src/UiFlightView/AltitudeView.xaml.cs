/*
 * Code-behind for a WPF user control that only loads its markup-defined layout when it is
 * constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace iXFlight.UiFlightView
{
    //=============================================================================================================================
    /// <summary>
    /// Interaction logic for AltitudeView.xaml
    /// </summary>
    public partial class AltitudeView : UserControl
    {
        //-------------------------------------------------------------------------------------------------------------------------
        // Constructors
        //-------------------------------------------------------------------------------------------------------------------------
        public AltitudeView()
        {
            // Builds the content declared in the XAML and connects its named elements; without
            // this call the control would show nothing.
            InitializeComponent();
        }
    }
}
