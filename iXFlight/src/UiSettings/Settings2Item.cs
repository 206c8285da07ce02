/*
 * Abstract base for items shown in the settings list, carrying the state that decides whether an
 * item is displayed. IsVisible combines a per-item flag, a filter flag, and the item's access
 * level and test-mode marks with the Show switches set from outside. Every setter that feeds this
 * rule raises a change for IsVisible, so bound views re-read it. IsSliderVisible follows the same
 * pattern for a slider. Properties marked JsonIgnore are UI state, while Title, Id, RefId, the
 * size and AccessLevelAsInt are left to serialization.
 */
using iXFlight.EventGroups;
using Caliburn.Micro;
using System.Text.Json.Serialization;

namespace iXFlight.UiSettings
{
    internal abstract class Settings2Item : PropertyChangedBase, IIsAdvancedSetting
    {
        public virtual string Title { get; protected set; } = "";
        public virtual uint Id { get; }
        public virtual uint RefId { get; set; }
        public virtual double Height { get; }
        public virtual double Width { get; }
        private bool _isVisible = true;
        [JsonIgnore]
        public virtual bool IsVisible
        {
            // An item is shown only when every check passes: its own flag is set, it is not
            // filtered, and each restricted access level (Advanced, Company, Service) or test-mode
            // mark has its matching Show switch on. Example: a Service item with
            // ShowServiceSettings false is hidden even when everything else allows it. The default
            // User level passes all access checks.
            get
            {
                if (!_isVisible)
                {
                    return false;
                }
                if (_isFiltered)
                {
                    return false;
                }
                if (_accessLevelSetting == UiConfigurationEventGroup.SettingAccessLevels.Advanced && _showAdvancedSettings == false)
                {
                    return false;
                }

                if (_accessLevelSetting == UiConfigurationEventGroup.SettingAccessLevels.Company && _showProtectedSettings == false)
                {
                    return false;
                }

                if (_accessLevelSetting == UiConfigurationEventGroup.SettingAccessLevels.Service && _showServiceSettings == false)
                {
                    return false;
                }

                if (_isTestModeSetting && _showTestModeSetting == false)
                {
                    return false;
                }

                return true;
            }
            set
            {
                // Stores only the item's own flag; the getter can still return false through the
                // other rules.
                Set(ref _isVisible, value);
            }
        }

        [JsonIgnore]
        public bool IsFiltered
        {
            get
            {
                return _isFiltered;
            }
            set
            {
                Set(ref _isFiltered, value);
                NotifyOfPropertyChange(() => IsVisible);

            }
        }

        /// <summary>
        /// Integer copy of AccessLevelSetting for serialization; it is written by that setter, but
        /// setting it does not change AccessLevelSetting.
        /// </summary>
        public int AccessLevelAsInt { get; set; }

        [JsonIgnore]
        public UiConfigurationEventGroup.SettingAccessLevels AccessLevelSetting
        {
            get
            {
                return _accessLevelSetting;
            }
            set
            {
                // Set returns true only on a real change, so AccessLevelAsInt and
                // AccessLevelChanged follow actual changes, while IsVisible is re-announced on
                // every assignment.
                if (Set(ref _accessLevelSetting, value))
                {
                    AccessLevelAsInt = (int)_accessLevelSetting;
                    AccessLevelChanged?.Invoke(this, _accessLevelSetting);
                }

                NotifyOfPropertyChange(() => IsVisible);
            }
        }

        public event EventHandler<UiConfigurationEventGroup.SettingAccessLevels> AccessLevelChanged;

        [JsonIgnore]
        public virtual bool ShowAdvancedSettings
        {
            get
            {
                return _showAdvancedSettings;
            }
            set
            {
                Set(ref _showAdvancedSettings, value);
                NotifyOfPropertyChange(() => IsVisible);
            }
        }

        [JsonIgnore]
        public virtual bool ShowProtectedSettings
        {
            get
            {
                return _showProtectedSettings;
            }
            set
            {
                Set(ref _showProtectedSettings, value);
                NotifyOfPropertyChange(() => IsVisible);
            }
        }

        [JsonIgnore]
        public virtual bool ShowServiceSettings
        {
            get
            {
                return _showServiceSettings;
            }
            set
            {
                Set(ref _showServiceSettings, value);
                NotifyOfPropertyChange(() => IsVisible);
            }
        }

        [JsonIgnore]
        public bool IsTestModeSetting
        {
            get
            {
                return _isTestModeSetting;
            }
            set
            {
                Set(ref _isTestModeSetting, value);
                NotifyOfPropertyChange(() => IsVisible);
            }
        }

        [JsonIgnore]
        public virtual bool ShowTestModeSettings
        {
            get
            {
                return _showTestModeSetting;
            }
            set
            {
                Set(ref _showTestModeSetting, value);
                NotifyOfPropertyChange(() => IsVisible);
            }
        }

        [JsonIgnore]
        public virtual bool ShowAccessLevels
        {
            get
            {
                return _showAccessLevels;
            }
            set
            {
                // Not part of the IsVisible rule, so no IsVisible change is raised.
                Set(ref _showAccessLevels, value);
            }
        }

        private bool _showTestModeSetting = false;
        private bool _showAdvancedSettings = false;

        private bool _isTestModeSetting = false;

        /// <summary>
        /// Starts at User, which the IsVisible rule never hides.
        /// </summary>
        private UiConfigurationEventGroup.SettingAccessLevels _accessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User;

        private bool _isFiltered = false;

        private bool _isSlidervisible = true;
        [JsonIgnore]
        public virtual bool IsSliderVisible
        {
            // Visible only when the item's slider flag is set, ShowSlider is on and
            // HideSliderSettings is off. Example: ShowSlider true with HideSliderSettings true
            // gives false, and ShowSlider false gives false whatever HideSliderSettings is.
            get
            {
                if (!_isSlidervisible)
                {
                    return false;
                }
                if (_showSlider)
                {
                    if (_hideSliderSettings)
                    {
                        return false;
                    }
                }
                else
                {
                    if (!_showSlider)
                    {
                        return false;
                    }
                }
                return true;
            }
            set
            {
                Set(ref _isSlidervisible, value);
            }
        }

        private bool _showSlider = false;
        [JsonIgnore]
        public bool ShowSlider
        {
            get
            {
                return _showSlider;
            }
            set
            {
                Set(ref _showSlider, value);
                NotifyOfPropertyChange(() => IsSliderVisible);
            }
        }

        private bool _hideSliderSettings = false;
        [JsonIgnore]
        public virtual bool HideSliderSettings
        {
            get
            {
                return _hideSliderSettings;
            }
            set
            {
                Set(ref _hideSliderSettings, value);
                NotifyOfPropertyChange(() => IsSliderVisible);
            }
        }

        /// <summary>
        /// Ids come from a counter shared by all subclasses: the first item created gets 1, the
        /// second 2, and so on for the life of the process; numbers are not reused.
        /// </summary>
        protected Settings2Item()
        {
            Id = ++_idCounter;
        }

        private bool _showProtectedSettings = false;
        private bool _showServiceSettings = false;
        private bool _showAccessLevels = false;

        private static uint _idCounter = 0;
    }
}
