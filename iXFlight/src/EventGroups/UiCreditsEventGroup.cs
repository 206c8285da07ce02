/*
 * Exposes one User-level credits trigger built from the static AccessLevelStorage. Unlike the
 * copies in the other groups, this static is publicly readable, and it must be set before
 * construction.
 */
using P1Infrastructure.DataEventStorage;
using iXFlight.UiSettings;

namespace iXFlight.EventGroups
{
    class UiCreditsEventGroup
    {
        public static DataEventStorage AccessLevelStorage { get; set; }

        public SettingsTriggerEvent ShowCredits { get; set; }

        public UiCreditsEventGroup()
        {
            ShowCredits = new SettingsTriggerEvent("ShowCredits",
                                                    UiConfigurationEventGroup.SettingAccessLevels.User,
                                                    AccessLevelStorage);
        }
    }
}
