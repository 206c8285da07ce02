/*
 * Groups the flight-mode settings that choose between simulated and real GPS and mount devices,
 * along with simulation and playback options. The constructor builds each SettingsDataEvent
 * against the static AccessLevelStorage and gives the real-device settings lists of allowed
 * values. It then registers the simulation switch and the eight device and port settings with the
 * given storage under settingsGroup. SetDefaultSimulatedSettings puts only the four simulated
 * device settings back to their defaults.
 */
using System.Collections.Generic;
using P1Infrastructure.DataEvents;
using iXFlight.UiSettings;

namespace iXFlight.EventGroups
{
    internal class FlightModeSettingsEventGroup //this is a subcategory of settings
    {
        #region Methods

        /// <summary>
        /// The playback folder event comes from the caller and is stored as given; storage and
        /// settingsGroup are used only for the registrations at the end, while access levels come
        /// from the static AccessLevelStorage, which must be set before this runs.
        /// </summary>
        public FlightModeSettingsEventGroup(P1Infrastructure.DataEventStorage.DataEventStorage storage, DataEvent<string> playbackImageFolder, string settingsGroup)
        {
            IsSimulationActive = new SettingsDataEvent<bool>(nameof(IsSimulationActive), false, UiConfigurationEventGroup.SettingAccessLevels.Advanced, AccessLevelStorage);
            AutoSelectLinesByDistance = new SettingsDataEvent<bool>(nameof(AutoSelectLinesByDistance), true, UiConfigurationEventGroup.SettingAccessLevels.Advanced, AccessLevelStorage);
            // Simulated devices default to Simulator or None and take no list of allowed values,
            // unlike the real-device settings below.
            SimGpsDeviceType = new SettingsDataEvent<GpsDevice>(nameof(SimGpsDeviceType), GpsDevice.Simulator, UiConfigurationEventGroup.SettingAccessLevels.Advanced, AccessLevelStorage);
            SimGpsPort = new SettingsDataEvent<GpsPortType>(nameof(SimGpsPort), GpsPortType.None, UiConfigurationEventGroup.SettingAccessLevels.Advanced, AccessLevelStorage);
            SimMountDeviceType = new SettingsDataEvent<MountDeviceEnum>(nameof(SimMountDeviceType), MountDeviceEnum.Simulator, UiConfigurationEventGroup.SettingAccessLevels.Advanced, AccessLevelStorage);
            SimMountPort = new SettingsDataEvent<MountPortType>(nameof(SimMountPort), MountPortType.None, UiConfigurationEventGroup.SettingAccessLevels.Advanced, AccessLevelStorage);
            // Default 0, with 0 and 6 passed after it, matching the 0-6 note on the property.
            FakeCapturePipelineAmount = new SettingsDataEvent<int>(nameof(FakeCapturePipelineAmount), 0, 0, 6, UiConfigurationEventGroup.SettingAccessLevels.Advanced, AccessLevelStorage);
            PlaybackImageFolder = playbackImageFolder;
            // The list passed to RealGpsDeviceType holds four device types and leaves out
            // GpsDevice.Simulator; the default ApplanixGsof is among them.
            List<GpsDevice> gpsDeviceTypes = new List<GpsDevice>();
            gpsDeviceTypes.Add(GpsDevice.GenericNmea);
            gpsDeviceTypes.Add(GpsDevice.ApplanixNmea);
            gpsDeviceTypes.Add(GpsDevice.ApplanixPosav);
            gpsDeviceTypes.Add(GpsDevice.ApplanixGsof);
            // Real GPS settings require the Service access level, while the real mount settings
            // below use User and every simulated setting uses Advanced.
            RealGpsDeviceType = new SettingsDataEvent<GpsDevice>(nameof(RealGpsDeviceType), GpsDevice.ApplanixGsof, gpsDeviceTypes, UiConfigurationEventGroup.SettingAccessLevels.Service, AccessLevelStorage);

            List<GpsPortType> gpsDevicePortTypes = new List<GpsPortType>();
            gpsDevicePortTypes.Add(GpsPortType.None);
            gpsDevicePortTypes.Add(GpsPortType.Serial);
            gpsDevicePortTypes.Add(GpsPortType.Ethernet);
            RealGpsPort = new SettingsDataEvent<GpsPortType>(nameof(RealGpsPort), GpsPortType.Ethernet, gpsDevicePortTypes, UiConfigurationEventGroup.SettingAccessLevels.Service, AccessLevelStorage);

            // Each default passed below, Somag_iXFlightPro_Controlled for the mount and Serial for
            // its port, also appears in its own list, as Ethernet does for RealGpsPort.
            List<MountDeviceEnum> mountDevices = new List<MountDeviceEnum>();
            mountDevices.Add(MountDeviceEnum.None);
            mountDevices.Add(MountDeviceEnum.Somag_iXFlightPro_Controlled);
            mountDevices.Add(MountDeviceEnum.Somag_GNSS_Controlled);
            RealMountDeviceType = new SettingsDataEvent<MountDeviceEnum>(nameof(RealMountDeviceType), MountDeviceEnum.Somag_iXFlightPro_Controlled, mountDevices, UiConfigurationEventGroup.SettingAccessLevels.User, AccessLevelStorage);

            List<MountPortType> mountDevicePortTypes = new List<MountPortType>();
            mountDevicePortTypes.Add(MountPortType.None);
            mountDevicePortTypes.Add(MountPortType.Serial);
            RealMountPort = new SettingsDataEvent<MountPortType>(nameof(RealMountPort), MountPortType.Serial, mountDevicePortTypes, UiConfigurationEventGroup.SettingAccessLevels.User, AccessLevelStorage);

            // Nine settings are registered here; AutoSelectLinesByDistance and
            // FakeCapturePipelineAmount are created above but not registered with this storage.
            storage.RegisterDataEvent(IsSimulationActive, nameof(IsSimulationActive), settingsGroup, true, true);

            storage.RegisterDataEvent(SimGpsDeviceType, nameof(SimGpsDeviceType), settingsGroup, true, true);
            storage.RegisterDataEvent(SimGpsPort, nameof(SimGpsPort), settingsGroup, true, true);
            storage.RegisterDataEvent(SimMountDeviceType, nameof(SimMountDeviceType), settingsGroup, true, true);
            storage.RegisterDataEvent(SimMountPort, nameof(SimMountPort), settingsGroup, true, true);

            storage.RegisterDataEvent(RealGpsDeviceType, nameof(RealGpsDeviceType), settingsGroup, true, true);
            storage.RegisterDataEvent(RealGpsPort, nameof(RealGpsPort), settingsGroup, true, true);
            storage.RegisterDataEvent(RealMountDeviceType, nameof(RealMountDeviceType), settingsGroup, true, true);
            storage.RegisterDataEvent(RealMountPort, nameof(RealMountPort), settingsGroup, true, true);
        }

        /// <summary>
        /// Resets the four simulated settings only; IsSimulationActive and the real-device settings
        /// keep their values.
        /// </summary>
        public void SetDefaultSimulatedSettings()
        {
            SimGpsDeviceType.SetToDefault();
            SimGpsPort.SetToDefault();
            SimMountDeviceType.SetToDefault();
            SimMountPort.SetToDefault();
        }

        #endregion

        #region Property's

        public SettingsDataEvent<bool> IsSimulationActive { get; } // This is for Playback/Simulation only
        public SettingsDataEvent<bool> AutoSelectLinesByDistance { get; }
        
        public SettingsDataEvent<GpsDevice> SimGpsDeviceType { get; set; }
        public SettingsDataEvent<GpsPortType> SimGpsPort { get; set; }
        public SettingsDataEvent<MountDeviceEnum> SimMountDeviceType { get; set; }
        public SettingsDataEvent<MountPortType> SimMountPort { get; set; }
        public SettingsDataEvent<int> FakeCapturePipelineAmount { get; } //should be 0-6
        /// <summary>
        /// The same instance the caller passed in, so changes to it are seen by whoever holds that
        /// event.
        /// </summary>
        public DataEvent<string> PlaybackImageFolder { get; } 

        public SettingsDataEvent<GpsDevice> RealGpsDeviceType { get; set; }
        public SettingsDataEvent<GpsPortType> RealGpsPort { get; set; }
        public SettingsDataEvent<MountDeviceEnum> RealMountDeviceType { get; set; }
        public SettingsDataEvent<MountPortType> RealMountPort { get; set; }

        /// <summary>
        /// Never assigned in the constructor, so it stays null until something sets it.
        /// </summary>
        public DataEvent<bool> IsInTestMode { get; set; }
        /// <summary>
        /// Read only inside the constructor, through the private getter.
        /// </summary>
        public static P1Infrastructure.DataEventStorage.DataEventStorage AccessLevelStorage { private get; set; }
        #endregion

    }
}
