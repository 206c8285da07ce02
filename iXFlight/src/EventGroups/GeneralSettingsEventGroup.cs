using Microsoft.Win32;

using P1Infrastructure.DataEvents;
using P1Infrastructure.DataEventStorage;

using iXFlight.UiSettings;

namespace iXFlight.EventGroups
{
    /// <summary>
    /// data events for settings that do not have a view associated, so cannot be placed in any of the EventGroups 
    /// bound to windows
    /// </summary>
    internal class GeneralSettingsEventGroup
    {
        public SettingsDataEvent<bool> RecoveryContinueOnCrash { get; }
        public SettingsDataEvent<bool> RecoveryContinueOnPowerLoss { get; }
        public SettingsDataEvent<int> RecoveryMaxCrashRestarts { get; }

        /// <summary>
        /// set by app class, protected value
        /// </summary>
        public static DataEventStorage AccessLevelStorage { private get; set; }
        
        /// <summary>
        /// AccessLevelStorage must be set before construction, because each setting captures it
        /// here.
        /// </summary>
        public GeneralSettingsEventGroup(DataEventStorage storage, string settingsGroup) 
        {
            // The key given to the constructor is also passed as the storage key, so the setting
            // is stored under the same name as the event.
            string sName = "Recovery.ContinueOnCrash";
            RecoveryContinueOnCrash = new(sName, false, UiConfigurationEventGroup.SettingAccessLevels.Advanced, AccessLevelStorage);
            storage.RegisterDataEvent(RecoveryContinueOnCrash, sName, settingsGroup, true, true);

            sName = "Recovery.ContinueOnPowerLoss";
            RecoveryContinueOnPowerLoss = new(sName, false, UiConfigurationEventGroup.SettingAccessLevels.Advanced, AccessLevelStorage);
            storage.RegisterDataEvent(RecoveryContinueOnPowerLoss, sName, settingsGroup, true, true);

            sName = "Recovery.MaxCrashRestarts";
            // Allows 1 to 999 restarts, with 3 as the default.
            RecoveryMaxCrashRestarts = new(sName, 3, 1, 999, UiConfigurationEventGroup.SettingAccessLevels.Advanced, AccessLevelStorage);
            storage.RegisterDataEvent(RecoveryMaxCrashRestarts, sName, settingsGroup, true, true);
        }

    }
}
