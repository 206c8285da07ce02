/*
 * Drives automatic image capture along the flight plan's selected flight line, on an event-handler
 * thread created with ThreadPriority.Highest. A change of the OwnShipOnFlightLine flag reaches
 * HandleDataEvent, which runs OnFlightLine synchronously. OnFlightLine polls the extrapolated
 * aircraft position and estimates the time until the next planned capture. When that time drops
 * under 150 ms, it spins until a distance, angle or growing-distance trigger fires.
 * IsReadyToCapture then chooses between TakeImage and ImageNotTaken, and SelectNextCaptureInLine
 * advances the plan or, at the line's end, schedules a delayed switch to the next line.
 */
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Common.PositionedModels.AircraftModel;
using iXFlight.FlightManagement.Common.PositionedModels.CaptureModel;
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using iXFlight.FlightManagement.Plan;

using VelvaTo.FlightManagement.Helpers;
using VelvaTo.Utils;

using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;

using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace iXFlight.FlightManagement.Logics
{
   
    /// <summary>
    /// All capture work runs inside HandleDataEvent, so while the aircraft is on a line this thread
    /// is busy in OnFlightLine and handles no other event until that method returns.
    /// </summary>
    sealed class CaptureLogic : EventHandlerThread
    {
        #region Enum EventID 

        /// <summary>
        /// Client ids passed when subscribing; HandleDataEvent compares clientId against them to
        /// tell events apart.
        /// </summary>
        private enum EventID
        {
            kCaptureTolerance = 1,
            kOwnShipOnFlightLine = 2,
        }
        #endregion

        /// <summary>
        /// When false, every verbose position and trigger log guarded by it is skipped.
        /// </summary>
        private readonly bool kDebug = false;

        private DataEventDispatcher _dataEventDispatcher;
        private ApplicationLog _operationLog;
        private ApplicationLog _executionLog;

        /// <summary>
        /// Refreshed from the plan at each OnFlightLine start; used in log entries and for the
        /// last-capture check in SelectNextCaptureInLine.
        /// </summary>
        FlightLine _currentFlightLine = null;
        Aircraft _ownShip;
        FlightPlan _flightPlan;
        FlightManager _flightManager;
        FlightControlEventGroup _flightControlGroup;
        FlightViewEventGroup _flightViewGroup;
        CameraSystemEvents _cameraSystemEvents;
        UserDisplayEventGroup _userDisplayGroup;
        GpsDataEventGroup _gpsDataEventGroup;
        /// <summary>
        /// Backing field of DelayedExitLine; set it through the property so the view flag stays in
        /// step.
        /// </summary>
        bool _delayedExitLine = false;
        /// <summary>
        /// Limits DoBlackCalibrationIfNeeded to one request per line; cleared when the aircraft
        /// leaves the line or when the delayed line switch completes.
        /// </summary>
        bool _requestedBlackForFlightLine = false;
        private double _captureDistanceTolerance;

        /// <summary>
        /// DateTime.Now ticks of the last image taken, paired with lastCaptureIndex to suppress
        /// retriggering the same capture within 5 seconds; an index of -1 means no guard is armed.
        /// </summary>
        long lastCaptureTime;
        long lastCaptureIndex = -1;

        /// <summary>
        /// Cleared only by OnTerminate; every loop in this class checks it to stop.
        /// </summary>
        bool _isRunning = true;
        #region Constructor
        
        public CaptureLogic
            (in Aircraft aircraft, in FlightPlan flightPlan,
            FlightManager flightManager,
            CameraSystemEvents cameraSystemEvents,
            FlightControlEventGroup flightControlGroup,
            UserDisplayEventGroup userDisplayGroup,
            GpsDataEventGroup gpsDataEventGroup,
            FlightViewEventGroup flightViewGroup,
            ApplicationLog operationLog,
            ApplicationLog executionLog)

            : base("CaptureLogic", ThreadPriority.Highest, true)
        {
            _ownShip = aircraft;
            _flightPlan = flightPlan;
            _flightControlGroup = flightControlGroup;
            _userDisplayGroup = userDisplayGroup;
            _flightViewGroup = flightViewGroup;
            _cameraSystemEvents = cameraSystemEvents;
            _flightManager = flightManager;
            _gpsDataEventGroup = gpsDataEventGroup;
            _operationLog = operationLog;
            _executionLog = executionLog;
            // Only an initial value; IsReadyToCapture re-reads the tolerance before every check.
            _captureDistanceTolerance = _flightControlGroup.CaptureDistanceTolerance.Data;

            // Subscribing last ensures every field is assigned before the first event can arrive.
            SubscribeToDataEvents();
        }

        #endregion

        #region Take Image State Machine

        /// <summary>
        /// Runs until the aircraft leaves the line, the logic stops or a delayed line exit is
        /// pending; each pass examines the currently selected capture once and, when it is close,
        /// captures it and advances the selection.
        /// </summary>
        private void OnFlightLine()
        {
            Logger.LogDebug("CaptureLogic - On Flight Line");
            var ownShipProjectedPosition = new Position();
            _currentFlightLine = _flightPlan.GetSelectedFlightLine();

            // With no selected line this returns at once; HandleDataEvent may call again, up to
            // its retry limit.
            if (_currentFlightLine == null)
            {
                return;
            }

            const int kDefaultSleepTimeMs = 100;
            double timeToNextImageMs = kDefaultSleepTimeMs;
            // Starting true makes the first pass sleep the default 100 ms before reading a
            // position.
            bool runWasJustNowFinished = true;
            int consecutiveMillisecondIterations = 0;

            // Inside of flightline
            while (_flightControlGroup.OwnShipOnFlightLine.Data && _isRunning && !DelayedExitLine)
            {
                // Pacing: after a far estimate (400 ms or more) the pass sleeps 100 ms; otherwise
                // it sleeps half the estimate, but only if that half exceeds 150 ms. For example,
                // 350 ms gives a 175 ms sleep, while 250 ms gives no sleep at all and the next
                // pass polls at once.
                if (runWasJustNowFinished)
                {
                    Thread.Sleep(kDefaultSleepTimeMs);
                }
                else
                {
                    int sleepTimeMs = (int)(timeToNextImageMs / 2);

                    if (sleepTimeMs > 150)
                    {
                        Thread.Sleep(sleepTimeMs);
                        consecutiveMillisecondIterations = 0;
                    }
                    consecutiveMillisecondIterations++;
                }

                // Determine the distance and angle to the first capture
                var exp = _flightManager.Extrapolator.GetCurrentExtrapolatedPosition();
                ownShipProjectedPosition = exp.Position;
                Capture nextCapture = _flightPlan.GetSelectedCapture();

                // Guard against retriggering the capture just taken while the plan's selection has
                // not moved on yet.
                if (nextCapture != null && nextCapture.OriginalIndex == lastCaptureIndex)
                {
                    // Within 5 s the pass is skipped, and setting runWasJustNowFinished makes the
                    // next pass sleep 100 ms instead of spinning.
                    if (new TimeSpan(DateTime.Now.Ticks - lastCaptureTime).TotalMilliseconds < 5000)
                    {
                        Logger.LogInformation("Skip duplicate");
                        runWasJustNowFinished = true;
                        continue;
                    }
                    else
                    {
                        // After 5 s the same index is allowed again and the guard is disarmed.
                        lastCaptureIndex = -1;
                    }
                }
                // Takes the projected position, the capture's planned position and the current
                // heading in degrees; the returned distance drives the time estimate, and the
                // angle is what the ±87 and ±80 checks compare.
                var (distance, angle) = MathExtended.GetDistanceToClosestPointOnLine(ownShipProjectedPosition, nextCapture.PlannedPosition, _ownShip.Heading.AngleValue.Degrees);

                double currentDistanceToCapture = distance;
                string captureCriteria = "D";

                // Time to reach the capture at the current ground speed, e.g. 30 m at 60 m/s gives
                // 30 / 60 * 1000 = 500 ms.
                timeToNextImageMs = distance / _ownShip.HorizontalSpeed.MetersPerSecondValue * 1000;
                // Checked every pass, so the single black calibration lands while the first
                // capture of a line is between 0.5 and 5 s away.
                DoBlackCalibrationIfNeeded(timeToNextImageMs);

                // Under 150 ms the capture is handled now: the inner loop below spins without
                // sleeping, re-reading the position each time, until a trigger fires.
                if (timeToNextImageMs < 150)
                {
                    if (kDebug)
                    {
                        Logger.LogDebug("CaptureLogic - Entered capture sequence ({0}ms)", timeToNextImageMs);
                    }
                    long grew = 0;
                    long count = 1;

                    const double distanceWasLreadyGrown = 20;

                    while (_isRunning && !DelayedExitLine)
                    {
                        // Trigger "D": within 0.3 of the line point; trigger "A" below: the angle
                        // has passed beyond ±87 degrees.
                        if (distance < 0.3)
                        {
                            if (kDebug)
                            {
                                Logger.LogDebug("CaptureLogic: Distance criteria OK");
                            }
                            captureCriteria = "D";
                            break;
                        }
                        else if (angle > 87 || angle < -87)
                        {
                            if (kDebug)
                            {
                                Logger.LogDebug("CaptureLogic: Angle criteria OK");
                            }
                            captureCriteria = "A";
                            break;
                        }

                        exp = _flightManager.Extrapolator.GetCurrentExtrapolatedPosition();
                        ownShipProjectedPosition = exp.Position;
                        var (dist, ang) = MathExtended.GetDistanceToClosestPointOnLine(
                            ownShipProjectedPosition, nextCapture.PlannedPosition,
                            _ownShip.Heading.AngleValue.Degrees);

                        distance = dist;
                        angle = ang;

                        if (kDebug)
                        {
                            Logger.LogDebug("Pos: ({0:0.00000000};{1:0.00000000}) Heading: {2:0.0000000} GpsStamp: {3} Distance: {4:0.00} Angle: {5:0.00} Speed: {6:0.00} Gps->Now: {7}",
                                ownShipProjectedPosition.Longitude,
                                ownShipProjectedPosition.Latitude,
                                _ownShip.Heading.AngleValue.Degrees,
                                exp.GpsTimeStamp,
                                distance, 
                                angle,
                                _ownShip.HorizontalSpeed.MetersPerSecondValue,
                                new TimeSpan(exp.TimeStamp - exp.GpsTimeStamp).TotalMilliseconds
                            );
                        }

                        // Counts growth only while still near the point (under 20) or at a steep
                        // angle (beyond ±80); the loop breaks on the 4th such growth, e.g.
                        // distances 0.8, 0.9, 1.0, 1.1, 1.2 break at 1.2.
                        if (distance > currentDistanceToCapture)
                        {
                            if (distance < distanceWasLreadyGrown || angle > 80 || angle < -80)
                            {
                                ++grew;
                                // give it 3 more iterations after it has grown
                                if (grew > 3)
                                {
                                    if (kDebug)
                                    {
                                        Logger.LogDebug("CaptureLogic: Distance grows criteria OK");
                                    }
                                    // Breaking here leaves captureCriteria at its initial "D".
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // Reset only when the distance did not grow; a growth that meets
                            // neither condition leaves grew unchanged.
                            grew = 0;
                        }

                        currentDistanceToCapture = distance;

                        if (!_isRunning)
                        {
                            Logger.LogDebug("CaptureLogic - Stopped inside capture sequence");
                            captureCriteria = "G";
                            return;
                        }

                        ++count;
                    }

                    // With capturing disabled nothing is triggered or marked missed, but the
                    // selection still advances below.
                    if (_flightControlGroup.EnableCapturing.Data)
                    {
                        long timeStamp = DateTime.Now.Ticks;
                        // A fresh position is taken after the trigger, and the readiness check
                        // uses the straight distance to the planned position, not the line
                        // distance used for triggering.
                        exp = _flightManager.Extrapolator.GetCurrentExtrapolatedPosition();
                        Position ownShipActualPosition = exp.Position;

                        if (!nextCapture.CaptureNeeded)
                        {
                            Logger.LogInformation("Capture a duplicate");
                        }

                        double distanceNow = MathExtended.FindDistanceBetweenPositions(ownShipActualPosition, nextCapture.PlannedPosition);

                        if (IsReadyToCapture(ownShipActualPosition, distanceNow, nextCapture))
                        {
                            // Must run before SelectNextCaptureInLine, because TakeImage reads the
                            // plan's still-selected capture for the event's line and index.
                            TakeImage(
                                nextCapture,
                                ownShipActualPosition,
                                _ownShip.Heading.AngleValue.Degrees % 360,
                                captureCriteria);

                            if (kDebug)
                            {
                                Logger.LogDebug("CaptureLogic - Capture, Pos: {0:0.00000000};{1:0.00000000} Target: {2:0.00000000};{3:0.00000000}", 
                                    ownShipActualPosition.Longitude, 
                                    ownShipActualPosition.Latitude,
                                    nextCapture.PlannedPosition.Longitude,
                                    nextCapture.PlannedPosition.Latitude);
                            }
                            // Arms the duplicate guard checked at the top of the outer loop.
                            lastCaptureIndex = nextCapture.OriginalIndex;
                            lastCaptureTime = DateTime.Now.Ticks;
                        }
                        else if (_flightControlGroup.OwnShipOnFlightLine.Data)
                        {
                            ImageNotTaken(nextCapture);
                        }
                    }
                    else
                    {
                        _operationLog.LogInformation("Image Skipped, Line {0} Image {1} (Disabled Capturing)", _currentFlightLine.ID, nextCapture.OriginalIndex);
                    }

                    int justCaptured = nextCapture.OriginalIndex;

                    // Reached whether the image was taken, missed or skipped, so the selection
                    // always moves on.
                    SelectNextCaptureInLine(nextCapture);

                    // 100 ms is below the 400 ms threshold, and 100 / 2 = 50 is not above 150, so
                    // the next pass checks the next capture without sleeping.
                    timeToNextImageMs = kDefaultSleepTimeMs;

                    if (kDebug)
                    {
                        int startTimeNowIndex = -1;
                        Capture startTimeNowCapture = _flightPlan.GetSelectedCapture();
                        if (startTimeNowCapture != null)
                        {
                            startTimeNowIndex = startTimeNowCapture.OriginalIndex;
                        }
                        Logger.LogDebug("CaptureLogic - Just captured {0}->{1}, TimeToNextImageMs={2:0.0}", justCaptured, startTimeNowIndex, timeToNextImageMs);
                    }
                }

                // Estimates under 400 ms switch the next pass to the shorter, estimate-based
                // pacing.
                if (timeToNextImageMs < kDefaultSleepTimeMs*4)
                {
                    runWasJustNowFinished = false;
                }
                else
                {
                    runWasJustNowFinished = true;
                }
            }
            Logger.LogDebug("CaptureLogic - Exit Flight Line");
        }

        #endregion

        #region Trigger Criteria

        /// <summary>
        /// Returns false when the distance exceeds the tolerance, or when the altitude is outside
        /// its min/max range and capturing outside that range is not allowed; a not-needed capture
        /// and a GPS status other than good are only logged.
        /// </summary>
        private bool IsReadyToCapture(Position ownShipPosition, double distance, Capture nextCapture)
        {
            bool okToCapture = true;

            // Is it within distance tolerance?
            _captureDistanceTolerance = _flightControlGroup.CaptureDistanceTolerance.Data;
            // A distance exactly equal to the tolerance still passes.
            if (distance > _captureDistanceTolerance)
            {
                _operationLog.LogWarning("out of distance tolerance ({0:0.###}m)",
                    _captureDistanceTolerance);

                okToCapture = false;
            }

            // Is capture needed
            if (!nextCapture.CaptureNeeded)
            {
                Logger.LogInformation("capture flagged as not needed - but we capture again");
            }

            // Is it within altitude ranges?
            if (ownShipPosition.Altitude > _flightControlGroup.MaxAltitudeTolerance.Data)
            {
                _operationLog.LogWarning("altitude higher then maximum tolerance");

                // The altitude warning is always logged, but it blocks capture only when this
                // override flag is off.
                if (!_flightControlGroup.CaptureOutsideAltitudeTolerance.Data)
                    okToCapture = false;
            }

            if (ownShipPosition.Altitude < _flightControlGroup.MinAltitudeTolerance.Data)
            {
                _operationLog.LogWarning("altitude lower then minimum tolerance");

                if (!_flightControlGroup.CaptureOutsideAltitudeTolerance.Data)
                    okToCapture = false;
            }

            // A GPS status other than good is only reported
            if (_flightViewGroup.GpsDeviceStatusDataEvent.Data != GpsState.Good)
            {
                _operationLog.LogWarning("GPS status is not OK - not forcing to not capture");
            }

            return okToCapture;
        }

        #endregion

        #region State Selection

        /// <summary>
        /// At the line's last capture in flight order, publishes the finished line and may schedule
        /// the switch to the next line; otherwise selects the next capture and marks the capture
        /// sequence as active.
        /// </summary>
        private void SelectNextCaptureInLine(Capture currentCapture)
        {
            // Compared by OriginalIndex, so the match goes by the capture's index, not by object
            // identity.
            if(currentCapture.OriginalIndex == _currentFlightLine.GetLastCaptureInFlightOrder().OriginalIndex)
            {
                _flightControlGroup.FinshedFlightLine.Data = _currentFlightLine;

                if (_flightControlGroup.AutoProgressFlightLine.Data)
                {
                    // Prevents a second delayed switch while one is pending; a true
                    // DelayedExitLine also ends the OnFlightLine loop.
                    if (DelayedExitLine == false)
                    {
                        DelayedExitLine = true;
                        // The delay is given in seconds and converted to ms. The continuation runs
                        // outside this loop: it clears OwnShipOnFlightLine, whose change reaches
                        // HandleDataEvent, selects the next line and resets the black request so
                        // the next line gets its own calibration.
                        Task.Delay(_flightControlGroup.NextFlightLineDelay.Data * 1000).ContinueWith(_ =>
                        {
                            _flightControlGroup.OwnShipOnFlightLine.Data = false;
                            _flightPlan.SelectNextFlightLine();
                            DelayedExitLine = false;
                            _requestedBlackForFlightLine = false;
                        });
                    }
                }

                // Clearing the sequence flag lets DoBlackCalibrationIfNeeded fire again for the
                // next line.
                _flightViewGroup.IsInCaptureSequence.Data = false;
            }
            else
            {
                // Sets the current selected in the flight plan to the next one in flight order
                _flightPlan.SelectNextCapture();
                // True from the first capture of a line on, which blocks further black-calibration
                // requests until the line ends.
                _flightViewGroup.IsInCaptureSequence.Data = true;
            }
        }

        #endregion

        #region Execution Log Entries

        /// <summary>
        /// Raises the camera capture event, logs the trigger and stores the trigger position and
        /// current time on the capture.
        /// </summary>
        private void TakeImage(Capture capture, Position capturePosition, double heading, string criteria)
        {
            Capture now = _flightPlan.GetSelectedCapture();
            _cameraSystemEvents.RaiseCaptureEvent(new CaptureInfo()
            {
                LineNumber = now.FlightLineId,
                NumberInLine = now.OriginalIndex,
                When =
            DateTime.Now
            });

            _operationLog.LogInformation("Image Taken, Line {0} Image {1} {2}", _currentFlightLine.ID, capture.OriginalIndex, criteria);
            _flightPlan.Log.LogInformation("*** Take New Image:  Pos: {0},{1},{2}   Dir: {3}, {4},{5}",
                capturePosition.Latitude, capturePosition.Longitude, capturePosition.Altitude,
                capturePosition.Pitch, capturePosition.Roll, capturePosition.Yaw);

            capture.TriggerPosition = capturePosition;
            capture.TriggerTime = DateTime.Now;
        }

        /// <summary>
        /// Captures flagged as not needed are neither logged nor marked missed.
        /// </summary>
        private void ImageNotTaken(Capture capture)
        {
            if (!capture.CaptureNeeded)
            {
                return;
            }
            _operationLog.LogWarning("Image Missed, Line {0} Image {1}", _currentFlightLine.ID, capture.OriginalIndex);

            Logger.LogInformation("CaptureLogic.SetStateMissed");
            capture.SetMissed();
            // Missed captures are logged with the current GPS time
            GpsTime time = _gpsDataEventGroup.Time.Data;

            // Semicolon-separated record with a leading semicolon: capture state, line id, capture
            // index, planned latitude and longitude, then GPS hours:minutes:seconds.
            _executionLog.LogInformation(";"+capture.State.ToString() + ";{0};{1};{2};{3};{4}:{5}:{6}",
                                                                                    capture.FlightLineId,
                                                                                    capture.OriginalIndex,
                                                                                    capture.PlannedPosition.Latitude,
                                                                                    capture.PlannedPosition.Longitude,
                                                                                    time.Hours,
                                                                                    time.Minutes,
                                                                                    time.Seconds
                                                                                    );
        }

        #endregion

        #region Black Calibration

        /// <summary>
        /// Requests one black calibration per line before its first capture, while capturing is
        /// enabled on the view group and the capture is between 0.5 and 5 s away; e.g. 2000 ms
        /// qualifies, 400 ms does not.
        /// </summary>
        private void DoBlackCalibrationIfNeeded(double timeToNextImageMs)
        {
            if (!_flightViewGroup.IsInCaptureSequence.Data && 
                _isRunning && 
                _flightViewGroup.EnableCapturing.Data && 
                _flightControlGroup.OwnShipOnFlightLine.Data && 
                !_requestedBlackForFlightLine && timeToNextImageMs <= 5000 && timeToNextImageMs > 500)
            {
                _cameraSystemEvents.RaiseBlackCalibrationEvent();
                _requestedBlackForFlightLine = true;
            }
        }

        #endregion

        #region Subscribe


        /// <summary>
        /// The dispatcher is bound to this handler and its Dispatcher with Send priority, and only
        /// the on-line flag is subscribed.
        /// </summary>
        private void SubscribeToDataEvents()
        {
            _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher, DispatcherPriority.Send);

            _flightControlGroup.OwnShipOnFlightLine.Subscribe(_dataEventDispatcher, (int)EventID.kOwnShipOnFlightLine);
        }

        /// <summary>
        /// Must use the same dispatcher and client id as the subscription.
        /// </summary>
        private void UnsubscribeToDataEvents()
        {
            _flightControlGroup.OwnShipOnFlightLine.Unsubscribe(_dataEventDispatcher, (int)EventID.kOwnShipOnFlightLine);
        }

        #endregion

        #region Handle Data Events

        /// <summary>
        /// On the flag turning true, runs OnFlightLine synchronously; on the flag turning false,
        /// resets the per-line state.
        /// </summary>
        public override void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            Logger.LogInformation("CaptureLogic received event: " + dataEvent.Name);

            if (clientId == (int)EventID.kOwnShipOnFlightLine)
            {
                if (_flightControlGroup.OwnShipOnFlightLine.Data)
                {
                    // While a delayed exit is pending, the line is not re-entered; the pending
                    // continuation switches lines itself.
                    if (DelayedExitLine == false)
                    {
                        // Up to 3 attempts while the flag stays true, covering an early return or
                        // an exception from OnFlightLine.
                        for (int i = 0; i < 3 && _flightControlGroup.OwnShipOnFlightLine.Data; i++)
                        {
                            if (!_isRunning)
                            {
                                return;
                            }

                            try
                            {
                                OnFlightLine();
                            }
                            catch (Exception e)
                            {
                                Logger.LogError("CaptureLogic - OnFlightLine threw " + e.Message);
                                // Short pause before the next attempt after an exception.
                                Thread.Sleep(150);
                            }
                        }
                    }
                }
                else
                {
                    // Leaving the line re-arms black calibration and ends the capture sequence for
                    // the view.
                    _requestedBlackForFlightLine = false;
                    _flightViewGroup.IsInCaptureSequence.Data = false;
                }
            }
        }

        #endregion

        #region Termination

        /// <summary>
        /// Clearing _isRunning first stops any loop still running in OnFlightLine before the
        /// subscription is removed.
        /// </summary>
        protected override void OnTerminate()
        {
            _isRunning = false;
            UnsubscribeToDataEvents();
            _flightViewGroup.IsInCaptureSequence.Data = false;
            _dataEventDispatcher = null;
        }

        /// <summary>
        /// Each write is mirrored to the view's InExitLineDelay flag, so the display follows the
        /// pending line switch.
        /// </summary>
        bool DelayedExitLine
        {
            get { return _delayedExitLine; }
            set
            {
                _delayedExitLine = value; 
                _flightViewGroup.InExitLineDelay.Data = value;
            }
        }

        #endregion
    }
}
