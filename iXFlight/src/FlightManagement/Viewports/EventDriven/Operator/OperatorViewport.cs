using System;
using System.Linq;
using System.Windows.Threading;
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Common.PositionedModels.AircraftModel;
using iXFlight.FlightManagement.Common.TerralensExtended;
using iXFlight.FlightManagement.Plan;
using iXFlight.FlightManagement.Viewports.Common.TerralensExtended;
using iXFlight.FlightManagement.Viewports.EventDriven.Operator.Managers;
using iXFlight.ProjectManagement;
using SolviZa;
using VelvaTo.CameraSystem;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using TerraLensUserControlLibrary;

namespace iXFlight.FlightManagement.Viewports.EventDriven.Operator;

/// <summary>
/// This class handles the internal viewport logic for the operator viewport.  It recieves commands from all over the place, 
/// and relays these commands to various managers which then relay this information to other graphical elements.
/// </summary>
internal sealed class OperatorViewport : IXViewport, IDataEventHandler
{
    /// <summary>
    /// Event groups and managers passed in at construction live for the whole viewport; the
    /// project-bound fields below are replaced on each LoadProject and cleared on UnloadProject.
    /// </summary>
    private readonly FlightControlEventGroup _flightControlEventGroup;
    private readonly UserDisplayEventGroup _userDisplayGroup;
    private readonly ViewportSpecificEventGroup _viewSpecificEventGroup;
    private readonly TerralensViewsEventGroup _terralensViewsGroup;
    private readonly CameraSystemConfigurationManager _cameraSystemConfigurationManager;
    private readonly ProjectManager _projectManager;

    private IXBlackBoard _blackboard;
    private FlightPlanDataEventGroup _flightPlanEventGroup;
    private FlightPlan _flightPlan;
    private OperatorZoomManager _zoomManager;
    private OperatorLayersManager _presentationsManager;
    private DataEventDispatcher _dataEventDispatcher;

    private AutoTrackOffsetCamera _trackingCamera;
    private Camera2D _projectCamera;
    /// <summary>
    /// Set by UnloadProject so that data events still queued afterwards are ignored by
    /// HandleDataEvent.
    /// </summary>
    private bool _unloadedProject;

    private TerraLensUserControl _terraLensUserControl;


    public OperatorViewport(IXBlackBoard blackboard, Viewport2D viewport, FlightControlEventGroup flightControlGroup, 
        UserDisplayEventGroup userDisplayGroup, ViewportSpecificEventGroup viewportSpecificEventGroup,
        ProjectManager projectManager, TerralensViewsEventGroup terralensViewSettingsGroup,
        CameraSystemConfigurationManager cameraSystemConfigurationManager)
        : base(viewport)
    {
        _blackboard = blackboard;
        _flightControlEventGroup = flightControlGroup;
        _userDisplayGroup = userDisplayGroup;
        _viewSpecificEventGroup = viewportSpecificEventGroup;
        _terralensViewsGroup = terralensViewSettingsGroup;
        _cameraSystemConfigurationManager = cameraSystemConfigurationManager;

        _projectManager = projectManager;

        // Subscribing in the constructor means display mode and color events can arrive before a
        // project is loaded.
        SubscribeToDataEvents();
    }

    #region Project Event Functions

    /// <summary>
    /// This method adds all presentation layers to the viewport. It also sets the neccesary
    /// camera and displays the flight lines and the ship
    /// </summary>
    /// <param name="flightPlan">The flightplan to be viewed.</param>
    /// <param name="ownShip">The ship to be viewed alonngside the flightplan.</param>
    public void LoadProject(FlightPlan flightPlan, Aircraft ownShip)
    {
        // Assigned before the null check, so a null plan also clears the previous plan reference.
        _flightPlan = flightPlan;

        if (flightPlan == null)
        {
            Logger.LogWarning("ViewPort: Trying to load a project=null");
            return;
        }

        // Assigns data event groups relative to the project
        _flightPlanEventGroup = _projectManager.CurrentProject.FlightPLanEventGroup;

        // Cameras must exist before the managers, and _flightPlanEventGroup must be set first
        // because the project camera takes it.
        InitializeViewportCameras(ownShip);
        InitializeManagers();

        // Maps are loaded before the flight line and aircraft layers are created, which fixes the
        // order the layers are added to the viewport.
        _presentationsManager.LoadMaps(_flightPlan);

        // Sets the position of the camera depending if _flightPlan is populated with data.
        GeoPoint cameraCenter;

        // Sets the camera's center
        if (_flightPlan.IsEmptyFlightPlan)
        {
            // An empty plan has no captures, so the camera is centered on the region of interest
            // instead.
            cameraCenter = _flightPlan.RoiExtent.Center;
        }
        else
        {
            cameraCenter = new LatLongPoint(new DegreeAngle(_flightPlan.FirstCapturePosition.Latitude),
                new DegreeAngle(_flightPlan.FirstCapturePosition.Longitude));
        }
        WorldOrigin = cameraCenter;

        // Sets the background color of the viewport
        var d = _terralensViewsGroup.MapBackgroundColor.Data;
        BackgroundColor = new Color(d.R, d.G, d.B, d.A);

        Visibility = true;

        _presentationsManager.CreateFlightLinePresentationLayer(_flightPlan.FlightLines);
        // AircraftPresentation is created by this call, so the tracking camera can only be
        // attached after it.
        _presentationsManager.CreateLineAndShipPresentationLayer(AircraftOwner.OperatorOwner, ownShip);

        // Attaches the tracking camera to the aircraft and shows the completed lines
        _presentationsManager.AircraftPresentation.Camera = _trackingCamera;
        if (!_flightPlan.IsEmptyFlightPlan)
        {
            var finishedLines = _flightPlan.FlightLines.Where(l => l.IsLineCompleted()).ToList();
            _presentationsManager.AddFinishedLines(finishedLines);
        }

        // Listeners for project loaded run once the layers and cameras are in place.
        _userDisplayGroup.OnProjectLoaded.Signal();

        // Without a region of interest the ortho view hides its flight controls.
        if (!_viewSpecificEventGroup.HasROI.Data)
        {
            _userDisplayGroup.OrthoViewShowFlightControls.Data = false;
        }

        // Signalling the current display mode makes this viewport and the layers manager apply the
        // camera and layer visibility for it.
        _viewSpecificEventGroup.UserDisplayMode.Signal();
        _userDisplayGroup.LoadPilotProject.Signal();
    }

    /// <summary>
    /// Sets the terraLensUserControl property of the _trackingCamera object, which allows it to track an aircraft.
    /// This method allows an external control to set that value for the _trackingCamera object.
    /// </summary>
    /// <param name="terraLensUserControl">The terraLensUserControl to set the tracking camera's terraLensUserControl property to.</param>
    internal void TrySetTerralensControlToTrackingCamera(TerraLensUserControl terraLensUserControl)
    {
        // A null control is ignored, so an earlier control stays in place.
        if (terraLensUserControl == null)
        {
            return;
        }

        // When this viewport loads a project, the _terraLensUserControl will be set as the _trackingCamera's Control property.
        _terraLensUserControl = terraLensUserControl;
        // The control may arrive before a project is loaded; it is stored and then attached when
        // InitializeViewportCameras creates the tracking camera.
        if (_trackingCamera != null)
        {
            _trackingCamera.Control = terraLensUserControl;
        }
    }

    /// <summary>
    /// Creates the aircraft tracking camera and the project camera, and sets initial camera ranges for an empty flightplan.
    /// </summary>
    /// <param name="ownShip"></param>
    private void InitializeViewportCameras(Aircraft ownShip)
    {
        // Sets initial camera range of each camera if there is no flightplan data loaded.
        if (_flightPlan.IsEmptyFlightPlan)
        {
            // Default ranges in meters for an empty plan, written before the tracking camera reads
            // ProjectCameraRange below.
            _viewSpecificEventGroup.ProjectCameraRange.Data = 5000;
            _terralensViewsGroup.CameraRange.Data = 8000;
        }

        _trackingCamera = new AutoTrackOffsetCamera(_flightControlEventGroup.RequestAircraftUpdate,
            _viewSpecificEventGroup, _userDisplayGroup.ZoomedViewMode);
        _trackingCamera.Range = new Meter(_viewSpecificEventGroup.ProjectCameraRange.Data);
        Camera = _trackingCamera;

        if (_terraLensUserControl != null)
        {
            _trackingCamera.Control = _terraLensUserControl;
        }

        // Range is 1.75 times the plan range, e.g. a plan range of 4000 m gives an overview range
        // of 7000 m.
        _projectCamera = new ProjectCamera(_flightControlEventGroup, _terralensViewsGroup, _flightPlanEventGroup,
            _viewSpecificEventGroup, _flightPlan.PlanCenter, new Meter(_flightPlan.PlanRange * 1.75));
    }

    /// <summary>
    /// Initializes managers that control viewport settings through user input.
    /// </summary>
    private void InitializeManagers()
    {
        _zoomManager = new OperatorZoomManager(_viewSpecificEventGroup, _terralensViewsGroup, _userDisplayGroup);
        _presentationsManager = new OperatorLayersManager(this, _blackboard, _flightPlan, _userDisplayGroup, _viewSpecificEventGroup,
            _flightControlEventGroup, _terralensViewsGroup, _flightPlanEventGroup, _cameraSystemConfigurationManager);
    }

    private void SwitchDisplayModes(DisplayMode mode)
    {
        // Before a project is loaded there are no cameras or managers to switch.
        if (_trackingCamera == null || _zoomManager == null)
        {
            return;
        }

        switch (mode)
        {
            case DisplayMode.Pilot:
                // The tracking camera only follows the aircraft while it is enabled, so it is
                // turned off while the overview camera is active.
                _trackingCamera.IsEnabled = true; 
                Camera = _trackingCamera;
                // Each switch adds one more handler and none are removed here, so a camera can be
                // subscribed several times after repeated switches.
                _zoomManager.OnRangeChanged += _trackingCamera.SetRange;
                break;
            case DisplayMode.Project:
                _trackingCamera.IsEnabled = false;
                Camera = _projectCamera;
                _zoomManager.OnRangeChanged += SetProjectCameraRange;
                break;
            default:
                break;
        }
    }
    #endregion

    #region Process

    /// <summary>
    /// This methods sets up a dispatcher that registers the events dealing with user input
    /// </summary>
    private void SubscribeToDataEvents()
    {
        // Handlers run on the thread that created the viewport, at background priority.
        _dataEventDispatcher = new(this, System.Windows.Threading.Dispatcher.CurrentDispatcher, DispatcherPriority.Background);

        _viewSpecificEventGroup.UserDisplayMode.Subscribe(_dataEventDispatcher, (int)EventId.kDisplayMode);
        _terralensViewsGroup.MapBackgroundColor.Subscribe(_dataEventDispatcher, (int)EventId.kSwitchColor);
    }

    private void UnsubscribeToDataEvents()
    {
        // A new dispatcher object is created here and passed to Unsubscribe.
        _dataEventDispatcher = new DataEventDispatcher(this, System.Windows.Threading.Dispatcher.CurrentDispatcher, DispatcherPriority.Background);

        _viewSpecificEventGroup.UserDisplayMode.Unsubscribe(_dataEventDispatcher, (int)EventId.kDisplayMode);
        _terralensViewsGroup.MapBackgroundColor.Unsubscribe(_dataEventDispatcher, (int)EventId.kSwitchColor);
    }
    #endregion
    #region Event Handling

    /// <summary>
    /// This routine is the handler for all inbound data events registered in SubscribeToDataEvents.  It 
    /// changes the viewport settings according to the data events listed in the enums
    /// </summary>
    public void HandleDataEvent(int clientId, DataEventBase dataEvent)
    {
        // Stops queued events from touching cameras and managers that UnloadProject has disposed
        // and set to null.
        if (_unloadedProject)
        {
            return;
        }

        switch (clientId)
        {
            case (int)EventId.kDisplayMode:
                SwitchDisplayModes(_viewSpecificEventGroup.UserDisplayMode.Data);
                break;

            case (int)EventId.kSwitchColor:
                SwitchColors();
                break;
        }
    }

    private void SwitchColors()
    {
        var d = _terralensViewsGroup.MapBackgroundColor.Data;
        BackgroundColor = new Color(d.R, d.G, d.B, d.A);
        // Update is called so the new background color is drawn without waiting for another
        // change.
        Update();
    }

    private void SetProjectCameraRange(Meter range)
    {
        // The zoom manager can raise a range change while no project camera exists.
        if (_projectCamera != null)
        {
            _projectCamera.Range = range;
        }
    }

    /// <summary>
    /// Removes the view port from the viewport manager
    /// </summary>
    public void UnloadProject()
    {
        // Set first so that any data event handled during or after unloading returns at once.
        _unloadedProject = true;
        Visibility = false;

        // Remove listeners for viewport settings
        UnsubscribeToDataEvents();

        // Remove listeners for mouse scroll wheel
        if (_zoomManager != null && _trackingCamera != null)
        {
            _zoomManager.OnRangeChanged -= _trackingCamera.SetRange;
            // Each -= removes one subscription only, matching a single switch into each mode.
            _zoomManager.OnRangeChanged -= SetProjectCameraRange;
        }

        // Dispose IXViewPortLock to only update viewport once
        using var _ = new IXViewPortLock();

        // Dispose Camera Configurations
        _trackingCamera?.Dispose();
        _projectCamera?.Dispose();

        // Dispose Managers
        _zoomManager?.Dispose();
        _presentationsManager?.Dispose();

        // Dereference variables and clear cache from viewport
        _flightPlan = null;
        _projectCamera = null;
        _trackingCamera = null;

        // Clear runs last, after the managers have removed their layers.
        Clear();
    }
    #endregion

    /// <summary>
    /// Values are the client ids given to Subscribe and matched in HandleDataEvent.
    /// </summary>
    private enum EventId
    {
        kDisplayMode,
        kSwitchColor,
    }
}
