/*
 * A DataEvent<T> setting that also carries an access level, kept in a second DataEvent registered
 * in DataEventStorage under the setting name plus "AccessLevel". Every constructor passes its
 * value arguments to the matching DataEvent constructor and then creates or reuses that level
 * event. Level reads and writes its Data, and AccessLevelEvent exposes it so others can subscribe.
 */
using iXFlight.EventGroups;
using P1Infrastructure.DataEvents;
using P1Infrastructure.DataEventStorage;
using System.Text.Json.Serialization;



namespace iXFlight.UiSettings
{
    internal class SettingsDataEvent<T> : DataEvent<T>
    {
        public SettingsDataEvent(string name, T initialValue, UiConfigurationEventGroup.SettingAccessLevels level, DataEventStorage storage, string id = "") : base(name, initialValue)
        {
            CreateSettingsDataEvent(name, level, storage, id);
        }

        public SettingsDataEvent(string name, T initialValue, T min, T max, UiConfigurationEventGroup.SettingAccessLevels level, DataEventStorage storage, string id = "") : base(name, initialValue, min, max)
        {
            CreateSettingsDataEvent(name, level, storage, id);
        }

        public SettingsDataEvent(string name, T initialValue, List<T> list, UiConfigurationEventGroup.SettingAccessLevels level, DataEventStorage storage, string id = "") : base(name, initialValue, list)
        {
            CreateSettingsDataEvent(name, level, storage, id);
        }

        public SettingsDataEvent(string name, T initialValue, Func<List<T>> listUpdateAction, UiConfigurationEventGroup.SettingAccessLevels level, DataEventStorage storage, string id = "") : base(name, initialValue, listUpdateAction)
        {
            CreateSettingsDataEvent(name, level, storage, id);
        }

        public SettingsDataEvent(string name, T initialValue, IsEqual equalDelegate, Copy copyDelegate, UiConfigurationEventGroup.SettingAccessLevels level, DataEventStorage storage, string id = "") :
                                        base(name, initialValue, equalDelegate, copyDelegate)
        {
            CreateSettingsDataEvent(name, level, storage, id);
        }

        #region  PRIVATE

        /// <summary>
        /// The id is stripped from the name so numbered copies share one level event: name "Gain2"
        /// with id "2" gives "GainAccessLevel". Replace removes every occurrence, so "Cam2Gain2"
        /// becomes "CamGain". An empty id leaves the name unchanged.
        /// </summary>
        private void CreateSettingsDataEvent(string name, UiConfigurationEventGroup.SettingAccessLevels level, DataEventStorage storage, string id)
        {
            string settingsName = name;
            if (id != "")
            {
                settingsName = name.Replace(id, "");
            }

            // The first instance for a name creates and registers the level event with the given
            // level; later instances reuse the stored one, and their level argument is not
            // applied.
            if (storage.DataEventList.Any(i => i.DataEvent.Name == settingsName + accessLevelGroup) == false)
            {
                _accessLevelEvent = new DataEvent<UiConfigurationEventGroup.SettingAccessLevels>(settingsName + accessLevelGroup, level);
                storage.RegisterDataEvent(_accessLevelEvent, settingsName + accessLevelGroup, accessLevelGroup, true, true);
            }
            else
            {
                // The cast assumes the event stored under that name holds SettingAccessLevels; any
                // other type throws InvalidCastException.
                _accessLevelEvent = (DataEvent<UiConfigurationEventGroup.SettingAccessLevels>)storage.DataEventList.FirstOrDefault(i => i.DataEvent.Name == settingsName + accessLevelGroup).DataEvent;
            }
        }

        #endregion PRIVATE

        #region PROPERTIES

        /// <summary>
        /// Writing Level changes the shared level event, so it affects every setting that resolved
        /// to the same name.
        /// </summary>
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

        public DataEvent<UiConfigurationEventGroup.SettingAccessLevels> AccessLevelEvent 
        {
            get
            {
                return _accessLevelEvent;
            }
        }
        #endregion PROPERTIES

        private const string accessLevelGroup = "AccessLevel";
        private DataEvent<UiConfigurationEventGroup.SettingAccessLevels> _accessLevelEvent = null;
    }
}
