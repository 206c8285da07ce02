/*
 * Turns ownship position and heading events, together with camera and flight mode settings, into
 * flight line guidance: cross-track deviation, headings, times and distances to the line ends and
 * the next image, altitude and speed tolerance flags, maximum capture speed and capture distance
 * tolerance. Events arrive on a dedicated handler thread and are routed by client id through
 * HandleDataEvent. Loading a project or selecting a line caches the camera configuration and
 * resolves the current line and its first and last capture in flight order, reversing the line
 * when the plane heads against it. It then starts two timers and marks the instance initialized.
 * One timer re-evaluates line order every 3 seconds while off the line; the other picks the
 * nearest capture ahead of the plane and selects it. Unloading the project clears the initialized
 * flag and stops both timers, and OnTerminate also unsubscribes every event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Common.PositionedModels.CaptureModel;
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using iXFlight.FlightManagement.Plan;
using VelvaTo.CameraSystem;
using VelvaTo.FlightManagement.Helpers;
using VelvaTo.Utils;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;

namespace iXFlight.FlightManagement.Logics
{
    /// <summary>
    /// Handles data events on its own EventHandlerThread, created by the base constructor at
    /// highest priority. Results are published by assigning Data on the flight view and flight
    /// control groups.
    /// </summary>
    internal sealed class TimeAndDistanceLogic : EventHandlerThread
    {
        /// <summary>
        /// Client ids given to each Subscribe call and matched in HandleDataEvent; two
        /// subscriptions share kUserMaxFps, so both lead to a max speed recalculation.
        /// </summary>
        private enum EventID
        {
            kFightLineSelected = 1,
            kCaptureSelected = 2,
            kOwnShipHeading = 3,
            kOnProjectLoaded = 4,
            kOwnShipPosition = 5,
            kOnFlightLine = 6,
            kProjectLoaded = 7,
            kUserMaxGSD = 8,
            kMaxAllowedSidelap = 9,
            kUserMaxFps = 10,
            kUserOverrideHorizontalCaptureDistance = 11
        }

        /// <summary>
        /// Input groups read for state and settings; the flight control group also receives the
        /// tolerance outputs.
        /// </summary>
        private readonly FlightControlEventGroup _flightControlGroup;
        private readonly CameraSystemSettingsEventGroup _cameraSystemSettingsGroup;
        private readonly FlightModeSettingsEventGroup _flightModeSettingsGroup;

        /// <summary>
        /// Cached state of the selected line. _firstCapture and _lastCapture are its ends in flight
        /// order and are refreshed by UpdateLineAndOrder; _currentCapture is the selected capture.
        /// </summary>
        private FlightLine _currentLine;
        private Capture _firstCapture;
        private Capture _currentCapture;
        private Capture _lastCapture;
        /// <summary>
        /// _dispatcherTimer drives line order checks and _approachCapTimer drives
        /// FindApproachedCapture; both are null while stopped and recreated on the next start.
        /// </summary>
        private DispatcherTimer _dispatcherTimer;
        private DispatcherTimer _approachCapTimer;
        /// <summary>
        /// Captured on project load or line selection; the GSD, altitude, sideband and speed
        /// calculations read focal length, sensor data and shutter bias from it.
        /// </summary>
        private HwCameraConfiguration _cameraConfiguration;

        private FlightPlan _flightPlan;

        private FlightViewEventGroup _flightViewGroup;
        private UserDisplayEventGroup _userDisplayGroup;
        /// <summary>
        /// Set at the end of the load handling in HandleDataEvent and cleared when the project
        /// unloads; most calculations return early or publish zeros while it is false.
        /// </summary>
        private bool _isInitializedAfterProlectLoad;
        /// <summary>
        /// Per-instance number taken from the static counter, used to tell instances apart in log
        /// messages.
        /// </summary>
        private int _id;
        private static int _uniqueId;
        /// <summary>
        /// Cleared in OnTerminate so HandleDataEvent drops any event that still arrives afterwards.
        /// </summary>
        private bool _isRunning = true;
        /// <summary>
        /// Guards _linesLookupCapturesList, which is replaced, cleared and scanned by different
        /// methods.
        /// </summary>
        private readonly object _linesLookupCapturesListLock = new object();
        /// <summary>
        /// Pairs of flight line index and a capture of that line, scanned to find the line nearest
        /// the plane; null until StartCheckingForLineOrder fills it under the simulation
        /// conditions.
        /// </summary>
        private List<KeyValuePair<int, Capture>> _linesLookupCapturesList;


        /// <summary>
        /// Stores the groups and subscribes each input event to the base DataEventDispatcher with
        /// its client id; OnTerminate must unsubscribe the same event and id pairs.
        /// </summary>
        public TimeAndDistanceLogic(in FlightPlan flightPlan, FlightControlEventGroup flightControlGroup,
            UserDisplayEventGroup userDisplayGroup, FlightViewEventGroup flightViewGroup,
            FlightModeSettingsEventGroup flightModeSettingsEventGroup,
            CameraSystemSettingsEventGroup cameraSystemSettingsGroup)
            : base("TimeAndDistanceLogic", ThreadPriority.Highest, true)
        {
            _flightControlGroup = flightControlGroup;
            _userDisplayGroup = userDisplayGroup;
            _flightViewGroup = flightViewGroup;
            _flightModeSettingsGroup = flightModeSettingsEventGroup;
            _cameraSystemSettingsGroup = cameraSystemSettingsGroup;
            _flightPlan = flightPlan;

            // Flight control events
            _flightControlGroup.CurrentFlightLine
                .Subscribe(DataEventDispatcher, (Int32)EventID.kFightLineSelected);
            _flightViewGroup.CurrentImageNoDataEvent
                .Subscribe(DataEventDispatcher, (Int32)EventID.kCaptureSelected);
            _flightControlGroup.OwnShipHeading
                .Subscribe(DataEventDispatcher, (Int32)EventID.kOwnShipHeading);
            _flightControlGroup.IsProjectLoaded
                .Subscribe(DataEventDispatcher, (Int32)EventID.kOnProjectLoaded);
            _flightControlGroup.OwnShipPosition
                .Subscribe(DataEventDispatcher, (Int32)EventID.kOwnShipPosition);
            _flightControlGroup.OwnShipOnFlightLine
                .Subscribe(DataEventDispatcher, (Int32)EventID.kOnFlightLine);
            // IsProjectLoaded is subscribed under two ids, so each change reaches HandleDataEvent
            // twice. The kOnProjectLoaded branch acts only when a project is loaded, and the
            // kProjectLoaded branch acts only when none is.
            _flightControlGroup.IsProjectLoaded
                .Subscribe(DataEventDispatcher, (Int32)EventID.kProjectLoaded);
            _flightControlGroup.UserChangedCaptureDistanceTolerance
                .Subscribe(DataEventDispatcher, (Int32)EventID.kUserOverrideHorizontalCaptureDistance);

            // Camera control events
            _cameraSystemSettingsGroup.MaxAllowedFPS
                .Subscribe(DataEventDispatcher, (Int32)EventID.kUserMaxFps);
            _cameraSystemSettingsGroup.MaxAllowedGSD
                .Subscribe(DataEventDispatcher, (Int32)EventID.kUserMaxGSD);
            _cameraSystemSettingsGroup.AllowedSidelapDeviation
                .Subscribe(DataEventDispatcher, (Int32)EventID.kMaxAllowedSidelap);
            // A shutter speed bias change reuses kUserMaxFps because CalcMaxSpeed is the
            // calculation that uses the shutter bias.
            _cameraSystemSettingsGroup.ShutterSpeedBiasChanged
                .Subscribe(DataEventDispatcher, (Int32)EventID.kUserMaxFps);

            _isRunning = true;
            // _uniqueId is static, so instances are numbered in creation order starting at zero.
            _id = _uniqueId++;
        }


        /// <summary>
        /// Runs on every position event and publishes times and distances first. It then publishes
        /// the cross-track deviation, heading to line start, elevation and tolerance flags;
        /// UpdateTimes has its own guard, so it is called before the check below.
        /// </summary>
        private void OnOwnshipPositionUpdate()
        {
            Position ownShipPos = _flightControlGroup.OwnShipPosition.Data;
            UpdateTimes(ownShipPos);

            // Without a loaded project, completed initialization and a current line, there is
            // nothing to measure against, so the line outputs are zeroed instead of keeping stale
            // values.
            if (!_flightControlGroup.IsProjectLoaded.Data || !_isInitializedAfterProlectLoad
                                                          || _currentLine == null)
            {
                // Reset
                _flightViewGroup.LineDeviationDataEvent.Data = 0;
                _flightViewGroup.HeadingToLineStartDataEvent.Data = 0;
                _flightViewGroup.OwnShipElevation.Data = 0;
                return;
            }

            // The line is described by a capture count, start and end extensions and a callback
            // mapping an index to a planned position; closestPoint receives the nearest point on
            // it.
            double distanceFromLine = MathExtended.FindDistanceBetweenLineAndPosition(_currentLine.Captures.Count,
                _currentLine.ExtensionToStart, _currentLine.ExtensionFromEnd, ownShipPos, (index =>
                {
                    // Any exception from the lookup, such as an index outside Captures, yields
                    // Position.Unknown rather than aborting the position update.
                    try
                    {
                        return _currentLine.Captures[index].PlannedPosition;
                    }
                    catch (Exception)
                    {
                        return Position.Unknown;
                    }
                }), out Position closestPoint);

            // Adding 360 before % 360 maps negative angles into 0 to 360, since C# % keeps the
            // sign of the dividend; -30 becomes 330.
            double ownShipHeading = (_flightControlGroup.OwnShipHeading.Data + 360) % 360;
            double angleFromPlaneToClosestPoint =
                (MathExtended.CalculateBearing(ownShipPos, closestPoint) + 360) % 360;

            // True when the closest point lies counterclockwise (left) of the heading, and the
            // deviation is then published positive; a point to the right gives a negative value.
            // Heading 90 with bearing 0 gives 90, so positive. Heading 10 with bearing 300 fails
            // the first test, but 370 - 300 = 70 passes the second, also positive. Heading 90 with
            // bearing 180 passes neither, so negative.
            bool shouldBeSetNegative = ((ownShipHeading - angleFromPlaneToClosestPoint) < 180 && ownShipHeading - angleFromPlaneToClosestPoint > 0)
                                       || ((ownShipHeading + 360) - angleFromPlaneToClosestPoint < 180);

            _flightViewGroup.LineDeviationDataEvent.Data = shouldBeSetNegative
                ? distanceFromLine
                : -distanceFromLine;

            // Bearing from the plane to the first capture in flight order, normalized to 0 to 360;
            // _firstCapture must already be set by UpdateLineAndOrder.
            double bearing = (MathExtended.CalculateBearing(ownShipPos, _firstCapture.PlannedPosition) + 360) % 360;
            _flightViewGroup.HeadingToLineStartDataEvent.Data = bearing;
            _flightViewGroup.OwnShipElevation.Data = ownShipPos.Altitude;

            CalculateWithinTolerances(ownShipPos);
        }

        #region DataEventHandlerThread

        /// <summary>
        /// Called on the handler thread for each subscribed event, with clientId telling which
        /// subscription fired; each branch recomputes only the outputs that depend on that input.
        /// </summary>
        public override void HandleDataEvent(Int32 clientId, DataEventBase dataEvent)
        {
            // After OnTerminate the flag is false, so late events are only logged.
            if (!_isRunning)
            {
                Logger.LogInformation("TimeAndDistanceLogic({0}): Ignoring event {1}, we are being disposed",
                    _id, dataEvent.Name);
                return;
            }

            switch (clientId)
            {
                // Loading a project or selecting a line rebuilds the cached state. The camera
                // configuration comes first because the calculations use it, then the line and its
                // order, both timers and the three limits; only after that is the instance marked
                // initialized.
                case (Int32)EventID.kOnProjectLoaded:
                case (Int32)EventID.kFightLineSelected:
                {
                    if (_flightControlGroup.IsProjectLoaded.Data)
                    {
                        _cameraConfiguration = _cameraSystemSettingsGroup.SelectedCameraSystemConfiguration.Data
                            .GetHwCameraConfiguration();
                        UpdateLineAndOrder();
                        StartCheckingForLineOrder();
                        StartCheckingForApproachedCapture();
                        CalcMaxSpeed();
                        CalcMaxMinAltitude();
                        CalcAllowedSideband();
                        _isInitializedAfterProlectLoad = true;
                    }
                    break;
                }
                // The selected capture changed, so max speed, altitude band and sideband are
                // recomputed for it.
                case (Int32)EventID.kCaptureSelected:
                {
                    _currentCapture = _flightPlan.GetSelectedCapture();
                    CalcMaxSpeed();
                    CalcMaxMinAltitude();
                    CalcAllowedSideband();
                    break;
                }
                case (Int32)EventID.kOwnShipHeading:
                {
                    // Heading events before initialization are ignored; CalculateHeadingDeviation
                    // checks the same flag as well.
                    if (!_isInitializedAfterProlectLoad)
                    {
                        return;
                    }

                    CalculateHeadingDeviation();
                    break;
                }
                case (Int32)EventID.kOwnShipPosition:
                    OnOwnshipPositionUpdate();
                    break;
                // The approach check runs every 500 ms while on the line and every 2 s otherwise,
                // replacing the interval set at start. _approachCapTimer exists here because the
                // flag is set only after the timer starts and is cleared before it stops.
                case (Int32)EventID.kOnFlightLine:
                {
                    if (_flightControlGroup.IsProjectLoaded.Data && _isInitializedAfterProlectLoad)
                    {
                        if (_flightControlGroup.OwnShipOnFlightLine.Data)
                        {
                            // Check every 1/2 second
                            _approachCapTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
                        }
                        else
                        {
                            // Check every 2 seconds
                            _approachCapTimer.Interval = new TimeSpan(0, 0, 0, 2);
                        }
                    }

                    break;
                }
                // Unload path: clearing the flag first makes the calculations idle, then both
                // timers stop and the line lookup list is dropped.
                case (Int32)EventID.kProjectLoaded:
                {
                    if (!_flightControlGroup.IsProjectLoaded.Data)
                    {
                        _isInitializedAfterProlectLoad = false;
                        StopCheckingForApproachedCapture();
                        StopCheckingForLineReverse();
                    }

                    break;
                }
                // GSD and sidelap limits feed both the altitude band and the sideband.
                case (Int32)EventID.kUserMaxGSD:
                case (Int32)EventID.kMaxAllowedSidelap:
                {
                    CalcMaxMinAltitude();
                    CalcAllowedSideband();
                    break;
                }
                case (Int32)EventID.kUserMaxFps:
                {
                    CalcMaxSpeed();
                    break;
                }
                // Toggling the user override recomputes the sideband, which CalcAllowedSideband
                // skips while the override is set.
                case (Int32)EventID.kUserOverrideHorizontalCaptureDistance:
                {
                    CalcAllowedSideband();
                    break;
                }
            }
        }

        #endregion

        /// <summary>
        /// Selects, through the flight plan, the line whose listed capture is nearest the plane, if
        /// it is not already current. Nothing happens without a filled list of at least two entries
        /// and a current line.
        /// </summary>
        private void UpdateSelectedFlightLine()
        {
            lock (_linesLookupCapturesListLock)
            {
                if (_flightPlan == null 
                    || _linesLookupCapturesList == null
                    || _currentLine == null
                    || _linesLookupCapturesList.Count < 2)
                {
                    return;
                }

                var ownShipPosition = _flightControlGroup.OwnShipPosition.Data;

                // Sort lines by distance
                var closestLineIndex = _linesLookupCapturesList[0].Key;
                var closestDistance = MathExtended.FindDistanceBetweenPositions(ownShipPosition, _linesLookupCapturesList[0].Value.PlannedPosition);
                for (int index = 1; index < _linesLookupCapturesList.Count; index++)
                {
                    var distanceToFirstCapture = MathExtended.FindDistanceBetweenPositions(
                        ownShipPosition,
                        _linesLookupCapturesList[index].Value.PlannedPosition);
                    if (distanceToFirstCapture < closestDistance)
                    {
                        closestDistance = distanceToFirstCapture;
                        closestLineIndex = _linesLookupCapturesList[index].Key;
                    }
                }

                // The key is compared with the current line's position in FlightLines, so a new
                // selection is made only when the nearest line differs.
                if (_flightPlan.FlightLines.IndexOf(_currentLine) != closestLineIndex)
                {
                    _flightPlan.SelectFlightLineByIndex(closestLineIndex);
                    Logger.LogDebug($"TimeAndDistLogic: auto selected new flight line Index:{closestLineIndex}");
                }
            } // End lock
        }

        /// <summary>
        /// Refreshes the cached line state: optional nearest-line selection, the current line, its
        /// ends in flight order, a possible reversal, the selected capture and the published line
        /// heading. Called on load or line selection, by the 3 second timer while off the line, and
        /// by UpdateTimes when no first capture is cached.
        /// </summary>
        private void UpdateLineAndOrder()
        {
            // Same four conditions as in StartCheckingForLineOrder, which fills the list that
            // UpdateSelectedFlightLine scans.
            if (_flightControlGroup.IsProjectLoaded.Data  // Not doing anything unless a project is loaded
                && _flightModeSettingsGroup.IsSimulationActive.Data // SimMode only
                && _flightModeSettingsGroup.AutoSelectLinesByDistance.Data  // Enabled by user
                && _flightModeSettingsGroup.SimGpsPort.Data == GpsPortType.FromGpsLogFile)  // Only while simulating within AOI 
            {
                UpdateSelectedFlightLine();
            }

            _currentLine = _flightPlan.GetSelectedFlightLine();

            // With no selected line, the previously cached captures and heading stay as they were.
            if (_currentLine == null)
            {
                return;
            }

            if (_currentLine.Captures.Count > 0)
            {
                _firstCapture = _currentLine.GetFirstCaptureInFlightOrder();
                _lastCapture = _currentLine.GetLastCaptureInFlightOrder();

                // ShouldReverseFlightLineDirection still sees _currentCapture from before this
                // call, since it is refreshed only below, and returns false while that is null.
                if (ShouldReverseFlightLineDirection())
                {
                    // Reversing changes the flight order, so both ends are read again and
                    // listeners are told through FlightLineReversed.
                    _firstCapture = _currentLine.GetFirstCaptureInFlightOrder();
                    _lastCapture = _currentLine.GetLastCaptureInFlightOrder();

                    _flightControlGroup.FlightLineReversed.Signal();
                }
            }

            _currentCapture = _flightPlan.GetSelectedCapture();
            // Line heading is the ground track, turned 180 degrees when the line is flown
            // reversed.
            _flightViewGroup.LineHeadingDataEvent.Data = _currentLine.Reversed
                ? _currentLine.GetGroundTrack() + 180
                : _currentLine.GetGroundTrack();
        }

        /// <summary>
        /// Reverses the current line through the flight plan when the plane heads roughly against
        /// the line's flight direction, and reports whether it did.
        /// </summary>
        private bool ShouldReverseFlightLineDirection()
        {
            if (_currentCapture == null || _currentLine == null)
            {
                return false;
            }

            double lineHeading = (_currentLine.Reversed
                ? (_currentLine.GetGroundTrack() + 180 + 360) % 360
                : (_currentLine.GetGroundTrack() + 360) % 360);
            // Heading opposite to the line's current flight direction.
            double angleFromFlightLineToPlane = (lineHeading + 180) % 360;

            double ownShipHeading = (_flightControlGroup.OwnShipHeading.Data + 360) % 360;

            // The difference is wrapped into -180 to 180 so headings across north compare
            // correctly. Track 90, not reversed, gives an opposite of 270: heading 250 gives 20,
            // under 70, so the line is reversed, while heading 100 gives 170 and it is not.
            double angleDiff = angleFromFlightLineToPlane - ownShipHeading;
            if (angleDiff > 180)
                angleDiff -= 360;
            else if (angleDiff < -180)
            {
                angleDiff += 360;
            }

            // If within 70deg - Reverse
            if (Math.Abs(angleDiff) < 70)
            {
                _flightPlan.ReverseCurrentLineCaptures();
                Logger.LogDebug("Reversed flight line captures");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Publishes distances to line start, line end and the next image, and the times to reach
        /// them at current speed; all are zero without a project or selected capture.
        /// </summary>
        private void UpdateTimes(Position ownShipPos)
        {
            if (!_flightControlGroup.IsProjectLoaded.Data || _currentCapture == null)
            {
                _flightViewGroup.TimeToNextImageDataEvent.Data = 0;
                _flightViewGroup.TimeToLineStartDataEvent.Data = 0;
                _flightViewGroup.TimeToLineEndDataEvent.Data = 0;
                _flightViewGroup.DistanceToLineStartDataEvent.Data = 0;
                _flightViewGroup.DistanceToLineEndDataEvent.Data = 0;
                return;
            }

            // No cached line ends yet, so the state is built now and the outputs follow on the
            // next position update.
            if (_firstCapture == null)
            {
                UpdateLineAndOrder();
                return;
            }

            double ownShipSpeed = _flightControlGroup.OwnShipSpeed.Data;
            double distanceFromFl0 = MathExtended.FindDistanceBetweenPositions(ownShipPos, _firstCapture.PlannedPosition);
            double distanceFrLastFl = MathExtended.FindDistanceBetweenPositions(ownShipPos, _lastCapture.PlannedPosition);
            double distanceFromNextImage = MathExtended.FindDistanceBetweenPositions(ownShipPos, _currentCapture.PlannedPosition);

            // Times are distance over speed in double arithmetic, so a speed of zero gives
            // infinity, or NaN when the distance is also zero, rather than throwing.
            double timeToNextImageSeconds = distanceFromNextImage / _flightControlGroup.OwnShipSpeed.Data;

            _flightViewGroup.TimeToNextImageDataEvent.Data = timeToNextImageSeconds;
            _flightViewGroup.TimeToLineStartDataEvent.Data = distanceFromFl0 / ownShipSpeed;
            _flightViewGroup.TimeToLineEndDataEvent.Data = distanceFrLastFl / ownShipSpeed;
            _flightViewGroup.DistanceToLineStartDataEvent.Data = distanceFromFl0;
            _flightViewGroup.DistanceToLineEndDataEvent.Data = distanceFrLastFl;
        }

        /// <summary>
        /// Sets the altitude and speed tolerance flags from the current position; from
        /// OnOwnshipPositionUpdate it is reached only with a current line.
        /// </summary>
        private void CalculateWithinTolerances(Position ownShipPosition)
        {
            if (_currentLine == null)
            {
                _flightControlGroup.AltitudeWithinTolerance.Data = false;
                _flightControlGroup.SpeedWithinTolerance.Data = false;
            }
            // When the displayed target altitude is not this line's height, altitude is flagged
            // out of tolerance and the speed flag is left as it was.
            if (_currentLine != null && _flightViewGroup.TargetAltitudeDataEvent.Data != _currentLine.Height)
            {
                _flightControlGroup.AltitudeWithinTolerance.Data = false;
                return;
            }

            // The band comes from CalcMaxMinAltitude; an altitude equal to either bound counts as
            // within.
            if (ownShipPosition.Altitude > _flightControlGroup.MaxAltitudeTolerance.Data
                || ownShipPosition.Altitude < _flightControlGroup.MinAltitudeTolerance.Data)
            {
                _flightControlGroup.AltitudeWithinTolerance.Data = false;
            }
            else
            {
                _flightControlGroup.AltitudeWithinTolerance.Data = true;
            }

            // A speed equal to the maximum counts as within.
            if (_flightControlGroup.OwnShipSpeed.Data > _flightControlGroup.MaxSpeedForCapture.Data)
            {
                _flightControlGroup.SpeedWithinTolerance.Data = false;
            }
            else
            {
                _flightControlGroup.SpeedWithinTolerance.Data = true;
            }
        }

        /// <summary>
        /// Publishes the signed turn from the current heading to the line's flight direction; it is
        /// 0 before initialization or without a line.
        /// </summary>
        private void CalculateHeadingDeviation()
        {
            if (!_flightControlGroup.IsProjectLoaded.Data || _currentLine == null || !_isInitializedAfterProlectLoad)
            {
                _flightViewGroup.HeadingDeviationDataEvent.Data = 0;
                return;
            }
            // heading of the line with the plane direction
            double _targetHeading = (_currentLine.Reversed
                ? _currentLine.GetGroundTrack() + 180
                : _currentLine.GetGroundTrack()) % 360;

            // current plane heading
            double _currentHeading = (_flightControlGroup.OwnShipHeading.Data) % 360;

            // Wrapped into -180 to 180, positive meaning the target lies clockwise. Target 10 with
            // heading 350 gives -340, so the result is 370 - 350 = 20; target 350 with heading 10
            // gives 340, minus 360 is -20.
            double _deviation = (_targetHeading - _currentHeading) % 360;
            if (_deviation > 180)
            {
                _deviation -= 360;
            }
            else if (_deviation < -180)
            {
                _deviation = (_targetHeading + 360) - _currentHeading;
            }

            _flightViewGroup.HeadingDeviationDataEvent.Data = _deviation;
        }

        // Calculates the minimum and maximum altitude based on the selected gsd tolerance and the allowed sidelap deviation
        private void CalcMaxMinAltitude()
        {
            if (_currentCapture == null || _currentLine == null || !_isInitializedAfterProlectLoad)
            {
                return;
            }

            // factor 10 is used, because otherwise, the altitude would not be correctly shown
            // there can be a factor of 10 diference for gsd between the ui and what is actually saved
            double gsd = Math.Max(_currentCapture.GSDMin,
                Math.Max(_currentCapture.GSD, _currentCapture.GSDMax));
            // Takes the largest of the capture's three GSD values, widened by the allowed GSD
            // percentage. GSD 1.0 at 10 % gives 1.1, times 10 is 11. With a 50 mm focal length and
            // 5 um pixels (0.005 mm), the maximum altitude is 11 * 50 / 0.005 / 1000 = 110 m.
            double allowedGsdDeviation = 1 + (_cameraSystemSettingsGroup.MaxAllowedGSD.Data / 100.0);
            double maxGSD = gsd * allowedGsdDeviation * 10; // cm/px
            double focalLengthMm = _cameraConfiguration.FocalLength; // mm
            double pixelSize = _cameraConfiguration.Sensor.PixelSizeUm / 1000; // Tranformed from um to mm
            double maxAltitude = maxGSD * focalLengthMm / pixelSize / 1000; // m
            _flightControlGroup.MaxAltitudeTolerance.Data = maxAltitude;

            // min alt
            double flightLineHeight = _currentLine.Height;
            // Minimum altitude is the line height reduced by the sidelap deviation percentage;
            // 1000 m at 10 % gives 900 m.
            double sidelapDeviation = _cameraSystemSettingsGroup.AllowedSidelapDeviation.Data / 100.0;
            double minAltitude = flightLineHeight * (1 - sidelapDeviation);
            _flightControlGroup.MinAltitudeTolerance.Data = minAltitude;
        }

        /// <summary>
        /// Publishes the capture distance tolerance as half the allowed sidelap share of the
        /// footprint width at the current altitude; skipped while the user has overridden it.
        /// </summary>
        private void CalcAllowedSideband()
        {
            if (_flightControlGroup.UserChangedCaptureDistanceTolerance.Data || !_isInitializedAfterProlectLoad)
            {
                return;
            }

            // Calculate gsd, widthAt gives us width in cm 
            double gsd = CalculateGSD(_flightControlGroup.OwnShipPosition.Data);
            // GSD 10 at 10000 pixels gives 10000 * 10 / 100 = 1000 m, and 10 % sidelap then gives
            // 0.5 * 0.1 * 1000 = 50.
            double widthAt = ((double)_cameraConfiguration.Sensor.PixelsWidth * gsd) / 100; // m
            double allowedSideDeviation = _cameraSystemSettingsGroup.AllowedSidelapDeviation.Data / 100.0;
            double halfCaptureDistance = Math.Round(0.5 * allowedSideDeviation * widthAt, 1);
            // Clamped to 20 to 500, so at altitude zero, where GSD is 0, the tolerance is 20.
            var truncatedCaptureDistance = Math.Min(Math.Max(halfCaptureDistance, 20), 500);
            _flightControlGroup.CaptureDistanceTolerance.Data = truncatedCaptureDistance;
        }

        /// <summary>
        /// Publishes the maximum capture speed as the lower of a frame-rate limit and a shutter
        /// limit.
        /// </summary>
        private void CalcMaxSpeed()
        {
            if (_currentCapture == null || _currentLine == null || !_isInitializedAfterProlectLoad)
            {
                return;
            }

            // Index of the capture flown just before the current one: one lower on a normal line,
            // one higher on a reversed line.
            int lastCapIndex = _currentLine.Captures.IndexOf(_currentCapture);
            if (!_currentLine.Reversed)
            {
                lastCapIndex--;
            }
            else
            {
                lastCapIndex++;
            }

            double maxAllowedSpeed = double.MaxValue;
            // The limit is that capture's DistanceToNext times the allowed frames per second, so
            // 40 and 2 give 80. Without a previous capture (first in flight order), only the
            // shutter limit applies.
            if (lastCapIndex > -1 && lastCapIndex < _currentLine.Captures.Count)
            {
                maxAllowedSpeed =
                    _currentLine.Captures[lastCapIndex].DistanceToNext * _cameraSystemSettingsGroup.MaxAllowedFPS.Data;
            }

            // The shutter limit is GSD at the current altitude times the bias over 100, so GSD 10
            // and bias 500 give 50, and min(50, 80) = 50 is published.
            int shutterSpeed = _cameraConfiguration.ShutterSpeedBias;
            double maxSpeed = CalculateGSD(_flightControlGroup.OwnShipPosition.Data) * shutterSpeed / 100;

            _flightViewGroup.MaxSpeedForCaptureDataEvent.Data = Math.Min(maxSpeed, maxAllowedSpeed);
        }

        /// <summary>
        /// GSD from altitude, pixel size (um to mm) and focal length, times 100, and 0 before
        /// initialization. At 1000 m with 5 um pixels and 50 mm, 1000 * 0.005 / 50 * 100 = 10.
        /// </summary>
        private double CalculateGSD(Position pos)
        {
            if (!_isInitializedAfterProlectLoad)
            {
                return 0;
            }

            var configuration = _cameraConfiguration;
            double pixelSize = (configuration.Sensor.PixelSizeUm / 1000);
            return pos.Altitude * pixelSize / configuration.FocalLength * 100;
        }

        /// <summary>
        /// Dispatcher Timer responsible for checking approaching capture in regards to bearing and distance to it
        /// </summary>
        private void StartCheckingForApproachedCapture()
        {
            // Created once with FindApproachedCapture attached; the stop method nulls it, so the
            // next start builds a new timer.
            if (_approachCapTimer == null)
            {
                _approachCapTimer = new DispatcherTimer();
                _approachCapTimer.Tick += FindApproachedCapture;
                _approachCapTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            }

            // Every start sets 3 ms; the kOnFlightLine branch changes it to 500 ms or 2 s when
            // that event arrives.
            _approachCapTimer.Interval = new TimeSpan(0, 0, 0, 0, 3);
            _approachCapTimer.Start();
        }

        private void StopCheckingForApproachedCapture()
        {
            if (_approachCapTimer != null)
            {
                _approachCapTimer.Stop();
                _approachCapTimer = null;
            }
        }

        /// <summary>
        /// Checking for an approaching capture with a bearing smaller than 120 angle and with the lowest distance
        /// </summary>
        private void FindApproachedCapture(object sender, EventArgs e)
        {
            // Tick handler that finds the nearest capture of the current line within 120 degrees
            // of the heading. It selects that capture in the flight plan and publishes its
            // OriginalIndex, or -1 if none qualifies.
            if (!_flightControlGroup.IsProjectLoaded.Data)
            {
                return;
            }

            if (_currentLine == null)
            {
                return;
            }

            double lowestDistance = double.MaxValue;
            int approachedCapture = -1;

            // The query only enumerates the captures in list order; nothing is sorted.
            var sortedCaptures =
                from capture in _currentLine.Captures
                select capture;

            foreach (var capture in sortedCaptures)
            {
                Position ownShipPos = _flightControlGroup.OwnShipPosition.Data;
                double ownShipHeading = (_flightControlGroup.OwnShipHeading.Data + 360) % 360;

                double distance = MathExtended.FindDistanceBetweenPositions(ownShipPos, capture.PlannedPosition);
                double bearing =
                    (MathExtended.CalculateBearing(ownShipPos, capture.PlannedPosition) + 360) % 360;

                // The angle between heading and bearing is taken both ways round the circle, and
                // the capture qualifies if either is under 120. Heading 350 with bearing 20 gives
                // 330 and 30, so it qualifies.
                double angleDiff = Math.Max(ownShipHeading, bearing) - Math.Min(ownShipHeading, bearing);
                double angleDiffMax = Math.Min(ownShipHeading, bearing) + 360 - Math.Max(ownShipHeading, bearing);

                if ((angleDiff < 120 || angleDiffMax < 120)
                    && distance < lowestDistance)
                {
                    lowestDistance = distance;
                    // OriginalIndex is kept rather than the list position, since reversing the
                    // line reorders the list.
                    approachedCapture = capture.OriginalIndex;
                }
            }

            var flightPlan = _flightPlan;
            var selectedCapture = flightPlan.GetSelectedCapture();

            if (selectedCapture != null && approachedCapture != -1 && selectedCapture.OriginalIndex != approachedCapture)
            {
                // SelectCaptureFromSelectedLineByIndex takes a list position, so the OriginalIndex
                // is mapped back to where that capture now sits.
                int capIndex = _currentLine.Captures.FindIndex(cap => cap.OriginalIndex == approachedCapture);
                flightPlan.SelectCaptureFromSelectedLineByIndex(capIndex);
            }

            _flightControlGroup.ApproachedCaptureOnLine.Data = approachedCapture;

            // While on the line, the limits follow the newly approached capture.
            if (_flightControlGroup.OwnShipOnFlightLine.Data)
            {
                CalcAllowedSideband();
                CalcMaxMinAltitude();
                CalcMaxSpeed();
            }
        }

        // We check for lines to reverse each 3 seconds
        private void StartCheckingForLineOrder()
        {
            // Created once with DispatcherTimerTick attached and a 3 second interval.
            if (_dispatcherTimer == null)
            {
                _dispatcherTimer = new DispatcherTimer();
                _dispatcherTimer.Tick += DispatcherTimerTick;
                _dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 3);
            }

            _dispatcherTimer.Start();

            // Same conditions as UpdateLineAndOrder; the list is rebuilt on each start, so it
            // follows the current flight plan.
            if (_flightControlGroup.IsProjectLoaded.Data  // Not doing anything unless a project is loaded
                && _flightModeSettingsGroup.IsSimulationActive.Data // SimMode only
                && _flightModeSettingsGroup.AutoSelectLinesByDistance.Data  // Enabled by user
                && _flightModeSettingsGroup.SimGpsPort.Data == GpsPortType.FromGpsLogFile)  // Only while simulating within AOI 
            {
                // --- Update Line Start/End positions list
                lock (_linesLookupCapturesListLock)
                {
                    _linesLookupCapturesList = _flightPlan.GetAllLinesFirstAndLastCaptures();
                }
            }
        }

        /// <summary>
        /// Also drops the lookup list, so UpdateSelectedFlightLine does nothing until the next
        /// start.
        /// </summary>
        private void StopCheckingForLineReverse()
        {
            if (_dispatcherTimer != null)
            {
                _dispatcherTimer.Stop();
                _dispatcherTimer = null;
            }

            lock (_linesLookupCapturesListLock)
            {
                _linesLookupCapturesList = null;
            }
        }

        /// <summary>
        /// Line order is re-evaluated only while the plane is off the flight line, so this timer
        /// never reverses or reselects mid-line.
        /// </summary>
        private void DispatcherTimerTick(object sender, EventArgs e)
        {
            if (_flightControlGroup.IsProjectLoaded.Data && !_flightControlGroup.OwnShipOnFlightLine.Data)
            {
                UpdateLineAndOrder();
            }
        }

        // Cleanup
        protected override void OnTerminate()
        {
            // Timers stop first, then the same event and id pairs as in the constructor are
            // unsubscribed.
            StopCheckingForLineReverse();
            StopCheckingForApproachedCapture();

            // Flight control events
            _flightControlGroup.CurrentFlightLine
                .Unsubscribe(DataEventDispatcher, (Int32)EventID.kFightLineSelected);
            _flightViewGroup.CurrentImageNoDataEvent
                .Unsubscribe(DataEventDispatcher, (Int32)EventID.kCaptureSelected);
            _flightControlGroup.OwnShipHeading
                .Unsubscribe(DataEventDispatcher, (Int32)EventID.kOwnShipHeading);
            _flightControlGroup.IsProjectLoaded
                .Unsubscribe(DataEventDispatcher, (Int32)EventID.kOnProjectLoaded);
            _flightControlGroup.OwnShipPosition
                .Unsubscribe(DataEventDispatcher, (Int32)EventID.kOwnShipPosition);
            _flightControlGroup.OwnShipOnFlightLine
                .Unsubscribe(DataEventDispatcher, (Int32)EventID.kOnFlightLine);
            _flightControlGroup.IsProjectLoaded
                .Unsubscribe(DataEventDispatcher, (Int32)EventID.kProjectLoaded);
            _flightControlGroup.UserChangedCaptureDistanceTolerance
                .Unsubscribe(DataEventDispatcher, (Int32)EventID.kUserOverrideHorizontalCaptureDistance);

            // Camera control events
            _cameraSystemSettingsGroup.MaxAllowedFPS
                .Unsubscribe(DataEventDispatcher, (Int32)EventID.kUserMaxFps);
            _cameraSystemSettingsGroup.MaxAllowedGSD
                .Unsubscribe(DataEventDispatcher, (Int32)EventID.kUserMaxGSD);
            _cameraSystemSettingsGroup.AllowedSidelapDeviation
                .Unsubscribe(DataEventDispatcher, (Int32)EventID.kMaxAllowedSidelap);
            _cameraSystemSettingsGroup.ShutterSpeedBiasChanged
                .Unsubscribe(DataEventDispatcher, (Int32)EventID.kUserMaxFps);

            // From here on, HandleDataEvent ignores any further events.
            _isRunning = false;
        }
    }
}
