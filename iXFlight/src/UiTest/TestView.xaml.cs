namespace iXFlight.UiTest
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for TestView.xaml.
    /// </summary>
    public partial class TestView : Window
    {
        /// <summary>
        /// Named controls bind to members of the same name in the view model by Caliburn
        /// convention.
        /// </summary>
        public TestView()
        {
            this.InitializeComponent();
        }
    }
}
