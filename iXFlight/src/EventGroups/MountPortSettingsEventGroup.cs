/*
 * Builds the mount connection settings: port type, serial port name and baud rate, and the log
 * file with skip counts for playback. The serial settings use the User access level and the log
 * settings use Advanced. All of them pass the static AccessLevelStorage, so that property must be
 * set before construction.
 */
using iXFlight.UiSettings;
using P1Infrastructure.DataEventStorage;
using P1Infrastructure.DataEvents;
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace iXFlight.EventGroups
{
    class MountPortSettingsEventGroup
    {
        public DataEvent<MountPortType> MountPort
        {
            get;
            set;
        }
        public SettingsDataEvent<String> MountSerialPortName
        {
            get;
            set;
        }
        public SettingsDataEvent<Int32> MountSerialPortBaudRate
        {
            get;
            set;
        }
        public SettingsDataEvent<String> MountLogFileName
        {
            get;
            set;
        }
        public SettingsDataEvent<Int32> SkipStartOfMountLogFile
        {
            get;
            set;
        }
        public SettingsDataEvent<Int32> SkipEndOfMountLogFile
        {
            get;
            set;
        }
        public static DataEventStorage AccessLevelStorage
        {
            private get;
            set;
        }

        public MountPortSettingsEventGroup()
        {
            MountPort = new DataEvent<MountPortType>("MountPortType", MountPortType.None);
            // The default port is the first name reported at construction, or an empty string when
            // the system lists none.
            String[] ports = SerialPort.GetPortNames();
            String port = "";
            if(ports.Length > 0)
            {
                port = ports[0];
            }
            // The option list comes from a delegate that queries the ports again on each call. The
            // default stays the name picked above.
            MountSerialPortName = new SettingsDataEvent<String>("MountSerialPortName", port, delegate() { return new List<String>(SerialPort.GetPortNames()); }, UiConfigurationEventGroup.SettingAccessLevels.User, AccessLevelStorage);
            List<Int32> baudRates = new List<Int32> { 9600, 19200, 38400, 57600, 115200 };
            // Baud choices are the five listed rates, with 115200 as the default. The list is
            // built here, separate from any other group.
            MountSerialPortBaudRate = new SettingsDataEvent<Int32>("MountSerialPortBaudRate", 115200, baudRates, UiConfigurationEventGroup.SettingAccessLevels.User, AccessLevelStorage);
           
            MountLogFileName = new SettingsDataEvent<String>("MountLogFileName", "MountLogSimulator.txt", UiConfigurationEventGroup.SettingAccessLevels.Advanced, AccessLevelStorage);
            // Both skip counts start at 0 and are bounded to 0..18000, so the full log file is
            // used by default.
            SkipStartOfMountLogFile = new SettingsDataEvent<Int32>("SkipStartOfMountLogFile", 0, 0, 18000, UiConfigurationEventGroup.SettingAccessLevels.Advanced, AccessLevelStorage);
            SkipEndOfMountLogFile = new SettingsDataEvent<Int32>("SkipEndOfMountLogFile", 0, 0, 18000, UiConfigurationEventGroup.SettingAccessLevels.Advanced, AccessLevelStorage);
        }
    }
}
