using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using iXFlight.EventGroups;
using iXFlight.FlightManagement.Common.TerralensExtended;
using iXFlight.FlightManagement.Viewports.Common.TerralensExtended;

using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;

using SolviZa;

namespace iXFlight.FlightManagement.Common.PositionedModels.AircraftModel
{
    /// <summary>
    /// Represents a basic own ship presentation on the terralens.
    /// </summary>
    internal sealed class BasicAircraftPresentation : IXBasicPresentation, IDataEventHandler
    {
        #region Enums

        /// <summary>
        /// Enumeration of the events for this class.
        /// </summary>
        private enum EventId
        {
            /// <summary>
            /// History trail visibility.
            /// </summary>
            kHistoryTrailVisibility = 1,

            /// <summary>
            /// Standard turn rate seconds.
            /// </summary>
            kStdTurnRateSeconds = 2,

            /// <summary>
            /// Zoomed view change
            /// </summary>
            kZoomedViewChange = 3,

            /// <summary>
            /// Display mode.
            /// </summary>
            kDisplayMode = 4,

            /// <summary>
            /// Mustache line width.
            /// </summary>
            kMustacheLineWidth = 5,

            /// <summary>
            /// History trail minutes.
            /// </summary>
            kHistoryTrailMinutes = 6,

            /// <summary>
            /// Own ship size.
            /// </summary>
            kOwnShipSize = 7
        }

        #endregion

        #region Constants

        /// <summary>
        /// Acceleration due to gravity in meter/second2
        /// </summary>
        private const double kGForce = 9.81;

        /// <summary>
        /// Conversion factor to convert from degrees to radians.
        /// </summary>
        private const double kToRad = 0.0174532925;

        /// <summary>
        /// Number of points in one minute for history trail.
        /// </summary>
        private readonly uint _kPointsInMinute = 60;

        #endregion Constants

        #region Fields

        #region Event Handling

        /// <summary>
        /// Dispatcher instance for data events.
        /// </summary>
        private DataEventDispatcher _dataEventDispatcher;

        /// <summary>
        /// User Display settings holder.
        /// </summary>
        private readonly UserDisplayEventGroup _userDisplayGroup;

        /// <summary>
        /// Viewport specific settings holder.
        /// </summary>
        private readonly ViewportSpecificEventGroup _viewportSpecificEventGroup;

        /// <summary>
        /// Flight control holder.
        /// </summary>
        private readonly FlightControlEventGroup _flightControlEventGroup;

        /// <summary>
        /// Terralens View holder.
        /// </summary>
        private readonly TerralensViewsEventGroup _terralensViewsGroup;

        /// <summary>
        /// Flight plan holder.
        /// </summary>
        private readonly FlightPlanDataEventGroup _flightPlanEventGroup;

        /// <summary>
        /// Holder of the current roll angle.
        /// </summary>
        private readonly DataEvent<double> _ownShipRollAngle;

        #endregion Event Handling

        /// <summary>
        /// Timer for updating history trail.
        /// </summary>
        private System.Threading.Timer _historyTrailTimer;

        /// <summary>
        /// Flag to track disposal state.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Own ship data.
        /// </summary>
        private readonly Aircraft _aircraft;

        private IXBlackBoard _blackboard;
        private ScreenImage _planeScreenImage;
        private GeoGroup _generalGroup;
        private WorldArc _mustacheRight;
        private WorldArc _mustacheLeft;
        private GeoGroup _mustache;
        private int _mustacheRadius;
        private WorldVelocityVector _velocityVector;
        private WorldArc _dynamicTurnArc;
        private GeoGroup _dynamicMustache;
        private readonly PolarPoint _dynamicMus;
        private readonly PolarPoint _leftMus;
        private readonly PolarPoint _rightMus;
        private GeoHistoryTrail _historyTrail;
        private GeoPolyline _historyTrailPolyline;

        /// <summary>
        /// tan of the of the roll angle. Please refer to metric "M_" circles on the Terralens
        /// </summary>
        private double _tanPhi;
        /// <summary>
        /// ROT in radius per second.
        /// </summary>
        private double _stndTurnRate;

        #endregion Fields

        /// <summary>
        /// Instantiates the own ship presentation.
        /// </summary>
        /// <param name="owner">the owner.</param>
        /// <param name="aircraft">own ship data.</param>
        /// <param name="blackboard">the viewport blackboard.</param>
        public BasicAircraftPresentation(
            AircraftOwner owner,
            Aircraft aircraft,
            IXBlackBoard blackboard,
            UserDisplayEventGroup userDisplayGroup,
            ViewportSpecificEventGroup viewportSpecificEventGroup,
            FlightControlEventGroup flightControlEventGroup,
            TerralensViewsEventGroup terralensViewsGroup,
            FlightPlanDataEventGroup flightPlanEventGroup)
        {
            _aircraft = aircraft;
            _blackboard = blackboard;
            _flightControlEventGroup = flightControlEventGroup;
            _ownShipRollAngle = flightControlEventGroup.OwnShipRollAngle;
            _userDisplayGroup = userDisplayGroup;
            _viewportSpecificEventGroup = viewportSpecificEventGroup;
            _terralensViewsGroup = terralensViewsGroup;
            _flightPlanEventGroup = flightPlanEventGroup;
            SubscribeToDataEvents();

            // holds the graphic object for showing on the blackboard
            _generalGroup = new GeoGroup();
            _mustache = new GeoGroup();

            // holds the graphic object for showing on the blackboard
            _dynamicMustache = new GeoGroup();

            add(_mustache);
            add(_dynamicMustache);
            add(_generalGroup);

            _generalGroup.Position = aircraft.Position;
            _mustache.Position = aircraft.Position;
            _dynamicMustache.Position = aircraft.Position;

            // This is the standard turn rate in rad/s, e.g. 2π/120 s ≈ 0.0524. A
            // StdTurnRateSeconds of zero makes it infinite, and the radii derived from it then
            // become zero.
            _stndTurnRate = 2.0 * Math.PI / terralensViewsGroup.StdTurnRateSeconds.Data;
            // Unlike UpdateMustache, speed is not clamped here. A zero speed at construction makes
            // _tanPhi zero and the mustache radius a 0/0 NaN cast to int, until the first Update
            // overwrites it.
            _tanPhi = _stndTurnRate * aircraft.HorizontalSpeed.MetersPerSecondValue / kGForce;

            // set visual elements of the own ship symbol
            string currentPath = AppDomain.CurrentDomain.BaseDirectory ?? ".";
            int ownShipSize = _viewportSpecificEventGroup.OwnShipSize.Data;
            _planeScreenImage = new ScreenImage(new ScreenPoint(-ownShipSize, -ownShipSize), new ScreenPoint(ownShipSize, -ownShipSize),
                                                new ScreenPoint(ownShipSize, ownShipSize), new ScreenPoint(-ownShipSize, ownShipSize));
            _planeScreenImage.FileName = currentPath + "/ownship.png";
            _generalGroup.add(_planeScreenImage);
            BringToFront(_generalGroup);

            // This radius, v/stdRate, places the left and right standard-rate arcs at the same
            // distance as their centers, so both arcs pass through the own-ship position.
            _mustacheRadius = (int)(Math.Pow(aircraft.HorizontalSpeed.MetersPerSecondValue, 2) / (kGForce * _tanPhi));
            _leftMus = new PolarPoint();
            _leftMus.setCoordinates(new Angle(Math.PI / 2.0),
                new Meter(_mustacheRadius));
            // The arc named right is centered on _leftMus, and the arc named left on _rightMus.
            // UpdateMustache swaps these centers, so from then on each arc uses the center its
            // name suggests.
            _mustacheRight = new WorldArc(new Angle(Math.PI), new Angle(Math.PI * 1.5), new Meter(_mustacheRadius), _leftMus)
            {
                Style = new BasicLine(),
                LineWidth = _viewportSpecificEventGroup.MustacheLineWidth.Data,
                PrimitiveColor = new Color(250, 145, 170)
            };
            _mustache.add(_mustacheRight);

            _rightMus = new PolarPoint();
            _rightMus.setCoordinates(new Angle(Math.PI * 1.5),
                new Meter(_mustacheRadius));
            _mustacheLeft = new WorldArc(new Angle(Math.PI), -new Angle(Math.PI * 1.5), new Meter(_mustacheRadius), _rightMus)
            {
                Style = new BasicLine(),
                PrimitiveColor = new Color(250, 145, 170),
                LineWidth = _viewportSpecificEventGroup.MustacheLineWidth.Data
            };
            _mustache.add(_mustacheLeft);

            int kPointsInMinute = 60;
            _dynamicMus = new PolarPoint();
            double currentTurnRate = Math.Abs(aircraft.TurnRatePerSec) * kToRad * aircraft.HorizontalSpeed.MetersPerSecondValue / kGForce;
            double radius = Math.Pow(aircraft.HorizontalSpeed.MetersPerSecondValue, 2) / (kGForce * currentTurnRate);
            // The initial sweep is one minute of turn reduced modulo 360; negative rates are
            // wrapped first. Update replaces the start, delta, radius and center whenever the
            // aircraft is turning.
            _dynamicTurnArc = new WorldArc(new Angle(0), new Angle((aircraft.TurnRatePerSec < 0.0 ? 360.0 + aircraft.TurnRatePerSec : aircraft.TurnRatePerSec) * kPointsInMinute % 360.0),
                                        new Meter(radius), _dynamicMus)
            {
                Style = new BasicLine(BasicLine.BasicLineType.kDotted),
                LineWidth = _viewportSpecificEventGroup.MustacheLineWidth.Data,
                PrimitiveColor = new Color(250, 145, 170)
            };
            _dynamicMustache.add(_dynamicTurnArc);


            _velocityVector = new WorldVelocityVector
            {
                Style = new BasicLine(BasicLine.BasicLineType.kDotted),
                LineWidth = _viewportSpecificEventGroup.MustacheLineWidth.Data,
                PrimitiveColor = new Color(250, 145, 170),
                TimeInterval = 60L
            };
            _generalGroup.add(_velocityVector);
            _generalGroup.sendToBack(_velocityVector);

            _historyTrail = new GeoHistoryTrail();
            // One point is appended per second, so the trail keeps minutes × 60 points; 5 minutes
            // keeps 300.
            _historyTrail.MaximumHistory = _terralensViewsGroup.HistoryTrailMinutes.Data * _kPointsInMinute;
            _historyTrail.setPoints(new List<SolviZa.GeoPoint>());

            _historyTrailPolyline = new GeoPolyline();
            _historyTrailPolyline.LineWidth = 3u;
            _historyTrailPolyline.PrimitiveColor = new SolviZa.Color(0, 0, 0); // black
            _historyTrailPolyline.Visibility = _terralensViewsGroup.HistoryTrailVisibility.Data;
            add(_historyTrailPolyline);
            sendToBack(_historyTrailPolyline);

            Visibility = true;
            _velocityVector.update(aircraft.Heading, aircraft.HorizontalSpeed);

            // Initialize history trail timer to update trail every second
            _historyTrailTimer = new System.Threading.Timer(UpdateHistoryTrail, null, 0, 1000);

            // tells us who owns this presentation
            if (owner == AircraftOwner.OperatorOwner)
                _aircraft.OperatorAircraftPresentation = this;
            else if (owner == AircraftOwner.PilotOwner)
                _aircraft.PilotAircraftPresentation = this;
            else
                throw new Exception("Unknown AircraftOwner");
        }

        #region Properties for IXBasic

        /// <summary>
        /// This camera may follow the own ship.
        /// </summary>
        public AutoTrackOffsetCamera Camera { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Updates the presentation as it receives data events.
        /// </summary>
        /// <param name="aircraft">aircraft data.</param>
        internal void Update(Aircraft aircraft)
        {
            // The blackboard is acquired before the lock and released after Camera.Update, so the
            // graphic changes and the camera move fall inside one acquire/release pair. An
            // exception thrown between these calls leaves the blackboard acquired.
            _blackboard.Acquire();
            DateTime updateTime = DateTime.Now;

            // The same lock is taken in Dispose. Checking _disposed inside it keeps Update from
            // touching graphics that Dispose has already nulled.
            lock (this)
            {
                // Check if object has been disposed
                if (_disposed)
                {
                    _blackboard.Release();
                    return;
                }

                _generalGroup.Position = aircraft.Position;
                _mustache.Position = aircraft.Position;
                _dynamicMustache.Position = aircraft.Position;
                UpdateMustache(in aircraft);
                UpdateOwnshipOrientation(aircraft.Heading.AngleValue);
                _velocityVector.update(aircraft.Heading, aircraft.HorizontalSpeed);

            } // lock

            Camera?.Update(aircraft.Position, aircraft.Heading, updateTime);
            _blackboard.Release();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Updates own ship orientation based on the current use case
        /// </summary>
        /// <param name="heading">heading in Angle</param>
        private void UpdateOwnshipOrientation(Angle heading)
        {
            // In zoom mode the symbol follows heading only for north-up multi-line views. Every
            // other zoom view draws it at a fixed zero orientation.
            if (_viewportSpecificEventGroup.UserDisplayMode.Data == DisplayMode.Pilot)
            {
                if (_viewportSpecificEventGroup.TrackingCameraOrientation.Data == TrackingCameraMode.NorthUp &&
                    _userDisplayGroup.ZoomedViewMode.Data == ZoomedView.MultiLines)
                    _planeScreenImage.Orientation = heading;
                else
                    _planeScreenImage.Orientation = new Angle(0.0);

                return;
            }

            // Project mode
            if (_viewportSpecificEventGroup.ProjectCameraOrientation.Data == ProjectCameraMode.NorthUp)
            {
                _planeScreenImage.Orientation = heading;
            }
            else if (_viewportSpecificEventGroup.ProjectCameraOrientation.Data == ProjectCameraMode.LineUp)
            {
                double orentation = _flightControlEventGroup.CurrentFlightLine.Data.GetGroundTrack();
                // In line-up mode the image is rotated by heading minus the ground track of the
                // current flight line.
                _planeScreenImage.Orientation = new DegreeAngle(heading.Degrees - orentation);
            }
            else
            {
                //FlightMapUp mode
                double planOrientation = _flightPlanEventGroup.PlanOrientation.Data;
                _planeScreenImage.Orientation = new DegreeAngle(heading.Degrees + planOrientation);
            } 
        }

        /// <summary>
        /// Updates mustache.
        /// </summary>
        /// <param name="aircraft">aircraft data.</param>
        private void UpdateMustache(in Aircraft aircraft)
        {
            // Speed is floored at 1 m/s so the standard-rate radius stays finite and non-zero when
            // the aircraft is stopped or the speed reads zero.
            double speed = Math.Max(aircraft.HorizontalSpeed.MetersPerSecondValue, 1);
            _tanPhi = _stndTurnRate * speed / kGForce;
            // Through tan(phi) this reduces to r = v / stdRate, so for a 120 s standard turn
            // (0.0524 rad/s) at 60 m/s both arcs get a radius of about 1146 m. The cast to int
            // truncates that to whole meters.
            _mustacheRadius = (int)(Math.Pow(speed, 2.0) / (kGForce * _tanPhi));
            _mustacheRight.Radius = new Meter(_mustacheRadius);
            _mustacheLeft.Radius = new Meter(_mustacheRadius);

            _leftMus.setCoordinates(new DegreeAngle(90.0), new Meter(_mustacheRadius));
            _rightMus.setCoordinates(new DegreeAngle(270.0), new Meter(_mustacheRadius));
            _mustacheRight.Center = _rightMus;
            _mustacheLeft.Center = _leftMus;

            //ROT@(tan(phi) * v) / (9.81)
            if (aircraft.IsTurning)
            {
                // This value works out to tan(phi) = v·ω/g, not a turn rate. The next line turns
                // it back into r = v/ω; with ω = 3 deg/s = 0.05236 rad/s and v = 60 m/s that gives
                // 0.32 and r ≈ 1146 m. A zero TurnRatePerSec or zero speed makes the radius divide
                // by zero, which is why the call sits behind IsTurning.
                double currentTurnRate = Math.Abs(aircraft.TurnRatePerSec) * kToRad * aircraft.HorizontalSpeed.MetersPerSecondValue / kGForce;
                double radius = Math.Pow(aircraft.HorizontalSpeed.MetersPerSecondValue, 2) / (kGForce * currentTurnRate);
                // Folding the terms gives atan(v² / (r·g)), the bank angle of a coordinated level
                // turn of radius r. Worked number: at v = 60 m/s and 3 deg/s the radius is about
                // 1146 m, so tan(phi) is about 0.32 and the roll is about 17.8 degrees.
                double rollAngle = new Angle(Math.Atan(Math.Pow(aircraft.HorizontalSpeed.MetersPerSecondValue / radius, 2) * radius / kGForce)).Degrees;
                // The roll angle is published with the sign of the turn direction, negative for a
                // negative turn rate.
                _ownShipRollAngle.Data = aircraft.TurnRatePerSec < 0.0 ? rollAngle * -1.0 : rollAngle;
                // The turn arc is drawn in multi-line zoom, when the single-line option is
                // enabled, or outside zoom mode. Outside zoom mode, DynamicMustacheUpdate(true)
                // still hides the arc.
                if (_userDisplayGroup.ZoomedViewMode.Data == ZoomedView.MultiLines || _terralensViewsGroup.SingleLineDynamicMustache.Data ||
                    _viewportSpecificEventGroup.UserDisplayMode.Data != DisplayMode.Pilot)
                {
                    // is visibilty on?
                    DynamicMustacheUpdate(true);
                    int pointsInMinute = 60;
                    double angle = Math.Abs(aircraft.TurnRatePerSec) * pointsInMinute;
                    // This keeps the dotted arc below a full circle. The look-ahead window shrinks
                    // from 60 s in 10 s steps until rate × seconds is at most 359 degrees; at 7
                    // deg/s, 60 s gives 420, so 50 s (350 degrees) is used. At 36 deg/s or faster,
                    // pointsInMinute reaches 0 and the angle becomes 0.
                    while (angle > 359.0)
                    {
                        pointsInMinute -= 10;
                        angle = Math.Abs(aircraft.TurnRatePerSec) * pointsInMinute;
                    }

                    // For a left turn the center is placed 270 degrees off the nose and the start
                    // angle is moved back by the sweep, so the arc still ends at the aircraft. For
                    // a right turn the center is at 90 degrees and the arc starts at 270, which is
                    // the aircraft's side of that circle.
                    if (aircraft.TurnRatePerSec < 0.0)
                    {
                        _dynamicMus.setCoordinates(new DegreeAngle(270.0), new Meter(radius));
                        _dynamicTurnArc.StartAngle = new DegreeAngle((90.0 - angle) % 360.0);
                    }
                    else
                    {
                        _dynamicMus.setCoordinates(new DegreeAngle(90.0), new Meter(radius));
                        _dynamicTurnArc.StartAngle = new DegreeAngle(270.0);
                    }

                    _dynamicTurnArc.Radius = new Meter(radius);
                    _dynamicTurnArc.DeltaAngle = new DegreeAngle(angle);
                    _dynamicTurnArc.Center = _dynamicMus;
                    _dynamicMustache.Orientation = aircraft.Heading.AngleValue;
                }
                else
                    DynamicMustacheUpdate(false);
            }
            else
            {
                DynamicMustacheUpdate(false); // no turning, turn off the mustache display.
                // A level aircraft publishes zero roll, so any roll value left from a previous
                // turn is cleared.
                _ownShipRollAngle.Data = 0.0;
            }
            _mustache.Orientation = aircraft.Heading.AngleValue;
        }

        /// <summary>
        /// Updates the history trail.
        /// </summary>
        /// <param name="state">State object required by TimerCallback.</param>
        private void UpdateHistoryTrail(object state)
        {
            try
            {
                // Check if object has been disposed
                if (_disposed)
                {
                    return;
                }

                // Get current aircraft position
                GeoPoint currentPosition = _aircraft.Position;

                // Skip if position is not set (zero latitude or longitude)
                if (currentPosition.Latitude.Degrees == 0 || currentPosition.Longitude.Degrees == 0)
                {
                    return;
                }

                // The trail and its polyline are changed under the lock that the data event
                // handler takes for them, since this runs on the timer thread.
                lock (this)
                {
                    // Add current position to history trail - GeoHistoryTrail will handle limiting points
                    _historyTrail.append(currentPosition);

                    // Update polyline with current points
                    if (_historyTrailPolyline.Visibility)
                    {
                        _historyTrailPolyline.setPoints(_historyTrail.getPoints());
                    }
                }
            }
            catch (Exception ex)
            {
                // Log error but don't throw to avoid crashing the timer thread
                Logger.LogDebug($"Exception in UpdateHistoryTrail: {ex.Message}");
            }
        }

        /// <summary>
        /// Updates the visibilty of the mustache and history trail based on the user display use case.
        /// </summary>
        /// <param name="zoomMode">mode of the airdata, whether in single or multi line.</param>
        private void ToggleByZoomMode(ZoomedView zoomMode)
        {
            // Zoom-mode changes are ignored outside zoom mode. ToggleByDisplayMode calls this
            // again when zoom mode is entered.
            if (_viewportSpecificEventGroup.UserDisplayMode.Data != DisplayMode.Pilot)
                return;
            if (zoomMode == ZoomedView.SingleLine)
            {
                _mustache.Visibility = false;
                _historyTrailPolyline.Visibility = false;
            }
            else if (zoomMode == ZoomedView.MultiLines)
            {
                _mustache.Visibility = true;
                _historyTrailPolyline.Visibility = _terralensViewsGroup.HistoryTrailVisibility.Data;
            }
        }
        /// <summary>
        /// Updates the visibilty of the mustache and history trail based on the display mode.
        /// </summary>
        /// <param name="mode">mode of the display.</param>
        private void ToggleByDisplayMode(DisplayMode mode)
        {
            if (mode == DisplayMode.Pilot)
            {
                ToggleByZoomMode(_terralensViewsGroup.ActiveZoomMode.Data);
            }
            else
            {
                _mustache.Visibility = false;
                _historyTrailPolyline.Visibility = _terralensViewsGroup.HistoryTrailVisibility.Data;
            }
        }

        /// <summary>
        /// Updates the visibilty of the mustache based on the user display use case.
        /// </summary>
        /// <param name="isAircraftTurning">is aircraft turning?</param>
        private void DynamicMustacheUpdate(bool isAircraftTurning)
        {
            // Check if object has been disposed
            if (_disposed)
            {
                return;
            }

            if (_viewportSpecificEventGroup.UserDisplayMode.Data == DisplayMode.Pilot)
            {
                if (isAircraftTurning)
                {
                    _dynamicMustache.Visibility = true;
                    _velocityVector.Visibility = false;
                }
                else
                {
                    _dynamicMustache.Visibility = false;
                    _velocityVector.Visibility = true;
                }
            }
            else
            {
                _dynamicMustache.Visibility = false; // Don't need to show in project mode.
                _velocityVector.Visibility = false;
            }
        }

        private void SubscribeToDataEvents()
        {
            // The handlers are bound to the dispatcher of the constructing thread, so
            // HandleDataEvent runs on that thread and this class must be created on a dispatcher
            // thread.
            _dataEventDispatcher = new DataEventDispatcher(this, System.Windows.Threading.Dispatcher.CurrentDispatcher, System.Windows.Threading.DispatcherPriority.Normal);

            // Subscribe will bind this client object to the provided dispatcher so it can process
            // all data event notifications thru the HandleDataEvent function.
            _terralensViewsGroup.HistoryTrailVisibility.Subscribe(_dataEventDispatcher, (int)EventId.kHistoryTrailVisibility);
            _terralensViewsGroup.StdTurnRateSeconds.Subscribe(_dataEventDispatcher, (int)EventId.kStdTurnRateSeconds);
            _terralensViewsGroup.ActiveZoomMode.Subscribe(_dataEventDispatcher, (int)EventId.kZoomedViewChange);
            _viewportSpecificEventGroup.UserDisplayMode.Subscribe(_dataEventDispatcher, (int)EventId.kDisplayMode);
            _viewportSpecificEventGroup.MustacheLineWidth.Subscribe(_dataEventDispatcher, (int)EventId.kMustacheLineWidth);
            _viewportSpecificEventGroup.OwnShipSize.Subscribe(_dataEventDispatcher, (int)EventId.kOwnShipSize);
            _terralensViewsGroup.HistoryTrailMinutes.Subscribe(_dataEventDispatcher, (int)EventId.kHistoryTrailMinutes);
        }

        private void UnsubscribeToDataEvents()
        {
            _terralensViewsGroup.HistoryTrailVisibility.Unsubscribe(_dataEventDispatcher, (int)EventId.kHistoryTrailVisibility);
            _terralensViewsGroup.StdTurnRateSeconds.Unsubscribe(_dataEventDispatcher, (int)EventId.kStdTurnRateSeconds);
            _terralensViewsGroup.ActiveZoomMode.Unsubscribe(_dataEventDispatcher, (int)EventId.kZoomedViewChange);
            _viewportSpecificEventGroup.UserDisplayMode.Unsubscribe(_dataEventDispatcher, (int)EventId.kDisplayMode);
            _viewportSpecificEventGroup.MustacheLineWidth.Unsubscribe(_dataEventDispatcher, (int)EventId.kMustacheLineWidth);
            _viewportSpecificEventGroup.OwnShipSize.Unsubscribe(_dataEventDispatcher, (int)EventId.kOwnShipSize);
            _terralensViewsGroup.HistoryTrailMinutes.Unsubscribe(_dataEventDispatcher, (int)EventId.kHistoryTrailMinutes);
            _dataEventDispatcher = null;
        }

        #endregion

        #region Interface IDataEvent

        /// <summary>
        /// Receives notification of the data event.
        /// </summary>
        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            // Check if object has been disposed
            if (_disposed)
            {
                return;
            }

            switch ((EventId)clientId)
            {
                case EventId.kHistoryTrailVisibility:
                    // Visibility is changed only in multi-line zoom or outside zoom mode. In
                    // single-line zoom the trail stays hidden whatever this setting says. The
                    // trail timer changes the same trail and polyline under this lock.
                    lock (this)
                    {
                        if (_terralensViewsGroup.ActiveZoomMode.Data == ZoomedView.MultiLines)
                        {
                            if (_terralensViewsGroup.HistoryTrailVisibility.Data)
                                _historyTrailPolyline.setPoints(_historyTrail.getPoints());
                            _historyTrailPolyline.Visibility = _terralensViewsGroup.HistoryTrailVisibility.Data;
                        }
                        else if (_viewportSpecificEventGroup.UserDisplayMode.Data != DisplayMode.Pilot)
                        {
                            if (_terralensViewsGroup.HistoryTrailVisibility.Data)
                                _historyTrailPolyline.setPoints(_historyTrail.getPoints());
                            _historyTrailPolyline.Visibility = _terralensViewsGroup.HistoryTrailVisibility.Data;
                        }
                    }
                    break;
                case EventId.kHistoryTrailMinutes:
                    lock (this)
                    {
                        _historyTrail.MaximumHistory = _terralensViewsGroup.HistoryTrailMinutes.Data * _kPointsInMinute;
                    }
                    break;
                case EventId.kStdTurnRateSeconds:
                    // Only the rate is replaced here. The mustache radius picks it up on the next
                    // Update.
                    _stndTurnRate = 2.0 * Math.PI / _terralensViewsGroup.StdTurnRateSeconds.Data;
                    break;
                case EventId.kZoomedViewChange:
                    ToggleByZoomMode(_terralensViewsGroup.ActiveZoomMode.Data);
                    break;
                case EventId.kDisplayMode:
                    ToggleByDisplayMode(_viewportSpecificEventGroup.UserDisplayMode.Data);
                    break;
                case EventId.kMustacheLineWidth:
                    uint newWidth = _viewportSpecificEventGroup.MustacheLineWidth.Data;
                    _velocityVector.LineWidth = newWidth;
                    _mustacheRight.LineWidth = newWidth;
                    _mustacheLeft.LineWidth = newWidth;
                    _dynamicTurnArc.LineWidth = newWidth;
                    break;
                case EventId.kOwnShipSize:
                    int ownShipSize = _viewportSpecificEventGroup.OwnShipSize.Data;
                    _planeScreenImage.setCorners(new ScreenPoint(-ownShipSize, -ownShipSize), new ScreenPoint(ownShipSize, -ownShipSize),
                                                    new ScreenPoint(ownShipSize, ownShipSize), new ScreenPoint(-ownShipSize, ownShipSize));
                    break;
            }
        }

        #endregion

        #region IDisposable Implementation

        /// <summary>
        /// Backing method for IDisposable.Dispose. 
        /// NOTE: Called by the base implementation only if Disposed is False.
        /// Calls base class version for base classes that have resources to dispose.
        /// </summary>
        /// <param name="disposing">
        /// If True, managed resources should be disposed; otherwise, only unmanaged
        /// resources should be released.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // Set disposed flag to prevent timer callbacks and event handlers
            _disposed = true;

            // Unsubscribing before the lock stops new data events from being queued. _disposed is
            // set first so that events already queued, and any late timer callbacks, return early.
            UnsubscribeToDataEvents();
            lock (this)
            {
                // Dispose timer first to stop callbacks
                if (_historyTrailTimer != null)
                {
                    // Timer.Dispose() does not wait for a callback that is already running. That
                    // callback relies on its _disposed check and its catch block once the fields
                    // are nulled.
                    _historyTrailTimer.Dispose();
                    _historyTrailTimer = null;
                }

                _planeScreenImage = null;
                _velocityVector = null;
                _generalGroup = null;
                _mustacheRight = null;
                _mustacheLeft = null;
                _mustache = null;
                _dynamicTurnArc = null;
                _dynamicMustache = null;
                _historyTrail = null;
                _historyTrailPolyline = null;
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
