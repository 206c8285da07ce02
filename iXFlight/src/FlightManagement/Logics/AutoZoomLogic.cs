/*
 * Automatically chooses the map view mode and camera range as the aircraft approaches and flies a
 * flight line. It runs on its own event-handler thread and reacts to changes in single-line width
 * percent, capture distance tolerance, current flight line and ownship position. Tolerance and
 * width changes recompute the pilot camera range and write it back to the views group. Each
 * position update measures time to the selected capture, distance to the selected line and heading
 * difference to the line's track, then CalcCameraRange picks a mode and a range target. A
 * quarantine window and a delayed switch time hold back mode changes, while the camera range moves
 * toward its target in bounded steps on each update.
 */
using System;
using System.Diagnostics;
using System.Threading;
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Common.PositionedModels.CaptureModel;
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using iXFlight.FlightManagement.Plan;
using VelvaTo.FlightManagement.Helpers;
using VelvaTo.Utils;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;

namespace iXFlight.FlightManagement.Logics
{
    internal sealed class AutoZoomLogic : EventHandlerThread
    {
        /// <summary>
        /// Each value is passed as the client id when subscribing, and HandleDataEvent switches on
        /// it, so each subscription maps to one case.
        /// </summary>
        enum EventID
        {
            kSingleLineWidthPercent = 1,
            kCaptureDistanceTolerance = 2,
            kSelectedFlightLine = 3,
            kOwnshipPosition = 4
        }

        /// <summary>
        /// Mode chosen at the last accepted change; it is applied once _switchTime has passed.
        /// </summary>
        private ZoomedView _newZoomedView;
        private bool _switchInProgress = false;
        private DateTime _switchTime = DateTime.MinValue;
        /// <summary>
        /// Time of the last accepted mode change; starting at MinValue makes the first update fall
        /// outside the quarantine.
        /// </summary>
        private DateTime _timeOfChange = DateTime.MinValue;

        /// <summary>
        /// After a mode change, further mode changes are ignored for this long, though range
        /// targets still update.
        /// </summary>
        private const double _kQuarantineTimeMs = 5000;
        private TerralensViewsEventGroup _terralensViewsGroup = default(TerralensViewsEventGroup);
        private FlightControlEventGroup _flightControlGroup = default(FlightControlEventGroup);
        private UserDisplayEventGroup _userDisplayGroup = default(UserDisplayEventGroup);

        private FlightPlan _flightPlan;
        private bool _onFlightLine = false;
        /// <summary>
        /// Holds twice the group's tolerance value; see UpdateDistanceTolerance.
        /// </summary>
        private double _captureDistanceTolerance;
        private FlightLine _currentLine;
        private int _targetRange;
        private int _range;
        private int _rangeStep = 1;

        /// <summary>
        /// Time budget used to size each range step: 4000 ms after a switch to multi-line view and
        /// 800 ms after a switch to single-line view, so single-line zoom converges faster.
        /// </summary>
        private double _rangeMaxTimeMs = 4000;
        private bool _terminated = false;

        public AutoZoomLogic(in FlightPlan flightPlan,
                             FlightControlEventGroup flightControlGroup,
                             UserDisplayEventGroup userDisplayGroup,
                             TerralensViewsEventGroup terralensViewsGroup) :
                             base("AutoZoom", ThreadPriority.AboveNormal, true)
        {
            _flightPlan = flightPlan;
            _flightControlGroup = flightControlGroup;
            _userDisplayGroup = userDisplayGroup;
            _terralensViewsGroup = terralensViewsGroup;
            // UpdateDistanceTolerance must run before CalcSingleLineCameraRange, because the
            // latter reads _captureDistanceTolerance; both give valid values before the first
            // event arrives.
            SubscribeToDataEvents();
            _currentLine = _flightControlGroup.CurrentFlightLine.Data;
            UpdateDistanceTolerance();
            CalcSingleLineCameraRange();
        }

        /// <summary>
        /// Does nothing when the plan has no selected capture or no selected line; otherwise it
        /// hands time, heading difference and cross-line distance to CalcCameraRange.
        /// </summary>
        private void OnOwnshipPositionUpdate()
        {
            var ownshipPosition = _flightControlGroup.OwnShipPosition.Data;
            // Adding 360 before the modulo maps negative headings into range, e.g. -10 becomes
            // 350.
            var ownshipHeading = (_flightControlGroup.OwnShipHeading.Data + 360.0) % 360.0;

            var capture = _flightPlan.GetSelectedCapture();
            if (capture == null)
            {
                return;
            }

            var distanceToCapture = MathExtended.FindDistanceBetweenPositions(ownshipPosition, capture.PlannedPosition);

            var selectedLine = _flightPlan.GetSelectedFlightLine();

            if(selectedLine != null)
            {
                var timeToCapture = distanceToCapture / _flightControlGroup.OwnShipSpeed.Data;
                var distanceToLine = MathExtended.FindDistanceBetweenLineAndPosition(
                    selectedLine.Captures.Count,
                    selectedLine.ExtensionToStart,
                    selectedLine.ExtensionFromEnd,
                    ownshipPosition,
                    index=>
                    {
                        // Supplies capture positions by index to the distance helper; any
                        // exception, such as an index past the end, yields Position.Unknown
                        // instead of ending the update.
                        try
                        {   
                            return _currentLine.Captures[index].PlannedPosition; 
                        }
                        catch (Exception e)
                        {
                            return Position.Unknown;
                        }
                    },
                    out Position closestPositionOnLine);

                // A reversed line is flown the opposite way, so 180 is added (540 = 180 + 360);
                // e.g. a track of 90 reversed becomes 270.
                var lineGroundTrack = (selectedLine.Reversed) ? ((selectedLine.GetGroundTrack() + 540.0) % 360.0) : ((selectedLine.GetGroundTrack() + 360.0) % 360.0);

                // Folds the signed difference into -180..180: a line track of 10 with heading 350
                // gives -340, which becomes +20.
                double AngleDiffToLineGroundTrack = lineGroundTrack - ownshipHeading;
                if (AngleDiffToLineGroundTrack > 180.0)
                {
                    AngleDiffToLineGroundTrack = AngleDiffToLineGroundTrack - 360.0;
                }
                else if (AngleDiffToLineGroundTrack < -180)
                {
                    AngleDiffToLineGroundTrack = AngleDiffToLineGroundTrack + 360.0;
                }
                CalcCameraRange(timeToCapture, AngleDiffToLineGroundTrack, distanceToLine);
            }
        }

        /// <summary>
        /// Decides view mode and range target from three conditions (time, distance, angle) plus
        /// the bearing to the line's last capture, then applies them with a quarantine, a delayed
        /// switch and stepped range changes, and finally publishes the on-line flag.
        /// </summary>
        private void CalcCameraRange(double timeToCapture, double AngleDiffToLineGroundTrack, double distanceToLine)
        {
            bool timeCondition = timeToCapture < _terralensViewsGroup.SecondsBeforeFirstImage.Data;
            // Hysteresis: once on the line, the distance limit widens by 20, so small drift does
            // not flip the state back and forth.
            bool distanceCondition = _onFlightLine ?
                    (distanceToLine < _captureDistanceTolerance + 20) :
                    (distanceToLine < _captureDistanceTolerance);
            bool angleCondition = Math.Abs(AngleDiffToLineGroundTrack) < _terralensViewsGroup.InterceptionAngleFromLine.Data;

            // The first and last capture positions below come from _currentLine, so without
            // captures the method logs and leaves the view, range and on-line flag untouched.
            if (_currentLine == null || _currentLine.Captures.Count == 0)
            {
                Logger.LogInformation("Had to stop running this function: _currentLine was not initialized or has no Captures");
                return;
            }

            Position ownshipPosition = _flightControlGroup.OwnShipPosition.Data;

            double distanceToFirstCapture = MathExtended.FindDistanceBetweenPositions(ownshipPosition, _currentLine.GetFirstCaptureInFlightOrder().PlannedPosition);
            double bearingToFirstCapture = (MathExtended.CalculateBearing(ownshipPosition, _currentLine.GetFirstCaptureInFlightOrder().PlannedPosition) + 360.0) % 360.0;

            var ownShipHeading = (_flightControlGroup.OwnShipHeading.Data + 360.0) % 360.0;

            // Both the direct difference and its wrap-around complement are kept: heading 350 and
            // bearing 10 give 340 and 20, and the 20 counts against the thresholds.
            var interceptionAngleFirstCapture = Math.Abs(Math.Max(ownShipHeading, bearingToFirstCapture) - Math.Min(ownShipHeading, bearingToFirstCapture));
            var interceptionAngleFirstCaptureInv = Math.Min(ownShipHeading, bearingToFirstCapture) + 360.0 - Math.Max(ownShipHeading, bearingToFirstCapture);

            var notEntering = interceptionAngleFirstCapture < 25.0 || interceptionAngleFirstCaptureInv < 25;
            var goingAway = interceptionAngleFirstCapture < 50.0 || interceptionAngleFirstCaptureInv < 50;

            // Under 25 degrees gives 1.7, under 50 gives 2.4, otherwise 3.0; the 25 check comes
            // first because any angle under 25 is also under 50.
            double lookAheadTime = notEntering ? 1.7 : goingAway ? 2.4 : 3.0;
            double deviceScaleFactor = _terralensViewsGroup.AutoCameraRange.Data / 100.0;
            // AutoCameraRange is a percent: at 100 the look-ahead and margin are unchanged; at 50
            // the look-ahead is scaled by 0.55 and the margin by 0.75, so 2000 m with a 1.7 factor
            // gives 1870 m plus the scaled margin.
            lookAheadTime *= 0.1 + (0.9 * deviceScaleFactor);

            var captureMargin = 0.5 + (0.5 * deviceScaleFactor);
            var distanceScale = distanceToFirstCapture * lookAheadTime + _currentLine.GetCaptureMargin() * captureMargin;

            // The setter raises values below AutoCameraMinRange to that minimum; the cast
            // truncates fractions.
            Range = (int)distanceScale;

            // The variable is reused here to hold the bearing to the last capture in flight order.
            bearingToFirstCapture = (MathExtended.CalculateBearing(ownshipPosition, _currentLine.GetLastCaptureInFlightOrder().PlannedPosition) + 360.0) % 360.0;

            var interceptionAngleLastCapture = Math.Abs(Math.Max(ownShipHeading, bearingToFirstCapture) - Math.Min(ownShipHeading, bearingToFirstCapture));
            var interceptionAngleLastCaptureInv = Math.Min(ownShipHeading, bearingToFirstCapture) + 360.0 - Math.Max(ownShipHeading, bearingToFirstCapture);

            var okCondition = interceptionAngleLastCapture < 120.0 || interceptionAngleLastCaptureInv < 120;

            //Compute what we believe should be used for zoom mode and camera range
            ZoomedView zoomedViewMode = _userDisplayGroup.ZoomedViewMode.Data;
            // The starting values are the current mode and range, so a branch that sets nothing
            // leaves them as they are.
            int cameraRangeTarget = _terralensViewsGroup.CameraRange.Data;

            bool isAutoZoomEnabled = _userDisplayGroup.AutoZoomEnabled.Data;

            // All four conditions together mean on the line (single-line view at the pilot range);
            // failing angle or distance means off the line (multi-line view, minimum range under
            // 10 s to capture, else Range); otherwise _onFlightLine is kept and multi-line view
            // applies only if the group flag says off the line. Mode and range change only when
            // auto zoom is enabled.
            if (timeCondition && angleCondition && distanceCondition && okCondition)
            {
                _onFlightLine = true;
                if (isAutoZoomEnabled)
                {
                    zoomedViewMode = ZoomedView.SingleLine;
                    cameraRangeTarget = _terralensViewsGroup.PilotCameraRange.Data;
                }
            }
            else if (!angleCondition || !distanceCondition)
            {
                _onFlightLine = false;
                if (isAutoZoomEnabled)
                {
                    zoomedViewMode = ZoomedView.MultiLines;
                    if (timeToCapture < 10)
                    {
                        cameraRangeTarget = _terralensViewsGroup.AutoCameraMinRange.Data;
                    }
                    else
                    {
                        cameraRangeTarget = Range;
                    }
                }
            }
            else if (isAutoZoomEnabled && !_flightControlGroup.OwnShipOnFlightLine.Data)
            {
                zoomedViewMode = ZoomedView.MultiLines;
                cameraRangeTarget = Range;
            }

            //Now apply view target mode and camera range with some smoothing
            //This is a filter against view transitions when we jump between e.g. multiple lines and single line
            DateTime timeNow = DateTime.Now;
            // Time since the last accepted mode change; the MinValue start makes this very large
            // on the first run.
            double elapsed = (timeNow - _timeOfChange).TotalMilliseconds;
            var currentCameraRange = _terralensViewsGroup.CameraRange.Data;

            if (elapsed > _kQuarantineTimeMs)
            {
                // Accepting a change starts the quarantine and schedules the switch: 100 ms for
                // multi-line view, and 800 * 80 / 100 = 640 ms for single-line view.
                if (_userDisplayGroup.ZoomedViewMode.Data != zoomedViewMode)
                {
                    _newZoomedView = zoomedViewMode;
                    if (_switchInProgress && _newZoomedView == zoomedViewMode)
                    {
                        _switchInProgress = false;
                    }
                    _switchInProgress = true;
                    _timeOfChange = timeNow;

                    if (zoomedViewMode == ZoomedView.MultiLines)
                    {
                        _rangeMaxTimeMs = 4000;
                        _switchTime = timeNow + TimeSpan.FromMilliseconds(100);
                    }
                    else
                    {
                        _rangeMaxTimeMs = 800;
                        _switchTime = timeNow + TimeSpan.FromMilliseconds(_rangeMaxTimeMs * 80 / 100);
                    }
                }

                if (currentCameraRange != cameraRangeTarget)
                {
                    _targetRange = cameraRangeTarget;
                }
            }
            else
            {
                // The range target keeps tracking during the quarantine; only mode changes are
                // held back.
                if (currentCameraRange != cameraRangeTarget)
                {
                    _targetRange = cameraRangeTarget;
                }
            }

            // Once the delay has passed, this writes the mode computed on the current update.
            if (_switchInProgress && timeNow > _switchTime)
            {
                _userDisplayGroup.ZoomedViewMode.Data = zoomedViewMode;
                _switchInProgress = false;
            }

            //The smaller the number, the more time it will take to reach target
            int num = 2;
            // Differences of 2 or less, or over 10000, jump straight to the target. Otherwise the
            // step is absDiff / (30 * _rangeMaxTimeMs / 1000), at least 2. For example, a 6000
            // difference moves 50 per update with a 4000 ms budget and 250 with 800 ms, while a
            // 100 difference moves the minimum of 2.
            int absDiff = Math.Abs(_targetRange - currentCameraRange);
            if (absDiff <= num || absDiff > 10000)
            {
                _terralensViewsGroup.CameraRange.Data = _targetRange;
            }
            else
            {
                double normalSpeed = 30.0;
                int calcStep = (int)(absDiff / (normalSpeed * _rangeMaxTimeMs / 1000.0));
                _rangeStep = Math.Min(absDiff, num);
                _rangeStep = Math.Max(calcStep, _rangeStep);
                if (_targetRange > currentCameraRange)
                {
                    _terralensViewsGroup.CameraRange.Data = currentCameraRange + _rangeStep;
                }
                else
                {
                    _terralensViewsGroup.CameraRange.Data = currentCameraRange - _rangeStep;
                }
            }

            // Published on every complete run and read back by the third branch on the next
            // update.
            _flightControlGroup.OwnShipOnFlightLine.Data = _onFlightLine;
        }

        /// <summary>
        /// The setter raises values below AutoCameraMinRange to that minimum; the getter returns
        /// the stored value.
        /// </summary>
        int Range
        {
            get
            {
                return _range;
            }
            set
            {
                if (value < _terralensViewsGroup.AutoCameraMinRange.Data)
                {
                    _range = _terralensViewsGroup.AutoCameraMinRange.Data;
                }
                else
                {
                    _range = value;
                }
            }
        }

        private void CalcSingleLineCameraRange()
        {
            // For example, a stored tolerance of 100 (group value 50) at 50 percent gives 100 * 2
            // * 2 = 400 as the pilot range.
            var widthPercent = 100.0 / _terralensViewsGroup.SingleLineWidthPercent.Data;
            var distanceMeters = _captureDistanceTolerance * 2 * widthPercent;
            _terralensViewsGroup.PilotCameraRange.Data = (int)distanceMeters;
        }

        private void UpdateDistanceTolerance()
        {
            // The stored tolerance is twice the group value; both the distance checks and the
            // pilot range use it.
            _captureDistanceTolerance = _flightControlGroup.CaptureDistanceTolerance.Data * 2;
        }
        public void SubscribeToDataEvents()
        {
            _terralensViewsGroup.SingleLineWidthPercent.Subscribe(DataEventDispatcher, (int)EventID.kSingleLineWidthPercent);
            _flightControlGroup.CaptureDistanceTolerance.Subscribe(DataEventDispatcher, (int)EventID.kCaptureDistanceTolerance);
            _flightControlGroup.CurrentFlightLine.Subscribe(DataEventDispatcher, (int)EventID.kSelectedFlightLine);
            _flightControlGroup.OwnShipPosition.Subscribe(DataEventDispatcher, (int)EventID.kOwnshipPosition);
        }

        public void UnsubscribeToDataEvents()
        {
            _terralensViewsGroup.SingleLineWidthPercent.Unsubscribe(DataEventDispatcher, (int)EventID.kSingleLineWidthPercent);
            _flightControlGroup.CaptureDistanceTolerance.Unsubscribe(DataEventDispatcher, (int)EventID.kCaptureDistanceTolerance);
            _flightControlGroup.CurrentFlightLine.Unsubscribe(DataEventDispatcher, (int)EventID.kSelectedFlightLine);
            _flightControlGroup.OwnShipPosition.Unsubscribe(DataEventDispatcher, (int)EventID.kOwnshipPosition);
        }

        /// <summary>
        /// Events are dropped once termination has started; position events are handled only while
        /// a project is loaded.
        /// </summary>
        public override void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            if (_terminated)
            {
                return;
            }
            Stopwatch stopwatch = Stopwatch.StartNew();
            switch ((EventID)clientId)
            {
                case EventID.kSingleLineWidthPercent:
                    CalcSingleLineCameraRange();
                    break;
                case EventID.kCaptureDistanceTolerance:
                    UpdateDistanceTolerance();
                    CalcSingleLineCameraRange();
                    break;
                case EventID.kSelectedFlightLine:
                    // Refreshes the cached line that CalcCameraRange and the position lookup read.
                    _currentLine = _flightControlGroup.CurrentFlightLine.Data;
                    break;
                case EventID.kOwnshipPosition:
                    if (_flightControlGroup.IsProjectLoaded.Data)
                    {
                        OnOwnshipPositionUpdate();
                    }
                    break;

            }
        }

        protected override void OnTerminate()
        {
            // The flag is set before unsubscribing, so events that arrive during teardown are
            // ignored.
            _terminated = true;
            UnsubscribeToDataEvents();
        }
    }
}
