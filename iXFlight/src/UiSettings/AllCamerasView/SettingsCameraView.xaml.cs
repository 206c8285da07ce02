/*
 * WPF user control code-behind that only loads the content its XAML markup defines.
 */
using System.Windows;
using System.Windows.Controls;
using CaptureEngine;
using P1WindowsFoundation;

namespace iXFlight.UiSettings.AllCamerasView
{
    /// <summary>
    /// Interaction logic for SettingsCameraView.xaml
    /// </summary>
    public partial class SettingsCameraView : UserControl
    {
        public SettingsCameraView()
        {
            // Builds the elements declared in the XAML; without this call the control shows
            // nothing.
            InitializeComponent();
        }
    }
}
