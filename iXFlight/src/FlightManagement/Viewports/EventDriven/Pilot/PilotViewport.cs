/*
 * Hosts the pilot's map view: a tracking camera that follows the aircraft, a zoom manager that
 * feeds that camera's range, and a layers manager that draws maps, flight lines, the aircraft and
 * finished lines. The constructor only stores the event groups and subscribes to background color
 * changes. LoadProject must run next, and it creates the camera before the managers because the
 * zoom manager wires its range event to that camera. Color changes arrive through a data event
 * dispatcher and repaint the background. UnloadProject, which Dispose also calls, unsubscribes and
 * tears everything down while a viewport lock is held.
 */
using System;
using System.Linq;
using System.Windows.Media;
using System.Windows.Threading;
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Common.PositionedModels;
using iXFlight.FlightManagement.Common.PositionedModels.AircraftModel;
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using iXFlight.FlightManagement.Common.TerralensExtended;
using iXFlight.FlightManagement.Plan;
using iXFlight.FlightManagement.Viewports.Common.TerralensExtended;
using iXFlight.FlightManagement.Viewports.EventDriven.Pilot.Managers;
using iXFlight.ProjectManagement;
using VelvaTo.FlightManagement.Helpers;
using P1Infrastructure.DataEvents;
using TerraLensUserControlLibrary;
using SolviZa;

namespace iXFlight.FlightManagement.Viewports.EventDriven.Pilot
{
    internal sealed class PilotViewport : IXViewport, IDataEventHandler
    {
        /// <summary>
        /// Set by LoadProject and cleared by UnloadProject, so it is null while no project is
        /// loaded.
        /// </summary>
        private FlightPlan? _flightPlan;

        private readonly FlightControlEventGroup _flightControlEventGroup;
        /// <summary>
        /// Taken from the current project in LoadProject, so it stays null until then.
        /// </summary>
        private FlightPlanDataEventGroup? _flightPlanEventGroup;
        private readonly UserDisplayEventGroup _userDisplayGroup;
        private readonly ViewportSpecificEventGroup _viewSpecificEventGroup;
        private readonly TerralensViewsEventGroup _terralensViewsGroup;

        // Managers and helping methods

        private PilotZoomManager? _zoomManager;
        private PilotLayersManager? _presentationsManager;
        /// <summary>
        /// Forwards MapBackgroundColor events to HandleDataEvent. It is set to null on unsubscribe,
        /// so a second unload skips the unsubscribe.
        /// </summary>
        private DataEventDispatcher? _dataEventDispatcher;

        private AutoTrackOffsetCamera? _trackingCamera;
        private TerraLensControl? _terraLensControl;

        private readonly ProjectManager _projectManager;
        private IXBlackBoard _blackboard;

        /// <summary>
        /// Client ids are passed when subscribing and matched again in HandleDataEvent.
        /// </summary>
        private enum EventId
        {
            kSwitchColor,
        }

        public PilotViewport(IXBlackBoard blackboard, Viewport2D viewport, FlightControlEventGroup flightControlGroup,
            UserDisplayEventGroup userDisplayGroup, ViewportSpecificEventGroup viewportSpecificEventGroup, ProjectManager projectManager,
            TerralensViewsEventGroup terralensViewSettingsGroup) : base(viewport)
        {
            _blackboard = blackboard;
            _flightControlEventGroup = flightControlGroup;
            _projectManager = projectManager;
            _userDisplayGroup = userDisplayGroup;
            _viewSpecificEventGroup = viewportSpecificEventGroup;
            _terralensViewsGroup = terralensViewSettingsGroup;
            // Subscribing here means color changes are handled even before a project is loaded,
            // since SwitchColors needs no project state.
            SubscribeToDataEvents();
        }

        public void LoadProject(FlightPlan flightPlan, Aircraft ownShip)
        {
            _flightPlan = flightPlan;

            // The camera must exist before InitializeManagers, which hooks the zoom manager's
            // range event to it. The aircraft presentation also receives it further down.
            InitializeViewportCameras(ownShip);

            // Must be read before InitializeManagers, which passes this group to the layers
            // manager.
            _flightPlanEventGroup = _projectManager.CurrentProject.FlightPLanEventGroup;

            InitializeManagers();

            _presentationsManager.LoadMaps(_flightPlan);

            // The world origin is placed at the plan's first capture position.
            WorldOrigin = new LatLongPoint(new DegreeAngle(_flightPlan.FirstCapturePosition.Latitude), new DegreeAngle(_flightPlan.FirstCapturePosition.Longitude));
            
            // Copies the configured background color channel by channel into the map library's
            // color type; SwitchColors repeats the same conversion on every change.
            var color = _terralensViewsGroup.MapBackgroundColor.Data;
            BackgroundColor = new SolviZa.Color(color.R,color.G,color.B,color.A);
            Visibility = true;
            
            _presentationsManager.CreateFlightLinePresentationLayer(_flightPlan.FlightLines);
            _presentationsManager.CreateLineAndShipPresentationLayer(AircraftOwner.PilotOwner, ownShip);
            // The aircraft presentation gets the same tracking camera that drives the viewport.
            _presentationsManager.AircraftPresentation.Camera = _trackingCamera;

            // Lines already completed before loading are handed over, so they are drawn as
            // finished from the start.
            var finishedLines = _flightPlan.FlightLines.Where(l => l.IsLineCompleted()).ToList();
            _presentationsManager.AddFinishedLines(finishedLines);

            ViewPort.update();
        }
        
        internal void SetTerraLensControl(TerraLensControl terraLensControl)
        {
            _terraLensControl = terraLensControl;
            _terraLensControl.ShowDebugText = _terralensViewsGroup.ShowUps;
            _terraLensControl.Initialize(_blackboard, "TerraLensPilot");
        }

        private void InitializeViewportCameras(Aircraft ownShip)
        {
            // The camera receives the aircraft update request event, the viewport-specific group
            // and the zoomed view mode, and it starts at the project's camera range.
            _trackingCamera = new AutoTrackOffsetCamera(_flightControlEventGroup.RequestAircraftUpdate, 
                                                        _viewSpecificEventGroup, 
                                                        _userDisplayGroup.ZoomedViewMode);
            _trackingCamera.Range = new Meter(_viewSpecificEventGroup.ProjectCameraRange.Data);
            
            Camera = _trackingCamera;
        }

        private void InitializeManagers()
        {
            // Managers
            _zoomManager = new PilotZoomManager(_viewSpecificEventGroup, _terralensViewsGroup, _userDisplayGroup);
            // Every range the zoom manager produces is pushed to the tracking camera;
            // UnloadProject removes this handler.
            _zoomManager.OnRangeChanged += _trackingCamera.SetRange;

            _presentationsManager = new PilotLayersManager(this, _blackboard, _flightPlan, _userDisplayGroup, 
                                                            _viewSpecificEventGroup, _flightControlEventGroup, 
                                                            _terralensViewsGroup, _flightPlanEventGroup);
        }

        private void SwitchColors()
        {
            var color = _terralensViewsGroup.MapBackgroundColor.Data;
            BackgroundColor = new SolviZa.Color(color.R,color.G,color.B,color.A);
            ViewPort.update();
        }

        private void SubscribeToDataEvents()
        {
            // Events are marshalled at normal priority onto the dispatcher of the thread that
            // constructs the viewport.
            _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
            _terralensViewsGroup.MapBackgroundColor.Subscribe(_dataEventDispatcher, (int)EventId.kSwitchColor);
        }

        private void UnsubscribeToDataEvents()
        {
            if (_dataEventDispatcher != null)
            {
                _terralensViewsGroup.MapBackgroundColor.Unsubscribe(_dataEventDispatcher, (int)EventId.kSwitchColor);
                _dataEventDispatcher = null;
            }
        }

        /// <summary>
        /// Only kSwitchColor is acted on; any other id is ignored.
        /// </summary>
        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            if ((EventId)clientId == EventId.kSwitchColor)
            {
                SwitchColors();
            }
        }

        public void UnloadProject()
        {
            // Unsubscribing first stops color events from arriving during teardown.
            UnsubscribeToDataEvents();
            Visibility = false;

            using (new IXViewPortLock())
            {
                if (_trackingCamera != null)
                {
                    // The handler is detached before anything is disposed, so the zoom manager no
                    // longer calls into the camera.
                    _zoomManager.OnRangeChanged -= _trackingCamera.SetRange;
                }

                // Each field is set to null after disposal, so a later unload finds nothing left
                // to release.
                _zoomManager?.Dispose();
                _zoomManager = null;

                _presentationsManager?.Dispose();
                _presentationsManager = null;

                _trackingCamera?.Dispose();
                _trackingCamera = null;

                _flightPlan = null;

                _trackingCamera = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Unloading here means the same teardown runs whether or not UnloadProject was called
            // before.
            UnloadProject();
            base.Dispose(disposing);
        }
    }
}
