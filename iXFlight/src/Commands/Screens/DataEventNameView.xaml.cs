/*
 * Code-behind for the per-name row control; the constructor only loads the XAML through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace iXFlight.Commands.Screens
{
    /// <summary>
    /// Interaction logic for DataEventNameView.xaml
    /// </summary>
    public partial class DataEventNameView : UserControl
    {
        public DataEventNameView()
        {
            InitializeComponent();
        }
    }
}
