/*
 * Builds the mount events, one object per setting or signal, which other code reads and writes
 * through the public properties. Tunable values are settings events that carry an access level and
 * the shared static AccessLevelStorage. Runtime state and commands use plain data events and
 * triggers instead. The constructor reads AccessLevelStorage, so that static has to be assigned
 * before the first instance is created. Each settings event is handed the storage reference
 * present at that moment, and assigning a new one later does not reach events that already exist.
 */
using P1Infrastructure.DataEvents;
using iXFlight.UiSettings;
using P1Infrastructure.DataEventStorage;


namespace iXFlight.EventGroups
{
    class MountSettingsEventGroup
    {
        /// <summary>
        /// Outside code can only assign this. It is read only in the constructor, which passes it
        /// to every settings event it builds.
        /// </summary>
        public static DataEventStorage AccessLevelStorage { private get; set; }

        /// <summary>
        /// Starts as MountDeviceEnum.None and takes no access level or storage, unlike the settings
        /// events below.
        /// </summary>
        public DataEvent<MountDeviceEnum> MountDeviceType { get; set; }
        public SettingsDataEvent<uint> MountAnglesUpdateRateMs { get; set; } //Rate that the MPC sends data from mount devices
        public DataEvent<uint> MountAnglesReceiveRateMs { get; set; } //Rate the mount app sees that, from the mount devices, the angles are getting changed
        public SettingsDataEvent<bool> MountHeadingCorrectionEnabled { get; set; }
        public SettingsDataEvent<bool> MountRollPitchCorrectionEnabled { get; set; }
        public SettingsDataEvent<MountMode> MountCorrectionMode { get; set; }
        public SettingsDataEvent<MountHeadingDirection> MountHeadingDirectionMode { get; set; }
        public SettingsDataEvent<uint> TimeToStartStabMode { get; set; }
        public SettingsDataEvent<uint> TimeToStopStabMode { get; set; }
        public SettingsDataEvent<int> MountTimeout { get; set; }
        public SettingsDataEvent<int> MountReconnectTimeout { get; set; }
        public TriggerEvent MountReconnect { get; set; }
        public DataEvent<bool> IsMountTestEnabled { get; set; }
        public SettingsDataEvent<bool> TimeTriggeringActivatesMount { get; set; }
        public DataEvent<bool> TimeTriggeringStartStop { get; set; }

        public MountSettingsEventGroup()
        {
            MountDeviceType = new DataEvent<MountDeviceEnum>("MountDeviceType", MountDeviceEnum.None);

            // The event name drops the Ms suffix used by the property. The unsigned literals give
            // a default of 100 with bounds 10 to 1000, all in the event's uint type.
            MountAnglesUpdateRateMs = new SettingsDataEvent<uint>("MountAnglesUpdateRate",
                                                                  100u, 10u, 1000u,
                                                                  UiConfigurationEventGroup.SettingAccessLevels.Advanced,
                                                                  AccessLevelStorage);

            // Shares the 10 to 1000 bounds of the update rate but defaults to 50. As a plain data
            // event it takes no access level or storage.
            MountAnglesReceiveRateMs = new DataEvent<uint>("MountAnglesReceiveRate", 50u, 10u, 1000u);

            MountHeadingCorrectionEnabled = new SettingsDataEvent<bool>("MountHeadingCorrectionEnabled",
                                                                        true,
                                                                        UiConfigurationEventGroup.SettingAccessLevels.Advanced,
                                                                        AccessLevelStorage);

            MountRollPitchCorrectionEnabled = new SettingsDataEvent<bool>("MountRollPitchCorrectionEnabled",
                                                                          true,
                                                                          UiConfigurationEventGroup.SettingAccessLevels.Advanced,
                                                                          AccessLevelStorage);

            // The two correction flags and this mode are tagged Advanced, while the heading
            // direction and the stabilization timings that follow are tagged User.
            MountCorrectionMode = new SettingsDataEvent<MountMode>("MountCorrectionMode",
                                                                   MountMode.Stabilized,
                                                                   UiConfigurationEventGroup.SettingAccessLevels.Advanced,
                                                                   AccessLevelStorage);

            MountHeadingDirectionMode = new SettingsDataEvent<MountHeadingDirection>("MountHeadingDirectionMode",
                                                                   MountHeadingDirection.Planned_Heading,
                                                                   UiConfigurationEventGroup.SettingAccessLevels.User,
                                                                   AccessLevelStorage);

            // Start and stop delays have separate ranges: start defaults to 30 within 10 to 90,
            // and stop defaults to 2 within 1 to 20. Nothing here ties one value to the other.
            TimeToStartStabMode = new SettingsDataEvent<uint>("TimeToStartStabMode",
                                                              30u, 10u, 90u,
                                                              UiConfigurationEventGroup.SettingAccessLevels.User,
                                                              AccessLevelStorage);

            TimeToStopStabMode = new SettingsDataEvent<uint>("TimeToStopStabMode",
                                                             2u, 1u, 20u,
                                                             UiConfigurationEventGroup.SettingAccessLevels.User,
                                                             AccessLevelStorage);

            // The timeouts are signed ints written with digit separators, so 1_000 is 1000 with
            // bounds 200 to 20000. The reconnect timeout below defaults to 2000 within 500 to
            // 60000.
            MountTimeout = new SettingsDataEvent<int>("MountTimeout",
                                                      1_000,
                                                      200,
                                                      20_000,
                                                      UiConfigurationEventGroup.SettingAccessLevels.Advanced,
                                                      AccessLevelStorage);

            MountReconnectTimeout = new SettingsDataEvent<int>("MountReconnectTimeout",
                                                               2_000,
                                                               500,
                                                               60_000,
                                                               UiConfigurationEventGroup.SettingAccessLevels.Advanced,
                                                               AccessLevelStorage);

            // Created from a name alone, with no access level or storage attached.
            MountReconnect = new TriggerEvent("MountReconnect");
            // Defaults to true and is a plain data event, so it does not go through the
            // access-level storage.
            IsMountTestEnabled = new DataEvent<bool>("IsMountTestEnabled", true);

            // Defaults to false and, unlike the other flags in this group that are settings, is
            // tagged User rather than Advanced.
            TimeTriggeringActivatesMount = new SettingsDataEvent<bool>("TimeTriggeringActivatesMount",
                                                                       false,
                                                                       UiConfigurationEventGroup.SettingAccessLevels.User,
                                                                       AccessLevelStorage);
        }
    }
}
