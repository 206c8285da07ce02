/*
 * Builds the connection settings for the GPS link: serial port name and baud rate, an ethernet
 * address with several numbered ports, logging switches, playback log-file options, and the camera
 * serial link. Most entries are SettingsDataEvents that carry an access level (Service or
 * Advanced) and the shared static AccessLevelStorage. A few runtime flags are plain DataEvents
 * without an access level. The serial port defaults come from the ports present when the group is
 * constructed, while the allowed-name lists are read again each time their delegate runs.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using iXFlight.UiSettings;
using P1Infrastructure.DataEventStorage;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;

namespace iXFlight.EventGroups
{
    class GpsPortSettingsEventGroup
    {
        public DataEvent<GpsPortType> GpsPort
        {
            get;
            set;
        }
        public SettingsDataEvent<String> GpsSerialPortName
        {
            get;
            set;
        }
        public SettingsDataEvent<Int32> GpsSerialPortBaudRate
        {
            get;
            set;
        }
        public SettingsDataEvent<String> GpsEthernetAddress
        {
            get;
            set;
        }
        public SettingsDataEvent<Int32> GpsEthernetNmeaPort
        {
            get;
            set;
        }
        public SettingsDataEvent<Int32> GpsEthernetBinaryPort
        {
            get;
            set;
        }
        public SettingsDataEvent<Boolean> GpsApplanixLogging
        {
            get;
            set;
        }
        public DataEvent<Boolean> GpsApplanixLoggingIsRunning
        {
            get;
            set;
        }
        public DataEvent<Boolean> GpsApplanixLoggingShouldStop
        {
            get;
            set;
        }
        public SettingsDataEvent<Boolean> DisableCapturing
        {
            get;
            set;
        }
        public SettingsDataEvent<Int32> GpsEthernetLoggingPort
        {
            get;
            set;
        }
        public SettingsDataEvent<Int32> GpsEthernetControlPort
        {
            get;
            set;
        }
        public SettingsDataEvent<Boolean> AllowControlGpsSettings
        {
            get;
            set;
        }
        public SettingsDataEvent<String> GpsLogFileName
        {
            get;
            set;
        }
        public SettingsDataEvent<String> PlaybackImageFolder
        {
            get;
            set;
        }
        public SettingsDataEvent<Int32> SkipStartOfGpsLogFile
        {
            get;
            set;
        }
        public SettingsDataEvent<Int32> SkipEndOfGpsLogFile
        {
            get;
            set;
        }
        public SettingsDataEvent<Boolean> IgnoreSpeedAndAttitudeMissing
        {
            get;
            set;
        }
        public SettingsDataEvent<Boolean> IsSendNmeaToCamera
        {
            get;
            set;
        }
        public SettingsDataEvent<String> CameraGpsSerialPortName
        {
            get;
            set;
        }
        public SettingsDataEvent<Int32> CameraGpsSerialPortBaudRate
        {
            get;
            set;
        }
        /// <summary>
        /// The constructor passes this static value into every SettingsDataEvent it creates. It
        /// must be assigned before the group is constructed, or every setting gets the property's
        /// default value. The getter is private, so only this class can read it back.
        /// </summary>
        public static DataEventStorage AccessLevelStorage
        {
            private get;
            set;
        }

        public GpsPortSettingsEventGroup()
        {
            // Both baud rate settings receive this same list instance. 115200, the highest entry,
            // is the default for each.
            List<Int32> baudRates = new List<Int32> { 9600, 19200, 38400, 57600, 115200};
            GpsPort = new DataEvent<GpsPortType>("GpsPortType", GpsPortType.None);
            // The default port name is the first name the system reports, or an empty string when
            // no serial ports exist. For example, with two ports present the first one becomes the
            // default for both the GPS and the camera port.
            String[] ports = SerialPort.GetPortNames();
            String port = "";
            if(ports.Length > 0)
            {
                port = ports[0];
            }
            // The delegate calls SerialPort.GetPortNames again whenever it runs. The offered
            // choices can therefore include ports attached after startup, even though the default
            // above was fixed at construction.
            GpsSerialPortName = new SettingsDataEvent<String>("GpsSerialPortName", port, delegate() { return new List<String>(SerialPort.GetPortNames()); }, UiConfigurationEventGroup.SettingAccessLevels.Service, AccessLevelStorage);
            GpsSerialPortBaudRate = new SettingsDataEvent<Int32>("GpsSerialPortBaudRate", 115200, baudRates, UiConfigurationEventGroup.SettingAccessLevels.Service, AccessLevelStorage);
            GpsEthernetAddress = new SettingsDataEvent<String>("GpsEthernetAddress", "192.168.53.100", UiConfigurationEventGroup.SettingAccessLevels.Service, AccessLevelStorage);
            // Each network port setting is bounded to 0..65535, the full 16-bit port range. Each
            // has its own default in that range: 5018, 5017, 5601 and, further down, 5019.
            GpsEthernetNmeaPort = new SettingsDataEvent<Int32>("GpsEthernetNmeaPort", 5018, 0, 65535, UiConfigurationEventGroup.SettingAccessLevels.Service, AccessLevelStorage);
            GpsEthernetBinaryPort = new SettingsDataEvent<Int32>("GpsEthernetBinaryPort", 5017, 0, 65535, UiConfigurationEventGroup.SettingAccessLevels.Service, AccessLevelStorage);
            GpsEthernetControlPort = new SettingsDataEvent<Int32>("GpsEthernetControlPort", 5601, 0, 65535, UiConfigurationEventGroup.SettingAccessLevels.Service, AccessLevelStorage);
            AllowControlGpsSettings = new SettingsDataEvent<Boolean>("AllowControlGpsSettings", true, UiConfigurationEventGroup.SettingAccessLevels.Service, AccessLevelStorage);

            GpsApplanixLogging = new SettingsDataEvent<Boolean>("GpsApplanixLogging", true, UiConfigurationEventGroup.SettingAccessLevels.Service, AccessLevelStorage);
            // These two runtime flags are plain DataEvents with no access level or storage
            // argument. Both start false, beside the persisted GpsApplanixLogging setting, which
            // starts true.
            GpsApplanixLoggingIsRunning = new DataEvent<Boolean>("GpsApplanixLoggingIsRunning", false);
            GpsApplanixLoggingShouldStop = new DataEvent<Boolean>("GpsApplanixLoggingShouldStop", false);
            GpsEthernetLoggingPort = new SettingsDataEvent<Int32>("GpsEthernetLoggingPort", 5019, 0, 65535, UiConfigurationEventGroup.SettingAccessLevels.Service, AccessLevelStorage);
            DisableCapturing = new SettingsDataEvent<Boolean>("DisableCapturing", false, UiConfigurationEventGroup.SettingAccessLevels.Service, AccessLevelStorage);
            // From here on the settings use the Advanced access level instead of Service. This
            // covers the playback log file, the image folder and the camera link options.
            GpsLogFileName = new SettingsDataEvent<String>("GpsLogFileName", "GpsLogSimulator.txt", UiConfigurationEventGroup.SettingAccessLevels.Advanced, AccessLevelStorage);
            PlaybackImageFolder = new SettingsDataEvent<String>("PlaybackImageFolder", "", UiConfigurationEventGroup.SettingAccessLevels.Advanced, AccessLevelStorage);
            // Both skip counts start at zero and are bounded to 0..18000, so by default no part of
            // the log file is skipped.
            SkipStartOfGpsLogFile = new SettingsDataEvent<Int32>("SkipStartOfGpsLogFile", 0, 0, 18000, UiConfigurationEventGroup.SettingAccessLevels.Advanced, AccessLevelStorage);
            SkipEndOfGpsLogFile = new SettingsDataEvent<Int32>("SkipEndOfGpsLogFile", 0, 0, 18000, UiConfigurationEventGroup.SettingAccessLevels.Advanced, AccessLevelStorage);
            IgnoreSpeedAndAttitudeMissing = new SettingsDataEvent<Boolean>("IgnoreSpeedAndAttitudeMissing", false, UiConfigurationEventGroup.SettingAccessLevels.Advanced, AccessLevelStorage);
            IsSendNmeaToCamera = new SettingsDataEvent<bool>("IsSendNmeaToCamera", false, UiConfigurationEventGroup.SettingAccessLevels.Advanced, AccessLevelStorage);
            // The camera port defaults to the same first-found port as the GPS port and uses the
            // same port-listing delegate and baud list, but its access level is Advanced rather
            // than Service.
            CameraGpsSerialPortName = new SettingsDataEvent<String>("CameraGpsSerialPortName", port, delegate() { return new List<String>(SerialPort.GetPortNames()); }, UiConfigurationEventGroup.SettingAccessLevels.Advanced, AccessLevelStorage);
            CameraGpsSerialPortBaudRate = new SettingsDataEvent<Int32>("CameraGpsSerialPortBaudRate", 115200, baudRates, UiConfigurationEventGroup.SettingAccessLevels.Advanced, AccessLevelStorage);
        }
    }
}
