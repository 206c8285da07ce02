/*
 * Owns all image presentations of the operator viewport and switches their footprint polygons and
 * centre markers on and off. CreateImagePresentation builds one presentation per flight image and
 * stores it in _imagePresentations. It adds the presentation to the layer immediately only while
 * AddAllImages has switched that on. A failure is logged to the bad-footprints log, raises
 * HasErrorsInFootprints and yields null. SetImagePolygonsVisibility cancels the previous
 * background pass and starts a new one that runs Parallel.ForEach over the list. The list object
 * itself is the lock that serialises creation, bulk add and remove, centre visibility and Dispose.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Collections.Generic;
using System.Windows.Threading;
using P1Infrastructure.Logging;
using P1Infrastructure.DataEvents;
using SolviZa;
using iXFlight.EventGroups;
using iXFlight.Diagnostics;
using iXFlight.FlightManagement.Common.PositionedModels.CaptureModel;
using iXFlight.FlightManagement.Viewports.Common.TerralensExtended;
using iXFlight.FlightManagement.Viewports.Common.PositionedModels.ImageModel;
using VelvaTo.CameraSystem;
using VelvaTo.FlightManagement.TerralensExtension;
using VelvaTo.FlightManagement.Models.ImageModel;


namespace iXFlight.FlightManagement.Viewports.EventDriven.Operator.ImageModel
{
    internal class OperatorImageLayer : BasicImageLayer
    {
        private readonly CameraSystemConfigurationManager _cameraSystemConfigurationManager;
        private ViewportSpecificEventGroup _viewportSpecificEventGroup;
        private List<OperatorImagePresentation> _imagePresentations;
        private bool _disposed;
        private ApplicationLog _badFootprintsLog;
        /// <summary>
        /// While true, new presentations go onto the layer as soon as they are created;
        /// AddAllImages sets it and RemoveAllImages clears it.
        /// </summary>
        private bool _addImagesAsTheyAreCreated;
        /// <summary>
        /// Token of the latest polygon-visibility pass; each call replaces it, so a newer call
        /// cancels an older pass.
        /// </summary>
        private CancellationTokenSource _cancelSource = new CancellationTokenSource();

        public OperatorImageLayer(ViewportSpecificEventGroup viewportSpecificEventGroup, CameraSystemConfigurationManager cameraSystemConfigurationManager)
        {
            _viewportSpecificEventGroup = viewportSpecificEventGroup;
            _cameraSystemConfigurationManager = cameraSystemConfigurationManager;
            // The error flag is reset here, and only CreateImagePresentation sets it back to true.
            _viewportSpecificEventGroup.HasErrorsInFootprints.Data = false;

            _imagePresentations = new List<OperatorImagePresentation>();

            _badFootprintsLog = ApplicationLog.Get("BadFootprintsLog");
        }

        #region Image Presentation Creation

        public OperatorImagePresentation CreateImagePresentation(FlightImage flightImage, Capture capture, int collectionIndex, int imageIndex)
        {
            try
            {
                var presentation = new OperatorImagePresentation(_cameraSystemConfigurationManager, flightImage, _viewportSpecificEventGroup, capture, collectionIndex, imageIndex);
                
                // Locks the list itself, the same object every other member uses for the list and
                // the flag.
                lock (_imagePresentations)
                {
                    if (_addImagesAsTheyAreCreated)
                        add(presentation);
                    _imagePresentations.Add(presentation);
                }

                return presentation;
            }
            catch (Exception)
            {
                Logger.LogWarning($"OperatorImageLayer: failed creating image presentation for {flightImage.LineNumber}:{flightImage.NumberInLine} {flightImage.Configuration.Name}");
                _badFootprintsLog?.LogInformation($"Line {flightImage.LineNumber}, Index {flightImage.NumberInLine}, {flightImage.Configuration.Name} camera, Image {flightImage.ImageID}");
                _viewportSpecificEventGroup.HasErrorsInFootprints.Data = true;
                return null;
            }
        }

        public void AddAllImages()
        {
            lock (_imagePresentations)
            {
                // The flag is set inside the same lock as the loop. A concurrently created
                // presentation is therefore either already in the list or added by
                // CreateImagePresentation afterwards.
                _addImagesAsTheyAreCreated = true;
                foreach (var imagePresentation in _imagePresentations)
					add(imagePresentation);
			}
        }

        public void RemoveAllImages()
        {
            lock (_imagePresentations)
            {
                _addImagesAsTheyAreCreated = false;
                foreach (var imagePresentation in _imagePresentations)
                    remove(imagePresentation);
            }
        }
        #endregion

        #region Image Polygon Visibilty
        //Callback when footprint is created.
        public void SetImagePolygonsVisibility(bool visible)
		{
            try
            {
				// Cancels the pass started by the previous call before a new source is made;
				// exceptions from cancelling or disposing are ignored.
				_cancelSource.Cancel();
				_cancelSource.Dispose();

			}
            catch (Exception)
            {

			}

			_cancelSource = new CancellationTokenSource();

			lock (_imagePresentations)
			{
				// No pass is started once _disposed is set.
				if (_disposed)
					return;
				try
				{
					var options = new ParallelOptions();
					options.CancellationToken = _cancelSource.Token;
					if (visible)
					{
						Task.Run(() =>
						{
							var footPrintsSw = new Stopwatch();
							footPrintsSw.Start();
							// First hides every polygon, then shows only those of active captures.
							// A footprint left from a capture that is no longer active is cleared.
							Parallel.ForEach(_imagePresentations, options,
								(p) =>
								{
									p.SetImagePolygonVisibilty(false);
								});
							try
							{
								// A newer call cancelling the token makes Parallel.ForEach throw
								// OperationCanceledException. It is logged here, and the timing
								// line is still written.
								Parallel.ForEach(_imagePresentations, options,
									(p) =>
									{
										if (!p.IsCaptureActive) return;
										p.SetImagePolygonVisibilty(true);
									});
							}
							catch (Exception e2)
							{
								Logger.LogDebug("This should be a cancel", e2);
							}

							footPrintsSw.Stop();
							// The elapsed time covers both the hide and the show loop.
							Logger.LogInformation($"Footprint files completed in {footPrintsSw.ElapsedMilliseconds}ms");
						}, _cancelSource.Token);
					}
					else
					{
						// Hiding needs a single pass that turns every polygon off, cancellable by
						// the next call like the show pass.
						Task.Run(() =>
						{
							Parallel.ForEach(_imagePresentations, new ParallelOptions() { CancellationToken = _cancelSource.Token },
								(p) =>
								{
									p.SetImagePolygonVisibilty(false);
								});
						}, _cancelSource.Token);
					}
				}
				catch (Exception e)
				{
					Logger.LogDebug($"OperatorImageLayer: SetImagePolygonsVisibility({visible}) failed - {e.Message}");
				}
			}
		}
        #endregion

        #region Image Center Visibility
        //Callback when hiding footprints (new flightline selected/done exposing)
        public void SetImageCentersVisibilty(bool visible)
		{
			// Read once, so every presentation is compared with the same selection even if it
			// changes mid-loop.
			int selectedCameraConfigId = _viewportSpecificEventGroup.SelectedCamera.Data;
			lock (_imagePresentations)
			{
				foreach (var p in _imagePresentations)
				{
					if (visible)
					{
						// A centre is shown only if the image is in the ROI, its capture is active
						// and its camera matches the selection. With camera 2 selected, an in-ROI
						// image from camera 3 stays hidden.
						if (p.IsInROI && p.IsCaptureActive && p.CameraConfigurationId == selectedCameraConfigId)
							p.SetImageCenterVisibility(true);
						else
							p.SetImageCenterVisibility(false);
					}
					else
						p.SetImageCenterVisibility(false);
				}
			}
		}
        #endregion
        /// <summary>
        /// Empties the list under the same lock so no concurrent add or loop sees it half-cleared.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(_imagePresentations != null)
            {
                lock (_imagePresentations)
				{
					_imagePresentations.Clear();
				}
            }
            base.Dispose(disposing);
        }
	}
}
