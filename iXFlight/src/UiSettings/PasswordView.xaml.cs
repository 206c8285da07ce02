/*
 * Code-behind for the password dialog window; it only loads its XAML layout.
 */
using System.Windows;

namespace iXFlight.UiSettings
{
    public partial class PasswordView : Window
    {
        public PasswordView()
        {
            InitializeComponent();
        }
    }
}
