/*
 * A WPF window whose content and layout are defined by its XAML markup.
 */
namespace iXFlight.Utils
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for WindowControlView.xaml.
    /// </summary>
    public partial class WindowControlView : Window
    {
        public WindowControlView()
        {
            // Builds the elements declared in the XAML; without this call the window stays empty.
            InitializeComponent();
        }
    }
}
