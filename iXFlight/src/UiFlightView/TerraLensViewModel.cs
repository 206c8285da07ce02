/*
 * Drives a TerraLens map view for the operator: it wires the view's TerraLensControl to a
 * blackboard, starts and stops its rendering, and turns keyboard and mouse input into zoom, pan
 * and simulator-position changes. SetBlackboard and OnViewAttached can arrive in either order, so
 * each initializes the control only when the other has already supplied its half, and _isUpdating
 * carries a start request made before the control exists. Data events reach HandleDataEvent
 * through a dispatcher keyed by EventID. They toggle _projectLoaded, which gates every mouse
 * handler, and derive the own-ship turning flag from the simulator turn rate.
 */
using Caliburn.Micro;
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Viewports.Common.TerralensExtended;
using iXFlight.FlightManagement.Viewports.EventDriven.Operator;
using iXFlight.Utils;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using P1Infrastructure.Utils;
using P1WindowsFoundation.KeyboardManager;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using TerraLensUserControlLibrary;
using SolviZa;

namespace iXFlight.UiFlightView
{
    internal class TerraLensViewModel : Screen, IDataEventHandler, IKeyboardHandler
    {
        #region Variables
        /// <summary>
        /// Converts screen points to geographic points and gives access to the camera; the mouse
        /// handlers dereference it, so SetBlackboard must have supplied one before a loaded project
        /// is clicked on.
        /// </summary>
        OperatorViewport? _operatorViewport;
        DataEventDispatcher _dataEventDispatcher;
        UserDisplayEventGroup _userDisplayEventGroup;
        ViewportSpecificEventGroup _terralensViewSpecificGroup;
        FlightControlEventGroup _flightControlEventGroup;
        GpsSimulatorEventGroup _gpsSimulatorEventGroup;
        TerralensViewsEventGroup _terralensViewsGroup;

        TerraLensView _view;
        TerraLensControl _terralensControl;

        IXBlackBoard _blackboard;

        /// <summary>
        /// Pointer position, in map coordinates, at the previous drag step; PanScreen uses the
        /// offset from it.
        /// </summary>
        Point _lastPoint = new();
        Point _mouseDownPoint = new();
        /// <summary>
        /// Geographic point under the pointer when the left button went down; it is null when no
        /// drag is active, which stops MouseMove and MouseLeftBtnUp from panning.
        /// </summary>
        GeoPoint? _mouseDownGeoPoint;

        /// <summary>
        /// Set when updating has been requested, even before a view exists, so that OnViewAttached
        /// can start the control later.
        /// </summary>
        bool _isUpdating;
        /// <summary>
        /// Zoom step sent with the plus and minus keys; it grows on key auto-repeat and returns to
        /// 1.0 on any key up.
        /// </summary>
        double _zoomFactor = 1.0;
        /// <summary>
        /// Gates all mouse handlers; the project-loaded event sets it and the unload-project event
        /// clears it.
        /// </summary>
        bool _projectLoaded = false;

        /// <summary>
        /// Debug text.
        /// </summary>
        string _debugText = "Debug";

        /// <summary>
        /// Event identifier within this object.
        /// </summary>
        private enum EventID
        {
            /// <summary>
            /// The numeric values double as the client ids passed to Subscribe.
            /// </summary>
            kOnProjectLoaded = 1,
            kUserZoomedIn,
            kUserZoomedOut,
            kTurnRate,
            kTurnBehavior,
            kUnloadProject,
        };

        public bool LogFramerate { get; set;}

        #endregion

        #region Construction and Destruction
        public TerraLensViewModel(FlightControlEventGroup flightControlEventGroup,
                                    UserDisplayEventGroup userDisplayGroup, 
                                  ViewportSpecificEventGroup terralensViewSpecificEventGroup, 
                                  GpsSimulatorEventGroup gpsSimulatorGroup,
                                    TerralensViewsEventGroup terralensViewsGroup)
        {
            _flightControlEventGroup = flightControlEventGroup;
            _userDisplayEventGroup = userDisplayGroup;
            _terralensViewSpecificGroup = terralensViewSpecificEventGroup;
            _gpsSimulatorEventGroup = gpsSimulatorGroup;
            _terralensViewsGroup = terralensViewsGroup;
            _projectLoaded = false;

            // Create a data event dispatcher. 
            _dataEventDispatcher = new(
                this,
                Dispatcher.CurrentDispatcher,
                DispatcherPriority.Normal);
            
            // Subscribe to data events.
            _userDisplayEventGroup.OnProjectLoaded.Subscribe(_dataEventDispatcher, (int)EventID.kOnProjectLoaded);
            _gpsSimulatorEventGroup.TurnRate.Subscribe(_dataEventDispatcher, (int)EventID.kTurnRate);
            _gpsSimulatorEventGroup.SimulatorTurnBehavior.Subscribe(_dataEventDispatcher, (int)EventID.kTurnBehavior);
            _userDisplayEventGroup.UnloadProject.Subscribe(_dataEventDispatcher, (int)EventID.kUnloadProject);

            // Sign up for the terminate notification.
            Termination.OnBeginTerminate += StopUpdatingViewport;

        }

        /// <summary>
        /// Called when the view is attached
        /// </summary>
        protected override void OnViewAttached(object view, object context)
        {
            // Only a TerraLensView supplies a control; for any other view object, the previous
            // control, if any, is kept.
            _view = view as TerraLensView;
            if(_view != null)
            {
                _terralensControl = _view.TerraLens;
                _terralensControl.LogMessageEvent += new TerraLensControl.LogMessage(TerraLensUserControlLogging);
                _terralensControl.ShowDebugText = _terralensViewsGroup.ShowUps;
                // Initializes only if SetBlackboard has already run; otherwise SetBlackboard does
                // this when it arrives. The blackboard must be a TerraLensBlackboard, or the cast
                // throws InvalidCastException.
                if(_blackboard != null)
                {
                   _terralensControl.Initialize((TerraLensBlackboard)_blackboard, "TerraLensOperator");
                }

            }

            // Replays a StartUpdatingViewport call that happened while no control existed.
            if(_isUpdating)
            {
                StartUpdatingViewport();
            }

            base.OnViewAttached(view, context);
        }

        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the debug text.
        /// </summary>
        public string DebugText
        {
            get => _debugText;
            // Caliburn's Set assigns the field and raises PropertyChanged only when the value
            // actually changes.
            set => Set(ref _debugText, value);
        }
        #endregion

        #region IDataEventHandler Implementation
        public void HandleDataEvent(int clientId, DataEventBase? dataEvent)
        {
            // Any id without a case is ignored.
            switch ((EventID)clientId)
            {
                    case EventID.kOnProjectLoaded:
                    {
                        _projectLoaded = true;
                        break;
                    }

                    case EventID.kTurnRate:
                    {
                        // Any non-zero rate, positive or negative, marks the own ship as turning:
                        // 3.0 and -3.0 both give true, and only exactly 0.0 gives false.
                        if(_gpsSimulatorEventGroup.TurnRate.Data == 0.0)
                        {
                            _flightControlEventGroup.IsOwnShipTurning.Data = false;
                        }
                        else    
                        {
                            _flightControlEventGroup.IsOwnShipTurning.Data = true;
                        }
                        break;
                    }

                    case EventID.kTurnBehavior:
                    {
                        // Switching to Constant (turning only while a key is held) forces the rate
                        // to zero as well as clearing the turning flag; Dynamic leaves both unchanged.
                        if((SimulatorTurnBehaviors)_gpsSimulatorEventGroup.SimulatorTurnBehavior.Data == SimulatorTurnBehaviors.Constant)
                        {
                            _gpsSimulatorEventGroup.TurnRate.Data = 0.0;
                            _flightControlEventGroup.IsOwnShipTurning.Data = false;
                        }
                        break;
                    }

                    case EventID.kUnloadProject:
                    {
                        // Clearing the flag disables the mouse handlers until the next
                        // project-loaded event.
                        _projectLoaded = false;
                        break;
                    }
            }
        }
        #endregion

        #region Implementation
        public void SetBlackboard(IXBlackBoard blackboard, OperatorViewport? operatorViewport)
        {
            // These values are captured before being overwritten because the old viewport is
            // cleaned up below, and whether it may be disposed depends on the render mode of the
            // old blackboard, not the new one. On the first call no blackboard exists, so isOpenGL
            // stays false.
            OperatorViewport? oldViewport = _operatorViewport;
            bool isOpenGL = false;
            if(_blackboard != null)
            {
                isOpenGL = _blackboard.RenderMode == TerraLensBlackboard.RenderType.OpenGL;
            }
            _blackboard = blackboard;
            _operatorViewport = operatorViewport;

            // If there is a terralensControl, get it initialized.
            if(_terralensControl != null)
            {                    
                // If the view is not attached yet, OnViewAttached performs this initialization
                // instead.
                _terralensControl.Initialize((TerraLensBlackboard)_blackboard, "TerraLensOperator");
            }

            // Starts the control now, or only records the request when no control exists yet.
            StartUpdatingViewport();

            // Spin up a task to do the cleanup of the old viewport since this is expensive.
            if(oldViewport != null)
            {
                // Runs on a thread-pool thread and is not awaited, so SetBlackboard returns before
                // the old viewport is unloaded. Disposal follows the unload and happens only when
                // the old render mode was OpenGL.
                Task.Run(() =>
                {
                    oldViewport?.UnloadProject();
                    if(isOpenGL)
                        oldViewport?.Dispose();
                });
            }
        }

        /// <summary>
        /// Start updating the viewport...
        /// </summary>
        public void StartUpdatingViewport()
        {
            // The flag is set before the null-conditional call, so a start requested before the
            // view attaches is remembered.
            _isUpdating = true;
            _terralensControl?.Start();
        }

        /// <summary>
        /// Stop updating the viewport...
        /// </summary>
        public void StopUpdatingViewport()
        {
            // Clearing the flag also cancels any pending start that OnViewAttached would replay.
            _terralensControl?.Stop();
            _isUpdating = false;
        }

        // Keyboard interface implementation
        public void OnKeyDown(KeyEventArgs args)
        {
            // Zoom in and zoom out share _zoomFactor. The first press sends the current factor
            // (1.0 after a key up). Each auto-repeat multiplies it by 1.2 while it is below 10, so
            // repeats send 1.2, 1.44 and so on up to 1.2^13 ≈ 10.70, after which the factor stays
            // fixed.
            switch (args.Key)
            {

                case Key.Add:
                case Key.OemPlus:
                    {
                        if (args.IsRepeat)
                        {
                            if (_zoomFactor < 10.0)
                                _zoomFactor *= 1.2;
                        }
                        OnUserZoomedIn(_zoomFactor);
                        break;
                    }

                case Key.Subtract:
                case Key.OemMinus:
                    {
                        if (args.IsRepeat)
                        {
                            if (_zoomFactor < 10.0)
                                _zoomFactor *= 1.2;
                        }
                        // Zooming out is sent the same growing factor, not its inverse;
                        // OnUserZoomedOut publishes it on the separate UserZoomedOut event.
                        OnUserZoomedOut(_zoomFactor);
                        break;
                    }

            }
        }

        public void OnKeyUp(KeyEventArgs args)
        {
            // Releasing any key resets the factor, not only the plus or minus keys.
            _zoomFactor = 1.0;
        }

        public void MouseRightBtnDown(object sender, MouseEventArgs e)
        {
            // A right click moves the simulated position only when a project is loaded and a Ctrl
            // key is held.
            if(_projectLoaded)
            {
                if(Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    // The sender must be the TerraLensView; with any other sender this line
                    // throws.
                    TerraLensControl control = (sender as TerraLensView).TerraLens;
                    var mousePoint = e.GetPosition(control.Map) ;
                    // Pixel coordinates are truncated to integers before conversion; for example,
                    // (120.7, 45.2) becomes (120, 45).
                    var geoPoint = _operatorViewport.GetGeoPoint(new ScreenPoint((int)mousePoint.X, (int)mousePoint.Y));
                    _gpsSimulatorEventGroup.Latitude.Data = geoPoint.Latitude.Degrees;
                    _gpsSimulatorEventGroup.Longitude.Data = geoPoint.Longitude.Degrees;
                    _gpsSimulatorEventGroup.Update.Data = true;
                }
            }
        }

        public void MouseLeftBtnDown(object sender, MouseEventArgs e)
        {

            if(_projectLoaded)
            {
                TerraLensControl control = (sender as TerraLensView).TerraLens;
                // Capturing the mouse keeps move and button-up events coming to the map even if
                // the pointer leaves it, so the drag can finish.
                control.Map.CaptureMouse();
                _mouseDownPoint = e.GetPosition(control.Map);
                iXFlight.FlightManagement.Viewports.Common.TerralensExtended.ICameraWithOffset? camera = _operatorViewport.Camera as ICameraWithOffset;

                _lastPoint = _mouseDownPoint;
                ScreenPoint screenPoint = new((int)_mouseDownPoint.X, (int)_mouseDownPoint.Y);
                // The press location is fixed in geographic terms, and MouseMove pans relative to
                // it.
                _mouseDownGeoPoint = _operatorViewport.GetGeoPoint(screenPoint);

            }
        }

        public void MouseMove(object sender, MouseEventArgs e)
        {
            if(_projectLoaded)
            {
                WorldPoint worldPoint = new();
                TerraLensControl control = (sender as TerraLensView).TerraLens;
                // Pans only during a drag started by MouseLeftBtnDown.
                if (control.Map.IsMouseCaptured && _mouseDownGeoPoint != null)
                {
                    var mousePoint = e.GetPosition(control.Map);

                    // The camera is null when the viewport's camera does not implement
                    // ICameraWithOffset; both pans are then skipped, but _lastPoint still
                    // advances.
                    iXFlight.FlightManagement.Viewports.Common.TerralensExtended.ICameraWithOffset? camera = _operatorViewport.Camera as iXFlight.FlightManagement.Viewports.Common.TerralensExtended.ICameraWithOffset;

                    ScreenPoint screenPoint = new((int)mousePoint.X, (int)mousePoint.Y);
                    GeoPoint geoPoint = _operatorViewport.GetGeoPoint(screenPoint);
                    // Pan receives the offset between the current pointer location and the press
                    // location; PanScreen below receives the offset from the previous step.
                    WorldPoint worldPointTmp = geoPoint.getRangeAndBearing(_mouseDownGeoPoint);
                    camera?.Pan(worldPointTmp);

                    ScreenPoint lastPointTmp = new((int)_lastPoint.X, (int)_lastPoint.Y);
                    GeoPoint oldGeoPoint = _operatorViewport.GetGeoPoint(lastPointTmp);
                    worldPoint = geoPoint.getRangeAndBearing(oldGeoPoint);
                    camera?.PanScreen(worldPoint);
                    // Updated on every step so the next PanScreen offset covers only the latest
                    // movement.
                    _lastPoint = mousePoint;

                }
            }
        }

        public void MouseLeftBtnUp(object sender, MouseEventArgs e)
        {
            if(_projectLoaded)
            {

                TerraLensControl control = (sender as TerraLensView).TerraLens;            
                // Applies the same two pans as MouseMove once more for the release position, then
                // ends the drag.
                if (control.Map.IsMouseCaptured && _mouseDownGeoPoint != null)
                {
                    var mousePoint = e.GetPosition(control.Map);
                    iXFlight.FlightManagement.Viewports.Common.TerralensExtended.ICameraWithOffset? camera = _operatorViewport.Camera as iXFlight.FlightManagement.Viewports.Common.TerralensExtended.ICameraWithOffset;

                    ScreenPoint screenPoint = new((int)mousePoint.X, (int)mousePoint.Y);
                    GeoPoint geoPoint = _operatorViewport.GetGeoPoint(screenPoint);
                    WorldPoint worldPointTmp = geoPoint.getRangeAndBearing(_mouseDownGeoPoint);
                    camera?.Pan(worldPointTmp);

                    ScreenPoint lastPointTmp = new((int)_lastPoint.X, (int)_lastPoint.Y);
                    GeoPoint oldGeoPoint = _operatorViewport.GetGeoPoint(lastPointTmp);
                    WorldPoint worldPoint = geoPoint.getRangeAndBearing(oldGeoPoint);
                    camera?.PanScreen(worldPoint);

                    // Releasing capture and clearing the press point end the drag, so later moves
                    // no longer pan.
                    control?.Map.ReleaseMouseCapture();
                    _mouseDownGeoPoint = null;
                }
            }
        }



        #endregion

        #region Event Callbacks
        /// <summary>
        /// Gets any logging messages from the TerraLensControl... 
        /// </summary>
        private void TerraLensUserControlLogging(string msg)
        {
            // Logs each control message at debug level with an "Operator:" prefix.
            Logger.LogDebug("Operator: {0}", msg);
        }
        #endregion

        
        #region Methods
        private void OnUserZoomedIn(double factor)
        {
            Logger.LogDebug($"User Zoomed In {factor}");
            // When the event already holds this factor, Signal is called instead of storing the
            // same value again. For example, two separate single presses both send 1.0, so the
            // second one takes the Signal path.
            if (_terralensViewSpecificGroup.UserZoomedIn.Data == factor)
            {
                _terralensViewSpecificGroup.UserZoomedIn.Signal();
            }
            else
            {
                _terralensViewSpecificGroup.UserZoomedIn.Data = factor;
            }
        }

        private void OnUserZoomedOut(double factor)
        {
            Logger.LogDebug($"User Zoomed Out {factor}");

            // Makes the same choice between Signal and assignment as OnUserZoomedIn, on the
            // UserZoomedOut event.
            if (_terralensViewSpecificGroup.UserZoomedOut.Data == factor)
            {
                _terralensViewSpecificGroup.UserZoomedOut.Signal();
            }
            else
            {
                _terralensViewSpecificGroup.UserZoomedOut.Data = factor;
            }
        }
        #endregion

    }
}
