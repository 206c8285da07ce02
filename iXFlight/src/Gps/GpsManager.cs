/*
 * Runs GPS device management on an event-handler thread: setting changes arrive as data events
 * and, for most of them, the set of GPS device handlers and their ports is rebuilt.
 * EnableGpsDevice first tears down any NMEA, binary, control and logging handlers. It then opens
 * the ports the selected device needs, according to the port type (none, log-file playback, serial
 * or Ethernet), and attaches new handlers to them. Ports, handlers, binary logs and a status
 * monitor live in fields shared by teardown, setup and OnTerminate. A port field is null whenever
 * no port is held. Failed opens raise one popup per port until an open succeeds or a related
 * setting change clears the acknowledgement flag.
 */
using iXFlight.EventGroups;
using iXFlight.Ports;
using iXFlight.ProjectManagement;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using System;
using System.Windows;

namespace iXFlight.Gps
{
    /// <summary>
    /// The base thread is built with a name and supplies DataEventDispatcher. Events subscribed
    /// through it come back to HandleDataEvent with the client id given at subscription.
    /// </summary>
    class GpsManager : EventHandlerThread
    {
        /// <summary>
        /// Event groups are stored once in the constructor. They are read for settings and passed
        /// on to the handlers that EnableGpsDevice creates.
        /// </summary>
        private GpsPortSettingsEventGroup _gpsPortSettingsEventGroup;
        private GpsSettingsEventGroup _gpsSettingsEventGroup;
        private GpsDataEventGroup _gpsDataGroup;
        private MountDataEventGroup _mountDataGroup;
        private MountSettingsEventGroup _mountSettingsGroup;
        private GpsSimulatorEventGroup _simulatorGroup;
        private FlightViewEventGroup _flightViewEventGroup;
        private CameraSystemEvents _cameraSystemEventGroup;
        private PostFlightEventGroup _postlightEventGroup;

        /// <summary>
        /// Each port field is null when no port is held. The Close methods null the field after
        /// closing, so a repeated close returns true without calling ClosePort again.
        /// </summary>
        private Port _nmeaPort;
        private Port _binaryPort;
        private Port _binaryControlPort;
        /// <summary>
        /// Created only during log-file playback when IsSendNmeaToCamera is set. It is handed to
        /// the NMEA playback port and closed together with the NMEA port in CloseNmeaPort.
        /// </summary>
        private Port _nmeaCameraPort;
        private Port _gpsLoggingPort;

        /// <summary>
        /// Each flag becomes true after that port's failure popup has been shown. While true,
        /// further failed opens only log. A successful open clears it, and so do the serial,
        /// Ethernet or log-file setting changes in HandleDataEvent.
        /// </summary>
        private bool _nmeaPortErrorAck;
        private bool _binaryPortErrorAck;
        private bool _gpsLoggingPortErrorAck;
        private bool _binaryControlPortErrorAck;

        /// <summary>
        /// The NMEA and binary handler fields can both be set at once in the two-port case. The
        /// control handler is created only in the case that opens the control port.
        /// </summary>
        private GpsDevice _currentNmeaDevice;
        private GpsDevice _currentBinaryDevice;
        private GpsDevice _binaryControlDevice;
        /// <summary>
        /// Exists only while the logging setting is on, one of the three device types named in
        /// EnableGpsDevice is selected, and the logging port opened.
        /// </summary>
        private GpsDeviceApplanixLogging _gpsLoggingDevice;
        /// <summary>
        /// Kept across rebuilds for real devices. It is terminated for the simulator, AutoPilot and
        /// None, and in OnTerminate.
        /// </summary>
        private GpsStatusMonitor _gpsStatusMonitor;

        private ApplicationLog _gpsLog;
        private ApplicationLog _gpsRawLog;
        private ApplicationLog _gpsGim01Log;
        private ApplicationLog _operationLog;
        /// <summary>
        /// Fetched by name or created when logging is set up, and disposed during teardown of the
        /// logging handler.
        /// </summary>
        private BinaryLog _gpsDataLog;
        private BinaryLog _gpsDataFullLog;
        private readonly FlightControlEventGroup _flightControlEventGroup;
        private readonly ProjectManager _projectManager;

        /// <summary>
        /// Client ids passed to Subscribe/Unsubscribe and matched in HandleDataEvent. They must
        /// stay distinct, or two settings would share one handler branch.
        /// </summary>
        private const int kGpsDeviceType = 1;
        private const int kGpsReconnect = 2;
        private const int kGpsPortType = 3; 
        private const int kGpsSerialPortName = 4; 
        private const int kGpsSerialPortBaudRate = 5;
        private const int kGpsEthernetAddress = 6;
        private const int kGpsEthernetNmeaPort = 7; 
        private const int kGpsEthernetBinaryPort = 8; 
        private const int kGpsLogFileName = 9; 
        private const int kCaptureEvent = 10;
        private const int kGpsTimeoutChanged = 11;
        private const int kGpsApplanixLogging = 12;
        private const int kGpsEthernetLoggingPort = 13;
        private const int kExportFlightData = 14;

        /// <summary>
        /// Created in the constructor and never replaced afterwards.
        /// </summary>
        public GpsSimulatorModel GpsSimulatorModel { get; }

        /// <summary>
        /// Stores the collaborators and starts with no ports, handlers or binary logs. It then
        /// subscribes and raises the port-type event that triggers the first device setup.
        /// </summary>
        public GpsManager(
            GpsPortSettingsEventGroup gpsPortSettingsGroup,
            GpsSettingsEventGroup gpsSettingsGroup,
            GpsDataEventGroup gpsDataGroup,
            MountDataEventGroup mountDataGroup,
            MountSettingsEventGroup mountSettingsGroup,
            GpsSimulatorEventGroup simulatorGroup,
            UserDisplayEventGroup userDisplayEventGroup,
            FlightViewEventGroup flightViewEventGroup,
            CameraSystemEvents cameraSystemEventGroup,
            PostFlightEventGroup postlightEventGroup,
            FlightControlEventGroup flightControlEventGroup, 
            ProjectManager projectManager,
            ApplicationLog gpsLog,
            ApplicationLog gpsRawLog,
            ApplicationLog gpsGim01Log,
            ApplicationLog operationLog)
            : base("GpsManager")
        {
            _gpsPortSettingsEventGroup = gpsPortSettingsGroup;
            _gpsSettingsEventGroup = gpsSettingsGroup;
            _gpsDataGroup = gpsDataGroup;
            _mountDataGroup = mountDataGroup;
            _mountSettingsGroup = mountSettingsGroup;
            _simulatorGroup = simulatorGroup;
            _flightViewEventGroup = flightViewEventGroup;
            _cameraSystemEventGroup = cameraSystemEventGroup;
            _postlightEventGroup = postlightEventGroup;
            _flightControlEventGroup = flightControlEventGroup;
            _projectManager = projectManager;
            // The display event group is used only here. The manager keeps no reference to it.
            GpsSimulatorModel = new GpsSimulatorModel(simulatorGroup, gpsPortSettingsGroup, userDisplayEventGroup);
            _currentNmeaDevice = null;
            _currentBinaryDevice = null;
            _gpsLoggingDevice = null;
            _nmeaPort = null;
            _binaryPort = null;
            _binaryControlPort = null;
            _nmeaCameraPort = null;
            _gpsLoggingPort = null;
            _gpsLog = gpsLog;
            _gpsRawLog = gpsRawLog;
            _gpsGim01Log = gpsGim01Log;
            _gpsDataLog = null;
            _gpsDataFullLog = null;
            _operationLog = operationLog;

            // Subscribing first means the Signal at the end of the constructor already has this
            // dispatcher registered, so it can come back as kGpsPortType.
            SubscribeToDataEvents();
            // Signalling the port type here makes the first device setup go through the same event
            // path as any later settings change, instead of opening ports inside the constructor.
            // Unlike reconnect, it also sets up log-file playback.
            _gpsPortSettingsEventGroup.GpsPort.Signal();
        }

        /// <summary>
        /// All handlers are disabled before any port is closed, and the status monitor is stopped
        /// last. The null-conditional calls let this run whatever device was chosen last, including
        /// None with nothing open.
        /// </summary>
        protected override void OnTerminate()
        {
            _currentNmeaDevice?.DisableDevice();
            _currentBinaryDevice?.DisableDevice();
            _binaryControlDevice?.DisableDevice();
            _gpsLoggingDevice?.DisableDevice();
            CloseBinaryPort();
            CloseNmeaPort();
            CloseControlPort();
            CloseLoggingPort();
            _gpsStatusMonitor?.Terminate();
        }

        /// <summary>
        /// Returns null unless the last setup built a binary handler. That happens only in the two
        /// binary-port cases.
        /// </summary>
        public GpsDevice GetBinaryDevice()
        {
            return _currentBinaryDevice;
        }

        #region MOUNT AND DEVICE

        /// <summary>
        /// Called on each triggering event, even when the device type has not changed. A reconnect
        /// or address change is therefore a full teardown and rebuild. Steps in order: tear down
        /// the NMEA, binary and logging sides, build the new device, ensure a status monitor, then
        /// set up optional logging.
        /// </summary>
        private void EnableGpsDevice(EventGroups.GpsDevice newDevice)
        {
            // For the listed types the NMEA handler was attached to the NMEA port. It is detached
            // and the port closed. Any other type is only disabled, and its port is left alone.
            if (_currentNmeaDevice != null)
            {
                switch (_currentNmeaDevice.GetDeviceType())
                {
                    case EventGroups.GpsDevice.Simulator:
                    case EventGroups.GpsDevice.AutoPilot:
                    case EventGroups.GpsDevice.GenericNmea:
                    case EventGroups.GpsDevice.ApplanixNmea:
                    case EventGroups.GpsDevice.VectorNavNmea:
                        _currentNmeaDevice.DisableDevice();
                        _currentNmeaDevice.SetPort(null);
                        CloseNmeaPort();
                        break;
                    default:
                        _currentNmeaDevice.DisableDevice();
                        break;
                }
                // Cleared so the build step starts from an empty NMEA side; a failed open below
                // leaves it null.
                _currentNmeaDevice = null;
            }

            // The binary handler is detached before its port is closed, matching the NMEA side.
            if (_currentBinaryDevice != null)
            {
                switch (_currentBinaryDevice.GetDeviceType())
                {
                    case EventGroups.GpsDevice.ApplanixGsof:
                        _currentBinaryDevice.DisableDevice();
                        _currentBinaryDevice.SetPort(null);
                        CloseBinaryPort();
                        break;

                    // This device type also owns the control handler and control port, so both are
                    // torn down here with the binary side.
                    case EventGroups.GpsDevice.ApplanixPosav:
                        _currentBinaryDevice.DisableDevice();
                        _currentBinaryDevice.SetPort(null);
                        CloseBinaryPort();
                        _binaryControlDevice.DisableDevice();
                        _binaryControlDevice.SetPort(null);
                        CloseControlPort();
                        break;

                    default:
                        _currentBinaryDevice.DisableDevice();
                        break;
                }
                _currentBinaryDevice = null;
            }

            // The binary logs are disposed before the logging handler is disabled and its port
            // closed. The handler reference is then dropped, so logging is off until the build
            // step decides again.
            if (_gpsLoggingDevice != null)
            {
                _gpsDataFullLog?.Dispose();
                _gpsDataLog?.Dispose();
                _gpsLoggingDevice.DisableDevice();
                _gpsLoggingDevice.SetPort(null);
                CloseLoggingPort();
                _gpsLoggingDevice = null;
            }

            // Each case opens only the ports it needs. When an open fails, the handler fields stay
            // null and no device runs until the next event calls this method again.
            switch (newDevice)
            {
                // The simulator needs no port and no status monitor. The monitor is stopped, and
                // the check after the switch skips recreating it for this type.
                case EventGroups.GpsDevice.Simulator:
                    _gpsStatusMonitor?.Terminate();
                    _gpsStatusMonitor = null;
                    _currentNmeaDevice = new GpsDeviceSimulator(_gpsDataGroup, _simulatorGroup, _gpsLog, _gpsRawLog);
                    _currentNmeaDevice.EnableDevice();
                    _gpsLog.LogInformation("New GPS device: Simulator {0}", newDevice);
                    _operationLog.LogInformation("New GPS device: Simulator");
                    break;

                // The monitor is stopped here but is created fresh by the check after the switch,
                // since only Simulator and None skip it. For AutoPilot every rebuild therefore
                // gets a new monitor.
                case EventGroups.GpsDevice.AutoPilot:
                    _gpsStatusMonitor?.Terminate();
                    _gpsStatusMonitor = null;
                    _currentNmeaDevice = new GpsDeviceAutoPilot(_gpsDataGroup, _simulatorGroup, _projectManager, _flightControlEventGroup, _gpsLog, _gpsRawLog);
                    _currentNmeaDevice.EnableDevice();
                    _gpsLog.LogInformation("New GPS device: AutoPilot {0}", newDevice);
                    _operationLog.LogInformation("New GPS device: AutoPilot");
                    break;

                // With port type None, OpenNmeaPort returns true and leaves _nmeaPort null. The
                // handler is then created and enabled with a null port.
                case EventGroups.GpsDevice.GenericNmea:
                    if (OpenNmeaPort())
                    {
                        _currentNmeaDevice = new GpsDeviceNmea(_gpsDataGroup, _gpsLog, _gpsRawLog, false);
                        _currentNmeaDevice.SetPort(_nmeaPort);
                        _currentNmeaDevice.EnableDevice();
                        _gpsLog.LogInformation("New GPS device: Generic NMEA {0}", newDevice);
                        _operationLog.LogInformation("New GPS device: Generic NMEA");
                    }
                    break;

                case EventGroups.GpsDevice.ApplanixNmea:
                    if (OpenNmeaPort())
                    {
                        _currentNmeaDevice = new GpsDeviceApplanixNmea(_gpsDataGroup, _gpsLog, _gpsRawLog, false);
                        _currentNmeaDevice.SetPort(_nmeaPort);
                        _currentNmeaDevice.EnableDevice();
                        _gpsLog.LogInformation("New GPS device: Applanix NMEA {0}", newDevice);
                        _operationLog.LogInformation("New GPS device: Applanix NMEA");
                    }
                    break;

                // GSOF uses two handlers: the NMEA handler, created with its last argument true,
                // and the GSOF handler on the binary port. Both port opens must succeed. If either
                // open fails, the NMEA port is closed again here, because the teardown closes it
                // only when _currentNmeaDevice is set.
                case EventGroups.GpsDevice.ApplanixGsof:
                    // The log-file and live branches build the same pair of handlers over the same
                    // two ports. They differ only in the log text.
                    if (_gpsPortSettingsEventGroup.GpsPort.Data == GpsPortType.FromGpsLogFile)
                    {
                        // && stops at the first failure. If the NMEA open fails, the binary open
                        // is not tried and its popup is not shown.
                        if (OpenNmeaPort() && OpenBinaryPort())
                        {
                            _currentNmeaDevice = new GpsDeviceApplanixNmea(_gpsDataGroup, _gpsLog, _gpsRawLog, true);
                            _currentNmeaDevice.SetPort(_nmeaPort);
                            _currentNmeaDevice.EnableDevice();
                            _currentBinaryDevice = new GpsDeviceApplanixGsof(_gpsDataGroup, _gpsPortSettingsEventGroup, _flightViewEventGroup, _mountSettingsGroup, _mountDataGroup, _gpsLog, _gpsRawLog);
                            _currentBinaryDevice.SetPort(_binaryPort);
                            _currentBinaryDevice.EnableDevice();
                            _gpsLog.LogInformation("New GPS device (LogFile): Applanix GSOF + NMEA {0}", newDevice);
                            _operationLog.LogInformation("New GPS device (LogFile): Applanix GSOF + NMEA");
                        }
                        else
                        {
                            CloseNmeaPort();
                        }
                    }
                    else if (OpenNmeaPort() && OpenBinaryPort())
                    {
                        _currentNmeaDevice = new GpsDeviceApplanixNmea(_gpsDataGroup, _gpsLog, _gpsRawLog, true);
                        _currentNmeaDevice.SetPort(_nmeaPort);
                        _currentNmeaDevice.EnableDevice();
                        _currentBinaryDevice = new GpsDeviceApplanixGsof(_gpsDataGroup, _gpsPortSettingsEventGroup, _flightViewEventGroup, _mountSettingsGroup, _mountDataGroup, _gpsLog, _gpsRawLog);
                        _currentBinaryDevice.SetPort(_binaryPort);
                        _currentBinaryDevice.EnableDevice();
                        _gpsLog.LogInformation("New GPS device: Applanix GSOF + NMEA {0}", newDevice);
                        _operationLog.LogInformation("New GPS device: Applanix GSOF + NMEA");
                    }
                    else
                    {
                        CloseNmeaPort();
                    }
                    break;

                case EventGroups.GpsDevice.ApplanixPosav:
                    // The binary port must open. During log-file playback || skips
                    // OpenControlPort, and the control handler is given whatever
                    // _binaryControlPort holds without opening it.
                    if (OpenBinaryPort() && (_gpsPortSettingsEventGroup.GpsPort.Data == GpsPortType.FromGpsLogFile || OpenControlPort()))
                    {
                        _currentBinaryDevice = new GpsDeviceApplanixPosav(_gpsDataGroup, _gpsLog, _gpsRawLog);
                        _currentBinaryDevice.SetPort(_binaryPort);
                        _currentBinaryDevice.EnableDevice();
                        _binaryControlDevice = new GpsDeviceApplanixPosavControl(_gpsDataGroup, _gpsPortSettingsEventGroup, _gpsLog, _gpsRawLog);
                        _binaryControlDevice.SetPort(_binaryControlPort);
                        _binaryControlDevice.EnableDevice();
                        _gpsLog.LogInformation("New GPS device: Applanix POSAV {0}", newDevice);
                        _operationLog.LogInformation("New GPS device: Applanix POSAV");
                    }
                    else
                    {
                        // Both Close methods return true on a null field, so calling them after a
                        // partial open needs no extra check.
                        CloseBinaryPort();
                        CloseControlPort();
                    }
                    break;

                case EventGroups.GpsDevice.VectorNavNmea:
                    if (OpenNmeaPort())
                    {
                        _currentNmeaDevice = new GpsDeviceVectorNavNmea(_gpsDataGroup, _gpsLog, _gpsRawLog);
                        _currentNmeaDevice.SetPort(_nmeaPort);
                        _currentNmeaDevice.EnableDevice();
                        _gpsLog.LogInformation("New GPS device: Vector Nav NMEA {0}", newDevice);
                        _operationLog.LogInformation("New GPS device: Vector Nav NMEA");
                    }
                    break;

                // Teardown has already cleared the handler fields. Any unlisted enum value also
                // lands here and is logged as None.
                case EventGroups.GpsDevice.None:
                default:
                    _gpsStatusMonitor?.Terminate();
                    _gpsStatusMonitor = null;
                    _currentNmeaDevice = null;
                    _currentBinaryDevice = null;
                    _gpsLog.LogInformation("New GPS device: None {0}", newDevice);
                    _operationLog.LogInformation("New GPS device: None");
                    break;
            }

            // Only created when none exists. Example: GenericNmea to VectorNavNmea keeps the same
            // monitor; GenericNmea to Simulator terminates it; Simulator back to GenericNmea
            // builds a new one.
            if ((newDevice != EventGroups.GpsDevice.Simulator) && (newDevice != EventGroups.GpsDevice.None) && (_gpsStatusMonitor == null))
            {
                _gpsStatusMonitor = new GpsStatusMonitor(_gpsDataGroup, _gpsSettingsEventGroup, _gpsPortSettingsEventGroup, _mountSettingsGroup, _gpsLog, _operationLog);                
            }

            // Optional raw-data logging applies only to the three device types tested here, and
            // only while the GpsApplanixLogging setting is true.
            if ((newDevice == EventGroups.GpsDevice.ApplanixNmea) || (newDevice == EventGroups.GpsDevice.ApplanixGsof) || (newDevice == EventGroups.GpsDevice.ApplanixPosav))
            {
                if (_gpsPortSettingsEventGroup.GpsApplanixLogging.Data)
                {
                    // This device type writes two logs: a mission log in the mission folder and a
                    // timestamped full log in the GPS folder. The other two types create only the
                    // full log, with a different name and extension, and do not assign _gpsDataLog
                    // here.
                    if (newDevice == EventGroups.GpsDevice.ApplanixPosav)
                    {
                        var gpsDataLogName = "GpsLoggingMissionLog";
                        var gpsDataFullLogName = "GpsLoggingFullLog";
                        // BinaryLog.Get is tried first, so a log already registered under the name
                        // is reused; otherwise a new one is built. The cast requires the running
                        // application object to be of type App.
                        _gpsDataLog = BinaryLog.Get(gpsDataLogName) ?? new BinaryLog(gpsDataLogName, ((App)App.Current).MissionFolder, "GpsApplanixLog.000", true);
                        _gpsDataFullLog = BinaryLog.Get(gpsDataFullLogName) ?? new BinaryLog(gpsDataFullLogName, ((App)App.Current).GpsFolder, $@"GpsApplanixLog {DateTime.Now:yyyy-MM-dd HH.mm.ss}.000", false);
                    }
                    else
                    {
                        var gpsDataFullLogName = "GpsLoggingFullLog.TO4";
                        _gpsDataFullLog = BinaryLog.Get(gpsDataFullLogName) ?? new BinaryLog(gpsDataFullLogName, ((App)App.Current).GpsFolder, $@"GpsApplanixLog {DateTime.Now:yyyy-MM-dd HH.mm.ss}.T04", false);
                    }

                    // The logs above are created even if this open fails, but the logging handler
                    // is only created and enabled after a successful open.
                    if (OpenLoggingPort())
                    {
                        _gpsLoggingDevice = new GpsDeviceApplanixLogging(_gpsDataGroup, _gpsLog, _gpsRawLog, _gpsDataLog, _gpsDataFullLog);
                        _gpsLoggingDevice.SetPort(_gpsLoggingPort);
                        _gpsLoggingDevice.EnableDevice();
                        _gpsLog.LogInformation("GPS Applanix Logging: Enabled");
                        _operationLog.LogInformation("GPS Applanix Logging: Enabled");
                    }
                }
            }
        }

        #region NMEA PORT

        /// <summary>
        /// Builds _nmeaPort from the GpsPort setting and opens it. None counts as success with no
        /// port, and the simulator and AutoPilot cases do not call this method. errorMessage names
        /// the target for the popup text.
        /// </summary>
        private bool OpenNmeaPort()
        {
            string errorMessage = "";
            if (_gpsPortSettingsEventGroup.GpsPort.Data == GpsPortType.None)
            {
                _gpsLog.LogInformation("GPS NMEA Port: None");
                _operationLog.LogInformation("GPS NMEA Port: None");
                _nmeaPort = null;
                return true;
            }

            if (_gpsPortSettingsEventGroup.GpsPort.Data == GpsPortType.FromGpsLogFile)
            {
                errorMessage = $"GPS log file '{_gpsPortSettingsEventGroup.GpsLogFileName.Data}'";
                _gpsLog.LogInformation("GPS NMEA Port: Simulator from log file");
                _operationLog.LogInformation("GPS NMEA Port: Simulator from log file");

                // The camera port's open result is only logged. The playback port receives the
                // camera port object whether or not that open succeeded.
                if (_gpsPortSettingsEventGroup.IsSendNmeaToCamera.Data)
                {
                    _nmeaCameraPort = new PortSerial(_gpsPortSettingsEventGroup.CameraGpsSerialPortName.Data, _gpsPortSettingsEventGroup.CameraGpsSerialPortBaudRate.Data, _gpsLog);
                    _gpsLog.LogInformation("Camera GPS NMEA Port: Serial {0} {1}", _gpsPortSettingsEventGroup.CameraGpsSerialPortName.Data, _gpsPortSettingsEventGroup.CameraGpsSerialPortBaudRate.Data);
                    _operationLog.LogInformation("Camera GPS NMEA Port: Serial {0} {1}", _gpsPortSettingsEventGroup.CameraGpsSerialPortName.Data, _gpsPortSettingsEventGroup.CameraGpsSerialPortBaudRate.Data);

                    if (_nmeaCameraPort != null && _nmeaCameraPort.OpenPort())
                    {
                        _gpsLog.LogInformation("Camera GPS NMEA Port: Opend");
                        _operationLog.LogInformation("Camera GPS NMEA Port: Opend");
                    }

                    // The false argument is what distinguishes the NMEA playback port from the
                    // binary one, which OpenBinaryPort builds with true.
                    _nmeaPort = new PortGpsLogSimulator(_gpsPortSettingsEventGroup, _simulatorGroup, false, _nmeaCameraPort, _gpsLog);
                }
                else
                {
                    _nmeaPort = new PortGpsLogSimulator(_gpsPortSettingsEventGroup, _simulatorGroup, false, null, _gpsLog);
                }
            }

            else if (_gpsPortSettingsEventGroup.GpsPort.Data == GpsPortType.Serial)
            {
                errorMessage = $"Serial port {_gpsPortSettingsEventGroup.GpsSerialPortName.Data}, baud rate {_gpsPortSettingsEventGroup.GpsSerialPortBaudRate.Data}";
                _nmeaPort = new PortSerial(_gpsPortSettingsEventGroup.GpsSerialPortName.Data, _gpsPortSettingsEventGroup.GpsSerialPortBaudRate.Data, _gpsLog);
                _gpsLog.LogInformation("GPS NMEA Port: Serial {0} {1}", _gpsPortSettingsEventGroup.GpsSerialPortName.Data, _gpsPortSettingsEventGroup.GpsSerialPortBaudRate.Data);
                _operationLog.LogInformation("GPS NMEA Port: Serial {0} {1}", _gpsPortSettingsEventGroup.GpsSerialPortName.Data, _gpsPortSettingsEventGroup.GpsSerialPortBaudRate.Data);
            }

            else if (_gpsPortSettingsEventGroup.GpsPort.Data == GpsPortType.Ethernet)
            {
                errorMessage = $"Ethernet port {_gpsPortSettingsEventGroup.GpsEthernetAddress.Data} : {_gpsPortSettingsEventGroup.GpsEthernetNmeaPort.Data}";
                // The NMEA Ethernet port takes its timeout from GpsNmeaTimeout, while the binary
                // port uses GpsBinaryTimeout.
                _nmeaPort = new PortEthernet(_gpsPortSettingsEventGroup.GpsEthernetAddress.Data, _gpsPortSettingsEventGroup.GpsEthernetNmeaPort.Data, _gpsSettingsEventGroup.GpsNmeaTimeout.Data, _gpsLog);
                _gpsLog.LogInformation("GPS NMEA Port: Ethernet {0}:{1}", _gpsPortSettingsEventGroup.GpsEthernetAddress.Data, _gpsPortSettingsEventGroup.GpsEthernetNmeaPort.Data);
                _operationLog.LogInformation("GPS NMEA Port: Ethernet {0}:{1}", _gpsPortSettingsEventGroup.GpsEthernetAddress.Data, _gpsPortSettingsEventGroup.GpsEthernetNmeaPort.Data);
            }

            // Success clears the ack flag, so a later failure shows a popup again.
            if (_nmeaPort != null && _nmeaPort.OpenPort())
            {
                _gpsLog.LogInformation("GPS NMEA Port: Opend");
                _operationLog.LogInformation("GPS NMEA Port: Opend");
                _nmeaPortErrorAck = false;
                return true;
            }
            else
            {
                _gpsLog.LogError("GPS NMEA Port: Cannot open");
                _operationLog.LogInformation("GPS NMEA Port: Cannot open");

                // Example: three reconnect attempts that all fail show one popup and three log
                // entries; after one success, the next failure pops up again.
                if (!_nmeaPortErrorAck)
                {
                    PopupMessage.Show("GPS Error", $"GPS NMEA Port: Cannot open " + errorMessage);
                    _nmeaPortErrorAck = true;
                }
                return false;
            }
        }

        /// <summary>
        /// Closes the NMEA port and the camera port. &amp;= evaluates ClosePort on both, so the
        /// camera port is still closed when the first close returns false, and the result is false
        /// if either close failed.
        /// </summary>
        private bool CloseNmeaPort()
        {
            bool result = true;
            if (_nmeaPort != null)
            {
                result &= _nmeaPort.ClosePort();
                _nmeaPort = null;
                _gpsLog.LogError("GPS NMEA Port: Closed");
            }

            if (_nmeaCameraPort != null)
            {
                result &= _nmeaCameraPort.ClosePort();
                _nmeaCameraPort = null;
                _gpsLog.LogError("Camera GPS NMEA Port: Closed");
            }

            return result;
        }

        /// <summary>
        /// Mirrors OpenNmeaPort for the binary channel. Playback uses the binary flag and no camera
        /// port; Ethernet uses the binary port number and GpsBinaryTimeout.
        /// </summary>
        private bool OpenBinaryPort()
        {
            string errorMessage = "";

            if (_gpsPortSettingsEventGroup.GpsPort.Data == GpsPortType.None)
            {
                _gpsLog.LogInformation("GPS Binary Port: None");
                _operationLog.LogInformation("GPS Binary Port: None");
                _binaryPort = null;
                return true;
            }

            if (_gpsPortSettingsEventGroup.GpsPort.Data == GpsPortType.FromGpsLogFile)
            {
                errorMessage = $"GPS log file '{_gpsPortSettingsEventGroup.GpsLogFileName.Data}'";
                _gpsLog.LogInformation("GPS Binary Port: Simulator from log file");
                _operationLog.LogInformation("GPS Binary Port: Simulator from log file");
                _binaryPort = new PortGpsLogSimulator(_gpsPortSettingsEventGroup, _simulatorGroup, true, null, _gpsLog);
            }

            else if (_gpsPortSettingsEventGroup.GpsPort.Data == GpsPortType.Serial)
            {
                errorMessage = $"Serial port {_gpsPortSettingsEventGroup.GpsSerialPortName.Data}, baud rate {_gpsPortSettingsEventGroup.GpsSerialPortBaudRate.Data}";
                _binaryPort = new PortSerial(_gpsPortSettingsEventGroup.GpsSerialPortName.Data, _gpsPortSettingsEventGroup.GpsSerialPortBaudRate.Data, _gpsLog);
                _gpsLog.LogInformation("GPS Binary Port: Serial {0} {1}", _gpsPortSettingsEventGroup.GpsSerialPortName.Data, _gpsPortSettingsEventGroup.GpsSerialPortBaudRate.Data);
                _operationLog.LogInformation("GPS Binary Port: Serial {0} {1}", _gpsPortSettingsEventGroup.GpsSerialPortName.Data, _gpsPortSettingsEventGroup.GpsSerialPortBaudRate.Data);
            }

            else if (_gpsPortSettingsEventGroup.GpsPort.Data == GpsPortType.Ethernet)
            {
                errorMessage = $"Ethernet port {_gpsPortSettingsEventGroup.GpsEthernetAddress.Data} : {_gpsPortSettingsEventGroup.GpsEthernetBinaryPort.Data}";
                _binaryPort = new PortEthernet(_gpsPortSettingsEventGroup.GpsEthernetAddress.Data, _gpsPortSettingsEventGroup.GpsEthernetBinaryPort.Data, _gpsSettingsEventGroup.GpsBinaryTimeout.Data, _gpsLog);
                _gpsLog.LogInformation("GPS Binary Port: Ethernet {0} {1}", _gpsPortSettingsEventGroup.GpsEthernetAddress.Data, _gpsPortSettingsEventGroup.GpsEthernetBinaryPort.Data);
                _operationLog.LogInformation("GPS Binary Port: Ethernet {0} {1}", _gpsPortSettingsEventGroup.GpsEthernetAddress.Data, _gpsPortSettingsEventGroup.GpsEthernetBinaryPort.Data);
            }

            if (_binaryPort != null && _binaryPort.OpenPort())
            {
                _gpsLog.LogError("GPS Binary Port: Opened");
                _operationLog.LogInformation("GPS Binary Port: Opened");
                _binaryPortErrorAck = false;
                return true;
            }
            else
            {
                _gpsLog.LogError("GPS Binary Port: Cannot open");
                _operationLog.LogInformation("GPS Binary Port: Cannot open");

                if (!_binaryPortErrorAck)
                {
                    PopupMessage.Show("GPS Error", $"GPS Binary Port: Cannot open " + errorMessage);
                    _binaryPortErrorAck = true;
                }
                return false;
            }
        }

        /// <summary>
        /// Returns ClosePort's result, or true when no binary port is held.
        /// </summary>
        private bool CloseBinaryPort()
        {
            if (_binaryPort != null)
            {
                bool result = _binaryPort.ClosePort();
                _binaryPort = null;
                _gpsLog.LogError("GPS Binary Port: Closed");
                return result;
            }
            return true;
        }

        /// <summary>
        /// Always Ethernet, whatever the GpsPort type. It uses the shared Ethernet address with the
        /// control port number and passes 0 where the other Ethernet ports pass a configured
        /// timeout. A failure shows the popup once but writes no log entry.
        /// </summary>
        private bool OpenControlPort()
        {
            string errorMessage = $"Ethernet port {_gpsPortSettingsEventGroup.GpsEthernetAddress.Data} : {_gpsPortSettingsEventGroup.GpsEthernetControlPort.Data}";
            _binaryControlPort = new PortEthernet(_gpsPortSettingsEventGroup.GpsEthernetAddress.Data, _gpsPortSettingsEventGroup.GpsEthernetControlPort.Data, 0, _gpsLog);
            _gpsLog.LogInformation("GPS Control Port: Ethernet {0} {1}", _gpsPortSettingsEventGroup.GpsEthernetAddress.Data, _gpsPortSettingsEventGroup.GpsEthernetControlPort.Data);
            _operationLog.LogInformation("GPS Control Port: Ethernet {0} {1}", _gpsPortSettingsEventGroup.GpsEthernetAddress.Data, _gpsPortSettingsEventGroup.GpsEthernetControlPort.Data);

            if (_binaryControlPort != null && _binaryControlPort.OpenPort())
            {
                _gpsLog.LogError("GPS Control Port: Opened");
                _operationLog.LogInformation("GPS Control Port: Opened");
                _binaryControlPortErrorAck = false;
                return true;
            }
            else
            {
                if (!_binaryControlPortErrorAck)
                {
                    PopupMessage.Show("GPS Error", $"GPS Control Port: Cannot open " + errorMessage);
                    _binaryControlPortErrorAck = true;
                }
                return false;
            }
        }

        /// <summary>
        /// Same pattern as CloseBinaryPort: true when nothing is held, otherwise ClosePort's
        /// result, with the field cleared either way.
        /// </summary>
        private bool CloseControlPort()
        {
            if (_binaryControlPort != null)
            {
                bool result = _binaryControlPort.ClosePort();
                _binaryControlPort = null;
                _gpsLog.LogError("GPS Control Port: Closed");
                return result;
            }
            return true;
        }

        /// <summary>
        /// Always Ethernet on the shared address with the logging port number and
        /// GpsLoggingTimeout. Failure handling matches OpenControlPort, using the logging ack flag.
        /// </summary>
        private bool OpenLoggingPort()
        {
            string errorMessage = $"Ethernet port {_gpsPortSettingsEventGroup.GpsEthernetAddress.Data} : {_gpsPortSettingsEventGroup.GpsEthernetLoggingPort.Data}";
            _gpsLoggingPort = new PortEthernet(_gpsPortSettingsEventGroup.GpsEthernetAddress.Data, _gpsPortSettingsEventGroup.GpsEthernetLoggingPort.Data, _gpsSettingsEventGroup.GpsLoggingTimeout.Data, _gpsLog);
            _gpsLog.LogInformation("GPS Logging Port: Ethernet {0} {1}", _gpsPortSettingsEventGroup.GpsEthernetAddress.Data, _gpsPortSettingsEventGroup.GpsEthernetLoggingPort.Data);
            _operationLog.LogInformation("GPS Logging Port: Ethernet {0} {1}", _gpsPortSettingsEventGroup.GpsEthernetAddress.Data, _gpsPortSettingsEventGroup.GpsEthernetLoggingPort.Data);

            if (_gpsLoggingPort != null && _gpsLoggingPort.OpenPort())
            {
                _gpsLog.LogError("GPS Logging Port: Opened");
                _operationLog.LogInformation("GPS Logging Port: Opened");
                _gpsLoggingPortErrorAck = false;
                return true;
            }
            else
            {
                if (!_gpsLoggingPortErrorAck)
                {
                    PopupMessage.Show("GPS Error", $"GPS Logging Port: Cannot open " + errorMessage);
                    _gpsLoggingPortErrorAck = true;
                }
                return false;
            }
        }

        private bool CloseLoggingPort()
        {
            if (_gpsLoggingPort != null)
            {
                bool result = _gpsLoggingPort.ClosePort();
                _gpsLoggingPort = null;
                _gpsLog.LogError("GPS Logging Port: Closed");
                return result;
            }
            return true;
        }

        #endregion

        #endregion

        /// <summary>
        /// On each camera capture event the Capture data is replaced with a fresh instance marked
        /// invalid, so earlier capture info no longer reads as valid.
        /// </summary>
        private void InvalidateGpsCaptureInfo()
        {
            GpsCaptureInfo captureInfo = new GpsCaptureInfo();
            captureInfo.IsValid = false;
            _gpsDataGroup.Capture.Data = captureInfo;
        }

        #region DATA EVENT SUBSCRIPTION

        /// <summary>
        /// Each setting is bound to its client id. GpsEthernetControlPort, GpsNmeaTimeout,
        /// IsSendNmeaToCamera and the camera serial settings are not subscribed, so changes to them
        /// take effect only at the next rebuild triggered by another event.
        /// </summary>
        private void SubscribeToDataEvents()
        {
            _gpsSettingsEventGroup.GpsDeviceType.Subscribe(DataEventDispatcher, kGpsDeviceType);
            _gpsSettingsEventGroup.GpsReconnect.Subscribe(DataEventDispatcher, kGpsReconnect);

            _gpsSettingsEventGroup.GpsBinaryTimeout.Subscribe(DataEventDispatcher, kGpsTimeoutChanged);

            _gpsPortSettingsEventGroup.GpsPort.Subscribe(DataEventDispatcher, kGpsPortType);
            _gpsPortSettingsEventGroup.GpsSerialPortName.Subscribe(DataEventDispatcher, kGpsSerialPortName);
            _gpsPortSettingsEventGroup.GpsSerialPortBaudRate.Subscribe(DataEventDispatcher, kGpsSerialPortBaudRate);
            _gpsPortSettingsEventGroup.GpsEthernetAddress.Subscribe(DataEventDispatcher, kGpsEthernetAddress);
            _gpsPortSettingsEventGroup.GpsEthernetNmeaPort.Subscribe(DataEventDispatcher, kGpsEthernetNmeaPort);
            _gpsPortSettingsEventGroup.GpsEthernetBinaryPort.Subscribe(DataEventDispatcher, kGpsEthernetBinaryPort);
            _gpsPortSettingsEventGroup.GpsLogFileName.Subscribe(DataEventDispatcher, kGpsLogFileName);
            _gpsPortSettingsEventGroup.GpsApplanixLogging.Subscribe(DataEventDispatcher, kGpsApplanixLogging);
            _gpsPortSettingsEventGroup.GpsEthernetLoggingPort.Subscribe(DataEventDispatcher, kGpsEthernetLoggingPort);

            _cameraSystemEventGroup.CaptureEvent.Subscribe(DataEventDispatcher, kCaptureEvent);
            
            _postlightEventGroup.GenerateProgramDataZip.Subscribe(DataEventDispatcher, kExportFlightData);
        }

        /// <summary>
        /// Uses the same event/id pairs as SubscribeToDataEvents; the two lists must stay in step
        /// for every binding to be removed.
        /// </summary>
        private void UnsubscribeToDataEvents()
        {
            _gpsSettingsEventGroup.GpsDeviceType.Unsubscribe(DataEventDispatcher, kGpsDeviceType);
            _gpsSettingsEventGroup.GpsReconnect.Unsubscribe(DataEventDispatcher, kGpsReconnect);

            _gpsSettingsEventGroup.GpsBinaryTimeout.Unsubscribe(DataEventDispatcher, kGpsTimeoutChanged);

            _gpsPortSettingsEventGroup.GpsPort.Unsubscribe(DataEventDispatcher, kGpsPortType);
            _gpsPortSettingsEventGroup.GpsSerialPortName.Unsubscribe(DataEventDispatcher, kGpsSerialPortName);
            _gpsPortSettingsEventGroup.GpsSerialPortBaudRate.Unsubscribe(DataEventDispatcher, kGpsSerialPortBaudRate);
            _gpsPortSettingsEventGroup.GpsEthernetAddress.Unsubscribe(DataEventDispatcher, kGpsEthernetAddress);
            _gpsPortSettingsEventGroup.GpsEthernetNmeaPort.Unsubscribe(DataEventDispatcher, kGpsEthernetNmeaPort);
            _gpsPortSettingsEventGroup.GpsEthernetBinaryPort.Unsubscribe(DataEventDispatcher, kGpsEthernetBinaryPort);
            _gpsPortSettingsEventGroup.GpsLogFileName.Unsubscribe(DataEventDispatcher, kGpsLogFileName);
            _gpsPortSettingsEventGroup.GpsApplanixLogging.Unsubscribe(DataEventDispatcher, kGpsApplanixLogging);
            _gpsPortSettingsEventGroup.GpsEthernetLoggingPort.Unsubscribe(DataEventDispatcher, kGpsEthernetLoggingPort);

            _cameraSystemEventGroup.CaptureEvent.Unsubscribe(DataEventDispatcher, kCaptureEvent);

            _postlightEventGroup.GenerateProgramDataZip.Unsubscribe(DataEventDispatcher, kExportFlightData);
        }

        /// <summary>
        /// Routes by the client id given at subscription. Most branches end in a full
        /// EnableGpsDevice rebuild with the current device type; capture and timeout events change
        /// state without rebuilding.
        /// </summary>
        public override void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            switch (clientId)
            {
                // A device, port-type or logging-toggle change always rebuilds, whatever the port
                // type.
                case kGpsDeviceType:
                case kGpsPortType:
                case kGpsApplanixLogging:
                    EnableGpsDevice(_gpsSettingsEventGroup.GpsDeviceType.Data);
                    break;

                // Ignored during log-file playback, so a reconnect request does not restart
                // playback.
                case kGpsReconnect:
                    if (_gpsPortSettingsEventGroup.GpsPort.Data != GpsPortType.FromGpsLogFile)
                        EnableGpsDevice(_gpsSettingsEventGroup.GpsDeviceType.Data);
                    break;

                // Only acts while serial is the active port type. Example: changing the baud rate
                // while Ethernet is active does nothing now; the new rate is used once GpsPort
                // switches to Serial and kGpsPortType rebuilds.
                case kGpsSerialPortName:
                case kGpsSerialPortBaudRate:
                    if (_gpsPortSettingsEventGroup.GpsPort.Data == GpsPortType.Serial)
                    {
                        _nmeaPortErrorAck = false;
                        _binaryPortErrorAck = false;
                        EnableGpsDevice(_gpsSettingsEventGroup.GpsDeviceType.Data);
                    }
                    break;

                // Same rule for Ethernet. The logging ack flag is reset as well, since the logging
                // port uses the Ethernet address; the control port's flag is not reset here.
                case kGpsEthernetAddress:
                case kGpsEthernetNmeaPort:
                case kGpsEthernetBinaryPort:
                case kGpsEthernetLoggingPort:
                    if (_gpsPortSettingsEventGroup.GpsPort.Data == GpsPortType.Ethernet)
                    {
                        _nmeaPortErrorAck = false;
                        _binaryPortErrorAck = false;
                        _gpsLoggingPortErrorAck = false;
                        EnableGpsDevice(_gpsSettingsEventGroup.GpsDeviceType.Data);
                    }
                    break;

                // A new file name restarts playback only when log-file playback is the active port
                // type.
                case kGpsLogFileName:
                    if (_gpsPortSettingsEventGroup.GpsPort.Data == GpsPortType.FromGpsLogFile)
                    {
                        _nmeaPortErrorAck = false;
                        _binaryPortErrorAck = false;
                        EnableGpsDevice(_gpsSettingsEventGroup.GpsDeviceType.Data);
                    }
                    break;

                case kCaptureEvent:
                    InvalidateGpsCaptureInfo();
                    break;

                // Updates the live NMEA port's read timeout in place without a rebuild. Ports that
                // report no support only get a debug log, and nothing happens when no NMEA port is
                // held.
                case kGpsTimeoutChanged:
                    if (_nmeaPort != null)
                    {
                        var newReadTimeoutMs = _gpsSettingsEventGroup.GpsBinaryTimeout.Data;
                        Logger.LogDebug($"GpsManager: Updating GPS's port ({_nmeaPort}) read-timeout={newReadTimeoutMs} (supported={_nmeaPort?.IsReadTimeoutSupported ?? false}");
                        if(_nmeaPort.IsReadTimeoutSupported)
                        {
                            //Support both the simulator-port AND the real-port(s)
                            _nmeaPort.ReadTimeoutMs = newReadTimeoutMs;
                        }
                        else
                        {
                            Logger.LogDebug("GpsManager: Current GpsPort does not support read-timeout - ignoring new status-timeout value");
                        }
                    }
                    break;

                case kExportFlightData:
                    break;
            }
        }
        #endregion
    }
}
