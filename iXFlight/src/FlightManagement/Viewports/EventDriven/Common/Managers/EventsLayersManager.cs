/*
 * Base manager for an event-driven map viewport: it creates and stacks the flight line, line
 * number, finished line, selected line and aircraft layers, and keeps them in step with display
 * settings and capture progress. The constructor subscribes to zoom, display mode, map,
 * area-of-interest and replan data events through one dispatcher, and to capture-state changes
 * through a direct callback. HandleDataEvent first passes each id to the overridable one-argument
 * hook, then applies visibility, opacity, the active background map or a replan. Dispose
 * unsubscribes before it drops the layer references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using SolviZa;
using iXFlight.FlightManagement.Common.PositionedModels.AircraftModel;
using iXFlight.FlightManagement.Common.PositionedModels.CaptureModel;
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using iXFlight.FlightManagement.Common.TerralensExtended;
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Plan;
using iXFlight.FlightManagement.Viewports.Common.BaseManagers;
using iXFlight.FlightManagement.Viewports.Common.TerralensExtended;
using iXFlight.FlightManagement.Viewports.EventDriven.Common.FlightLineModel;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;

namespace iXFlight.FlightManagement.Viewports.EventDriven.Common.Managers
{
    internal abstract class EventsLayersManager: BaseLayerManager, IDataEventHandler
    {
        protected readonly IXBlackBoard _blackboard;
        protected readonly UserDisplayEventGroup _userDisplayGroup;
        protected readonly FlightControlEventGroup _flightControlGroup;
        protected readonly TerralensViewsEventGroup _terralensViewsGroup;
        private readonly FlightPlanDataEventGroup _flightPlanDataEventGroup;

        protected DataEventDispatcher _dataEventDispatcher;
        protected EventsLineNumberLayer _lineNumberPresentationLayer;
        protected FinishedLineLayer _finishedLinePresentationLayer;
        protected SelectedLineLayer _selectedLinePresentationLayer;
        private BasicAircraftLayer _aircraftPresentationLayer;
        /// <summary>
        /// Passed to the flight-line and selected-line layers when they are built, and again to the
        /// flight-line layer on replan.
        /// </summary>
        private readonly string _name;
        /// <summary>
        /// Client ids sent with each subscription. Numbering starts at 1 and follows declaration
        /// order, so kOnReplan is 8, and subclasses see the same ids in the one-argument
        /// HandleDataEvent.
        /// </summary>
        protected enum EventId {
            kActiveZoomModeEvent = 1,
            kMapLayerVisibility,
            kUserDisplayMode,
            kMapOpacity,
            kSelectedBackgroundMap,
            kRoiVisibility,
            kSwitchDisplayModes, // unused here
            kOnReplan
        }

        protected EventsLayersManager(string name, 
            IXBlackBoard blackboard, 
            IXViewport viewport, 
            FlightPlan flightPlan, 
            UserDisplayEventGroup userDisplayEventGroup,
            ViewportSpecificEventGroup viewportSpecificEventGroup,
            FlightControlEventGroup flightControlGroup,
            TerralensViewsEventGroup terralensViewsSettingsGroup,
            FlightPlanDataEventGroup flightPlanDataEventGroup) : base(viewport, flightPlan, viewportSpecificEventGroup)
        {
            _blackboard = blackboard;
            _userDisplayGroup = userDisplayEventGroup;
            _flightControlGroup = flightControlGroup;
            _terralensViewsGroup = terralensViewsSettingsGroup;
            _flightPlanDataEventGroup = flightPlanDataEventGroup;
            _name = name;
            // Subscribing here means events can arrive before the Create methods have built any
            // layer; most layer accesses in the handlers are null-checked.
            SubscribeToDataEvents();
        }

        public BasicAircraftPresentation AircraftPresentation
        {
            get
            {
                // Null until CreateLineAndShipPresentationLayer has run, and null again after
                // Dispose.
                return _aircraftPresentationLayer.Presentation;
            }
        }

        public void CreateFlightLinePresentationLayer(List<FlightLine> lines)
        {
            // Stored in the inherited field that replan and zoom handling later update.
            _flightLinesPresentationLayer = new EventsFlightLineLayer(_name, lines, _viewSpecificGroup);
            _viewport.Add(_flightLinesPresentationLayer);
        }

        public void CreateLineAndShipPresentationLayer(AircraftOwner owner, Aircraft ownShip)
        {
            // The aircraft layer is built for every plan; the finished, selected-line and number
            // layers below are built only for a non-empty plan.
            _aircraftPresentationLayer = new BasicAircraftLayer(owner, ownShip, _blackboard, _userDisplayGroup, _viewSpecificGroup, _flightControlGroup, _terralensViewsGroup, _flightPlanDataEventGroup);
            
            _viewport.Add(_aircraftPresentationLayer);

            if (_flightPlan.IsEmptyFlightPlan == false)
            {
                _finishedLinePresentationLayer = new FinishedLineLayer(_viewSpecificGroup);

                _finishedLinePresentationLayer.Visibility = true;
                _viewport.Add(_finishedLinePresentationLayer);

                FlightLine lineToFollow = _flightPlan.GetSelectedFlightLine();
                // A missing selected line is only logged; the selected-line layer is still built
                // with null.
                if (lineToFollow == null)
                {
                    Logger.LogError("CreateLineAndShipPresentationLayer has no line (null)!");
                }
                _selectedLinePresentationLayer = new SelectedLineLayer(_name, lineToFollow, _flightControlGroup, _terralensViewsGroup, _userDisplayGroup, _viewSpecificGroup);
                _viewport.Add(_selectedLinePresentationLayer);

                AddLineNumberPresentation();

                // Each BringToFront puts its layer above all others, so the last call wins.
                // Captures end above the selected line, which sits above finished lines and line
                // numbers, and the aircraft is raised after this block.
                _viewport.BringToFront(_lineNumberPresentationLayer);
                _viewport.BringToFront(_finishedLinePresentationLayer);
                _viewport.BringToFront(_selectedLinePresentationLayer);

                _viewport.BringToFront(_capturePresentationLayer);
            }

            // make sure aircraft is in front.
            _viewport.BringToFront(_aircraftPresentationLayer);

            // make sure the background is in back.
            IXMapLayer backgroundLayer = _mapLayers.Find(map => map.SourceInformation.DataType == MapSourceInfo.MapDataType.Image);
            // The first map layer whose source is an image is treated as the background and sent
            // behind every layer; when none is found, the order is left as it is.
            if (backgroundLayer != null)
            {
                _viewport.SendToBack(backgroundLayer);
            }
        }
        
        public void AddFinishedLines(List<FlightLine> lines)
        {
            foreach (FlightLine line in lines)
            {
                // Requires the finished-line layer, which exists only after
                // CreateLineAndShipPresentationLayer has run with a non-empty plan.
                _finishedLinePresentationLayer.AddLine(line);
            }
        }

        private void AddLineNumberPresentation()
        {
            // Built from every line of the plan; OnApplyReplan later rebuilds it from the new line
            // list.
            _lineNumberPresentationLayer = new EventsLineNumberLayer(_flightPlan.FlightLines, _viewSpecificGroup);

            _viewport.Add(_lineNumberPresentationLayer);
        }

        private void SubscribeToDataEvents()
        {
            // The dispatcher is tied to the constructing thread at render priority. The same
            // instance and ids must be used again when unsubscribing.
            _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Render);

            _userDisplayGroup.ZoomedViewMode.Subscribe(_dataEventDispatcher, (int)EventId.kActiveZoomModeEvent);
            _viewSpecificGroup.MapLayerVisibility.Subscribe(_dataEventDispatcher, (int)EventId.kMapLayerVisibility);
            _viewSpecificGroup.UserDisplayMode.Subscribe(_dataEventDispatcher, (int)EventId.kUserDisplayMode);
            // Capture state changes come as a plain .NET event, not a data event. They skip the
            // dispatcher and run OnCaptureStateChanged on whatever thread raises them.
            _flightControlGroup.FlightPlan.OnCaptureStateChanged += OnCaptureStateChanged;

            _viewSpecificGroup.BackgroundMapOpacity.Subscribe(_dataEventDispatcher, (int)EventId.kMapOpacity);
            _viewSpecificGroup.SelectedBackgroundMap.Subscribe(_dataEventDispatcher, (int)EventId.kSelectedBackgroundMap);
            _viewSpecificGroup.ShowROI.Subscribe(_dataEventDispatcher, (int)EventId.kRoiVisibility);
            _flightPlanDataEventGroup.ReplanEvent.Subscribe(_dataEventDispatcher, (int)EventId.kOnReplan);
        }

        private void UnsubscribeToDataEvents()
        {
            // Only the first call unsubscribes; a later call finds the dispatcher null and does
            // nothing.
            if (_dataEventDispatcher != null)
            {
                _userDisplayGroup.ZoomedViewMode.Unsubscribe(_dataEventDispatcher, (int)EventId.kActiveZoomModeEvent);
                _viewSpecificGroup.MapLayerVisibility.Unsubscribe(_dataEventDispatcher, (int)EventId.kMapLayerVisibility);
                _viewSpecificGroup.UserDisplayMode.Unsubscribe(_dataEventDispatcher, (int)EventId.kUserDisplayMode);
                _flightControlGroup.FlightPlan.OnCaptureStateChanged -= OnCaptureStateChanged;

                _viewSpecificGroup.BackgroundMapOpacity.Unsubscribe(_dataEventDispatcher, (int)EventId.kMapOpacity);
                _viewSpecificGroup.SelectedBackgroundMap.Unsubscribe(_dataEventDispatcher, (int)EventId.kSelectedBackgroundMap);
                _viewSpecificGroup.ShowROI.Unsubscribe(_dataEventDispatcher, (int)EventId.kRoiVisibility);
                _flightPlanDataEventGroup.ReplanEvent.Unsubscribe(_dataEventDispatcher, (int)EventId.kOnReplan);
                
                _dataEventDispatcher = null;
            }
        }

        /// <summary>
        /// Hook called before the built-in handling for every event id, so subclasses can react to
        /// the same ids; the base version does nothing.
        /// </summary>
        protected virtual void HandleDataEvent(int clientId)
        {
        }

        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            HandleDataEvent(clientId);

            switch ((EventId)clientId) {
                // Visibility depends on both the zoom mode and the display mode, so a change to
                // either one reapplies it using the current zoom mode.
                case EventId.kActiveZoomModeEvent:
                case EventId.kUserDisplayMode:
                    OnZoomModeChanged(_userDisplayGroup.ZoomedViewMode.Data);
                    break;

                case EventId.kMapLayerVisibility:
                    // Zoomed out in Pilot mode keeps the maps hidden, whatever the visibility
                    // setting says.
                    if (_userDisplayGroup.ZoomedViewMode.Data == ZoomedView.MultiLines && _viewSpecificGroup.UserDisplayMode.Data == DisplayMode.Pilot)
                        break;
                    SetMapsVisibility(_viewSpecificGroup.MapLayerVisibility.Data);
                    break;
                    
                case EventId.kMapOpacity:
                    SetMapOpacity(_viewSpecificGroup.BackgroundMapOpacity.Data);
                    break;

                case EventId.kSelectedBackgroundMap:
                    // Marks as active only the map whose title equals the selected name, and
                    // reapplies opacity and visibility once per map inside the loop. If no title
                    // matches, every background map becomes inactive.
                    foreach (var map in _mapBackgroundLayers)
                    {
                        map.IsActive = map.SourceInformation.Title == _viewSpecificGroup.SelectedBackgroundMap.Data;
                        SetMapOpacity(_viewSpecificGroup.BackgroundMapOpacity.Data);
                        SetMapsVisibility(_viewSpecificGroup.MapLayerVisibility.Data);
                    }
                    break;
                case EventId.kRoiVisibility:
                    ROIMapVisibility(_viewSpecificGroup.ShowROI.Data);
                    break;
                case EventId.kOnReplan:
                    OnApplyReplan();
                    break;
            }
        }

        private void OnCaptureStateChanged(Capture capture)
        {
            // With no plan there are no lines to match, so the event is ignored.
            if (_flightPlan == null)
            {
                return;
            }
            
            // Finds the capture's line by ID; a capture whose line is not in the plan changes
            // nothing.
            FlightLine line = _flightPlan.FlightLines.Find(line => line.ID == capture.FlightLineId);

            if (line != null)
            {
                CheckLineState(line, capture.State, capture.MarkedBad);
            }
        }
        
        /// <summary>
        /// Go over all flight lines and markes if done or not.
        /// </summary>
        private void OnApplyReplan()
        {
            if (_flightPlan == null)
            {
                return;
            }
            
            // Both layers rebuild from the new line list; a layer that has not been created yet is
            // skipped.
            _flightLinesPresentationLayer?.ApplyReplan(_name, _flightPlan.FlightLines);
            _lineNumberPresentationLayer?.ApplyReplan(_flightPlan.FlightLines);
             
            // Finished lines whose ID is no longer in the plan are removed before every line is
            // rechecked. For example, a plan shrinking from IDs 1–5 to 1–3 drops 4 and 5 and then
            // re-evaluates 1–3.
            _finishedLinePresentationLayer?.RemoveIfNotInList(_flightPlan.FlightLines.Select(l => l.ID).ToList());

            // go over all flight lines and markes if done or not
            foreach (FlightLine line in _flightPlan.FlightLines) {

                // Each line is judged only on its captures here; marked-bad flags are not
                // consulted.
                CheckLineState(line);
            }
        }

        /// <summary>
        /// Marks the line as done or not.
        /// </summary>
        private void CheckLineState(FlightLine line, CaptureState state, bool isMarkedBad)
        {
            if (line == null)
            {
                return;
            }

            // Remove missed or marked bad lines
            if (isMarkedBad || state == CaptureState.Missed)
            {
                _finishedLinePresentationLayer?.RemoveLineIfExist(line.ID);
                return;
            }

            // Otherwise the line's own captures decide. A capture reported as received still
            // leaves its line unfinished while another capture of that line is waiting.
            CheckLineState(line);
        }
        
        /// <summary>
        /// Marks the line as done or not.
        /// </summary>
        private void CheckLineState(FlightLine line)
        {
            // A line counts as finished only when none of its captures is still to be captured
            // (waiting, MEP received, partly received) or missed. A line with no captures is added
            // as finished.
            foreach (Capture capture in line.Captures)
            {
                switch (capture.State)
                {
                    case CaptureState.Waiting:
                    case CaptureState.ReceivedMep:
                    case CaptureState.Partial:
                    case CaptureState.Missed:
                        // The first capture in one of these states decides the result; later
                        // captures are not looked at.
                        _finishedLinePresentationLayer?.RemoveLineIfExist(line.ID);
                        return;
                }
            }
            _finishedLinePresentationLayer?.AddLine(line);
        }

        /// <summary>
        /// Subclasses may override this; the base decides visibility from the zoom mode passed in
        /// and the current display mode.
        /// </summary>
        protected virtual void OnZoomModeChanged(ZoomedView zoomMode)
        {
            // Zoomed out in Pilot mode hides lines, numbers, finished lines, maps and the area
            // of interest. The selected line and the aircraft are left as they are.
            if (zoomMode == ZoomedView.MultiLines && _viewSpecificGroup.UserDisplayMode.Data == DisplayMode.Pilot)
            {
                if (_flightLinesPresentationLayer != null) _flightLinesPresentationLayer.Visibility = false;
                if (_lineNumberPresentationLayer != null) _lineNumberPresentationLayer.Visibility = false;
                if (_finishedLinePresentationLayer != null) _finishedLinePresentationLayer.Visibility = false;
                
                SetMapsVisibility(false);
                ROIMapVisibility(false);
            }
            else
            {
                // Outside zoomed-out Pilot view the layers come back, and the maps follow the
                // map-visibility setting instead of being forced on.
                if (_flightLinesPresentationLayer != null) _flightLinesPresentationLayer.Visibility = true;
                if (_lineNumberPresentationLayer != null) _lineNumberPresentationLayer.Visibility = true;
                if (_finishedLinePresentationLayer != null) _finishedLinePresentationLayer.Visibility = true;
                
                SetMapsVisibility(_viewSpecificGroup.MapLayerVisibility.Data);
                
                
                // In Pilot mode the area of interest stays hidden whatever the ShowROI setting
                // says.
                if (_viewSpecificGroup.UserDisplayMode.Data == DisplayMode.Pilot)
                {
                    ROIMapVisibility(false);
                }
                else
                {
                    ROIMapVisibility(_viewSpecificGroup.ShowROI.Data);
                }
            }
        }

        /// <summary>
        /// Shows or hides the region-of-interest layer and raises it above all layers when shown.
        /// If there is no such layer, only a warning is logged.
        /// </summary>
        private void ROIMapVisibility(bool visible)
        {
            if (_regionOfInterestLayer != null)
            {
                _regionOfInterestLayer.Visibility = visible;
                if (visible)
                {
                    _viewport.BringToFront(_regionOfInterestLayer);
                }
            }
            else
            {
                Logger.LogWarning($"EventsLayerManager: No AOI map found");
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Unsubscribes first so that no event reaches the handlers after the layer fields
            // below are cleared.
            UnsubscribeToDataEvents();

            _dataEventDispatcher = null;

            _aircraftPresentationLayer = null;
            _flightLinesPresentationLayer = null;
            _finishedLinePresentationLayer = null;
            _lineNumberPresentationLayer = null;
            _selectedLinePresentationLayer = null;
            
            base.Dispose(disposing);
        }
    }
}
