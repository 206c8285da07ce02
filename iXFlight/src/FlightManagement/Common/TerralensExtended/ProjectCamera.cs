/*
 * Drives the 2D camera of the project view in three orientation modes: north-up, turned to the
 * plan orientation, or turned along the current flight line. The plan and north modes share one
 * saved center and range, and the line mode keeps its own. UpdateCameraMode saves the outgoing set
 * before applying the incoming one, so switching modes returns to the earlier view. Four data
 * events, routed through one dispatcher, change the current line, the mode, the
 * captures-per-screen setting, or clear panning. Every recenter goes through OnUpdate, which
 * applies any pending pan once and signals an aircraft update.
 */
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Viewports.Common.TerralensExtended;
using SolviZa;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using System;
using System.Windows.Threading;
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using System.Linq;

namespace iXFlight.FlightManagement.Common.TerralensExtended;

sealed class ProjectCamera : Camera2D, IDataEventHandler, ICameraWithOffset
{
    private enum EventID
    {
        /// <summary>
        /// Client ids for the subscriptions; HandleDataEvent casts the received id back to this
        /// enum.
        /// </summary>
        kCurrentFlightLine = 1, kOrientationMode = 2, kCapsInScreen = 3, kRestorePanning = 4
    }

    private readonly FlightControlEventGroup _flightControlGroup;
    private readonly TerralensViewsEventGroup _terralensViewsGroup;
    private readonly FlightPlanDataEventGroup _flightPlanGroup;
    private readonly ViewportSpecificEventGroup _viewSpecificEventGroup;

    private DataEventDispatcher _dataEventDispatcher;
    private FlightLine _currentLine;
    private GeoPoint _center;
    /// <summary>
    /// Fixed center given at construction, used to reset the plan and north modes and as the line
    /// mode's fallback.
    /// </summary>
    private GeoPoint _projectCenter;
    private WorldDistance _projectRange;
    private ProjectCameraMode _currentMode;
    private GeoPoint _singleLineModeCenter;
    /// <summary>
    /// Computed from the current line by UpdateSingleLineCameraCenter, while _singleLineModeCenter
    /// holds the position the user moved to in line mode.
    /// </summary>
    private GeoPoint _singleLineModeDefaultCenter;
    private double _singleLineRange;
    private GeoPoint _projectModeCenter;
    private double _projectModeRange;
    private WorldPoint _panOffset = new WorldPoint();
    private object _locker = new object();

    private bool _disposed;

    #region init

    public ProjectCamera(FlightControlEventGroup flightControlGroup, TerralensViewsEventGroup terralensViewsGroup,
        FlightPlanDataEventGroup flightPlanGroup, ViewportSpecificEventGroup viewportSpecificEventGroup, GeoPoint projectCenter,
        WorldDistance projectRange)
    {
        this._flightControlGroup = flightControlGroup;
        this._terralensViewsGroup = terralensViewsGroup;
        this._viewSpecificEventGroup = viewportSpecificEventGroup;
        _flightPlanGroup = flightPlanGroup;
        this._projectCenter = projectCenter;
        this._projectRange = projectRange;
        // Both the shown center and the saved project-mode center start at the project center.
        this._center = projectCenter;
        this._projectModeRange = _projectRange.MeterValue;
        this._projectModeCenter = _center;
        SubscribeToDataEvents();

        this._currentMode = _viewSpecificEventGroup.ProjectCameraOrientation.Data;
        this._currentLine = _flightControlGroup.CurrentFlightLine.Data;
        this._viewSpecificEventGroup.ProjectCameraRange.Data = (int)this._projectModeRange;
        this._terralensViewsGroup.ProjectCameraDefaultRange.Data = (int)_projectRange.MeterValue;

        UpdateSingleLineCameraCenter();
        _singleLineModeCenter = _singleLineModeDefaultCenter; // to avoid jumping, we update default only when flight line changes
        // firstTime skips saving the outgoing mode, whose center and range have not been set yet.
        UpdateCameraMode(true);
    }

    #endregion init

    #region ICameraWithOffset
    public void Pan(WorldPoint distance)
    {
        // Replaces the offset instead of adding to it. OnUpdate applies it to _center once and
        // then clears it.
        _panOffset = distance;
        OnUpdate();
    }
    public void PanScreen(WorldPoint relativeDistance)
    {
        // not used here
    }
    public void SetOffsets(ScreenDistance offsetX, ScreenDistance offsetY)
    {
        // not used here
    }
    #endregion ICameraWithOffset

    private void ClearPanning()
    {
        // Range is left unchanged; only the pending pan and the current mode's center are reset.
        _panOffset = new WorldPoint();
        switch (_currentMode)
        {
            case ProjectCameraMode.LineUp:
                // The saved line-mode center is overwritten as well, so a later switch back to
                // line mode also returns to the default.
                _singleLineModeCenter = _singleLineModeDefaultCenter;
                _center = _singleLineModeCenter;
                break;
            case ProjectCameraMode.PlanUp:
            case ProjectCameraMode.NorthUp:
                _center = _projectCenter;
                break;
        }
    }
    private void UpdateCameraMode(bool firstTime = false)
    {
        //save current property values for  view - to avoid jump between modes
        if (!firstTime)
        {
            switch (_currentMode)
            {
                case ProjectCameraMode.PlanUp:
                case ProjectCameraMode.NorthUp:
                    // Range is read back from the viewport event, so zoom changes the user made
                    // since the last switch are kept.
                    _projectModeRange = _viewSpecificEventGroup.ProjectCameraRange.Data;
                    _projectModeCenter = _center;
                    break;
                case ProjectCameraMode.LineUp:
                    _singleLineRange = this._viewSpecificEventGroup.ProjectCameraRange.Data;
                    _singleLineModeCenter = _center;
                    break;
            }
        }

        switch (this._viewSpecificEventGroup.ProjectCameraOrientation.Data)
        {
            case ProjectCameraMode.PlanUp:
                // Plan orientation is given in degrees.
                Orientation = new SolviZa.DegreeAngle(_flightPlanGroup.PlanOrientation.Data);
                _center = _projectModeCenter;
                this._viewSpecificEventGroup.ProjectCameraRange.Data = (int)_projectModeRange;
                this._terralensViewsGroup.ProjectCameraDefaultRange.Data = (int)_projectRange.MeterValue;
                break;
            case ProjectCameraMode.NorthUp:
                Orientation = new SolviZa.DegreeAngle(0.0);
                _center = _projectModeCenter;
                this._viewSpecificEventGroup.ProjectCameraRange.Data = (int)_projectModeRange;
                this._terralensViewsGroup.ProjectCameraDefaultRange.Data = (int)_projectRange.MeterValue;
                break;
            case ProjectCameraMode.LineUp:
                // The ground track is negated to turn the map so the line runs up the screen. With
                // no current line the map stays north-up.
                Orientation = new SolviZa.DegreeAngle(_currentLine != null ? -_currentLine.GetGroundTrack() : 0.0);
                this._viewSpecificEventGroup.ProjectCameraRange.Data = (int)_singleLineRange;
                // Null only while no default has been computed; computing it here fills both the
                // default and the current line-mode centers.
                if (_singleLineModeDefaultCenter == null)
                {
                    UpdateSingleLineCameraCenter();
                    _singleLineModeCenter = _singleLineModeDefaultCenter;  // you can drag from current position if center was not set by UpdateSingleLineCameraCenter
                }
                _center = _singleLineModeCenter;
                this._viewSpecificEventGroup.ProjectCameraRange.Data = (int)_singleLineRange;
                this._terralensViewsGroup.ProjectCameraDefaultRange.Data = (int)_singleLineRange;
                break;
        }
        // Recorded after applying, so the next call saves into the set for this mode.
        _currentMode = this._viewSpecificEventGroup.ProjectCameraOrientation.Data;
        OnUpdate();
    }
    private void UpdateSingleLineCameraCenter()
    {
        // A line needs more than two captures; with no line or fewer captures, the project center
        // and range are used.
        if (_currentLine != null && _currentLine.Captures.Count > 2)
        {
            double orientation = _currentLine.GetGroundTrack();
            // With a margin of 100 m, 12 captures and a setting of 8, capsInScreen is 8 and the
            // range is 800 + 1.5·100·8/10 = 920 m, which is 1.15 × margin × capsInScreen.
            int capsInScreen = Math.Min(_currentLine.Captures.Count, _terralensViewsGroup.ProjectCameraCapsInScreen.Data);
            _singleLineRange = _currentLine.GetCaptureMargin() * capsInScreen
                + 1.5 * _currentLine.GetCaptureMargin() * capsInScreen / 10.0;
            var center = _currentLine.Captures[0];
            var singleLineCenter = new LatLongPoint(new SolviZa.DegreeAngle(center.PlannedPosition.Latitude),
                new SolviZa.DegreeAngle(center.PlannedPosition.Longitude));
            // The default center lies along the ground track from the first capture, at range/2.5,
            // which is 368 m for a 920 m range.
            _singleLineModeDefaultCenter = singleLineCenter.move(new PolarPoint(new SolviZa.DegreeAngle(orientation),
                new Meter(_singleLineRange / 2.5)));
        }
        else
        {
            _singleLineModeDefaultCenter = _singleLineModeCenter = _projectCenter;
            // Zero means no range has been computed yet; a range from an earlier line is kept.
            if (_singleLineRange == 0)
            {
                _singleLineRange = _projectRange.MeterValue;
            }
        }
        // The default range is published only while in line mode, so it does not affect the other
        // modes.
        if (_viewSpecificEventGroup.ProjectCameraOrientation.Data == ProjectCameraMode.LineUp)
        {
            _terralensViewsGroup.ProjectCameraDefaultRange.Data = (int)_singleLineRange;
        }
    }
    private void OnUpdate()
    {
        // Center is null after Dispose, so calls that arrive late do nothing.
        if (_center == null)
        {
            return;
        }
        lock (_locker)
        {
            // The offset is added to the stored center once and then cleared, so later updates
            // do not move the view again.
            _center = _center.move(_panOffset);
            _panOffset = new WorldPoint();
            Center = _center;
        }
        // Signalled outside the lock.
        _flightControlGroup.RequestAircraftUpdate.Signal();
    }
    private void SubscribeToDataEvents()
    {
        _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
        _flightControlGroup.CurrentFlightLine.Subscribe(_dataEventDispatcher, (int)EventID.kCurrentFlightLine);
        _viewSpecificEventGroup.ProjectCameraOrientation.Subscribe(_dataEventDispatcher, (int)EventID.kOrientationMode);
        _terralensViewsGroup.ProjectCameraCapsInScreen.Subscribe(_dataEventDispatcher, (int)EventID.kCapsInScreen);
        _viewSpecificEventGroup.RestorePanningOffsets.Subscribe(_dataEventDispatcher, (int)EventID.kRestorePanning);
    }
    private void UnsubscribeToDataEvents()
    {
        _flightControlGroup.CurrentFlightLine.Unsubscribe(_dataEventDispatcher, (int)EventID.kCurrentFlightLine);
        _viewSpecificEventGroup.ProjectCameraOrientation.Unsubscribe(_dataEventDispatcher, (int)EventID.kOrientationMode);
        _terralensViewsGroup.ProjectCameraCapsInScreen.Unsubscribe(_dataEventDispatcher, (int)EventID.kCapsInScreen);
        _viewSpecificEventGroup.RestorePanningOffsets.Unsubscribe(_dataEventDispatcher, (int)EventID.kRestorePanning);
    }

    #region IDataEventHandler
    public void HandleDataEvent(int clientId, DataEventBase dataEvent)
    {
        if (_disposed) { return; }
        switch ((EventID)clientId)
        {
            case EventID.kCurrentFlightLine:
                // Only the default center and range are recomputed; the shown line-mode center
                // moves later, when panning is cleared.
                _currentLine = _flightControlGroup.CurrentFlightLine.Data;
                UpdateSingleLineCameraCenter();
                break;
            case EventID.kOrientationMode:
                UpdateCameraMode(false);
                break;
            case EventID.kCapsInScreen:
                UpdateSingleLineCameraCenter();
                break;
            case EventID.kRestorePanning:
                // ClearPanning only resets fields; OnUpdate then moves the camera and requests an
                // aircraft update.
                ClearPanning();
                OnUpdate();
                break;
        }
    }
    #endregion IDataEventHandler

    #region dispose
    protected override void Dispose(bool disposing)
    {
        if (_disposed) { return; }
        if (disposing)
        {
            // Uses the same dispatcher and ids as SubscribeToDataEvents, so it must run before the
            // dispatcher is dropped.
            UnsubscribeToDataEvents();
            _dataEventDispatcher = null;
            _currentLine = null;
            _center = null;
        }
        _disposed = true;
        base.Dispose(disposing); // Call base class implementation.
    }
    #endregion dispose
}
