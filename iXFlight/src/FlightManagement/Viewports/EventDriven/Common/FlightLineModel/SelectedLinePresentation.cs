/*
 * Draws the selected flight line as a purple polyline from an extended start point through each
 * planned capture to an extended end point, with a tolerance corridor of polygons around it, and
 * keeps both in step with settings events. DrawShapes cancels any earlier draw, rebuilds the line
 * on the calling thread and hands the corridor to a task, which redraws only when a settings
 * snapshot differs from the last drawn one. The corridor is an unfilled cap at each extension plus
 * a filled body over the captures, built on parallel tasks that share lock-guarded lists. Handlers
 * route events to redraws, width or color updates, or visibility changes.
 */
using VelvaTo.FlightManagement.Helpers;
using VelvaTo.Utils;
using System.Windows.Media;
using Color = SolviZa.Color;
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Common.PositionedModels.CaptureModel;
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using iXFlight.FlightManagement.Viewports.Common.TerralensExtended;
using iXFlight.Utils;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace iXFlight.FlightManagement.Viewports.EventDriven.Common.FlightLineModel
{
    /// <summary>
    /// Every shape it draws, the polyline and all corridor polygons, is added to and removed from
    /// this presentation, and _lock guards the shape lists shared by the event thread and the
    /// corridor tasks.
    /// </summary>
    internal sealed class SelectedLinePresentation : IXBasicPresentation, IDataEventHandler
    {
        /// <summary>
        /// Client ids handed to each subscription and read back as clientId in HandleDataEvent;
        /// several sources can share one id, as both corridor colors do with kSwitchColor, so a
        /// change to either runs the same handler.
        /// </summary>
        private enum EventId
        {
            kCaptureDisTolerance = 1,
            kLineExtension = 2,
            kFlightLineSelected = 3,
            kZoomedViewChange = 4,
            kFlightLineReversed = 5,
            kOnProjectLoaded = 6,
            kDisplayMode = 7,
            kFlightLineWidth = 8,
            kSwitchColor = 9,
        }
        private readonly TerralensViewsEventGroup _terralensViewsGroup;
        private readonly FlightControlEventGroup _flightControlGroup;
        private readonly UserDisplayEventGroup _userDisplayGroup;
        private readonly ViewportSpecificEventGroup _viewportSpecificEventGroup;
        /// <summary>
        /// Routes every subscribed event to HandleDataEvent through the dispatcher given to the
        /// constructor; created in SubscribeToDataEvents and set to null after unsubscribing.
        /// </summary>
        private DataEventDispatcher _dataEventDispatcher;

        /// <summary>
        /// Monitor locks are reentrant, so DrawTolerancePolygon can take this lock again while
        /// DrawNewCorridorIfNeeded already holds it.
        /// </summary>
        private readonly object _lock = new();
        private FlightLine _line;

        /// <summary>
        /// Extended end points of the line, null until the first line draw; the corridor builders
        /// read them too, so the line must be computed before the corridor task starts.
        /// </summary>
        private Position _inFlightStartPoint;
        private Position _inFlightEndPoint;
        /// <summary>
        /// The polyline currently added to the presentation; each redraw replaces it instead of
        /// editing its points.
        /// </summary>
        private SolviZa.GeoPolyline _flightLine;

        /// <summary>
        /// Border polygons, kept apart so width and border color updates reach only them.
        /// </summary>
        private readonly List<SolviZa.GeoPolygon> _imageToleranceBorderPolygons;
        /// <summary>
        /// Filled polygons, kept apart for inside color updates.
        /// </summary>
        private readonly List<SolviZa.GeoPolygon> _imageToleranceFillPolygons;
        /// <summary>
        /// Every border and fill polygon currently added, used to remove the old corridor and to
        /// switch visibility in one pass.
        /// </summary>
        private readonly List<SolviZa.GeoPolygon> _allPolygons;
        /// <summary>
        /// Settings of the last corridor drawn, compared in DrawNewCorridorIfNeeded to skip
        /// redundant redraws.
        /// </summary>
        private LastDrawnCorridorSetup _lastDrawnCorridorSetup;
        /// <summary>
        /// Copied into each new polygon at creation and changed through SetVisibilityToAllPolygons,
        /// so polygons built later match the current display and zoom state.
        /// </summary>
        private bool _tolerancePolygonVisible;

        /// <summary>
        /// Sideways offset applied to every corridor point; refreshed from the event group before a
        /// tolerance redraw because the builders read this field.
        /// </summary>
        double _captureTolerance;

        private bool _disposed;
        /// <summary>
        /// Sources for draws started by DrawShapes; each new draw cancels those still running.
        /// </summary>
        private readonly List<CancellationTokenSource> _cancellationTokens;
        /// <summary>
        /// Sources found already canceled, waiting for the continuation in RunTask to dispose them
        /// and drop them from _cancellationTokens.
        /// </summary>
        private readonly List<CancellationTokenSource> _canceledCancellationTokens;

        /// <summary>
        /// The lists must exist before DrawShapes, since the corridor task it starts adds polygons
        /// to them; the first draw runs before subscribing, so no event can start a competing draw
        /// during construction.
        /// </summary>
        public SelectedLinePresentation(Dispatcher dispatcher, FlightLine line, TerralensViewsEventGroup terralensViewsGroup,
            FlightControlEventGroup flightControlGroup, UserDisplayEventGroup userDisplayGroup, ViewportSpecificEventGroup viewportSpecificEventGroup)
        {
            _captureTolerance = flightControlGroup.CaptureDistanceTolerance.Data;
            _flightControlGroup = flightControlGroup;
            _terralensViewsGroup = terralensViewsGroup;
            _userDisplayGroup = userDisplayGroup;
            _viewportSpecificEventGroup = viewportSpecificEventGroup;
            _line = line;

            _cancellationTokens = new List<CancellationTokenSource>();
            _canceledCancellationTokens = new List<CancellationTokenSource>();

            _imageToleranceBorderPolygons = new List<SolviZa.GeoPolygon>();
            _imageToleranceFillPolygons = new List<SolviZa.GeoPolygon>();
            _allPolygons = new List<SolviZa.GeoPolygon>();

            // Both flags true; _inFlightStartPoint is still null, so the endpoints would be
            // computed in any case on this first call.
            DrawShapes(true, true);
            SubscribeToDataEvents(dispatcher);
            Visibility = true;
        }

        #region Draw corridor
        /// <summary>
        /// Single entry point for redraws. The line is rebuilt synchronously, so a cancellation
        /// thrown there lands in this catch and is logged; the corridor runs on a task with the
        /// same token, and its exceptions do not reach this catch.
        /// </summary>
        private void DrawShapes(bool updateLineExtension, bool updateCorridor)
        {
            CancellationToken token;
            try
            {
                token = GetTokenForNewTaskAndCancelPrevious();
                DrawSelectedLineWithExtension(updateLineExtension, token);
                RunTask(() => DrawNewCorridorIfNeeded(updateCorridor, token), token);
            }
            catch (Exception)
            {
                Logger.LogDebug("SelectedLinePresentation: Draw shapes canceled");
            }
        }

        /// <summary>
        /// With updateLineExtension false the stored endpoints are reused, unless they are still
        /// null. The token checks between steps let a newer DrawShapes stop this one by throwing
        /// OperationCanceledException up to DrawShapes.
        /// </summary>
        private void DrawSelectedLineWithExtension(bool updateLineExtension, CancellationToken token)
        {
            //Line extension update can happen only when the UpdateSelectedLinePresentation ir triggered so it's safe to break early
            if (!updateLineExtension && _inFlightStartPoint != null)
                return;

            token.ThrowIfCancellationRequested();
            // Distance mode passes the configured length directly; the other mode derives a
            // distance from time and speed.
            if (_terralensViewsGroup.LineExtensionUnits.Data == LineExtensionBy.Distance)
            {
                var distanceInMeters = _terralensViewsGroup.LineExtensionLength.Data;
                // GetExtendedPoints writes both endpoints through the ref arguments, overwriting
                // the previous ones.
                _line.GetExtendedPoints(distanceInMeters, ref _inFlightStartPoint, ref _inFlightEndPoint);
            }
            else
            {
                // Speed is converted to metres per second first, so a time of 10 with a speed that
                // converts to 50 m/s passes 500 to GetExtendedPoints.
                var speedInMeterPerSecond = StandardToUiUnitConverter.GetSpeedInMeterPerSecond(_terralensViewsGroup.LineExtensionSpeed.Data, _terralensViewsGroup.LineExtensionSpeedUnit.Data);
                var distanceInMeters = _terralensViewsGroup.LineExtensionTime.Data * speedInMeterPerSecond;
                _line.GetExtendedPoints(distanceInMeters, ref _inFlightStartPoint, ref _inFlightEndPoint);
            }

            token.ThrowIfCancellationRequested();
            // Creating selected flight line (purple)
            lock (_lock)
            {
                // Removing before adding keeps a single selected line in the presentation across
                // redraws.
                if (_flightLine != null)
                    Remove(_flightLine);
                _flightLine = new SolviZa.GeoPolyline();
                add(_flightLine);

                token.ThrowIfCancellationRequested();
                // Points are appended while the lock is still held, so another draw cannot remove
                // or replace this polyline mid-build.
                BuildFlightLinePoints(_line, _inFlightStartPoint, _inFlightEndPoint, token);

                _flightLine.PrimitiveColor = new Color(255, 0, 255); //purple
                _flightLine.LineWidth = _viewportSpecificEventGroup.FlightLineWidth.Data;
                _flightLine.Style = new SolviZa.BasicLine();
            }
        }

        /// <summary>
        /// For N captures the polyline receives N + 2 points: the extended start, each planned
        /// position in capture order, then the extended end.
        /// </summary>
        private void BuildFlightLinePoints(FlightLine line, Position inFlightStartPoint, Position inFlightEndPoint, CancellationToken token)
        {
            // With no captures the freshly added polyline stays empty.
            if (_flightLine == null || line == null || line.Captures.Count < 1)
                return;

            // Add the start extended point
            _flightLine.append(new SolviZa.LatLongPoint(new SolviZa.DegreeAngle(inFlightStartPoint.Latitude),
                new SolviZa.DegreeAngle(inFlightStartPoint.Longitude)));

            // Add the planned flight positions
            foreach (var capture in line.Captures)
            {
                token.ThrowIfCancellationRequested();
                var point = new SolviZa.LatLongPoint(new SolviZa.DegreeAngle(capture.PlannedPosition.Latitude),
                    new SolviZa.DegreeAngle(capture.PlannedPosition.Longitude));
                _flightLine.append(point);
            }

            // Add the end extended point
            _flightLine.append(new SolviZa.LatLongPoint(new SolviZa.DegreeAngle(inFlightEndPoint.Latitude),
                new SolviZa.DegreeAngle(inFlightEndPoint.Longitude)));
        }

        /// <summary>
        /// Runs on the corridor task. Snapshots the current tolerance and extension settings and
        /// redraws only when LastDrawnCorridorSetup.Equals reports a change, which ignores small
        /// differences.
        /// </summary>
        private void DrawNewCorridorIfNeeded(bool updateCorridor, CancellationToken token)
        {
            lock (_lock)
            {
                // Line-only redraws pass false and leave the existing corridor untouched.
                if (!updateCorridor)
                    return;

                var newSetup = new LastDrawnCorridorSetup(_line.ID, _flightControlGroup.CaptureDistanceTolerance.Data, _terralensViewsGroup.LineExtensionUnits.Data,
                    _terralensViewsGroup.LineExtensionLength.Data, _terralensViewsGroup.LineExtensionTime.Data, _terralensViewsGroup.LineExtensionSpeed.Data);
                // A stored setup with line id 0 never counts as a match, so the corridor is drawn
                // whenever no real setup has been stored yet.
                if (_lastDrawnCorridorSetup.LineId.Id != 0 && _lastDrawnCorridorSetup.Equals(newSetup))
                    return;

                _lastDrawnCorridorSetup = newSetup;
                DrawTolerancePolygon(token);
            }
        }
        /// <summary>
        /// Removes the previous corridor, sets visibility for the current display mode, then starts
        /// the rebuild; returns at once after Dispose. The inner catch covers only starting the
        /// build tasks, because the polygons themselves are built on separate tasks.
        /// </summary>
        private void DrawTolerancePolygon(CancellationToken token)
        {
            try
            {
                if (_disposed) return;
                token.ThrowIfCancellationRequested();

                lock (_lock)
                {
                    // Clean previous elements
                    foreach (var polygon in _allPolygons) Remove(polygon);
                    _imageToleranceBorderPolygons.Clear();
                    _imageToleranceFillPolygons.Clear();
                    _allPolygons.Clear();
                }

                // Called with the lists just cleared, so this chiefly sets
                // _tolerancePolygonVisible, which the new polygons then copy at creation.
                ToggleDisplayMode(_viewportSpecificEventGroup.UserDisplayMode.Data);

                try
                {
                    // Rebuild the image capture corridor polygon
                    BuildTolerancePolygonPoints(_line, _inFlightStartPoint, _inFlightEndPoint, _line.Captures, token);
                }
                catch (Exception)
                {
                    Logger.LogDebug($"SelectedLinePresentation: canceled corridor drawing for line {_line.ID}");
                }
            }
            catch (Exception e)
            {
                Logger.LogDebug($"SelectedLinePresentation: DrawTolerancePolygon failed or canceled for line {_line.ID} - {e.Message}");
            }
        }

        /// <summary>
        /// Starts both parts of the corridor without waiting for them, so caps and body may add
        /// their polygons in either order; CreateGeoPolygon serializes the list updates.
        /// </summary>
        private void BuildTolerancePolygonPoints(FlightLine line, Position inFlightStartPoint, Position inFlightEndPoint, List<Capture> captures, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            // Without captures there is no first or last capture position to anchor the caps, so
            // nothing is drawn.
            if (line.Captures.Count == 0)
                return;

            // Run parallel tasks for drawing in the corridor polygons from start/end and inside the flightline
            Task.Run(() => BuildTolerancePolygonExtension(line, inFlightStartPoint, inFlightEndPoint, token), token);
            Task.Run(() => BuildTolerancePolygonOfLine(captures, token), token);
        }

        /// <summary>
        /// Builds the two unfilled caps: one from the extended start to the first capture, one from
        /// the last capture to the extended end. Each cap has two points offset by
        /// _captureTolerance along track + 90 and two along track + 270, one pair at each end of
        /// the cap.
        /// </summary>
        private void BuildTolerancePolygonExtension(FlightLine line, Position inFlightStartPoint, Position inFlightEndPoint, CancellationToken token)
        {
            try
            {
                // Draw tolerance polygon at the beginning of the line
                var groundTrack = line.GetGroundTrack();
                List<SolviZa.GeoPoint> pointsR = new();
                List<SolviZa.GeoPoint> pointsL = new();

                Position calculatePositionR = VelvaTo.Utils.MathExtended.CalculatePointWithDisplacement(inFlightStartPoint, groundTrack + 90, _captureTolerance);
                pointsR.Add(new SolviZa.LatLongPoint(
                    new SolviZa.DegreeAngle(calculatePositionR.Latitude), new SolviZa.DegreeAngle(calculatePositionR.Longitude)));

                Position calculatePositionFp = VelvaTo.Utils.MathExtended.CalculatePointWithDisplacement(line.GetFirstCapturePosition(), groundTrack + 90, _captureTolerance);
                pointsR.Add(new SolviZa.LatLongPoint(
                    new SolviZa.DegreeAngle(calculatePositionFp.Latitude), new SolviZa.DegreeAngle(calculatePositionFp.Longitude)));

                Position calculatePositionL = VelvaTo.Utils.MathExtended.CalculatePointWithDisplacement(inFlightStartPoint, groundTrack + 270, _captureTolerance);
                pointsL.Add(new SolviZa.LatLongPoint(
                    new SolviZa.DegreeAngle(calculatePositionL.Latitude), new SolviZa.DegreeAngle(calculatePositionL.Longitude)));

                Position calculatePositionLp = VelvaTo.Utils.MathExtended.CalculatePointWithDisplacement(line.GetFirstCapturePosition(), groundTrack + 270, _captureTolerance);
                pointsL.Add(new SolviZa.LatLongPoint(
                    new SolviZa.DegreeAngle(calculatePositionLp.Latitude), new SolviZa.DegreeAngle(calculatePositionLp.Longitude)));

                // Important here to reverse left so we can create the polygon correctly
                pointsL.Reverse();
                // Right points run forward and reversed left points run back, so the four vertices
                // go around the cap as a ring (start-right, first-right, first-left, start-left)
                // instead of crossing from one side to the other.
                CreateGeoPolygon(pointsR, pointsL, false, token);

                // Reset both lists to be used to create the next border polygon
                pointsR = new List<SolviZa.GeoPoint>();
                pointsL = new List<SolviZa.GeoPoint>();

                // Draw tolerance polygon at the end of the line
                Position calculateLPositionR = VelvaTo.Utils.MathExtended.CalculatePointWithDisplacement(line.GetLastCapturePosition(), groundTrack + 90, _captureTolerance);
                pointsR.Add(new SolviZa.LatLongPoint(
                    new SolviZa.DegreeAngle(calculateLPositionR.Latitude), new SolviZa.DegreeAngle(calculateLPositionR.Longitude)));

                Position calculateLPositionL = VelvaTo.Utils.MathExtended.CalculatePointWithDisplacement(line.GetLastCapturePosition(), groundTrack + 270, _captureTolerance);
                pointsL.Add(new SolviZa.LatLongPoint(
                    new SolviZa.DegreeAngle(calculateLPositionL.Latitude), new SolviZa.DegreeAngle(calculateLPositionL.Longitude)));

                Position calculateEndPointR = VelvaTo.Utils.MathExtended.CalculatePointWithDisplacement(inFlightEndPoint, groundTrack + 90, _captureTolerance);
                pointsR.Add(new SolviZa.LatLongPoint(
                    new SolviZa.DegreeAngle(calculateEndPointR.Latitude), new SolviZa.DegreeAngle(calculateEndPointR.Longitude)));

                Position calculateEndPointL = VelvaTo.Utils.MathExtended.CalculatePointWithDisplacement(inFlightEndPoint, groundTrack + 270, _captureTolerance);
                pointsL.Add(new SolviZa.LatLongPoint(
                    new SolviZa.DegreeAngle(calculateEndPointL.Latitude), new SolviZa.DegreeAngle(calculateEndPointL.Longitude)));

                // Important here to reverse left so we can create the polygon correctly
                pointsL.Reverse();
                // The end cap follows the same ring order: last-right, end-right, end-left,
                // last-left.
                CreateGeoPolygon(pointsR, pointsL, false, token);
            }
            catch (Exception e)
            {
                // Any failure, cancellation included, stops only the caps; the body task runs
                // independently.
                Logger.LogDebug($"SelectedLinePresentation: BuildTolerancePolygonExtension failed. {e.Message}");
            }
        }
        /// <summary>
        /// Builds the filled body: one offset point per capture on each side, then a single polygon
        /// out along one side and back along the other. With three captures this gives six
        /// vertices, R1 R2 R3 L3 L2 L1. Unlike the caps, a cancellation here is not caught inside
        /// the method.
        /// </summary>
        private void BuildTolerancePolygonOfLine(IEnumerable<Capture> captures, CancellationToken token)
        {
            List<SolviZa.GeoPoint> pointsR = new();
            List<SolviZa.GeoPoint> pointsL = new();

            var groundTrack = _line.GetGroundTrack();
            foreach (var capture in captures)
            {
                token.ThrowIfCancellationRequested();

                Position calculatePositionR = VelvaTo.Utils.MathExtended.CalculatePointWithDisplacement(capture.PlannedPosition, groundTrack + 90, _captureTolerance);
                Position calculatePositionL = VelvaTo.Utils.MathExtended.CalculatePointWithDisplacement(capture.PlannedPosition, groundTrack + 270, _captureTolerance);

                pointsR.Add(new SolviZa.LatLongPoint(
                    new SolviZa.DegreeAngle(calculatePositionR.Latitude), new SolviZa.DegreeAngle(calculatePositionR.Longitude)));

                pointsL.Add(new SolviZa.LatLongPoint(
                    new SolviZa.DegreeAngle(calculatePositionL.Latitude), new SolviZa.DegreeAngle(calculatePositionL.Longitude)));
            }

            // Important here to reverse left so we can create the polygon correctly
            pointsL.Reverse();
            CreateGeoPolygon(pointsR, pointsL, true, token);
        }

        // Draw polygon and also add it to the overlay manager
        private void CreateGeoPolygon(List<SolviZa.GeoPoint> pointsR, List<SolviZa.GeoPoint> pointsL, bool withFillColor, CancellationToken token)
        {
            // Both polygons receive the same ordered points outside the lock, since building them
            // is the slow part; the second is used only when withFillColor is set and is otherwise
            // dropped.
            SolviZa.GeoPolygon polygon = new();
            SolviZa.GeoPolygon filledPolygon = new();
            foreach (var p in pointsR)
            {
                token.ThrowIfCancellationRequested();
                polygon.append(p);
                if (withFillColor) filledPolygon.append(p);
            }
            foreach (var p in pointsL)
            {
                token.ThrowIfCancellationRequested();
                polygon.append(p);
                if (withFillColor) filledPolygon.append(p);
            }
            // Lock only when editing the shared presentations, since the point measurements can be draw/timely consuming

            lock (_lock)
            {
                // Registered in both lists so later width, color and visibility updates reach it.
                _imageToleranceBorderPolygons.Add(polygon);
                _allPolygons.Add(polygon);

                var borderColor = _terralensViewsGroup.FlightCorridorBorderColor.Data;
                polygon.PrimitiveColor = new Color(borderColor.R, borderColor.G, borderColor.B, borderColor.A);
                // Note: 0 cannot be used in this version of norraria to draw border
                polygon.EdgeWidth = _viewportSpecificEventGroup.FlightLineWidth.Data;
                // Takes the current flag, so a polygon created after a visibility switch still
                // matches the others.
                polygon.Visibility = _tolerancePolygonVisible;

                add(polygon);
                sendToBack(polygon);
                // Only the body calls this with true; the caps get a border alone.
                if (withFillColor)
                {
                    _imageToleranceFillPolygons.Add(filledPolygon);
                    _allPolygons.Add(filledPolygon);

                    var insideColor = _terralensViewsGroup.FlightCorridorInsideColor.Data;
                    filledPolygon.FillColor = new Color(insideColor.R, insideColor.G, insideColor.B, insideColor.A);
                    filledPolygon.Fill = new SolviZa.BasicFill(SolviZa.BasicFill.BasicFillType.BASIC_FILL_SOLID);
                    filledPolygon.Visibility = _tolerancePolygonVisible;

                    add(filledPolygon);
                    sendToBack(filledPolygon);
                }
            }
        }

        #endregion

        #region Data events

        /// <summary>
        /// Every subscribed source funnels into HandleDataEvent at Normal priority, identified by
        /// its EventId as client id.
        /// </summary>
        private void SubscribeToDataEvents(Dispatcher dispatcher)
        {
            _dataEventDispatcher = new DataEventDispatcher(this, dispatcher, DispatcherPriority.Normal); //dispatch on main thread with update after
            _flightControlGroup.CaptureDistanceTolerance.Subscribe(_dataEventDispatcher, (int)EventId.kCaptureDisTolerance);

            // All four extension settings share one id. Any of them triggers the same redraw of
            // the line and the corridor.
            _terralensViewsGroup.LineExtensionUnits.Subscribe(_dataEventDispatcher, (int)EventId.kLineExtension);
            _terralensViewsGroup.LineExtensionLength.Subscribe(_dataEventDispatcher, (int)EventId.kLineExtension);
            _terralensViewsGroup.LineExtensionSpeed.Subscribe(_dataEventDispatcher, (int)EventId.kLineExtension);
            _terralensViewsGroup.LineExtensionTime.Subscribe(_dataEventDispatcher, (int)EventId.kLineExtension);

            // Selection, reversal and project load all end in UpdateSelectedLinePresentation.
            _flightControlGroup.CurrentFlightLine.Subscribe(_dataEventDispatcher, (int)EventId.kFlightLineSelected);
            _flightControlGroup.FlightLineReversed.Subscribe(_dataEventDispatcher, (int)EventId.kFlightLineReversed);
            _userDisplayGroup.OnProjectLoaded.Subscribe(_dataEventDispatcher, (int)EventId.kOnProjectLoaded);

            _terralensViewsGroup.ActiveZoomMode.Subscribe(_dataEventDispatcher, (int)EventId.kZoomedViewChange);

            _viewportSpecificEventGroup.UserDisplayMode.Subscribe(_dataEventDispatcher, (int)EventId.kDisplayMode);

            _viewportSpecificEventGroup.FlightLineWidth.Subscribe(_dataEventDispatcher, (int)EventId.kFlightLineWidth);
            _terralensViewsGroup.FlightCorridorInsideColor.Subscribe(_dataEventDispatcher, (int)EventId.kSwitchColor);
            _terralensViewsGroup.FlightCorridorBorderColor.Subscribe(_dataEventDispatcher, (int)EventId.kSwitchColor);
        }
        /// <summary>
        /// Each Unsubscribe pairs with a Subscribe above using the same source and id.
        /// </summary>
        private void UnsubscribeToDataEvents()
        {
            _flightControlGroup.CaptureDistanceTolerance.Unsubscribe(_dataEventDispatcher, (int)EventId.kCaptureDisTolerance);

            _terralensViewsGroup.LineExtensionUnits.Unsubscribe(_dataEventDispatcher, (int)EventId.kLineExtension);
            _terralensViewsGroup.LineExtensionLength.Unsubscribe(_dataEventDispatcher, (int)EventId.kLineExtension);
            _terralensViewsGroup.LineExtensionSpeed.Unsubscribe(_dataEventDispatcher, (int)EventId.kLineExtension);
            _terralensViewsGroup.LineExtensionTime.Unsubscribe(_dataEventDispatcher, (int)EventId.kLineExtension);

            _flightControlGroup.CurrentFlightLine.Unsubscribe(_dataEventDispatcher, (int)EventId.kFlightLineSelected);
            _flightControlGroup.FlightLineReversed.Unsubscribe(_dataEventDispatcher, (int)EventId.kFlightLineReversed);
            _userDisplayGroup.OnProjectLoaded.Unsubscribe(_dataEventDispatcher, (int)EventId.kOnProjectLoaded);

            _terralensViewsGroup.ActiveZoomMode.Unsubscribe(_dataEventDispatcher, (int)EventId.kZoomedViewChange);

            _viewportSpecificEventGroup.UserDisplayMode.Unsubscribe(_dataEventDispatcher, (int)EventId.kDisplayMode);

            _viewportSpecificEventGroup.FlightLineWidth.Unsubscribe(_dataEventDispatcher, (int)EventId.kFlightLineWidth);
            _terralensViewsGroup.FlightCorridorInsideColor.Unsubscribe(_dataEventDispatcher, (int)EventId.kSwitchColor);
            _terralensViewsGroup.FlightCorridorBorderColor.Unsubscribe(_dataEventDispatcher, (int)EventId.kSwitchColor);

            _dataEventDispatcher = null;
        }

        // Primarily used to change the color live
        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            // Events that arrive after Dispose are ignored.
            if (_disposed)
                return;

            switch (clientId)
            {
                // The field is refreshed first because the polygon builders read _captureTolerance
                // rather than the event group; false keeps the line and only the corridor is
                // rechecked.
                case (int)EventId.kCaptureDisTolerance:
                    _captureTolerance = _flightControlGroup.CaptureDistanceTolerance.Data;
                    DrawShapes(false, true);
                    break;
                case (int)EventId.kLineExtension:
                    // An extension change redraws the line and the corridor.
                    DrawShapes(true, true);
                    break;
                case (int)EventId.kFlightLineSelected:
                case (int)EventId.kFlightLineReversed:
                case (int)EventId.kOnProjectLoaded:
                    // All three read the current line from the event group, whichever one raised
                    // the event.
                    UpdateSelectedLinePresentation(_flightControlGroup.CurrentFlightLine.Data);
                    break;
                case (int)EventId.kZoomedViewChange:
                    ToggleByZoomMode(_terralensViewsGroup.ActiveZoomMode.Data);
                    break;
                case (int)EventId.kDisplayMode:
                    ToggleDisplayMode(_viewportSpecificEventGroup.UserDisplayMode.Data);
                    break;
                case (int)EventId.kFlightLineWidth:
                    // Width applies to the line and to border polygons only; fill polygons have no
                    // edge to resize.
                    _flightLine.LineWidth = _viewportSpecificEventGroup.FlightLineWidth.Data;
                    lock (_lock)
                    {
                        foreach (var polygon in _imageToleranceBorderPolygons)
                        {
                            // Note: 0 cannot be used in this version of norraria to draw border
                            polygon.EdgeWidth = _viewportSpecificEventGroup.FlightLineWidth.Data;
                        }
                    }
                    break;
                case (int)EventId.kSwitchColor:
                    SwitchColors();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Does nothing when the stored line has the same ID as the new one; otherwise switches
        /// lines, reapplies zoom visibility and redraws both line and corridor.
        /// </summary>
        private void UpdateSelectedLinePresentation(FlightLine line)
        {
            // Update the presentation to the selected flight line on the settings and when the overview changes a new line gets selected there
            if (_line.ID == line.ID)
                return;

            _line = line;
            ToggleByZoomMode(_terralensViewsGroup.ActiveZoomMode.Data);
            DrawShapes(true, true);
        }

        private void ToggleByZoomMode(ZoomedView zoomMode)
        {
            // Zoom level controls visibility only in Pilot mode. Every other display
            // mode keeps the corridor hidden.
            if (_viewportSpecificEventGroup.UserDisplayMode.Data != DisplayMode.Pilot)
                return;

            // In Pilot mode the corridor shows only in the SingleLine zoom; any other zoom hides
            // it.
            SetVisibilityToAllPolygons(zoomMode == ZoomedView.SingleLine);
        }
        /// <summary>
        /// Non-Pilot modes hide the corridor; Pilot defers to the current zoom mode.
        /// </summary>
        private void ToggleDisplayMode(DisplayMode mode)
        {
            if (mode == DisplayMode.Pilot)
            {
                ToggleByZoomMode(_terralensViewsGroup.ActiveZoomMode.Data);
                return;
            }
            SetVisibilityToAllPolygons(false);
        }

        /// <summary>
        /// Recolors existing polygons in place without rebuilding; polygons created later read the
        /// colors themselves in CreateGeoPolygon.
        /// </summary>
        private void SwitchColors()
        {
            lock (_lock)
            {
                var borderColor = _terralensViewsGroup.FlightCorridorBorderColor.Data;
                foreach (var polygon in _imageToleranceBorderPolygons)
                {
                    polygon.PrimitiveColor = new Color(borderColor.R, borderColor.G, borderColor.B, borderColor.A);
                }

                var insideColor = _terralensViewsGroup.FlightCorridorInsideColor.Data;
                foreach (var polygon in _imageToleranceFillPolygons)
                {
                    polygon.FillColor = new Color(insideColor.R, insideColor.G, insideColor.B, insideColor.A);
                }
            }
        }
        /// <summary>
        /// Skips work when the flag already matches, which relies on every polygon having been
        /// created with the current flag.
        /// </summary>
        private void SetVisibilityToAllPolygons(bool visibility)
        {
            lock (_lock)
            {
                if (_tolerancePolygonVisible == visibility)
                    return;

                foreach (var polygon in _allPolygons)
                {
                    polygon.Visibility = visibility;
                    polygon.Visibility = visibility;
                }
                _tolerancePolygonVisible = visibility;
            }
        }

        #endregion

        #region Threading

        /// <summary>
        /// Cancels every source still running and returns a token from a fresh one. Sources already
        /// canceled are queued for disposal instead; a source canceled in this call is queued only
        /// by a later call, once it reads as canceled. An exception from the loop is swallowed so
        /// the new token is still returned.
        /// </summary>
        private CancellationToken GetTokenForNewTaskAndCancelPrevious()
        {
            lock (_cancellationTokens)
            {
                try
                {
                    _cancellationTokens.ForEach(t =>
                    {
                        if (t.IsCancellationRequested)
                        {
                            _canceledCancellationTokens.Add(t);
                            return;
                        }
                        t.Cancel();
                    });
                }
                catch (Exception) { /** ignore */ }

                var source = new CancellationTokenSource();
                _cancellationTokens.Add(source);
                return source.Token;
            }
        }

        /// <summary>
        /// After the action, disposes the queued canceled sources and removes them from the active
        /// list under the same lock. The continuation is registered with the draw's own token, so
        /// if a newer draw cancels that token first the clean-up is skipped and left to a later
        /// draw.
        /// </summary>
        private void RunTask(Action action, CancellationToken token)
        {
            Task.Run(action, token)
                .ContinueWith(_ =>
                {
                    lock (_cancellationTokens)
                    {
                        try
                        {
                            _canceledCancellationTokens.ForEach(t =>
                            {
                                t.Dispose();
                                _cancellationTokens.Remove(t);
                            });
                            _canceledCancellationTokens.Clear();
                        }
                        catch (Exception) { /** ignore */ }
                    }
                }, token);
        }

        #endregion

        #region IxFlight events

        /// <summary>
        /// Snapshot of the settings that shaped a corridor; its Equals is a tolerance match rather
        /// than exact equality and decides whether DrawNewCorridorIfNeeded redraws.
        /// </summary>
        readonly struct LastDrawnCorridorSetup : IEquatable<LastDrawnCorridorSetup>, IFormattable
        {
            public FlightLineId LineId { get; }
            private readonly double _captureDistanceTolerance;
            private readonly LineExtensionBy _extensionBy;
            private readonly double _lineExtByDistance;
            private readonly double _lineExtByTime;
            private readonly double _lineExtBySpeed;

            public LastDrawnCorridorSetup(FlightLineId lineId, double captureDistanceTolerance, LineExtensionBy extensionBy,
                double lineExtByDistance, double lineExtByTime, double lineExtBySpeed)
            {
                LineId = lineId;
                _captureDistanceTolerance = captureDistanceTolerance;
                _extensionBy = extensionBy;
                _lineExtByDistance = lineExtByDistance;
                _lineExtByTime = lineExtByTime;
                _lineExtBySpeed = lineExtBySpeed;
            }

            /// <summary>
            /// Line id 0 on the other side never matches. Tolerance counts as equal within 5% of
            /// the smaller value: 100 against 104 differs by 4, under 5, so no redraw; 100 against
            /// 106 redraws. Extension values must agree within 1, and only those of the active mode
            /// are compared.
            /// </summary>
            public bool Equals(LastDrawnCorridorSetup other)
            {
                if (other.LineId.Id == 0)
                    return false;
                if (other.LineId != LineId)
                    return false;
                // Update at 5% accuracy for capture distance tolerance changes
                double min = Math.Min(other._captureDistanceTolerance, _captureDistanceTolerance);
                if (Math.Abs(other._captureDistanceTolerance - _captureDistanceTolerance) > min * 0.05)
                    return false;
                if (other._extensionBy != _extensionBy)
                    return false;
                // Distance mode ignores time and speed, speed-and-time mode ignores distance, and
                // any other mode compares no extension values.
                switch (_extensionBy)
                {
                    case LineExtensionBy.SpeedAndTime:
                        if (Math.Abs(other._lineExtByTime - _lineExtByTime) > 1 || Math.Abs(other._lineExtBySpeed - _lineExtBySpeed) > 1)
                            return false;
                        break;
                    case LineExtensionBy.Distance:
                        if (Math.Abs(other._lineExtByDistance - _lineExtByDistance) > 1)
                            return false;
                        break;
                }
                return true;
            }

            /// <summary>
            /// Format and provider are ignored; the text lists every field, for logging.
            /// </summary>
            public string ToString(string format, IFormatProvider formatProvider)
            {
                return $"LineId: {LineId} |" +
                    $" _captureDistanceTolerance: {_captureDistanceTolerance} |" +
                    $" _extensionBy: {_extensionBy} |" +
                    $" _lineExtByDistance: {_lineExtByDistance} |" +
                    $" _lineExtByTime: {_lineExtByTime} |" +
                    $" _lineExtBySpeed: {_lineExtBySpeed}";
            }
        }
        #endregion IxFlight events

        #region Clean
        /// <summary>
        /// Unsubscribes before setting _disposed, so no further events start draws, then cancels
        /// and disposes all sources, queued ones included, and clears the polygon lists before the
        /// base disposes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            UnsubscribeToDataEvents();
            _disposed = true;
            try
            {
                // Locked on the same list as GetTokenForNewTaskAndCancelPrevious and the
                // continuation in RunTask, so neither can change the lists mid-loop.
                lock (_cancellationTokens)
                {
                    _cancellationTokens.ForEach(t =>
                    {
                        if (!t.IsCancellationRequested)
                            t.Cancel();
                        t.Dispose();
                    });
                    _cancellationTokens.Clear();

                    _canceledCancellationTokens.ForEach(t => t.Dispose());
                    _canceledCancellationTokens.Clear();
                }
            }
            catch (Exception) { /** ignore */ }

            lock (_lock)
            {
                _imageToleranceBorderPolygons.Clear();
                _imageToleranceFillPolygons.Clear();
            }
            _flightLine = null;

            base.Dispose(disposing);
        }
        #endregion
    }
}
