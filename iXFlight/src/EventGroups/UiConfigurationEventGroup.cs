/*
 * Declares the access levels that the other event groups attach to their settings, and holds UI
 * configuration events. The constructor creates only the restore-windows trigger and the current
 * skin name.
 */
using P1Infrastructure.DataEventStorage;
using P1Infrastructure.DataEvents;
using iXFlight.UiSettings;

namespace iXFlight.EventGroups
{
    class UiConfigurationEventGroup
    {
        /// <summary>
        /// Members take the implicit integers 0 to 3 in declaration order, so reordering or
        /// inserting a member renumbers every member after it.
        /// </summary>
        public enum SettingAccessLevels
        {
            User,
            Advanced,
            Company,
            Service
        }

        public SettingsDataEvent<string> SkinName { get; set; }
        /// <summary>
        /// Getter-only, so it can be assigned only in the constructor. Its event name is
        /// CurrentSkin rather than the property name.
        /// </summary>
        public DataEvent<string> CurrentSkinName { get; }
        public SettingsDataEvent<double> FontSize { get; set; }
        public TriggerEvent RestoreWindowsPlaces { get; set; }
        public DataEvent<bool> ShowAdvancedSettings { get; set; }
        public DataEvent<bool> ShowTestModeSettings { get; set; }
        public DataEvent<bool> HideSettingsNavigator { get; set; }
        public DataEvent<bool> HideSliderSettings { get; set; }
        public DataEvent<bool> ShowAdvancedCameraSettings { get; set; }
        public DataEvent<double> CameraColumnWidth { get; set; }
        public DataEvent<SettingAccessLevels> AccessLevelSetting { get; set; }
        public DataEvent<string> ProtectedPassword { get; set; }

        public UiConfigurationEventGroup()
        {
            RestoreWindowsPlaces = new TriggerEvent("RestoreWindowsPlaces");
            CurrentSkinName = new DataEvent<string>("CurrentSkin", "");
        }
    }
}
