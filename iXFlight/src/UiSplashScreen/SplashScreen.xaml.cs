/*
 * Splash window whose Text property writes into its ProgressText field; like any WPF element, it
 * must be set on the window's own thread.
 */
using System.Windows;
using System.Windows.Controls;

namespace iXFlight.UiSplashScreen
{
    /// <summary>
    /// Interaction logic for SplashScreen.xaml
    /// </summary>
    public partial class SplashScreen : Window
    {
        public SplashScreen()
        {
            InitializeComponent();
        }

        public string Text
        {
            set
            {
                ProgressText.Text = value;
            }
        }
    }
}
