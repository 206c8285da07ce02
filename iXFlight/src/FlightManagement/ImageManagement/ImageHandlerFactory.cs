/*
 * Keeps one ImageHandler per opened camera, links it into that camera's capture pipeline and
 * disposes it when the camera closes. The constructor registers the factory with the capture
 * engine as a camera-open observer. The open callback calls Create, which builds the handler from
 * the shared event groups and gives it the current flight plan if a project is loaded. Create then
 * adds the handler to the list and announces it through the settings event group. The close
 * callback calls DeleteAll for that camera id, and one lock guards the list for plan updates,
 * additions, removals and snapshots.
 */
using System;
using System.Collections.Generic;
using AppEngine.Contract;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Logics;

namespace iXFlight.FlightManagement.ImageManagement
{

    internal class ImageHandlerFactory : IOpenCameraObserver
    {
        private readonly ActiveCameras _activeCameras;
        private readonly Action<IAppCamera> _onCameraOpened;
        private readonly Action<IAppCamera, bool> _onCameraClosed;
        /// <summary>
        /// Guards _imageHandlers; every read or write of the list after construction takes this
        /// lock.
        /// </summary>
        private readonly object _imageHandlersLock = new object();

        private readonly ApplicationLog _operationLog;

        #region EVENTS

        private readonly FlightControlEventGroup _flightControlEventGroup;
        private readonly CameraSystemEvents _cameraSystemEvents;
        private readonly CaptureEngineEvents _captureEngineEvents;
        private readonly CameraSystemSettingsEventGroup _cameraSystemSettingsEventGroup;
        private readonly DataEvent<GpsSpeed> _gpsSpeed;
        private readonly DataEvent<bool> _isInSimulationMode;
        private readonly List<ImageHandler> _imageHandlers;
        private readonly FlightManager _flightManager;
        private readonly FlightViewEventGroup _flightViewEventGroup;
        private readonly DataEvent<bool> _isInTestMode;

        #endregion EVENTS

        public ImageHandlerFactory(CaptureEngineEvents captureEngineEvents, CameraSystemEvents cameraSystemEvents,
            CameraSystemSettingsEventGroup cameraSystemSettingsEventGroup, FlightControlEventGroup flightControlEventGroup,
            FlightViewEventGroup flightViewEventGroup, DataEvent<GpsSpeed> gpsSpeed, DataEvent<bool> isInSimulationMode, DataEvent<bool> isInTestMode,
            ApplicationLog operationLog, ActiveCameras activeCameras, FlightManager flightManager)
        {
            _flightManager = flightManager;
            _activeCameras = activeCameras;
            _operationLog = operationLog;
            _cameraSystemEvents = cameraSystemEvents;
            _gpsSpeed = gpsSpeed;
            _isInSimulationMode = isInSimulationMode;
            _isInTestMode = isInTestMode;
            _cameraSystemSettingsEventGroup = cameraSystemSettingsEventGroup;
            _flightControlEventGroup = flightControlEventGroup;
            _flightViewEventGroup = flightViewEventGroup;
            _imageHandlers = new List<ImageHandler>();

            // Pushes each new plan to every handler currently in the list; handlers created later
            // get the plan in Create instead.
            _flightControlEventGroup.NewFlightPlan += plan =>
            {
                lock (_imageHandlersLock)
                {
                    _imageHandlers.ForEach(h => { h.Plan = plan; });
                }
            };

            _onCameraOpened = (appCamera) =>
            {
                ImageHandler imageHandler = Create(appCamera.CameraId, appCamera.Serial.Value.Raw, appCamera.CaptureCount.Value.Raw);
                // Create has already added the handler to the list, so the close callback can find
                // and dispose it by camera id.
                appCamera.Camera.CapturePipelineDelegate = imageHandler;
            };

            _onCameraClosed = (appCamera, wasRemoved) =>
            {
                // wasRemoved is ignored, so closing or removing a camera both dispose all of that
                // camera's handlers.
                DeleteAll(appCamera.CameraId);
            };

            _captureEngineEvents = captureEngineEvents;
            // Subscription comes after _onCameraOpened and _onCameraClosed are assigned, so the
            // callbacks the observer exposes are non-null when the engine reads them.
            _captureEngineEvents.SubscribeForCameraOpened(this);
        }


        Action<IAppCamera> IOpenCameraObserver.OnCameraOpened => _onCameraOpened;

        Action<IAppCamera, bool> IOpenCameraObserver.OnCameraClosed => _onCameraClosed;

        public ImageHandler Create(string cameraId, string cameraSerial, uint initialCameraCaptureCount)
        {
            Logger.LogDebug("Creating new ImageHandler for " + cameraId);
            ImageHandler imageHandler = new ImageHandler(cameraId, cameraSerial, _cameraSystemEvents, _captureEngineEvents,
                _flightControlEventGroup, _flightViewEventGroup,
                _gpsSpeed, _isInSimulationMode, _isInTestMode, initialCameraCaptureCount, _operationLog, _activeCameras, _flightManager);

            // A handler created while no project is loaded keeps no plan until the next
            // NewFlightPlan event assigns one to every listed handler.
            // The plan is set and the handler added under the lock that the plan event takes, so
            // a plan event either comes first and its plan is read here, or finds the handler.
            lock (_imageHandlersLock)
            {
                if (_flightControlEventGroup.IsProjectLoaded.Data)
                {
                    imageHandler.Plan = _flightControlEventGroup.FlightPlan;
                }

                _imageHandlers.Add(imageHandler);
            }

            // Announced outside the lock and after the handler is listed, so NewImageHandler
            // listeners run without holding _imageHandlersLock and already see the handler in
            // ImageHandlers.
            _cameraSystemSettingsEventGroup.NewImageHandler.Invoke(cameraId, imageHandler);
            return imageHandler;
        }
        public void DeleteAll(string cameraId)
        {
            lock (_imageHandlersLock)
            {
                // Disposes matching handlers inside the RemoveAll predicate, so each one is
                // disposed as it is dropped. Every handler with that camera id goes, and an
                // unknown id removes nothing.
                _imageHandlers.RemoveAll(handler =>
                {
                    if (handler.CameraId == cameraId)
                    {
                        handler.Dispose();
                        return true;
                    }
                    return false;
                });
            }
        }
        public List<ImageHandler> ImageHandlers
        {
            get
            {
                lock (_imageHandlersLock)
                {
                    // Returns a copy taken under the lock, so callers can iterate while handlers
                    // are added or removed; the handler objects themselves are shared.
                    return new List<ImageHandler>(_imageHandlers);
                }
            }
        }
    }
}
