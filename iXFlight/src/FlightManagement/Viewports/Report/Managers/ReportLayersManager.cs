/*
 * Controls which layers of a report viewport are visible while report maps are produced, on top of
 * the maps and backgrounds that BaseLayerManager loads. It finds map layers by source title and
 * toggles the ROI, covered-area, project-area and flight-line layers. It owns the single
 * ReportImageLayer in _imagePresentationLayer, rebuilds it on request and forwards its progress
 * text to the ReportViewport. BadImages keeps the failures of the first image layer built after
 * LoadMaps, and CancelCreationToken is passed to every loop of that layer.
 */
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Plan;
using iXFlight.FlightManagement.Viewports.Common.BaseManagers;
using iXFlight.FlightManagement.Viewports.Common.TerralensExtended;
using iXFlight.FlightManagement.Viewports.Report.ImageModel;
using VelvaTo.FlightManagement.Models.ImageModel;
using P1Infrastructure.Logging;
using SolviZa;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace iXFlight.FlightManagement.Viewports.Report.Managers
{
    internal sealed class ReportLayersManager : BaseLayerManager
    {
        /// <summary>
        /// Null after LoadMaps, then set by the first AddLoggedCapturePresentation that follows.
        /// </summary>
        public List<FlightImage> BadImages { get; private set; }
        private bool _disposed;
        /// <summary>
        /// A null token makes the image-layer loops skip their cancellation checks.
        /// </summary>
        public CancellationToken? CancelCreationToken { get; set; }

        public ReportLayersManager(IXViewport viewport, FlightPlan flightPlan, ViewportSpecificEventGroup viewportSpecificEventGroup) : base(viewport, flightPlan, viewportSpecificEventGroup)
        {
        }

        public override void LoadMaps(FlightPlan flightPlan)
        {
            base.LoadMaps(flightPlan);

            // The flight-lines map starts hidden; when no map has that title, nothing changes.
            var FlightLines = _mapLayers.FirstOrDefault(map => map.SourceInformation.Title == "FlightLines");
            if (FlightLines != null)
                FlightLines.Visibility = false;


            var ROIPolygon = _mapLayers.FirstOrDefault(map => map.SourceInformation.Title == _roiMapTitle);
            if (ROIPolygon != null)
            {
                ROIPolygon.Visibility = true;
                // The ROI layer is shown and raised only when the ROI map exists.
                if (_regionOfInterestLayer != null)
                {
                    _regionOfInterestLayer.Visibility = true;
                    _viewport.BringToFront(_regionOfInterestLayer);
                }
            }

            // Clearing it here lets the next AddLoggedCapturePresentation record its failures,
            // because ??= assigns only while the value is null.
            BadImages = null;
        }
        public void RemoveGeotifBackground()
        {
            SetMapsVisibility(false);
            // A map titled ProjectArea must exist; otherwise FirstOrDefault returns null and
            // setting Visibility throws.
            _mapLayers.FirstOrDefault(map => map.SourceInformation.Title == "ProjectArea").Visibility = true;
        }
        public void AddGeoTiff(string name)
        {
            // Only a background with exactly this title is activated. An unknown name leaves the
            // visibility of every map unchanged.
            var GeoTiff = _mapBackgroundLayers.FirstOrDefault(map => map.SourceInformation.Title == name);
            if (GeoTiff != null)
            {
                GeoTiff.IsActive = true;
                SetMapsVisibility(true);
            }
        }
        /// <summary>
        /// Hides the ROI map, the covered-area map and the ROI layer, skipping any that is absent.
        /// </summary>
        public void HideROI()
        {
            var ROIPolygon = _mapLayers.FirstOrDefault(map => map.SourceInformation.Title == _roiMapTitle);
            if (ROIPolygon != null)
            {
                ROIPolygon.Visibility = false;
            }
            var CoveredArea = _mapLayers.FirstOrDefault(map => map.SourceInformation.Title == "CoveredArea");
            if (CoveredArea != null)
            {
                CoveredArea.Visibility = false;
            }
            if (_regionOfInterestLayer != null)
            {
                _regionOfInterestLayer.Visibility = false;
            }
        }
        public void BringROIToFront()
        {
            var ROIPolygon = _mapLayers.FirstOrDefault(map => map.SourceInformation.Title == _roiMapTitle);
            if (ROIPolygon != null)
            {
                ROIPolygon.Visibility = true;

                ((VectorMap)ROIPolygon.Map).Fill = new BasicFill(BasicFill.BasicFillType.FillTransparent);
                _viewport.BringToFront(ROIPolygon);
            }
            if (_regionOfInterestLayer != null)
            {
                _regionOfInterestLayer.Visibility = true;
                _viewport.BringToFront(_regionOfInterestLayer);
            }
        }

        public void ShowImagePoints(int camConfigId)
        {
            if (_imagePresentationLayer != null)
            {
                var imagePresentationLayer = _imagePresentationLayer as ReportImageLayer;

                if (imagePresentationLayer != null)
                {
                    _imagePresentationLayer.Visibility = true;
                    // A value of -1 means all cameras: every point is shown whatever its camera or
                    // ROI. Any other id shows only that camera's points inside the ROI.
                    if (camConfigId == -1)
                    {
                        imagePresentationLayer.ShowAllImagePoints(CancelCreationToken);
                    }
                    else
                    {
                        imagePresentationLayer.ShowImagePointsInROI(camConfigId, CancelCreationToken);
                    }
                }
            }
        }
        public void ShowImagesPolygons(int camConfigId)
        {
            if (_imagePresentationLayer != null)
            {
                var imagePresentationLayer = _imagePresentationLayer as ReportImageLayer;

                if (imagePresentationLayer != null)
                {
                    _imagePresentationLayer.Visibility = true;
                    // All points are hidden first; ShowImageThumbnails then shows only the images
                    // that match the camera and lie in the ROI.
                    imagePresentationLayer.HideAllImagePoints(CancelCreationToken);
                    imagePresentationLayer.ShowImageThumbnails(camConfigId, CancelCreationToken);
                }
            }
            // Project area and flight lines are hidden for the polygon map; an exception here is
            // only logged.
            try
            {
                var ProjectArea = _mapLayers.FirstOrDefault(map => map.SourceInformation.Title == "ProjectArea");
                if (ProjectArea != null)
                    ProjectArea.Visibility = false;
                var FlightLines = _mapLayers.FirstOrDefault(map => map.SourceInformation.Title == "FlightLines");
                if (FlightLines != null)
                    FlightLines.Visibility = false;
            }
            catch (Exception)
            {

                Logger.LogDebug("no AOI map");
            }
        }

        /// <summary>
        /// Replaces any existing image layer. BadImages keeps the first layer's failed images.
        /// </summary>
        public void AddLoggedCapturePresentation(List<FlightImage> flightImages)
        {
            using (new IXViewPortLock())
            {
                // The old layer is removed from the viewport before it is disposed, both under the
                // viewport lock.
                if (_imagePresentationLayer != null)
                {
                    _viewport.Remove(_imagePresentationLayer);
                    _imagePresentationLayer.Dispose();
                    _imagePresentationLayer = null;
                }

                var layer = new ReportImageLayer();
                _imagePresentationLayer = layer;
                // The progress handler is attached only for the build and detached after it. A
                // cancellation exception from the build skips both the detach and the add to the
                // viewport, leaving the new layer in _imagePresentationLayer.
                layer.OnPresentationCreated += UpdateProg;

                layer.CreateImagePresentations(flightImages, _viewSpecificGroup, CancelCreationToken);

                // The first layer holds the report's own images, so its failures are the bad
                // images; a later rebuild (the missed map) keeps them.
                BadImages ??= layer.BadImages;

                layer.OnPresentationCreated -= UpdateProg;

                // The layer is added to the viewport only after every presentation has been built.
                _viewport.Add(_imagePresentationLayer);
            }
        }
        public void HideLoggedCapturePresentation()
        {
            // Hides the layer without disposing it; a layer must already have been built by
            // AddLoggedCapturePresentation.
            _imagePresentationLayer.Visibility = false;
        }
        public void RemoveLoggedCapturePresentation()
        {
            using (new IXViewPortLock())
            {
                // Requires an existing layer. The field is nulled afterwards, so Dispose below
                // skips it.
                _viewport.Remove(_imagePresentationLayer);
                _imagePresentationLayer.Dispose();
                _imagePresentationLayer = null;
            }
        }

        /// <summary>
        /// Forwards layer progress text to the viewport's UpdateProgress callback, skipping a null
        /// callback; the viewport must be a ReportViewport for the cast.
        /// </summary>
        private void UpdateProg(string prog)
        {
            (_viewport as ReportViewport).UpdateProgress?.Invoke(prog);
        }

        protected override void Dispose(bool disposing)
        {
            if (_disposed)
                return;
            if (disposing)
            {
                using (new IXViewPortLock())
                {
                    // Disposes a layer still held at disposal; after
                    // RemoveLoggedCapturePresentation the field is null and this step is skipped.
                    if (_imagePresentationLayer != null)
                    {
                        _viewport.Remove(_imagePresentationLayer);
                        _imagePresentationLayer.Dispose();
                    }
                }
            }
            _disposed = true;
            base.Dispose(disposing);
        }
    }
}
