/*
 * Creates the events for locating and launching external applications. Two address settings and
 * two launch triggers are tagged User and bound to the static AccessLevelStorage. The third
 * address and its launch trigger are plain events with no access level. The constructor reads the
 * static, so it must be assigned before an instance is created.
 */
using P1Infrastructure.DataEvents;
using P1Infrastructure.DataEventStorage;
using iXFlight.UiSettings;


namespace iXFlight.EventGroups
{
    class ThirdPartyAppsEventGroup
    {
        /// <summary>
        /// Outside code can only assign this, and only the constructor reads it, passing the value
        /// present at that moment to the four settings events.
        /// </summary>
        public static DataEventStorage AccessLevelStorage { private get; set; }

        public SettingsDataEvent<string> ApplanixAddress { get; set; }
        public SettingsDataEvent<string> SomagAppAddress { get; set; }
        public DataEvent<string> ReaquireAppAddress { get; set; }
        public SettingsTriggerEvent LaunchApplanixApp { get; set; }
        public SettingsTriggerEvent LaunchSomagApp { get; set; }
        public TriggerEvent LaunchReaquireApp { get; set; }

        public ThirdPartyAppsEventGroup()
        {
            ApplanixAddress = new SettingsDataEvent<string>("ApplanixAddress",
                                                            "192.168.53.100",
                                                            UiConfigurationEventGroup.SettingAccessLevels.User,
                                                            AccessLevelStorage);

            SomagAppAddress = new SettingsDataEvent<string>("SomagAppAddress",
                                                            @"C:\Program Files (x86)\SOMAG AG Jena\SOMAG Mount Control App 4.4\SOMAG_App.exe",
                                                            UiConfigurationEventGroup.SettingAccessLevels.User,
                                                            AccessLevelStorage);

            // A plain data event, taking no access level and no storage, unlike the two address
            // settings above.
            ReaquireAppAddress = new DataEvent<string>("ReaquireAppAddress", @"");

            LaunchApplanixApp = new SettingsTriggerEvent("LaunchApplanixApp",
                                                          UiConfigurationEventGroup.SettingAccessLevels.User,
                                                          AccessLevelStorage);

            LaunchSomagApp = new SettingsTriggerEvent("LaunchSomagApp",
                                                      UiConfigurationEventGroup.SettingAccessLevels.User,
                                                      AccessLevelStorage);

            // A plain trigger, so unlike the two launch triggers above it carries no access level.
            LaunchReaquireApp = new TriggerEvent("LaunchReaquireApp");
        }
    }
}
