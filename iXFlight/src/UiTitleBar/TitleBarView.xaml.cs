/*
 * Code-behind for the title bar user control; its constructor only loads the XAML-defined content
 * through InitializeComponent.
 */
namespace iXFlight.UiTitleBar
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for TitleBarView.xaml.
    /// </summary>
    public partial class TitleBarView : UserControl
    {
        public TitleBarView()
        {
            this.InitializeComponent();
        }
    }
}
