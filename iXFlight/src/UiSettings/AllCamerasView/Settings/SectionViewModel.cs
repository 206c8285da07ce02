/*
 * Represents a section header inside the settings list, with an empty setting name and a fixed
 * IsSection flag. Its visibility depends on its access level and the three show flags. Every
 * setter for those inputs raises IsVisible, so the header hides or shows as the user toggles the
 * flags.
 */
using Caliburn.Micro;
using iXFlight.EventGroups;
using P1Infrastructure.DataEvents;
using DialogResult = P1WindowsFoundation.Views.UiUtils.PopupResult;
using SettingAccessLevels = iXFlight.EventGroups.UiConfigurationEventGroup.SettingAccessLevels;

namespace iXFlight.UiSettings.AllCamerasView.Settings
{
    internal class SectionViewModel : PropertyChangedBase, IIsAdvancedSetting
    {
        SettingAccessLevels _accessLevelSetting;
        bool _showAdvancedSettings;
        bool _showProtectedSettings;
        bool _showServiceSettings;

        /// <summary>
        /// Always true for this type, so bindings can tell headers apart from setting rows.
        /// </summary>
        public bool IsSection { get; } = true;

        public SectionViewModel(string sectionName)
        {
            // Headers have no setting name; an empty string rather than null keeps bindings and
            // comparisons on this property from seeing null.
            SettingName = "";
            SectionName = sectionName;
        }

        public string SettingName { get; }
        public string SectionName { get; }

        public SettingAccessLevels AccessLevelSetting
        {
            get
            {
                return _accessLevelSetting;
            }
            set
            {
                _accessLevelSetting = value;
                // Raised on every assignment, even when the value is unchanged.
                NotifyOfPropertyChange("IsVisible");
            }
        }

        public bool ShowAdvancedSettings
        {
            get
            {
                return _showAdvancedSettings;
            }
            set
            {
                _showAdvancedSettings = value;
                NotifyOfPropertyChange("IsVisible");
            }
        }

        public bool ShowProtectedSettings
        {
            get
            {
                return _showProtectedSettings;
            }
            set
            {
                _showProtectedSettings = value;
                NotifyOfPropertyChange(() => IsVisible);
            }
        }

        public bool ShowServiceSettings
        {
            get
            {
                return _showServiceSettings;
            }
            set
            {
                _showServiceSettings = value;
                NotifyOfPropertyChange(() => IsVisible);
            }
        }

        /// <summary>
        /// This is a plain auto-property, so changing it raises no notification.
        /// </summary>
        public bool ShowAccessLevels { get; set; } = false;

        public bool IsVisible
        {
            get
            {
                // A header hides only when its level needs a flag that is off. For example,
                // Company with ShowProtectedSettings false gives false, while Company with it true
                // gives true. Any other level is always visible.
                if (_accessLevelSetting == SettingAccessLevels.Advanced && !_showAdvancedSettings)
                {
                    return false;
                }

                if (_accessLevelSetting == SettingAccessLevels.Company && !_showProtectedSettings)
                {
                    return false;
                }

                if (_accessLevelSetting == SettingAccessLevels.Service && !_showServiceSettings)
                {
                    return false;
                }

                return true;
            }
        }
    }
}
