/*
 * A TriggerEvent with an access level held in its own DataEvent, registered in DataEventStorage as
 * the name plus "AccessLevel"; Level reads and writes that event.
 */
using iXFlight.EventGroups;
using P1Infrastructure.DataEvents;
using P1Infrastructure.DataEventStorage;
using System.Text.Json.Serialization;



namespace iXFlight.UiSettings
{
    internal class SettingsTriggerEvent : TriggerEvent
    {
        public SettingsTriggerEvent(string name, UiConfigurationEventGroup.SettingAccessLevels level, DataEventStorage storage) : base(name)
        {
            // Unlike SettingsDataEvent, no id is stripped and no existing level event is looked
            // up; a new one is always created and registered.
            _accessLevelEvent = new DataEvent<UiConfigurationEventGroup.SettingAccessLevels>(name + accessLevelGroup, level);
            storage.RegisterDataEvent(_accessLevelEvent, name + accessLevelGroup, accessLevelGroup, true, true);
        }

        [JsonIgnore]
        public UiConfigurationEventGroup.SettingAccessLevels Level
        {
            get
            {
                return _accessLevelEvent.Data;
            }
            set
            {
                _accessLevelEvent.Data = value;
            }
        }

        private const string accessLevelGroup = "AccessLevel";
        private DataEvent<UiConfigurationEventGroup.SettingAccessLevels> _accessLevelEvent = null;
    }
}
