/*
 * Code-behind for the section header view; it only loads the XAML layout.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace iXFlight.UiSettings.AllCamerasView.Settings
{
    /// <summary>
    /// Interaction logic for SectionView.xaml
    /// </summary>
    public partial class SectionView : UserControl
    {
        public SectionView()
        {
            InitializeComponent();
        }
    }
}
