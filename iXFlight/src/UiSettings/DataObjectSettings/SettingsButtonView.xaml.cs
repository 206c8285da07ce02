namespace iXFlight.UiSettings.DataObjectSettings
{
    /// <summary>
    /// Interaction logic for SettingsButtonView.xaml
    /// </summary>
    public partial class SettingsButtonView
    {
        /// <summary>
        /// The constructor adds no logic of its own.
        /// </summary>
        public SettingsButtonView()
        {
            InitializeComponent();
        }
    }
}
