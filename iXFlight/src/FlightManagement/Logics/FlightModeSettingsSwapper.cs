/*
 * Keeps the applied GPS and mount device types and ports in step with one of two stored profiles,
 * simulated or real, chosen by the simulation flag. The constructor subscribes one dispatcher to
 * the mode flags and to all eight profile values, each with its own EventId as client id. It then
 * runs the mode and test-mode handlers once, so the applied groups are filled before any event
 * arrives. HandleDataEvent switches on the client id: a mode change copies the whole matching
 * profile, while a single profile change is copied only when its profile is the active one.
 * Leaving test mode restores the default simulated profile.
 */
using P1Infrastructure.DataEvents;
using iXFlight.EventGroups;
using P1Infrastructure.Logging;
using System.Windows.Threading;

namespace iXFlight.FlightManagement.Logics
{
    /// <summary>
    /// Serves as the handler behind its own DataEventDispatcher, so every subscribed change comes
    /// back in through HandleDataEvent with the client id given at subscription.
    /// </summary>
    internal class FlightModeSettingsSwapper : IDataEventHandler
    {
        /// <summary>
        /// Client ids passed to Subscribe and read back in HandleDataEvent. Numbering starts at 1
        /// and the rest follow in declaration order, so kSimGpsPort is 7 and kIsInTestMode is 10.
        /// Reordering the members changes those numbers, which stays consistent because both
        /// subscribing and handling go through this enum.
        /// </summary>
        private enum EventId
        {
            kOnSimModeChanged = 1,
            kRealGpsDevice,
            kRealGpsPort,
            kRealMountDevice,
            kRealMountPort,
            kSimGpsDevice,
            kSimGpsPort,
            kSimMountDevice,
            kSimMountPort,
            kIsInTestMode
        }

        /// <summary>
        /// Receives the WPF Dispatcher of whichever thread runs the constructor, with Normal
        /// priority and this object as handler, so the thread that creates the swapper decides
        /// which dispatcher is handed over.
        /// </summary>
        private DataEventDispatcher _dataEventDispatcher;

        /// <summary>
        /// Source of both profiles and of the simulation and test-mode flags; it is only read here,
        /// except for the default reset when test mode ends.
        /// </summary>
        private FlightModeSettingsEventGroup _flightModeSettingsEventGroup;
        /// <summary>
        /// These four groups hold the applied settings. Each is written from both profiles, so the
        /// most recently handled event decides what they contain.
        /// </summary>
        private GpsSettingsEventGroup _gpsSettingsGroup;
        private GpsPortSettingsEventGroup _gpsPortSettingsEventGroup;
        private MountSettingsEventGroup _mountSettingsGroup;
        private MountPortSettingsEventGroup _mountPortSettingsEventGroup;

        /// <summary>
        /// All five groups must be non-null, because construction dereferences every one of them:
        /// the flag group while subscribing, and the four targets in whichever apply method the
        /// initial mode handler runs.
        /// </summary>
        public FlightModeSettingsSwapper(
            FlightModeSettingsEventGroup flightModeSettingsEventGroup,
            GpsSettingsEventGroup gpsSettingsGroup,
            GpsPortSettingsEventGroup gpsPortSettingsEventGroup,
            MountSettingsEventGroup mountSettingsGroup,
            MountPortSettingsEventGroup mountPortSettingsEventGroup)
        {
            _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);

            _flightModeSettingsEventGroup = flightModeSettingsEventGroup;
            _gpsSettingsGroup = gpsSettingsGroup;
            _gpsPortSettingsEventGroup = gpsPortSettingsEventGroup;
            _mountSettingsGroup = mountSettingsGroup;
            _mountPortSettingsEventGroup = mountPortSettingsEventGroup;

            // Mode flags first; the eight profile values below each get their own id, so the
            // handler knows exactly which single value changed.
            _flightModeSettingsEventGroup.IsSimulationActive.Subscribe(_dataEventDispatcher, (int)EventId.kOnSimModeChanged);
            _flightModeSettingsEventGroup.IsInTestMode.Subscribe(_dataEventDispatcher, (int)EventId.kIsInTestMode);

            _flightModeSettingsEventGroup.SimGpsDeviceType.Subscribe(_dataEventDispatcher, (int)EventId.kSimGpsDevice);
            _flightModeSettingsEventGroup.SimGpsPort.Subscribe(_dataEventDispatcher, (int)EventId.kSimGpsPort);
            _flightModeSettingsEventGroup.SimMountDeviceType.Subscribe(_dataEventDispatcher, (int)EventId.kSimMountDevice);
            _flightModeSettingsEventGroup.SimMountPort.Subscribe(_dataEventDispatcher, (int)EventId.kSimMountPort);

            _flightModeSettingsEventGroup.RealGpsDeviceType.Subscribe(_dataEventDispatcher, (int)EventId.kRealGpsDevice);
            _flightModeSettingsEventGroup.RealGpsPort.Subscribe(_dataEventDispatcher, (int)EventId.kRealGpsPort);
            _flightModeSettingsEventGroup.RealMountDeviceType.Subscribe(_dataEventDispatcher, (int)EventId.kRealMountDevice);
            _flightModeSettingsEventGroup.RealMountPort.Subscribe(_dataEventDispatcher, (int)EventId.kRealMountPort);

            // Calls the handlers directly rather than through the dispatcher, so the applied
            // groups match the current mode when construction returns. Because the test-mode
            // handler acts only on false, constructing while not in test mode also resets the
            // simulated profile to its defaults.
            HandleDataEvent((int)EventId.kOnSimModeChanged, _flightModeSettingsEventGroup.IsSimulationActive);
            HandleDataEvent((int)EventId.kIsInTestMode, _flightModeSettingsEventGroup.IsInTestMode);
        }

        /// <summary>
        /// The dataEvent argument is not read; every case reads the current Data of the named
        /// groups, so a delayed handler sees the newest values. Ids outside EventId match no case
        /// and do nothing.
        /// </summary>
        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            switch ((EventId)clientId)
            {
                case EventId.kOnSimModeChanged:
                    // Toggle between display (app settings) and applied(IsInTestMode and IsSimulatorActive) settings

                    if (_flightModeSettingsEventGroup.IsSimulationActive.Data == true)
                    {
                        ApplySimulationSettings();
                    }
                    else
                    {
                        ApplyRealFlightSettings();
                    }
                    break;
                case EventId.kIsInTestMode:
                    // Reset these settings when exiting test mode
                    if (_flightModeSettingsEventGroup.IsInTestMode.Data == false)
                    {
                        _flightModeSettingsEventGroup.SetDefaultSimulatedSettings();
                    }
                    break;
                // Example: with simulation off, changing SimGpsPort leaves the applied GpsPort
                // alone, and the new value takes effect only when ApplySimulationSettings runs on
                // the next switch to simulation.
                case EventId.kSimGpsDevice:
                    if (_flightModeSettingsEventGroup.IsSimulationActive.Data == true) // Only sync simulated settings in simulated mode
                    {
                        _gpsSettingsGroup.GpsDeviceType.Data = _flightModeSettingsEventGroup.SimGpsDeviceType.Data;
                        // Logs the value read back from the target group after the assignment.
                        Logger.LogDebug($"Updated {nameof(_gpsSettingsGroup.GpsDeviceType)} to {_gpsSettingsGroup.GpsDeviceType.Data}");
                    }
                    break;
                case EventId.kSimGpsPort:
                    if (_flightModeSettingsEventGroup.IsSimulationActive.Data == true) // Only sync simulated settings in simulated mode
                    {
                        _gpsPortSettingsEventGroup.GpsPort.Data = _flightModeSettingsEventGroup.SimGpsPort.Data;
                        Logger.LogDebug($"Updated {nameof(_gpsPortSettingsEventGroup.GpsPort)} to {_gpsPortSettingsEventGroup.GpsPort.Data}");
                    }
                    break;
                case EventId.kSimMountDevice:
                    if (_flightModeSettingsEventGroup.IsSimulationActive.Data == true) // Only sync simulated settings in simulated mode
                    {
                        _mountSettingsGroup.MountDeviceType.Data = _flightModeSettingsEventGroup.SimMountDeviceType.Data;
                        Logger.LogDebug($"Updated {nameof(_mountSettingsGroup.MountDeviceType)} to {_mountSettingsGroup.MountDeviceType.Data}");
                    }
                    break;
                case EventId.kSimMountPort:
                    if (_flightModeSettingsEventGroup.IsSimulationActive.Data == true) // Only sync simulated settings in simulated mode
                    {
                        _mountPortSettingsEventGroup.MountPort.Data = _flightModeSettingsEventGroup.SimMountPort.Data;
                        Logger.LogDebug($"Updated {nameof(_mountPortSettingsEventGroup.MountPort)} to {_mountPortSettingsEventGroup.MountPort.Data}");
                    }
                    break;
                // Mirror of the simulated cases: real values pass through only while the
                // simulation flag is false.
                case EventId.kRealGpsDevice:
                    if (_flightModeSettingsEventGroup.IsSimulationActive.Data == false) // Only sync real settings in real mode
                    {
                        _gpsSettingsGroup.GpsDeviceType.Data = _flightModeSettingsEventGroup.RealGpsDeviceType.Data;
                        Logger.LogDebug($"Updated {nameof(_gpsSettingsGroup.GpsDeviceType)} to {_gpsSettingsGroup.GpsDeviceType.Data}");
                    }
                    break;
                case EventId.kRealGpsPort:
                    if (_flightModeSettingsEventGroup.IsSimulationActive.Data == false) // Only sync real settings in real mode
                    {
                        _gpsPortSettingsEventGroup.GpsPort.Data = _flightModeSettingsEventGroup.RealGpsPort.Data;
                        Logger.LogDebug($"Updated {nameof(_gpsPortSettingsEventGroup.GpsPort)} to {_gpsPortSettingsEventGroup.GpsPort.Data}");
                    }
                    break;
                case EventId.kRealMountDevice:
                    if (_flightModeSettingsEventGroup.IsSimulationActive.Data == false) // Only sync real settings in real mode
                    {
                        _mountSettingsGroup.MountDeviceType.Data = _flightModeSettingsEventGroup.RealMountDeviceType.Data;
                        Logger.LogDebug($"Updated {nameof(_mountSettingsGroup.MountDeviceType)} to {_mountSettingsGroup.MountDeviceType.Data}");
                    }
                    break;
                case EventId.kRealMountPort:
                    if (_flightModeSettingsEventGroup.IsSimulationActive.Data == false) // Only sync real settings in real mode
                    {
                        _mountPortSettingsEventGroup.MountPort.Data = _flightModeSettingsEventGroup.RealMountPort.Data;
                        Logger.LogDebug($"Updated {nameof(_mountPortSettingsEventGroup.MountPort)} to {_mountPortSettingsEventGroup.MountPort.Data}");
                    }
                    break;
            }
        }

        /// <summary>
        /// Writes all four applied values in one pass, GPS device and port and then mount device
        /// and port, and logs what the target groups hold afterwards.
        /// </summary>
        private void ApplySimulationSettings()
        {
            // Apply simulated settings to real device settings groups
            _gpsSettingsGroup.GpsDeviceType.Data = _flightModeSettingsEventGroup.SimGpsDeviceType.Data;
            _gpsPortSettingsEventGroup.GpsPort.Data = _flightModeSettingsEventGroup.SimGpsPort.Data;
            _mountSettingsGroup.MountDeviceType.Data = _flightModeSettingsEventGroup.SimMountDeviceType.Data;
            _mountPortSettingsEventGroup.MountPort.Data = _flightModeSettingsEventGroup.SimMountPort.Data;

            Logger.LogDebug($"Applied Simulation Mode Settings: " +
                $"GPS Device {_gpsSettingsGroup.GpsDeviceType.Data} | " +
                $"GPS Port {_gpsPortSettingsEventGroup.GpsPort.Data} | " +
                $"Mount {_mountSettingsGroup.MountDeviceType.Data} | " +
                $"Mount Port {_mountPortSettingsEventGroup.MountPort.Data} | ");
        }

        /// <summary>
        /// Performs the same four copies as ApplySimulationSettings, but from the real profile.
        /// Both methods must cover the same set of values, or a mode switch would leave one value
        /// from the other profile in place.
        /// </summary>
        private void ApplyRealFlightSettings()
        {
            // Apply real settings to real device settings groups
            _gpsSettingsGroup.GpsDeviceType.Data = _flightModeSettingsEventGroup.RealGpsDeviceType.Data;
            _gpsPortSettingsEventGroup.GpsPort.Data = _flightModeSettingsEventGroup.RealGpsPort.Data;
            _mountSettingsGroup.MountDeviceType.Data = _flightModeSettingsEventGroup.RealMountDeviceType.Data;
            _mountPortSettingsEventGroup.MountPort.Data = _flightModeSettingsEventGroup.RealMountPort.Data;
            Logger.LogDebug($"Applied Real Flight Mode Settings: " +
                $"GPS Device {_gpsSettingsGroup.GpsDeviceType.Data} | " +
                $"GPS Port {_gpsPortSettingsEventGroup.GpsPort.Data} | " +
                $"Mount {_mountSettingsGroup.MountDeviceType.Data} | " +
                $"Mount Port {_mountPortSettingsEventGroup.MountPort.Data} | ");
        }
    }
}
