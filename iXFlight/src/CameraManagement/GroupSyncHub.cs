/*
 * Tracks one sync group: its open cameras, keyed by camera id, and one PropertySyncHub per linked
 * property id. Adding a property makes its new hub observe every camera already present. Adding a
 * camera makes every existing property hub observe it. Removing either one cleans up the wrappers
 * involved.
 */
#nullable enable
using System.Collections.Generic;
using System.Linq;
using AppEngine.Contract;
using ClientId = System.Int32;
using GroupId = System.Int32;
using PropertyId = System.String;
using CameraId = System.String;
using PropertyList = System.Collections.Generic.List<string>;
using GroupList = System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>;

namespace iXFlight.CameraManagement
{
    class GroupSyncHub
    {
        private readonly Dictionary<CameraId, IAppCamera> _cameras = new Dictionary<CameraId, IAppCamera>();
        private readonly Dictionary<PropertyId, PropertySyncHub> _properties = new Dictionary<PropertyId, PropertySyncHub>();
        public GroupSyncHub( PropertyList properties)
        {
            foreach (var property  in properties)
                OnPropertyAdded(property);
        }

        public void OnPropertyAdded(PropertyId propertyId)
        {

            var propertySyncHub = new PropertySyncHub(propertyId);
            // Dictionary.Add throws if the property id is already in the group.
            _properties.Add(propertyId, propertySyncHub);

            foreach (var cameraId in _cameras.Values.Select(c => c.CameraId))
            {
                propertySyncHub.ObserveCamera(cameraId);
            }
        }
        public void OnPropertyRemoved(PropertyId propertyId)
        {
            // An unknown property id is ignored. A known one has all its wrappers cleaned up
            // before the hub is dropped.
            if (_properties.ContainsKey(propertyId))
            {
                var removeProperty = _properties[propertyId];
                if (removeProperty != null)
                {
                    removeProperty.RemoveAllWrappers();
                    _properties.Remove(propertyId);
                }
            }
        }

        public void AddCameraToGroup(IAppCamera camera)
        {
            foreach (var propertySyncHub in _properties.Values)
            {
                propertySyncHub.ObserveCamera(camera.CameraId);
            }

            // The hubs observe the camera before it is stored, so a duplicate camera id throws
            // here after that observation has happened.
            _cameras.Add(camera.CameraId, camera);
        }

        public IAppCamera RemoveCameraFromGroup(CameraId cameraId)
        {
            foreach (var propertySyncHub in _properties.Values)
            {
                propertySyncHub.RemoveWrapper(cameraId);
            }

            // The indexer throws for an unknown id, and by then the property hubs have already
            // dropped that camera's wrappers.
            var removeCamera = _cameras[cameraId];
            _cameras.Remove(cameraId);

            return removeCamera;
        }

        public bool IsCameraInGroup(string cameraId)
        {
            return _cameras.Values.Any(cam => cam.CameraId == cameraId);
        }
    }
}
