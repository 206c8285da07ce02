/*
 * Window code-behind that loads its XAML and hands itself to the application's RegisterWindowPlace
 * under the key DataEventWindow.
 */
using System.Windows;
using System.Windows.Controls;

namespace iXFlight.Commands.Screens
{
    /// <summary>
    /// Interaction logic for DataEventScreenView.xaml
    /// </summary>
    public partial class DataEventScreenView : Window
    {
        public DataEventScreenView()
        {
            InitializeComponent();
            var app = (App)System.Windows.Application.Current;
            app.RegisterWindowPlace(this, "DataEventWindow");
        }
    }
}
