using System.Windows;
using System.Windows.Controls;

namespace iXFlight.Commands.Screens
{
	/// <summary>
	/// Interaction logic for DataEventIntView.xaml
	/// </summary>
	public partial class DataEventIntView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; the data comes from the bound view model.
        /// </summary>
        public DataEventIntView()
        {
			InitializeComponent();
        }        
	}
}
