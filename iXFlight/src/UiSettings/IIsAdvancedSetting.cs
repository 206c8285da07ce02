/*
 * Contract for a setting that holds an access level, flags for showing advanced, protected and
 * service settings and access levels, and a read-only visibility.
 */
using iXFlight.EventGroups;
using System.Windows;

namespace iXFlight.UiSettings
{
    interface IIsAdvancedSetting
    {
        UiConfigurationEventGroup.SettingAccessLevels AccessLevelSetting { get; set; }
        bool ShowAdvancedSettings { get; set; }
        bool ShowProtectedSettings { get; set; }
        bool ShowServiceSettings { get; set; }
        bool IsVisible { get; }
        bool ShowAccessLevels { get; set; }
    }
}
