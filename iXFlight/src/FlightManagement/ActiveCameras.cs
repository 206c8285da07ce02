/*
 * Keeps a map of the cameras that are currently open, filled and emptied by the open and close
 * callbacks it registers for in the constructor. Find turns a configuration id into an open camera
 * by reading each open camera's settings group from the event source.
 */
using AppEngine.Contract;
using iXFlight.EventGroups;
using System.Collections.Generic;

namespace iXFlight.FlightManagement
{
    class ActiveCameras : IOpenCameraObserver
    {
        private CaptureEngineEvents _cee;
        public Dictionary<string, IAppCamera> Cameras { get; } = new Dictionary<string, IAppCamera>();

        #region init
        public ActiveCameras(CaptureEngineEvents cee)
        {
            this._cee = cee;
            cee.SubscribeForCameraOpened(this);
        }
        #endregion init

        #region IOpenCameraObserver
        public System.Action<IAppCamera> OnCameraOpened => (IAppCamera camera) =>
        {
            lock (this)
            {
                // Indexer assignment, so opening a camera whose id is already stored replaces that
                // entry instead of throwing.
                Cameras[camera.CameraId] = camera;
            }
        };
        public System.Action<IAppCamera, bool> OnCameraClosed => (IAppCamera camera, bool _) =>
        {
            lock (this)
            {
                Cameras.Remove(camera.CameraId);
            }
        };
        #endregion IOpenCameraObserver
        public IAppCamera Find(int id)
        {
            lock (this)
            {
                foreach (var pair in Cameras)
                {
                    // Cameras with no settings group are skipped by the null-conditional, and the
                    // first match in dictionary order is returned.
                    if (_cee.GetCameraSettingsEventGroup(pair.Key)?.CameraConfiguration.Id == id)
                        return pair.Value;
                }
            }
            return null;
        }
    }
}
