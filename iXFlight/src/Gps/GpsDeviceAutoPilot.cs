using iXFlight.EventGroups;
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using iXFlight.FlightManagement.Plan;
using iXFlight.ProjectManagement;
using SolviZa;
using VelvaTo.FlightManagement.Helpers;
using VelvaTo.Utils;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Threading;

namespace iXFlight.Gps
{
    /// <summary>
    /// Simulated GPS source that moves a position along the selected flight line. Selection events
    /// from the flight-control group set a start point and a ground track in the simulator event
    /// group. A device thread then advances that position once per TimeInterval tick and publishes
    /// time, date, position, speed, attitude and status to the GPS data group. The simulator
    /// group's Update flag is the handoff between the two: event handlers write the new coordinates
    /// and raise the flag, and the device thread consumes it.
    /// </summary>
    internal class GpsDeviceAutoPilot : GpsDevice, IDataEventHandler
    {
        private GpsSimulatorEventGroup _gpsSimulatorEventGroup;

        /// <summary>
        /// Scratch position for the displacement step in ReadData; it is reassigned with the result
        /// of CalculatePointWithDisplacement on every tick.
        /// </summary>
        private Position _pos;
        /// <summary>
        /// Current simulated fix; the device thread advances it, Update overwrites it from the
        /// simulator group, and UpdateGroundTrack reads it as the aircraft's location.
        /// </summary>
        private GpsPosition _gpsPos;
        private GpsGeoid _gpsGeoid;
        private GpsTime _gpsTime;
        private GpsDate _gpsDate;
        private GpsSpeed _gpsSpeed;
        private GpsAttitude _gpsAttitude;
        private GpsStatus _gpsStatus;
        /// <summary>
        /// Published as GeneralStatus; it starts as NotConnected and ReadData sets it to Good or
        /// Connected on each unpaused tick.
        /// </summary>
        private GpsState _gpsGeneralStatus;
        private string _gpsStatusMessage;
        private DataEventDispatcher _dataEventDispatcher;
        private readonly FlightControlEventGroup _flightControlEventGroup;
        private readonly ProjectManager _projectManager;

        /// <summary>
        /// The subscription client ids: HandleDataEvent casts the id it receives back to this enum
        /// to tell the two subscriptions apart.
        /// </summary>
        private enum EventId
        {
            kSelectedFlightLine = 0,
            kSelectedPoint
        }

        public GpsDeviceAutoPilot(GpsDataEventGroup dataEventGroup, GpsSimulatorEventGroup simulatorEventGroup, ProjectManager projectManager, FlightControlEventGroup flightControlEventGroup, ApplicationLog gpsLog, ApplicationLog gpsRawLog)
            : base(dataEventGroup, gpsLog, gpsRawLog)
        {
            _gpsSimulatorEventGroup = simulatorEventGroup;
            _flightControlEventGroup = flightControlEventGroup;
            _projectManager = projectManager;

            _pos = new Position();
            _gpsPos = new GpsPosition();
            _gpsGeoid = new GpsGeoid();
            _gpsTime = new GpsTime();
            _gpsDate = new GpsDate();
            _gpsSpeed = new GpsSpeed();
            _gpsAttitude = new GpsAttitude();
            _gpsStatus = new GpsStatus();
            _gpsGeneralStatus = GpsState.NotConnected;
            // The dispatcher is built over the constructing thread's Dispatcher at Normal
            // priority, with this object as the IDataEventHandler.
            _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
            // A new selected flight line repositions the aircraft to a start point on that line.
            _flightControlEventGroup.CurrentFlightLine.Subscribe(_dataEventDispatcher, (int)EventId.kSelectedFlightLine);
            // A new capture point number only re-aims the ground track, so the current position is
            // kept.
            _flightControlEventGroup.CurrentCapturePointNumber.Subscribe(_dataEventDispatcher, (int)EventId.kSelectedPoint);
        }

        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            // Ids not in EventId fall through the switch and are ignored.
            switch ((EventId)clientId)
            {
                case EventId.kSelectedFlightLine:
                    UpdateStartPointOnLine();
                    break;
                case EventId.kSelectedPoint:
                    UpdateGroundTrack();
                    break;
            }
        }

        private void UpdateGroundTrack()
        {
            // Nothing happens unless a project, a flight plan and a selected capture all exist.
            var nextCapture = _projectManager.CurrentProject?.FlightPLan?.GetSelectedCapture();
            if (nextCapture != null)
            {
                LatLongPoint currentPos = new(new DegreeAngle(_gpsPos.Latitude), new DegreeAngle(_gpsPos.Longitude));
                GeoPoint nextTarget = MathExtended.PositionToGeoPoint(nextCapture.PlannedPosition);
                // The line's planned track is used to check the direct bearing from the current
                // fix to the capture.
                double expectedTrack = _projectManager.CurrentProject.FlightPLan.GetSelectedFlightLine().GetGroundTrack();
                double calculatedTrack = new PolarPoint(currentPos.getRangeAndBearing(nextTarget)).Azimuth.Degrees;
                // The direct bearing is used only if it is within 10 degrees of the line's track;
                // for example, expected 90 and calculated 95 gives 95, but calculated 120 falls
                // back to 90.
                _gpsSimulatorEventGroup.GroundTrack.Data = Math.Abs(expectedTrack - calculatedTrack) < 10 ? calculatedTrack : expectedTrack;
            }
        }

        private void UpdateStartPointOnLine()
        {
            // Special case, we need to calculate the intermediate position on the line and set the track data accordingly
            var speed = _gpsSimulatorEventGroup.SimulatorSpeedKnots.Data;
            // Multiplied by the speed in metres per second below to get the spacing of the
            // candidate points along the line.
            var segmentLength = _gpsSimulatorEventGroup.SimulatorDistanceBetweenInflightPoints.Data;
            // Index into the candidate points list; if it is out of range, the first point is
            // used.
            var startIndex = _gpsSimulatorEventGroup.SimulatorStartPointIndex.Data;
            FlightPlan flightPlan = _projectManager.CurrentProject?.FlightPLan;

            if (flightPlan == null)
            {
                return;
            }

            FlightLine fl = flightPlan?.GetSelectedFlightLine();
            // Resets the capture selection to the first capture of the newly selected line.
            flightPlan?.SelectCaptureFromSelectedLineByIndex(0);

            _gpsSimulatorEventGroup.HorizontalSpeed.Data = speed;
            // Reset to 0 so the fallback path below, which has no line, starts with a track of 0
            // degrees.
            _gpsSimulatorEventGroup.GroundTrack.Data = 0;

            // For example, 100 knots is about 51.44 m/s, so a value of 10 gives points about 514 m
            // apart.
            double inFlightDistance = segmentLength * new Knots(_gpsSimulatorEventGroup.HorizontalSpeed.Data).MetersPerSecondValue;

            Position inFlightPointInLine = null;
            if (fl != null)
            {
                // The candidate points are requested from the flight plan for this line, with the
                // computed spacing.
                List<Position> midPoints = flightPlan.GetInFlightPointsToLine(fl, 3, inFlightDistance);

                if (midPoints.Any())
                {
                    // A start index past the end of the list selects the first point, so an
                    // oversized setting still yields a position on the line.
                    if (midPoints.Count > startIndex)
                    {
                        inFlightPointInLine = midPoints[startIndex];
                    }
                    else
                    {
                        inFlightPointInLine = midPoints[0];
                    }

                    // The track is only set to the line's direction when a point on the line was
                    // found.
                    _gpsSimulatorEventGroup.GroundTrack.Data = fl.GetGroundTrack();
                }
            }

            // Last fallback... just move to the center of the project.
            if (inFlightPointInLine == null)
            {
                // The centre of the plan's ROI extent is used at 2000 ft, converted to metres
                // because Altitude is stored in metres.
                GeoPoint point = flightPlan.RoiExtent.Center;
                inFlightPointInLine = new Position()
                {
                    Latitude = point.Latitude.Degrees,
                    Longitude = point.Longitude.Degrees,
                    Altitude = new Foot(2000).MeterValue
                };
            }

            _gpsSimulatorEventGroup.Latitude.Data = inFlightPointInLine.Latitude;
            _gpsSimulatorEventGroup.Longitude.Data = inFlightPointInLine.Longitude;
            _gpsSimulatorEventGroup.Altitude.Data = inFlightPointInLine.Altitude;

            // Raising Update makes the device thread copy these coordinates into _gpsPos on its
            // next tick; without it the aircraft would keep flying from its old position.
            _gpsSimulatorEventGroup.Update.Data = true;
        }

        public override void EnableDevice()
        {
            // The thread is started before Active is raised; DisableDevice clears Active first and
            // then stops the thread, the reverse order.
            StartDeviceThread("GpsAutoPilotThread");
            _gpsSimulatorEventGroup.Active.Data = true;
        }

        public override void DisableDevice()
        {
            _gpsSimulatorEventGroup.Active.Data = false;
            StopDeviceThread();
        }

        public override iXFlight.EventGroups.GpsDevice GetDeviceType()
        {
            return iXFlight.EventGroups.GpsDevice.AutoPilot;
        }

        /// <summary>
        /// Copies only latitude, longitude and altitude from the simulator group; speed, track and
        /// attitude are read live in every tick.
        /// </summary>
        public void Update()
        {
            _gpsPos.Latitude = _gpsSimulatorEventGroup.Latitude.Data;
            _gpsPos.Longitude = _gpsSimulatorEventGroup.Longitude.Data;
            _gpsPos.Altitude = _gpsSimulatorEventGroup.Altitude.Data;
        }

        /// <summary>
        /// Body of the device thread: it loops until _isRunning is cleared, with one iteration per
        /// TimeInterval milliseconds.
        /// </summary>
        protected override void ReadData()
        {
            try
            {
                _gpsLog.LogInformation("GPS simulator started");

                var time = DateTime.Now;
                var utCTime = DateTime.UtcNow;
                _gpsGeneralStatus = GpsState.NotConnected;
                _gpsStatusMessage = "Simulator Not Connected";
                bool pauseLogged = false;
                while (_isRunning)
                {
                    if (_gpsSimulatorEventGroup.Update.Data)
                    {
                        // The flag is cleared before copying, so a request is consumed once per
                        // raise.
                        _gpsSimulatorEventGroup.Update.Data = false;
                        Update();
                    }

                    // While paused, nothing is recomputed or published and the position stays
                    // frozen, but the Update handoff above still runs.
                    if (!_gpsSimulatorEventGroup.Pause.Data)
                    {
                        // Time
                        pauseLogged = false;
                        time = DateTime.Now;
                        utCTime = DateTime.UtcNow;
                        // Hours, minutes, seconds and the date come from UTC, while the
                        // TimeStampTicks come from local time.
                        _gpsTime.Hours = (byte)utCTime.Hour;
                        _gpsTime.Minutes = (byte)utCTime.Minute;
                        _gpsTime.Seconds = (byte)utCTime.Second;
                        _gpsTime.TimeStampTicks = time.Ticks;

                        // Date
                        _gpsDate.Year = (ushort)utCTime.Year;
                        _gpsDate.Month = (byte)utCTime.Month;
                        _gpsDate.Day = (byte)utCTime.Day;
                        _gpsDate.TimeStampTicks = time.Ticks;

                        _gpsDataEventGroup.Time.Data = _gpsTime;
                        _gpsDataEventGroup.Date.Data = _gpsDate;

                        _pos.Latitude = _gpsPos.Latitude;
                        _pos.Longitude = _gpsPos.Longitude;
                        // Altitude advances by the vertical speed times the interval in seconds;
                        // for example, 5 units per second over 500 ms adds 2.5.
                        _pos.Altitude = _gpsPos.Altitude + (_gpsSimulatorEventGroup.VerticalSpeed.Data * (_gpsSimulatorEventGroup.TimeInterval.Data / 1000.0));

                        // Moves along the ground track by the distance covered this tick; 0.514444
                        // converts knots to m/s, so 120 knots at a 1000 ms interval moves about
                        // 61.7 m.
                        _pos = MathExtended.CalculatePointWithDisplacement(
                                    _pos,
                                    _gpsSimulatorEventGroup.GroundTrack.Data,
                                    (_gpsSimulatorEventGroup.HorizontalSpeed.Data * 0.514444) * (_gpsSimulatorEventGroup.TimeInterval.Data / 1000.0));

                        _gpsPos.Latitude = _pos.Latitude;
                        _gpsPos.Longitude = _pos.Longitude;
                        _gpsPos.Altitude = _pos.Altitude;

                        // The advanced position is written back so the simulator group always
                        // holds the current location, and a later Update copy restarts from there.
                        _gpsSimulatorEventGroup.Altitude.Data = _pos.Altitude;
                        _gpsSimulatorEventGroup.Latitude.Data = _pos.Latitude;
                        _gpsSimulatorEventGroup.Longitude.Data = _pos.Longitude;

                        _gpsPos.TimeStampTicks = time.Ticks;
                        _gpsDataEventGroup.Position.Data = _gpsPos;

                        _gpsGeoid.HeightOfGeoid = 0.0;
                        _gpsGeoid.TimeStampTicks = time.Ticks;
                        _gpsDataEventGroup.Geoid.Data = _gpsGeoid;

                        _gpsSpeed.GroundSpeed = _gpsSimulatorEventGroup.HorizontalSpeed.Data;
                        _gpsSpeed.VerticalSpeed = _gpsSimulatorEventGroup.VerticalSpeed.Data;
                        _gpsSpeed.GroundTrack = _gpsSimulatorEventGroup.GroundTrack.Data;
                        _gpsSpeed.TimeStampTicks = time.Ticks;
                        _gpsDataEventGroup.Speed.Data = _gpsSpeed;

                        // The simulator's Heading value is added to the ground track as an offset
                        // rather than used as an absolute heading.
                        _gpsAttitude.Heading = _gpsSpeed.GroundTrack + _gpsSimulatorEventGroup.Heading.Data;
                        _gpsAttitude.Pitch = _gpsSimulatorEventGroup.Pitch.Data;
                        _gpsAttitude.Roll = _gpsSimulatorEventGroup.Roll.Data;
                        _gpsAttitude.TimeStampTicks = time.Ticks;
                        _gpsDataEventGroup.Attitude.Data = _gpsAttitude;

                        // Status toggles between a good fix with 10 satellites and a
                        // connected-but-not-good state with 1 satellite; the DOP and fix type
                        // values below are the same in both cases.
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
                        _gpsStatus.HorizontalDilutionOfPrecision = 1.0;
                        _gpsStatus.VerticalDilutionOfPrecision = 1.0;
                        _gpsStatus.DilutionOfPrecision = 1.4;
                        _gpsStatus.FixType = 3;
                        _gpsStatus.TimeStampTicks = time.Ticks;
                        _gpsDataEventGroup.Status.Data = _gpsStatus;

                        _gpsDataEventGroup.GeneralStatus.Data = _gpsGeneralStatus;
                        _gpsDataEventGroup.StatusMessage.Data = (_gpsStatusMessage);
                    }
                    else if (!pauseLogged)
                    {
                        // Logged once per pause; pauseLogged is reset on the first unpaused tick,
                        // so the next pause logs again.
                        _gpsLog.LogInformation("GPS simulator Paused");
                        pauseLogged = true;
                    }

                    // TimeInterval is both the sleep in milliseconds and the time step in the
                    // motion formulas above, so simulated motion runs at real time apart from
                    // processing overhead.
                    Thread.Sleep(_gpsSimulatorEventGroup.TimeInterval.Data);
                }
            }
            catch (ThreadInterruptedException ex)
            {
                // An interrupt, for example during the sleep, ends the loop, and the finally block
                // still logs the stop.
                _gpsLog.LogInformation("GPS simulator Interrupted {0}", ex.Message);
            }
            finally
            {
                _gpsLog.LogInformation("GPS simulator thread stopped");
            }
        }
    }
}
