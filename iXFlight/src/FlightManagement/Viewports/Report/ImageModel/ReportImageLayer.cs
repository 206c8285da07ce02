/*
 * Holds one ReportImagePresentation per captured image and drives their visibility for the report
 * maps. CreateImagePresentations runs first: it builds the presentations, reports progress through
 * OnPresentationCreated, and gathers images whose presentation threw into BadImages while flagging
 * HasErrorsInFootprints. The show and hide methods then walk the same list, filtering by camera
 * configuration and region of interest, and check the optional cancellation token before each
 * image. Dispose disposes the presentations under the viewport lock.
 */
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Viewports.Common.PositionedModels.ImageModel;
using iXFlight.FlightManagement.Viewports.Common.TerralensExtended;
using VelvaTo.FlightManagement.Models.ImageModel;
using System;
using System.Collections.Generic;
using System.Threading;


namespace iXFlight.FlightManagement.Viewports.Report.ImageModel
{
    internal class ReportImageLayer : BasicImageLayer
    {
        private bool _disposed;
        private List<ReportImagePresentation> _imagePresentations;
        /// <summary>
        /// Null until CreateImagePresentations runs; each call replaces it with a new list rather
        /// than adding to the old one.
        /// </summary>
        private List<FlightImage> _badImages;
        public event Action<string> OnPresentationCreated;
        public List<FlightImage> BadImages
        {
            get
            {
                return _badImages;
            }
        }
        public ReportImageLayer()
        {
            _imagePresentations = new List<ReportImagePresentation>();
        }

        public void CreateImagePresentations(List<FlightImage> images, ViewportSpecificEventGroup viewportSpecificGroup, CancellationToken? cancelCreationToken)
        {
            // Reset before the loop so the flag reflects only this batch; any failing image sets
            // it back to true.
            viewportSpecificGroup.HasErrorsInFootprints.Data = false;
            _badImages = new List<FlightImage>();
            foreach (var image in images)
            {
                // Checked outside the try, so cancellation throws out of the method. Presentations
                // already built stay in the layer and in _imagePresentations.
                cancelCreationToken?.ThrowIfCancellationRequested();
                try
                {
                    var pres = new ReportImagePresentation(image, viewportSpecificGroup);
                    add(pres);
                    // Presentations from earlier calls stay in this list; only _badImages is reset
                    // on each call.
                    _imagePresentations.Add(pres);
                    OnPresentationCreated?.Invoke($"Image read L-{image.LineNumber} I-{image.NumberInLine}");
                }
                catch (Exception)
                {
                    // A failing image is logged, recorded as bad and skipped, and the loop carries
                    // on with the next image.
                    P1Infrastructure.Logging.Logger.LogWarning($"ReportImageLayer: failed creating image presentation for {image.LineNumber}:{image.NumberInLine} {image.Configuration.Name}");
                    _badImages.Add(image);
                    viewportSpecificGroup.HasErrorsInFootprints.Data = true;
                }
            }
        }

        public void ShowImagePointsInROI(int camConfigId, CancellationToken? cancelCreationToken)
        {
            if (_imagePresentations != null)
            {
                foreach (ReportImagePresentation reportImagePresentation in _imagePresentations)
                {
                    cancelCreationToken?.ThrowIfCancellationRequested();
                    // A point is shown only when its camera configuration matches and it lies in
                    // the ROI; every other point is hidden. A camConfigId that matches nothing
                    // therefore hides all points.
                    if (reportImagePresentation.CameraConfigurationId == camConfigId && reportImagePresentation.IsInROI)
                    {
                        reportImagePresentation.ImagePointVisibility(true);
                    }
                    else
                    {
                        reportImagePresentation.ImagePointVisibility(false);
                    }
                }
            }
        }

        /// <summary>
        /// Ignores both camera and ROI; the layers manager uses it for camConfigId -1.
        /// </summary>
        public void ShowAllImagePoints(CancellationToken? cancelCreationToken)
        {
            if (_imagePresentations != null)
            {
                foreach (ReportImagePresentation reportImagePresentation in _imagePresentations)
                {
                    cancelCreationToken?.ThrowIfCancellationRequested();
                    reportImagePresentation.ImagePointVisibility(true);
                }
            }
        }

        public void HideAllImagePoints(CancellationToken? cancelCreationToken)
        {
            if (_imagePresentations != null)
            {
                foreach (ReportImagePresentation reportImagePresentation in _imagePresentations)
                {
                    cancelCreationToken?.ThrowIfCancellationRequested();
                    reportImagePresentation.ImagePointVisibility(false);
                }
            }
        }

        public void ShowImageThumbnails(int camConfigId, CancellationToken? cancelCreationToken)
        {
            if (_imagePresentations != null)
            {
                foreach (ReportImagePresentation reportImagePresentation in _imagePresentations)
                {
                    cancelCreationToken?.ThrowIfCancellationRequested();
                    // Uses the same filter as ShowImagePointsInROI. Non-matching images get
                    // HideThumbnail, which also releases any image they had loaded.
                    if (reportImagePresentation.CameraConfigurationId == camConfigId && reportImagePresentation.IsInROI)
                    {
                        reportImagePresentation.ShowThumbnail();
                    }
                    else
                    {
                        reportImagePresentation.HideThumbnail();
                    }
                }
            }
        }
        protected override void Dispose(bool disposing)
        {
            if (_disposed)
                return;
            if (disposing)
            {
                if (_imagePresentations != null)
                {
                    using (new IXViewPortLock())
                    {
                        // Each presentation releases its own loaded image and thumbnail in
                        // Dispose; the base Dispose runs after this loop.
                        foreach (ReportImagePresentation imagePresentation in _imagePresentations)
                        {
                            imagePresentation.Dispose();
                        }
                    }
                }
            }
            _disposed = true;
            base.Dispose(disposing);
        }
    }
}
