using System.Windows;
using System.Windows.Controls;

namespace iXFlight.Commands.Screens
{
	/// <summary>
	/// Interaction logic for DataEventDoubleView.xaml
	/// </summary>
	public partial class DataEventDoubleView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; the data comes from the bound view model.
        /// </summary>
        public DataEventDoubleView()
        {
			InitializeComponent();
        }        
	}
}
