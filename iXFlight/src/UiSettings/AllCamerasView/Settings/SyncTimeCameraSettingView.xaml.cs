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
        /// Its XAML holds the sync button of the view model.
        /// </summary>
        public SyncTimeCameraSettingView()
        {
            InitializeComponent();
        }

        #endregion Constructors
    }
}
