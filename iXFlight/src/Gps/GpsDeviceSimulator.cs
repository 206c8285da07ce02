/*
 * Produces synthetic GPS data in a background loop driven by the simulator event group. Each tick
 * that is not paused stamps UTC time and date and moves the held position by the vertical speed
 * and by the horizontal speed along the ground track over one TimeInterval. It writes the new
 * position back to the simulator group and publishes position, geoid, speed, attitude and status
 * to the GPS data group. Setting the simulator group's Update flag makes the loop reload latitude,
 * longitude and altitude from that group first. The loop sleeps TimeInterval milliseconds between
 * ticks, paused or not.
 */
using System;
using System.Threading;
using iXFlight.EventGroups;
using VelvaTo.Utils;
using P1Infrastructure.Logging;

namespace iXFlight.Gps
{
    internal class GpsDeviceSimulator : GpsDevice
    {
        /// <summary>
        /// Source of the inputs (speeds, track, attitude, interval, pause and status flags) and
        /// destination of the advanced position.
        /// </summary>
        private GpsSimulatorEventGroup _gpsSimulatorEventGroup;

        /// <summary>
        /// Position carried from tick to tick; each tick starts from it and stores the displaced
        /// result back into it.
        /// </summary>
        private iXFlight.EventGroups.GpsPosition _gpsPos;

        private GpsGeoid _gpsGeoid;

        private GpsTime _gpsTime;

        private GpsDate _gpsDate;

        private GpsSpeed _gpsSpeed;

        private GpsAttitude _gpsAttitude;

        private GpsStatus _gpsStatus;

        /// <summary>
        /// Working value in the helper Position type, used for the displacement calculation.
        /// </summary>
        private VelvaTo.FlightManagement.Helpers.Position _pos;

        /// <summary>
        /// _gpsGeneralStatus and _gpsStatusMessage are recomputed on every active tick from the
        /// simulator Status flag.
        /// </summary>
        private GpsState _gpsGeneralStatus;

        private string _gpsStatusMessage;

        public GpsDeviceSimulator(GpsDataEventGroup dataEventGroup, GpsSimulatorEventGroup simulatorEventGroup, ApplicationLog gpsLog, ApplicationLog gpsRawLog)
            : base(dataEventGroup, gpsLog, gpsRawLog)
        {
            _gpsSimulatorEventGroup = simulatorEventGroup;

            _pos = new VelvaTo.FlightManagement.Helpers.Position();
            _gpsPos = new GpsPosition();

            _gpsGeoid = new GpsGeoid();
            _gpsTime = new GpsTime();
            _gpsDate = new GpsDate();
            _gpsSpeed = new GpsSpeed();
            _gpsAttitude = new GpsAttitude();
            _gpsStatus = new GpsStatus();

            _gpsGeneralStatus = GpsState.NotConnected;
        }

        /// <summary>
        /// Overwrites the held position with the simulator group's values. It is called from the
        /// loop when the Update flag is set, so a position set from outside replaces the one being
        /// advanced.
        /// </summary>
        public void Update()
        {
            _gpsPos.Latitude = _gpsSimulatorEventGroup.Latitude.Data;
            _gpsPos.Longitude = _gpsSimulatorEventGroup.Longitude.Data;
            _gpsPos.Altitude = _gpsSimulatorEventGroup.Altitude.Data;
        }

        public override void EnableDevice()
        {
            StartDeviceThread("GpsSimulatorThread");

            // Active is raised after the thread is started; DisableDevice lowers it before
            // stopping the thread.
            _gpsSimulatorEventGroup.Active.Data = true;
        }

        public override void DisableDevice()
        {
            _gpsSimulatorEventGroup.Active.Data = false;

            StopDeviceThread();
        }

        public override EventGroups.GpsDevice GetDeviceType()
        {
            return EventGroups.GpsDevice.Simulator;
        }

        protected override void ReadData()
        {
            try
            {
                _gpsLog.LogInformation("GPS simulator started");

                DateTime timeBegin = DateTime.Now;

                DateTime timeBeginUtc = DateTime.UtcNow;

                _gpsGeneralStatus = GpsState.NotConnected;
                _gpsStatusMessage = "Simulator Not Connected";

                bool isDebugMessage = false;

                // Цикл читання доки працює пристрій
                while (_isRunning)
                {
                    if (_gpsSimulatorEventGroup.Update.Data)
                    {
                        // The flag is cleared before reloading, so one request causes exactly one
                        // Update.
                        _gpsSimulatorEventGroup.Update.Data = false;
                        Update();
                    }

                    if (!_gpsSimulatorEventGroup.Pause.Data)
                    {
                        timeBegin = DateTime.Now;

                        timeBeginUtc = DateTime.UtcNow;

                        _gpsTime.Hours = (byte)timeBeginUtc.Hour;
                        _gpsTime.Minutes = (byte)timeBeginUtc.Minute;
                        // The byte cast truncates seconds to whole numbers. The fields use UTC,
                        // while TimeStampTicks uses local time.
                        _gpsTime.Seconds = (byte)timeBeginUtc.Second;
                        _gpsTime.TimeStampTicks = timeBegin.Ticks;

                        _gpsDate.Year = (ushort)timeBeginUtc.Year;
                        _gpsDate.Month = (byte)timeBeginUtc.Month;
                        _gpsDate.Day = (byte)timeBeginUtc.Day;
                        _gpsDate.TimeStampTicks = timeBegin.Ticks;

                        _gpsDataEventGroup.Time.Data = _gpsTime;
                        _gpsDataEventGroup.Date.Data = _gpsDate;

                        _pos.Latitude = _gpsPos.Latitude;
                        _pos.Longitude = _gpsPos.Longitude;

                        // Vertical step in metres is VerticalSpeed × interval in seconds; e.g. 2
                        // with a 500 ms interval adds 1.
                        _pos.Altitude = _gpsPos.Altitude + (_gpsSimulatorEventGroup.VerticalSpeed.Data * ((double)_gpsSimulatorEventGroup.TimeInterval.Data / 1000.0)); // метры
                        // Horizontal distance is HorizontalSpeed converted from knots to m/s (1 kn
                        // = 0.514444 m/s) times the interval; e.g. 10 kn over 1000 ms moves
                        // 5.14444 m along GroundTrack.
                        _pos = MathExtended.CalculatePointWithDisplacement(_pos, _gpsSimulatorEventGroup.GroundTrack.Data, _gpsSimulatorEventGroup.HorizontalSpeed.Data * 0.514444 * ((double)_gpsSimulatorEventGroup.TimeInterval.Data / 1000.0));
                        _gpsPos.Latitude = _pos.Latitude;
                        _gpsPos.Longitude = _pos.Longitude;
                        _gpsPos.Altitude = _pos.Altitude;

                        // Written back so the simulator group shows the current simulated position
                        // and a later Update reload starts from it.
                        _gpsSimulatorEventGroup.Altitude.Data = _pos.Altitude;
                        _gpsSimulatorEventGroup.Latitude.Data = _pos.Latitude;
                        _gpsSimulatorEventGroup.Longitude.Data = _pos.Longitude;

                        _gpsPos.TimeStampTicks = timeBegin.Ticks;
                        _gpsDataEventGroup.Position.Data = _gpsPos;

                        _gpsGeoid.HeightOfGeoid = 0;
                        _gpsGeoid.TimeStampTicks = timeBegin.Ticks;
                        _gpsDataEventGroup.Geoid.Data = _gpsGeoid;

                        // Speed values are published as given by the simulator group, with no unit
                        // conversion.
                        _gpsSpeed.GroundSpeed = _gpsSimulatorEventGroup.HorizontalSpeed.Data;
                        _gpsSpeed.VerticalSpeed = _gpsSimulatorEventGroup.VerticalSpeed.Data;
                        _gpsSpeed.GroundTrack = _gpsSimulatorEventGroup.GroundTrack.Data;
                        _gpsSpeed.TimeStampTicks = timeBegin.Ticks;
                        _gpsDataEventGroup.Speed.Data = _gpsSpeed;

                        // Heading is the ground track plus the simulator Heading value, which acts
                        // as an offset from the track.
                        _gpsAttitude.Heading = _gpsSpeed.GroundTrack + _gpsSimulatorEventGroup.Heading.Data;
                        _gpsAttitude.Pitch = _gpsSimulatorEventGroup.Pitch.Data;
                        _gpsAttitude.Roll = _gpsSimulatorEventGroup.Roll.Data;
                        _gpsAttitude.TimeStampTicks = timeBegin.Ticks;
                        _gpsDataEventGroup.Attitude.Data = _gpsAttitude;

                        // The Status flag chooses between a good fix (10 satellites, Good) and a
                        // weak one (1 satellite, Connected); the other status fields are fixed
                        // values.
                        if (_gpsSimulatorEventGroup.Status.Data)
                        {
                            _gpsStatus.NumSatellitesBeingTracked = 10;
                            _gpsGeneralStatus = GpsState.Good;
                            _gpsStatusMessage = "Simulator Connected and Good";
                        }
                        else
                        {
                            _gpsStatus.NumSatellitesBeingTracked = 1;
                            _gpsGeneralStatus = GpsState.Connected;
                            _gpsStatusMessage = "Simulator Connected, Not Good";
                        }

                        _gpsStatus.GnssStatus = 1;
                        _gpsStatus.HorizontalDilutionOfPrecision = 1;
                        _gpsStatus.VerticalDilutionOfPrecision = 1;
                        _gpsStatus.DilutionOfPrecision = 1.4;
                        _gpsStatus.FixType = 3;
                        _gpsStatus.TimeStampTicks = timeBegin.Ticks;

                        _gpsDataEventGroup.Status.Data = _gpsStatus;
                        _gpsDataEventGroup.GeneralStatus.Data = _gpsGeneralStatus;
                        _gpsDataEventGroup.StatusMessage.Data = _gpsStatusMessage;

                        isDebugMessage = false;
                    }
                    else
                    {
                        // Logs the pause once; isDebugMessage is reset on the next active tick, so
                        // each new pause is logged again.
                        if (!isDebugMessage)
                        {
                            _gpsLog.LogInformation("GPS simulator Paused");
                            isDebugMessage = true;
                        }
                    }

                    // Runs in both states, so a paused simulator still polls the Update flag at
                    // the configured interval.
                    Thread.Sleep(_gpsSimulatorEventGroup.TimeInterval.Data);
                }
            }
            catch (ThreadInterruptedException ex)
            {
                _gpsLog.LogInformation("GPS simulator Interrupted {0}", ex.Message);
            }
            finally
            {
                _gpsLog.LogInformation("GPS simulator thread stopped");
            }
        }
    }
}
