/*
 * Code-behind for the enum editor control; its constructor only calls InitializeComponent to load
 * the XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace iXFlight.Commands.Screens
{
    /// <summary>
    /// Interaction logic for DataEventEnumView.xaml
    /// </summary>
    public partial class DataEventEnumView : UserControl
    {
        public DataEventEnumView()
        {
            InitializeComponent();
        }   
    }
}
