/*
 * Code-behind for a user control that only loads its XAML-defined content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace iXFlight.Commands.Screens
{
    /// <summary>
    /// Interaction logic for DataEventBoolView.xaml
    /// </summary>
    public partial class DataEventBoolView : UserControl
    {
        public DataEventBoolView()
        {
            InitializeComponent();
        }   
    }
}
