/*
 * Defines the web-server connection events as a single group. Init stores the access-level storage
 * and then builds the one instance, whose constructor reads that storage. The connect flag,
 * remote-trigger flag, server address and port go into EventsToPersist, so the base Instance call
 * registers them. The saved-image data and connection status events are created outside that list,
 * so Instance does not register them.
 */
using iXFlight.UiSettings;
using P1Infrastructure.DataEvents;
using P1Infrastructure.DataEventStorage;

namespace iXFlight.EventGroups
{
    internal sealed class WebProtocolEvents : EventGroup<WebProtocolEvents>
    {
        public static DataEventStorage AccessLevelStorage { get; set; }
        /// <summary>
        /// Typed as the base class; calling Instance on it registers the events and returns the
        /// WebProtocolEvents object.
        /// </summary>
        public static EventGroup<WebProtocolEvents> Group { get; private set; }

        public SettingsDataEvent<bool> ConnectToServerEvent { get; }
        public DataEvent<bool> GenerateRemoteTriggerEvent { get; }
        public SettingsDataEvent<string> ServerAddressEvent { get; }

        public SettingsDataEvent<uint> ServerPortEvent { get; }
        public DataEvent<SavedImageData> SavedImageData { get; }

        public DataEvent<ConnectionStatus> ServerStatusEvent { get; }

        /// <summary>
        /// Connection states; the status event starts at NotConnected.
        /// </summary>
        public enum ConnectionStatus
        {
            NotConnected,
            Connecting,
            Connected,
            Unreachable
        }

        private WebProtocolEvents()
        {
            EventsToPersist = new DataEventBase[]
            {
                ConnectToServerEvent = new SettingsDataEvent<bool>(
                    "ConnectToWebServer", 
                    true, 
                    UiConfigurationEventGroup.SettingAccessLevels.User, 
                    AccessLevelStorage, 
                    string.Empty),

                GenerateRemoteTriggerEvent = new DataEvent<bool>(
                    "GenerateRemoteTrigger",
                    false),

                ServerAddressEvent = new SettingsDataEvent<string>(
                    "WebServerAddress",
                    "127.0.0.1",
                    UiConfigurationEventGroup.SettingAccessLevels.Company,
                    AccessLevelStorage,
                    string.Empty),

                ServerPortEvent = new SettingsDataEvent<uint>(
                    "WebServerPort",
                    9569,
                    UiConfigurationEventGroup.SettingAccessLevels.Company,
                    AccessLevelStorage,
                    string.Empty),
            };

            this.SavedImageData = new DataEvent<SavedImageData>("SavedImageData", default);

            ServerStatusEvent = new DataEvent<ConnectionStatus>(
                "WebServerStatus", 
                ConnectionStatus.NotConnected);
        }

        public static void Init(DataEventStorage data)
        {
            // Must be set before construction because the constructor passes it to each settings
            // event. A repeated Init replaces Group with a fresh, unregistered instance.
            AccessLevelStorage = data;
            Group = new WebProtocolEvents();
            
        }
    }
}
