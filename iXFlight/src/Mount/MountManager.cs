/*
 * Owns the mount connection: it builds the mount device chosen in the settings, opens the port
 * that the Somag iXFlightPro-controlled device talks through, and rebuilds both when the device
 * type, the port type or a reconnect request changes. Settings changes arrive as data events
 * tagged with client ids and routed through HandleDataEvent, which re-arms the one-shot port error
 * popup and calls EnableMountDevice. The status monitor created in the constructor watches the
 * data the device publishes and signals MountReconnect when that data goes stale, which leads back
 * here.
 */
using iXFlight.EventGroups;
using iXFlight.Ports;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using IxdeVik.iXControl;
using System;
using System.Threading;

namespace iXFlight.Mount
{
    class MountManager : EventHandlerThread
    {
        MountPortSettingsEventGroup _portSettingsEventGroup;
        MountSettingsEventGroup _mountSettingsEventGroup;
        MountDataEventGroup _mountDataEventGroup;
        MountSimulatorEventGroup _mountSimulatorGroup;
        GpsDataEventGroup _gpsDataEventGroup;
        FlightViewEventGroup _flightViewEventGroup;
        CameraSystemEvents _cameraSystemGroup;
        ApplicationLog _mountLog;
        ApplicationLog _mountRawLog;
        ApplicationLog _operationLog;
        /// <summary>
        /// Port opened by OpenMountPort and handed to the Somag device with SetPort; null for port
        /// type None, after a failed open, or after CloseMountPort.
        /// </summary>
        Port _port;
        /// <summary>
        /// Null for the GNSS-controlled mount, for no mount, or when the Somag port could not be
        /// opened.
        /// </summary>
        MountDevice _currentMount;
        MountStatusMonitor _mountStatusMonitor;
        /// <summary>
        /// True once the cannot-open popup has been shown or the port has opened, so later failures
        /// with the same settings only log. For example, the port opens, the mount later times out,
        /// and the reconnect cannot reopen the port: no popup appears until a settings event clears
        /// the flag.
        /// </summary>
        bool _mountPortErrorAck;

        // Data event types
        const int kMountDeviceType = 1;
        const int kMountReconnect = 2;
        const int kMountPortType = 3;
        const int kCaptureEvent = 4;
        const int kMountPortSettings = 5;

        /// <summary>
        /// The device is enabled from the stored settings before subscribing, so the first device
        /// is built without waiting for a settings event; the monitor is created last and starts
        /// polling at once.
        /// </summary>
        public MountManager(MountPortSettingsEventGroup portSettingsGroup, MountSettingsEventGroup mountSettingsGroup, MountDataEventGroup mountDataGroup, MountSimulatorEventGroup mountSimulatorGroup,
                            GpsDataEventGroup gpsDataGroup, FlightViewEventGroup flightViewGroup, CameraSystemEvents cameraSystemGroup, ApplicationLog mountLog, ApplicationLog mountRawLog, ApplicationLog operationLog) :
                            base("MountManager", ThreadPriority.Normal, true)
        {
            _portSettingsEventGroup = portSettingsGroup;
            _mountSettingsEventGroup = mountSettingsGroup;
            _mountDataEventGroup = mountDataGroup;
            _mountSimulatorGroup = mountSimulatorGroup;
            _gpsDataEventGroup = gpsDataGroup;
            _flightViewEventGroup = flightViewGroup;
            _cameraSystemGroup = cameraSystemGroup;
            _mountLog = mountLog;
            _mountRawLog = mountRawLog;
            _operationLog = operationLog;
            _port = null;
            _currentMount = null;

            // Enable the mount device
            EnableMountDevice(_mountSettingsEventGroup.MountDeviceType.Data);

            // Subscribe
            SubscribeToDataEvents();

            _mountStatusMonitor = new MountStatusMonitor(mountDataGroup, mountSettingsGroup, mountLog, operationLog);
        }

        /// <summary>
        /// The device is disabled before its port is closed, and then the monitor is stopped; its
        /// Terminate joins the thread, so shutdown can wait out the monitor's one-second sleep.
        /// </summary>
        protected override void OnTerminate()
        {
            if (_currentMount != null)
                _currentMount.DisableDevice();
            CloseMountPort();
            _mountStatusMonitor?.Terminate();
        }

        /// <summary>
        /// Replaces the active device with newDevice. For the Somag iXFlightPro-controlled device
        /// the port is detached and closed first, so a reconnect reopens it from the current
        /// settings. The Simulator is never given a port, and if the Somag port fails to open, no
        /// device is left active.
        /// </summary>
        private void EnableMountDevice(MountDeviceEnum newDevice)
        {
            // Disable existing mount
            if (_currentMount != null)
            {
                if (_currentMount.GetDeviceType() == MountDeviceEnum.Somag_iXFlightPro_Controlled)
                {
                    _currentMount.SetPort(null);
                    CloseMountPort();
                    Controller.iXControl_ResetComPort();  // For Somag iXControl, reset COM port so port can be opened by MountManager
                }
                _currentMount.DisableDevice();
                _currentMount = null;
            }

            // Create new mount device if specified
            switch (newDevice)
            {
                case MountDeviceEnum.Somag_iXFlightPro_Controlled:
                    // For port type None, OpenMountPort returns true with a null port, so the
                    // Somag device is still created and enabled, without a port.
                    if (OpenMountPort())
                    {
                        _currentMount = new MountDeviceSomag(_mountDataEventGroup, _mountSettingsEventGroup, _gpsDataEventGroup, _flightViewEventGroup, _mountLog, _mountRawLog);
                        _currentMount.SetPort(_port);
                        _currentMount.EnableDevice();
                        _mountLog.LogInformation("New Mount device: Somag Controlled By iXFlightPro");
                        _operationLog.LogInformation("New Mount device: Somag Controlled By iXFlightPro");
                    }
                    break;

                // No device object is made for this type; the status monitor handles it apart by
                // leaving GeneralStatus as it finds it.
                case MountDeviceEnum.Somag_GNSS_Controlled:
                    _currentMount = null;
                    _mountLog.LogInformation("New Mount device: Somag Controlled By Applanix");
                    _operationLog.LogInformation("New Mount device: Somag Controlled By Applanix");
                    break;

                case MountDeviceEnum.Simulator:
                    _currentMount = new MountDeviceSimulator(_mountDataEventGroup, _mountSettingsEventGroup, _gpsDataEventGroup, _flightViewEventGroup, _mountLog, _mountRawLog);
                    _currentMount.EnableDevice();
                    _mountLog.LogInformation("New Mount device: Simulator");
                    _operationLog.LogInformation("New Mount device: Simulator");
                    break;

                // Any other value, None included, leaves no device; the mount log records the enum
                // value while the operation log says None.
                default:
                    _currentMount = null;
                    _mountLog.LogInformation("New Mount device: {0}", newDevice);
                    _operationLog.LogInformation("New Mount device: None");
                    break;
            }
        }

        /// <summary>
        /// Builds the port that the settings select and opens it. It returns true when the port
        /// opens, and also for port type None, where no port is made. On failure it returns false
        /// and leaves _port null. Both outcomes set _mountPortErrorAck.
        /// </summary>
        private bool OpenMountPort()
        {
            string DeviceName = "";

            if (_portSettingsEventGroup.MountPort.Data == MountPortType.None)
            {
                _mountLog.LogInformation("Mount Port: None");
                _operationLog.LogInformation("Mount Port: None");
                _port = null;
                return true;
            }
            else if (_portSettingsEventGroup.MountPort.Data == MountPortType.FromMountLogFile)
            {
                DeviceName = "Mount log file '" + _portSettingsEventGroup.MountLogFileName.Data + "'";
                _mountLog.LogInformation("Mount Port: Simulator from log file");
                _operationLog.LogInformation("Mount Port: Simulator from log file");
                _port = new PortMountLogSimulator(_portSettingsEventGroup, _mountSimulatorGroup, _mountLog);
            }
            else if (_portSettingsEventGroup.MountPort.Data == MountPortType.Serial)
            {
                DeviceName = "Serial port " + _portSettingsEventGroup.MountSerialPortName.Data + ", baud rate " + _portSettingsEventGroup.MountSerialPortBaudRate.Data;
                _port = new PortSerial(_portSettingsEventGroup.MountSerialPortName.Data, _portSettingsEventGroup.MountSerialPortBaudRate.Data, _mountLog);
                _mountLog.LogInformation("Mount Port: Serial {0} {1}", _portSettingsEventGroup.MountSerialPortName.Data, _portSettingsEventGroup.MountSerialPortBaudRate.Data);
                _operationLog.LogInformation("Mount Port: Serial {0} {1}", _portSettingsEventGroup.MountSerialPortName.Data, _portSettingsEventGroup.MountSerialPortBaudRate.Data);
            }

            if (_port != null && _port.OpenPort())
            {
                _mountLog.LogInformation("Mount Port: Opend");
                _operationLog.LogInformation("Mount Port: Opend");
                _mountPortErrorAck = true;
                return true;
            }
            else
            {
                // Show the error popup only once until the port settings or the mount selection change
                if (!_mountPortErrorAck)
                {
                    PopupMessage.Show("Mount Error", "Mount Port: Cannot open " + DeviceName);
                    _mountPortErrorAck = true;
                }
                _mountLog.LogError("Mount Port: Cannot open");
                _operationLog.LogError("Mount Port: Cannot open");
                _port = null;
                return false;
            }
        }

        /// <summary>
        /// An exception from ClosePort is logged and reported as false, but _port is cleared either
        /// way so the next open starts fresh; with no port the result is true.
        /// </summary>
        private bool CloseMountPort()
        {
            if (_port != null)
            {
                bool success = false;

                try
                {
                    success = _port.ClosePort();
                }
                catch (Exception e)
                {
                    Logger.LogError("MountManager: Close mount port - " + e.Message);
                }

                _port = null;
                _mountLog.LogError("Mount Port: Closed");
                return success;
            }
            else
                return true;
        }

        /// <summary>
        /// Runs on each camera capture event: it publishes new event angles with a zero timestamp
        /// in place of those from the previous capture.
        /// </summary>
        private void InvalidateMountEventInfo()
        {
            MountEventAngles mountEventAngles = new MountEventAngles();
            mountEventAngles.TimeStampTicks = 0;
            _mountDataEventGroup.EventAngles.Data = mountEventAngles;
        }

        /// <summary>
        /// Each source is tagged with a client id that HandleDataEvent receives back. Baud rate and
        /// port name share kMountPortSettings, so changing either only re-arms the popup; the port
        /// is reopened only on a port type change, a device change or a reconnect.
        /// </summary>
        private void SubscribeToDataEvents()
        {
            _mountSettingsEventGroup.MountDeviceType.Subscribe(DataEventDispatcher, kMountDeviceType);
            _mountSettingsEventGroup.MountReconnect.Subscribe(DataEventDispatcher, kMountReconnect);
            _portSettingsEventGroup.MountSerialPortBaudRate.Subscribe(DataEventDispatcher, kMountPortSettings);
            _portSettingsEventGroup.MountSerialPortName.Subscribe(DataEventDispatcher, kMountPortSettings);
            _portSettingsEventGroup.MountPort.Subscribe(DataEventDispatcher, kMountPortType);
            _cameraSystemGroup.CaptureEvent.Subscribe(DataEventDispatcher, kCaptureEvent);
        }

        private void UnsubscribeToDataEvents()
        {
            _mountSettingsEventGroup.MountDeviceType.Unsubscribe(DataEventDispatcher, kMountDeviceType);
            _mountSettingsEventGroup.MountReconnect.Unsubscribe(DataEventDispatcher, kMountReconnect);
            _portSettingsEventGroup.MountSerialPortBaudRate.Unsubscribe(DataEventDispatcher, kMountPortSettings);
            _portSettingsEventGroup.MountSerialPortName.Unsubscribe(DataEventDispatcher, kMountPortSettings);
            _portSettingsEventGroup.MountPort.Unsubscribe(DataEventDispatcher, kMountPortType);
            _cameraSystemGroup.CaptureEvent.Unsubscribe(DataEventDispatcher, kCaptureEvent);
        }

        /// <summary>
        /// A reconnect rebuilds the device without re-arming the popup, so repeated automatic
        /// reconnects that fail to open the port stay silent after the first popup.
        /// </summary>
        public override void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            switch (clientId)
            {
                case kMountPortSettings:
                    _mountPortErrorAck = false;  // Port settings has changed, so acknowledge "Cannot open error" with the new settings
                    break;

                case kMountDeviceType:
                case kMountPortType:
                    _mountPortErrorAck = false;  // New mount selected in view, so acknowledge Cannot open error with the new settings
                    EnableMountDevice(_mountSettingsEventGroup.MountDeviceType.Data);
                    break;

                case kMountReconnect:
                    EnableMountDevice(_mountSettingsEventGroup.MountDeviceType.Data);
                    break;

                case kCaptureEvent:
                    InvalidateMountEventInfo();
                    break;
            }
        }

        public MountDevice GetCurrentDevice()
        {
            return _currentMount;
        }
    }
}
