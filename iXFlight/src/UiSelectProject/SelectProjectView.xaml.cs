using System.Windows;
using System.Windows.Controls;

namespace iXFlight.UiSelectProject
{
	/// <summary>
	/// Interaction logic for SelectProjectView.xaml
	/// </summary>
	public partial class SelectProjectView : UserControl
	{
		/// <summary>
		/// Loads the XAML layout for the project list and buttons.
		/// </summary>
		public SelectProjectView()
		{
            this.InitializeComponent();
        }
    }
}
