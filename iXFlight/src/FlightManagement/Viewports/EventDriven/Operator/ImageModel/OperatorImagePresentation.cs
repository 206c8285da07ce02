/*
 * Presents one flight image on the map as a centre marker, number label, footprint polygon and,
 * when shown, a loaded thumbnail image. When the base class provides four footprint corners, the
 * constructor builds a geo thumbnail from them. It also subscribes to CapturePointSize on the
 * constructing thread's dispatcher, with client id 0, to rescale the marker and label.
 * SetImagePolygonVisibility returns early when there is no polygon or thumbnail or the image is
 * outside the ROI. Called on the UI thread, it moves the work onto a task. The implementation
 * picks polygon visibility by camera id or by colour type, then loads or unloads the GeoImage
 * under _lock.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using SolviZa;
using P1Infrastructure.Logging;
using P1Infrastructure.DataEvents;
using iXFlight.Diagnostics;
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Common.PositionedModels.CaptureModel;
using iXFlight.FlightManagement.Viewports.Common.PositionedModels.ImageModel;
using iXFlight.FlightManagement.Viewports.Common.TerralensExtended;
using VelvaTo.CameraSystem;
using VelvaTo.FlightManagement.TerralensExtension;
using VelvaTo.FlightManagement.Models.ImageModel;
using iXFlight.FlightManagement.Viewports.EventDriven.Common.ImageModel;

namespace iXFlight.FlightManagement.Viewports.EventDriven.Operator.ImageModel
{
    internal class OperatorImagePresentation : BasicImagePresentation, IDataEventHandler
	{
		private readonly object _lock = new object();
		/// <summary>
		/// Image currently on the layer; null means none is loaded. Access is guarded by _lock.
		/// </summary>
		private GeoImage _geoImage;
		private Capture _capture;
		private readonly CameraSystemConfigurationManager _cameraSystemConfigurationManager;
		private DataEventDispatcher _dataEventDispatcher;
		/// <summary>
		/// Subscription key from CapturePointSize, which Dispose uses to unsubscribe.
		/// </summary>
		int kSymbolSizeChange;

		// ----------------------------------------------------------------------------------------

		public OperatorImagePresentation(CameraSystemConfigurationManager cameraSystemConfigurationManager, FlightImage flightImage, ViewportSpecificEventGroup viewportSpecificEventGroup, Capture capture, int collectionIndex, int imageIndex)
			: base(flightImage, viewportSpecificEventGroup)
		{
			_cameraSystemConfigurationManager = cameraSystemConfigurationManager;
			_capture = capture;

			// Only need this when using TerraLens sensors
			if (_footPrintCorners != null)
			{
				// Without footprint corners _geoThumbnail stays null, and the polygon visibility
				// methods then do nothing.
				_geoThumbnail = new EventsGeoThumbnailPresentation(capture,
					_footPrintCorners[0], _footPrintCorners[1], _footPrintCorners[2], _footPrintCorners[3])
				{
					CameraConfiguration = _flightImage.Configuration,
					IsInROI = _flightImage.IsInROI,
					ImageID = _flightImage.ImageID,
					ImageCollectionsIndex = collectionIndex,
					ImagesIndex = imageIndex
				};
			}

			// Dispatcher.CurrentDispatcher ties size-change handling to whichever thread
			// constructs this presentation.
			_dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
			kSymbolSizeChange = _viewportSpecificEventGroup.CapturePointSize.Subscribe(_dataEventDispatcher, 0);
		}

		public void HandleDataEvent(int clientId, DataEventBase dataEvent)
		{
			if (clientId == 0)
			{
				OnPointsSizeChange();
			}
		}

		// ----------------------------------------------------------------------------------------

		#region Image Center Visibility

		void OnPointsSizeChange()
		{
			// Point size 10 gives symbol 15 and font 7; the casts truncate, so size 5 gives font 3
			// (3.5 truncated).
			_marker.SymbolSize = (uint)(_viewportSpecificEventGroup.CapturePointSize.Data * 1.5);
			_capNumLabel.FontSize = (uint)(_viewportSpecificEventGroup.CapturePointSize.Data * .7);
		}

		public void SetImageCenterVisibility(bool visible)
		{
			// The centre needs both the request and a camera match, so callers passing true still
			// get it hidden for other cameras.
			bool isSelectedCamera = _viewportSpecificEventGroup.SelectedCamera.Data == CameraConfigurationId;
			_marker.Visibility = (visible && isSelectedCamera);
			_capNumLabel.Visibility = (visible && isSelectedCamera);
		}
		#endregion

		#region Image Polygon Visibility
		//Callback when footprint is created
		// Triggers each time the plane is lined up and ready to take pictures
		// Or each time hide/show footprints is toggled
		public void SetImagePolygonVisibilty(bool visible)
		{
			if (_capturePolygon == null || _geoThumbnail == null)
				return;

			// Don't display images outside the ROI
			if (!IsInROI)
				return;
			
			// Check if we are on a UI thread
			if (Thread.CurrentThread == Application.Current.Dispatcher.Thread)
			{
				// On the UI thread, loading is queued to a task and the call returns at once. From
				// any other thread it runs synchronously.
				_ = Task.Run(() => SetImagePolygonVisibiltyImplementation(visible));
				return;
			}

			SetImagePolygonVisibiltyImplementation(visible);
		}

		#region UI thread implementation
		// Handle UI thread
		void SetImagePolygonVisibiltyImplementation(bool visible)
		{
			var selectedCameraConfigId = _viewportSpecificEventGroup.SelectedCamera.Data;
			var displayAllCamerasOfSameType = _viewportSpecificEventGroup.ShowAllCamerasOfSameColorTypeOnMap.Data;
			// Null when no camera in the active system has the selected id.
			var selectedCamColor = _cameraSystemConfigurationManager.ActiveCameraSystem.Cameras.FirstOrDefault(cam => cam.Id == selectedCameraConfigId)?.ColorType;
			if (_geoThumbnail == null || _capturePolygon == null)
				return;

			// With all-same-colour display on, polygons match by colour type; otherwise they match
			// by exact camera id. Polygons marked bad are never shown. With cameras 1 and 2
			// sharing a colour and camera 1 selected, both show when the option is on.
			if (displayAllCamerasOfSameType && !selectedCamColor.Equals(null))
				_capturePolygon.Visibility = (!_capturePolygon.MarkedBad && _capturePolygon.CameraConfiguration.ColorType == selectedCamColor) && visible;
			else
				_capturePolygon.Visibility = (!_capturePolygon.MarkedBad && _capturePolygon.CameraConfiguration.Id == selectedCameraConfigId) && visible;

			lock (_lock)
			{
				// An image is loaded only when showing in full mode; outline-only mode falls to
				// the unload branch even when visible is true.
				if (visible && !_viewportSpecificEventGroup.ShowOnlyImagesOutlineOnMap.Data)
				{
					// Already loaded, so it is not loaded twice.
					if (_geoImage != null)
						return;

					if (displayAllCamerasOfSameType && !selectedCamColor.Equals(null))
					{
						if (_geoThumbnail.CameraConfiguration.ColorType == selectedCamColor)
						{
                            // Only a successfully loaded image is added and brought to the front.
                            if (_geoThumbnail.TryLoadImage(out _geoImage))
                            {
                                add(_geoImage);
								BringToFront(_geoImage);
                            }
                        }
					}
					else if (_geoThumbnail.CameraConfiguration.Id == selectedCameraConfigId)
					{
                        if (_geoThumbnail.TryLoadImage(out _geoImage))
                        {
                            add(_geoImage);
							BringToFront(_geoImage);
                        }
                    }
				}
				else
				{
					if (_geoImage != null)
					{
						// Removed and disposed under the viewport lock, then nulled so the next
						// show reloads it.
						using (new IXViewPortLock())
						{
							Remove(_geoImage);
							_geoImage.unloadImage();
							_geoImage.Dispose();
							_geoImage = null;
						}
					}
					// Also releases the thumbnail's own loaded image.
					if (_geoThumbnail != null)
						_geoThumbnail.UnloadImage();
				}
			}
		}
        #endregion
        #endregion


        protected override void Dispose(bool disposing)
		{
			_viewportSpecificEventGroup.CapturePointSize.Unsubscribe(kSymbolSizeChange);
			_geoImage = null;
			_geoThumbnail = null;
			_capture = null;
			base.Dispose(disposing);
		}
        #region Public Properties
        /// <summary>
        /// Read live from the capture, so the layer's filters see activation changes without a
        /// rebuild.
        /// </summary>
        public bool IsCaptureActive => _capture.IsActive;
        #endregion
    }
}
