using System.Windows;
using System.Windows.Controls;

namespace iXFlight.UiSettings
{
    /// <summary>
    /// Interaction logic for SettingsSectionView.xaml
    /// </summary>
    /// 
    // 
    // SettingsSectionView: View
    //
    // dTag: KBC-GUI-FR-SETTINGS-004
    //
    // This is the settion view of the main setting view  presenting the Simple tab setup
    //
    public partial class SettingsSectionView : UserControl
    {
        public SettingsSectionView()
        {
            InitializeComponent();
        }
    }
}
