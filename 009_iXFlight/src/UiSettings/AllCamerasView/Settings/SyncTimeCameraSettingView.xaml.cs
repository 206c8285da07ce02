using System.Windows.Controls;

namespace iXFlight.UiSettings.AllCamerasView.Settings
{
    /// <summary>
    /// Interaction logic for SyncTimeCameraSettingView.xaml
    /// </summary>
    public partial class SyncTimeCameraSettingView : UserControl
    {
        #region Constructors

        /// <summary>
        /// Its XAML holds an empty Grid, so this view has no controls of its own.
        /// </summary>
        public SyncTimeCameraSettingView()
        {
            InitializeComponent();
        }

        #endregion Constructors
    }
}
