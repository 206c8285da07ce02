/*
 * Defines the GPS timing and storage limits, the detected device type, and a reconnect trigger.
 * Each numeric entry is given a default and an inclusive-looking minimum and maximum. The
 * persisted ones also get the Service access level and the static AccessLevelStorage, which must
 * be assigned before construction.
 */
using P1Infrastructure.DataEventStorage;
using P1Infrastructure.DataEvents;
using iXFlight.UiSettings;
using System;

namespace iXFlight.EventGroups
{
    class GpsSettingsEventGroup
    {
        public DataEvent<GpsDevice> GpsDeviceType
        {
            get;
            set;
        }
        public SettingsDataEvent<Int32> GpsBinaryTimeout
        {
            get;
            set;
        }
        public DataEvent<Int32> GpsNmeaTimeout
        {
            get;
            set;
        }
        public SettingsDataEvent<Int32> GpsLoggingTimeout
        {
            get;
            set;
        }
        public SettingsDataEvent<Int32> GpsReconnectTimeout
        {
            get;
            set;
        }
        public TriggerEvent GpsReconnect
        {
            get;
            set;
        }
        public SettingsDataEvent<Int32> GpsLoggingMaxStorageSize
        {
            get;
            set;
        }
        public static DataEventStorage AccessLevelStorage
        {
            private get;
            set;
        }

        public GpsSettingsEventGroup()
        {
            GpsDeviceType = new DataEvent<GpsDevice>("GpsDeviceType", GpsDevice.None);
            GpsBinaryTimeout = new SettingsDataEvent<Int32>("GpsBinaryTimeout", 1000, 200, 20000, UiConfigurationEventGroup.SettingAccessLevels.Service, AccessLevelStorage);
            // Unlike its neighbours, the NMEA timeout is a plain bounded DataEvent with no access
            // level or storage. It defaults to 2000, twice the binary timeout, within the same
            // 200..20000 range.
            GpsNmeaTimeout = new DataEvent<Int32>("GpsNmeaTimeout", 2000, 200, 20000);
            GpsLoggingTimeout = new SettingsDataEvent<Int32>("GpsLoggingTimeout", 10000, 1000, 20000, UiConfigurationEventGroup.SettingAccessLevels.Service, AccessLevelStorage);
            // The reconnect timeout defaults to 2000 within 500..60000, which gives it a wider
            // upper bound than the other timeouts.
            GpsReconnectTimeout = new SettingsDataEvent<Int32>("GpsReconnectTimeout", 2000, 500, 60000, UiConfigurationEventGroup.SettingAccessLevels.Service, AccessLevelStorage);
            GpsReconnect = new TriggerEvent("GpsReconnect");
            // The storage size defaults to 5120, exactly half of the 10240 maximum and ten times
            // the 512 minimum.
            GpsLoggingMaxStorageSize = new SettingsDataEvent<Int32>("GpsLoggingMaxStorageSize", 5120, 512, 10240, UiConfigurationEventGroup.SettingAccessLevels.Service, AccessLevelStorage);
        }
    }
}
