using iXFlight.EventGroups;
using iXFlight.FlightManagement.Common.PositionedModels.AircraftModel;
using iXFlight.FlightManagement.Common.PositionedModels.CaptureModel;
using iXFlight.FlightManagement.Plan;
using iXFlight.FlightManagement.Viewports.Common.TerralensExtended;
using iXFlight.FlightManagement.Viewports.EventDriven.Common.Managers;
using iXFlight.FlightManagement.Viewports.EventDriven.Operator.CaptureModel;
using iXFlight.FlightManagement.Viewports.EventDriven.Operator.ImageModel;
using VelvaTo.CameraSystem;
using VelvaTo.FlightManagement.Helpers;
using VelvaTo.FlightManagement.Models.ImageModel;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using System.Collections.Generic;

namespace iXFlight.FlightManagement.Viewports.EventDriven.Operator.Managers;

/// <summary>
/// Handles display operations for all viewport's graphical elements. Doesn't hold isFetched, but draws elements onto the viewport.
/// For information on setting off different events go to <seealso cref="OperatorViewport"/>.
/// </summary>
internal sealed class OperatorLayersManager : EventsLayersManager
{
    private OperatorImageLayer _operatorImageLayer;
    private bool _disposed;
    /// <summary>
    /// Subscription handles returned by Subscribe, kept so Dispose can remove exactly these
    /// subscriptions.
    /// </summary>
    private readonly int _kUserDisplayMode;
    private readonly int _kShowImagePolygons;
    private readonly int _kShowImageCenters;
    private readonly int _kPolyVisibleOrientation;
    private readonly CameraSystemConfigurationManager _cameraSystemConfigurationManager;
    private bool isOperatorImageLayerAdded;

    public OperatorLayersManager(IXViewport viewport, IXBlackBoard blackboard, FlightPlan flightPlan, UserDisplayEventGroup userDisplayEventGroup,
        ViewportSpecificEventGroup viewportSpecificEventGroup, FlightControlEventGroup flightControlGroup,
        TerralensViewsEventGroup terralensViewsSettingsGroup, FlightPlanDataEventGroup flightPlanDataEventGroup,
        CameraSystemConfigurationManager cameraSystemConfigurationManager)
        : base("Operator", blackboard, viewport, flightPlan, userDisplayEventGroup, viewportSpecificEventGroup,
            flightControlGroup, terralensViewsSettingsGroup, flightPlanDataEventGroup)
    {
        _cameraSystemConfigurationManager = cameraSystemConfigurationManager;

        // All four subscriptions share client id 7, so any of these changes reapplies the whole
        // display mode.
        _kUserDisplayMode = _viewSpecificGroup.UserDisplayMode.Subscribe(_dataEventDispatcher, 7);
        _kShowImagePolygons = _viewSpecificGroup.ShowImagesOnMap.Subscribe(_dataEventDispatcher, 7);
        _kPolyVisibleOrientation = _viewSpecificGroup.SelectedCamera.Subscribe(_dataEventDispatcher, 7);
        _kShowImageCenters = _viewSpecificGroup.ShowImageCenters.Subscribe(_dataEventDispatcher, 7);
    }

    protected override void HandleDataEvent(int clientId)
    {
        // Client id 7 is the only one this manager handles itself.
        if (clientId == 7)
        {
            SwitchBetweenDisplayModes();
        }
    }

    /// <summary>
    /// Call the base method to initialize all map elements but also adds images and image centers layers to the viewport. 
    /// Also adds captures presentation and operator capture presentation to the viewport if flightPlan is populated.
    /// </summary>
    /// <param name="flightPlan"></param>
    public override void LoadMaps(FlightPlan flightPlan)
    {
        base.LoadMaps(flightPlan);
        // Set the opacity of the backgound maps to a predetermined value
        SetMapOpacity(_viewSpecificGroup.BackgroundMapOpacity.Data);

        _operatorImageLayer = new OperatorImageLayer(_viewSpecificGroup, _cameraSystemConfigurationManager);
        // The image layer is added to the viewport here, while the added flag stays false.
        _viewport.Add(_operatorImageLayer);

        if (!_flightPlan.IsEmptyFlightPlan)
        {
            // The capture layer exists only for a non-empty plan; mode switches check
            // IsEmptyFlightPlan before touching it.
            _capturePresentationLayer = new OperatorCaptureLayer(_flightPlan, _terralensViewsGroup, _flightControlGroup,
                _viewSpecificGroup);
            _viewport.Add(_capturePresentationLayer);

            SubscribeToCaptureNewImageEvent();
        }
        else
        {
            // In an empty plan captures are created in flight, so each new one is hooked when the
            // plan reports it.
            _flightPlan.OnNewUnplannedCapture += this.OnNewUnplannedCaptureReceived;
        }
    }

    /// <summary>
    /// Method that subscribes the new image event from the captures of the current flightPlan.
    /// </summary>
    private void SubscribeToCaptureNewImageEvent()
    {
        // Images received on an unplanned capture (CreateUnplannedCapture method) can be added, but it wouldnt be added to the map. The viewport
        // would need to be reset in order to display it.
        foreach (var cap in _flightPlan.Captures)
            {
                // Subscribing before loading preloaded images means images arriving in between
                // still reach the handler.
                cap.OnImageReceived += this.OnNewImageReceived;
                // Images already held by the capture are passed through the same handler, so they
                // get presentations too.
                cap.GetPreLoadedImages(this.OnNewImageReceived);
            }
    }

    /// <summary>
    /// This method subscribes to an event. (Theoretically when a new image is recieved, this method will be sent a signal).
    /// </summary>
    /// <param name="cap"></param>
    private void OnNewUnplannedCaptureReceived(Capture cap)
    {
        // Unplanned captures get no preloaded image pass, only images received from now on.
        cap.OnImageReceived += this.OnNewImageReceived;
    }

    /// <summary>
    /// Event handler to add images and image centers to the viewport.
    /// This handler its subscribed to each imageCollection but only adds
    /// images to the viewport if the image is in the ROI and the display mode is set to Project.
    /// </summary>
    private void OnNewImageReceived(Capture capture, Position imagePosition, CameraConfiguration cameraConfiguration,
        ulong imageID, int imageCollectionsIndex, int imagesIndex, VelvaTo.FlightManagement.PostFlight.LogLineParsers.BasicLogLineParser.LoggedImage loggedImage)
    {
        // Without a required DTM and ROI no image presentations are created at all.
        if (!_flightControlGroup.RequireDtmAndRoi.Data)
        {
            return;
        }

        FlightImage image = new FlightImage(imagePosition, imageID, capture.LineNumber, capture.OriginalIndex, cameraConfiguration, loggedImage);

        var presentation = _operatorImageLayer.CreateImagePresentation(image, capture, imageCollectionsIndex, imagesIndex);

        // Continue if image was discarded
        if (presentation == null)
            return;

        // Images outside the ROI or received in pilot mode get a presentation but stay hidden
        // until the project mode is applied again.
        if (_viewSpecificGroup.UserDisplayMode.Data == DisplayMode.Project && presentation.IsInROI)
        {
            // Returning here leaves the presentation with whatever visibility it was created with.
            if (!_viewSpecificGroup.ShowImagesOnMap.Data)
                return;

            if (_viewSpecificGroup.ShowImageCenters.Data)
            {
                presentation.SetImagePolygonVisibilty(false);
                presentation.SetImageCenterVisibility(true);
            }
            else
            {
                presentation.SetImagePolygonVisibilty(true);
                presentation.SetImageCenterVisibility(false);
            }
        }
        else
        {
            // The default setting for the image polygon and image center is disabled.
            presentation.SetImagePolygonVisibilty(false);
            presentation.SetImageCenterVisibility(false);
        }
    }

    private void SwitchBetweenDisplayModes()
    {
        // Data events may arrive before LoadMaps has created the image layer.
        if (_operatorImageLayer == null)
        {
            Logger.LogDebug("Cannot switch displaymode while operatorImageLayer is null");
            return;
        }

        switch (_viewSpecificGroup.UserDisplayMode.Data)
        {
            case DisplayMode.Pilot:
                InitPilotDisplayMode();
                break;
            case DisplayMode.Project:
                InitProjectDisplayMode();
                break;
            default:
                break;
        }
    }

    private void InitProjectDisplayMode()
    {
        // The layer is added to the viewport on each call, including calls from a zoom mode
        // change.
        _operatorImageLayer.AddAllImages();
        _viewport.Add(_operatorImageLayer);
        isOperatorImageLayerAdded = true;

        if (_viewSpecificGroup.ShowImagesOnMap.Data)
        {
            if (_viewSpecificGroup.ShowImageCenters.Data)
            {
                _operatorImageLayer.SetImageCentersVisibilty(true);
                _operatorImageLayer.SetImagePolygonsVisibility(false);
            }
            else
            {
                _operatorImageLayer.SetImagePolygonsVisibility(true);
                _operatorImageLayer.SetImageCentersVisibilty(false);
            }

            // Early exit if there are no flightlines
            if (_flightPlan.IsEmptyFlightPlan)
            {
                return;
            }

            // In project mode with images shown, the plan layers are hidden so the image
            // footprints are not covered.
            _capturePresentationLayer.Visibility = false;
            _lineNumberPresentationLayer.Visibility = false;
            _selectedLinePresentationLayer.Visibility = false;
            _finishedLinePresentationLayer.Visibility = false;
            // The flight lines layer can be null, so it is checked while the other layers are not.
            if (_flightLinesPresentationLayer != null)
            {
                _flightLinesPresentationLayer.Visibility = false;
            }
        }
        else
        {
            _operatorImageLayer.SetImagePolygonsVisibility(false);
            _operatorImageLayer.SetImageCentersVisibilty(false);

            // Early exit if there are no flightlines
            if (_flightPlan.IsEmptyFlightPlan)
            {
                return;
            }

            _capturePresentationLayer.Visibility = true;
            _lineNumberPresentationLayer.Visibility = true;
            _selectedLinePresentationLayer.Visibility = true;
            _finishedLinePresentationLayer.Visibility = true;
            if (_flightLinesPresentationLayer != null)
            {
                _flightLinesPresentationLayer.Visibility = true;
            }
        }
    }

    private void InitPilotDisplayMode()
    {
        if (!_flightPlan.IsEmptyFlightPlan)
        {
            _capturePresentationLayer.Visibility = true;
            _lineNumberPresentationLayer.Visibility = true;
            _selectedLinePresentationLayer.Visibility = true;
            _finishedLinePresentationLayer.Visibility = true;
        }

        // Images are removed from the layer before the layer leaves the viewport; the layer keeps
        // its state for the next project mode.
        _operatorImageLayer.RemoveAllImages();
        // The flag stops removing a layer that a project mode switch did not add.
        if (isOperatorImageLayerAdded)
        {
            _viewport.Remove(_operatorImageLayer);
            isOperatorImageLayerAdded = false;
        }
        _operatorImageLayer.SetImagePolygonsVisibility(false);
        _operatorImageLayer.SetImageCentersVisibilty(false);

        if (_flightLinesPresentationLayer != null)
        {
            _flightLinesPresentationLayer.Visibility = true;
        }

        // The base zoom handling is called directly, so project mode image updates from the
        // override are skipped in pilot mode.
        base.OnZoomModeChanged(_userDisplayGroup.ZoomedViewMode.Data);
    }

    protected override void OnZoomModeChanged(ZoomedView zoomMode)
    {
        // Since we are also resizing for pilot display mode, 
        // we want to keep the base implementation of pilot display
        base.OnZoomModeChanged(zoomMode);

        // Additionally, if we are in project mode, we also want to
        // update image points
        if (_viewSpecificGroup.UserDisplayMode.Data == DisplayMode.Project)
        {
            // Reapplies the image layer and plan layer visibility after the base resize.
            InitProjectDisplayMode();
        }
    }

    protected override void Dispose(bool disposing)
    {
        // Repeated Dispose calls return at once, so unsubscribe and detach run only once.
        if (_disposed)
        {
            return;
        }

        if (disposing)
        {
            _viewSpecificGroup.UserDisplayMode.Unsubscribe(_kUserDisplayMode);
            _viewSpecificGroup.ShowImagesOnMap.Unsubscribe(_kShowImagePolygons);
            _viewSpecificGroup.SelectedCamera.Unsubscribe(_kPolyVisibleOrientation);
            _viewSpecificGroup.ShowImageCenters.Unsubscribe(_kShowImageCenters);

            _flightPlan.OnNewUnplannedCapture -= this.OnNewUnplannedCaptureReceived;

            foreach (var cap in _flightPlan.Captures)
            {
                cap.OnImageReceived -= this.OnNewImageReceived;
            }

            // Manual captures are detached too, which covers handlers added through unplanned
            // captures.
            foreach (var cap in _flightPlan.CapturesManual)
            {
                cap.OnImageReceived -= this.OnNewImageReceived;
            }

            _capturePresentationLayer = null;
            _operatorImageLayer = null;

        }
        _disposed = true;

        // The base dispose runs on every first call, whether or not disposing is true.
        base.Dispose(disposing);
    }
}
