/*
 * Keeps every opened camera inside the GroupSyncHub for its current group id, so the group's
 * linked properties are kept in step across its cameras. The constructor builds one hub per group
 * in the settings map and subscribes to camera-open events. Each opened camera gets a new client
 * id, which is used to subscribe to its GroupId data event. A later GroupId change moves the
 * camera to its new group's hub. Property additions and removals from the settings go to that
 * group's hub. All hub and client bookkeeping happens under _listAndDictLock.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using AppEngine.Contract;
using CameraId = System.String;
using ClientId = System.Int32;
using iXFlight.EventGroups;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using Logger = P1Infrastructure.Logging.Logger;
using GroupId = System.Int32;
using PropertyId = System.String;
using GroupList = System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>;
using PropertyList = System.Collections.Generic.List<string>;

namespace iXFlight.CameraManagement
{
    class GroupSyncManager : IOpenCameraObserver, IDataEventHandler
    {
        private const int kOnGroupChangedEvent = 1;

        private DataEventDispatcher _dataEventDispatcher = null!;
        /// <summary>
        /// Incremented before each use, so the first camera gets client id 1, and ids are not
        /// reused while this object lives.
        /// </summary>
        private ClientId _clientId = 0;
        private CaptureEngineEvents _captureEngineEvents = null!;


        private GroupSettingsDictionary _groupSettingsDictionary = null!;
        /// <summary>
        /// This list starts empty and nothing here adds to it, so hubs made for groups missing from
        /// the settings start with no properties.
        /// </summary>
        private readonly PropertyList _defaultPropertySyncList = new PropertyList();

        /// <summary>
        /// Links a camera to the client id of its GroupId subscription. Since ids start at 1, a
        /// recorded pair never equals default, and HandleDataEvent uses that to mean not found.
        /// </summary>
        private readonly struct CameraClientPair
        {
            public CameraClientPair(CameraId cameraId, ClientId clientId)
            {
                CameraId = cameraId;
                ClientId = clientId;
            }
            public CameraId CameraId { get; }
            public ClientId ClientId { get; }

        }

        private readonly object _listAndDictLock = new object();
        private List<CameraClientPair> _clientsIds = new List<CameraClientPair>();
        private Dictionary<GroupId, GroupSyncHub> _syncGroups = new Dictionary<GroupId, GroupSyncHub>();

        public GroupSyncManager(CaptureEngineEvents captureEngineEvents, CameraSystemSettingsEventGroup cameraSystemSettingsEventGroup)
        {
            _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);

            //for properties that are added to the camera system settings dictionary   
            _groupSettingsDictionary = cameraSystemSettingsEventGroup.GroupSettingsDictionary;
            _groupSettingsDictionary.PropertyAdded += OnPropertyAdded;
            _groupSettingsDictionary.PropertyRemoved += OnPropertyRemoved;

            //init groups with properties defined in hande capture
            foreach (var property in _groupSettingsDictionary.GetAllGroups())
            {
                // Int32.Parse throws on a group key that is not a whole number, which stops
                // construction.
                _syncGroups.Add(Int32.Parse(property.Key), new GroupSyncHub(property.Value));
            }

            // These callbacks are assigned before SubscribeForCameraOpened registers this
            // observer.
            OnCameraOpened = CameraOpened;
            OnCameraClosed = CameraClosed;
            _captureEngineEvents = captureEngineEvents;
            _captureEngineEvents.SubscribeForCameraOpened(this);
        }
        private void OnPropertyAdded(GroupId groupId, PropertyId propertyId)
        {
            lock (_listAndDictLock)
            {
                // A property for a group with no hub is only logged. OnPropertyRemoved does
                // nothing in the same case.
                if (_syncGroups.TryGetValue(groupId, out GroupSyncHub propertySync))
                {
                    propertySync.OnPropertyAdded(propertyId);
                    return;
                }
                //GroupSyncHub should always exist when Camera is added
                Logger.LogWarning("Try adding a property to a not existing group");
            }
        }

        private void OnPropertyRemoved(GroupId groupId, PropertyId propertyId)
        {
            lock (_listAndDictLock)
            {
                if (_syncGroups.TryGetValue(groupId, out GroupSyncHub propertySync))
                    propertySync.OnPropertyRemoved(propertyId);
            }
        }

        private void CameraOpened(IAppCamera camera)
        {

            // The camera's event group is fetched before taking the lock.
            CameraSettingsEventGroup eventGroup = _captureEngineEvents.GetCameraSettingsEventGroup(camera.CameraId);

            lock (_listAndDictLock)
            {
                ClientId lastClientId;
                _clientId++;
                lastClientId = _clientId;

                _clientsIds.Add(new CameraClientPair(camera.CameraId, lastClientId));

                // The subscription is made before reading Data. It uses the new client id, so
                // HandleDataEvent can map events back to this camera.
                eventGroup.GroupId.Subscribe(_dataEventDispatcher, lastClientId);

                GroupId groupId = eventGroup.GroupId.Data;

                if (_syncGroups.ContainsKey(groupId))
                {
                    _syncGroups[groupId].AddCameraToGroup(camera);
                    return;
                }

                //this case should not happen because camera always has a groupId
                //if it happens default PropertyList 
                var newGroupSyncHub = new GroupSyncHub(_defaultPropertySyncList);
                // An unknown group id gets a new hub built from the default property list.
                newGroupSyncHub.AddCameraToGroup(camera);
                _syncGroups.Add(groupId, newGroupSyncHub);
            }
        }

        /// <summary>
        /// Every hub holding the camera drops it, and the camera's GroupId subscription is removed
        /// using its client id. First throws if the camera has no recorded pair.
        /// </summary>
        private void CameraClosed(IAppCamera camera, bool wasRemoved)
        {
            lock (_listAndDictLock)
            {
                foreach (GroupSyncHub propertySync in _syncGroups.Values)
                {
                    if (propertySync.IsCameraInGroup(camera.CameraId))
                    {
                        propertySync.RemoveCameraFromGroup(camera.CameraId);
                        CameraSettingsEventGroup eventGroup = _captureEngineEvents.GetCameraSettingsEventGroup(camera.CameraId);
                        var clientId = _clientsIds.First(t => t.CameraId == camera.CameraId);
                        eventGroup.GroupId.Unsubscribe(_dataEventDispatcher, clientId.ClientId);
                        _clientsIds.Remove(clientId);
                    }
                }
            }

        }

        /// <summary>
        /// Maps the client id back to its camera and takes the camera out of the first hub that
        /// holds it. It then adds the camera to the hub for the GroupId now in Data, creating that
        /// hub with the default list if needed. Example: camera A in group 1 whose GroupId becomes
        /// 2 leaves group 1's property hubs and is observed by group 2's. A camera found in no hub
        /// is not placed anywhere.
        /// </summary>
        public void HandleDataEvent(ClientId clientId, DataEventBase dataEvent)
        {
            lock (_listAndDictLock)
            {
                var client = _clientsIds.FirstOrDefault(t => t.ClientId == clientId);

                if (!client.Equals(default(CameraClientPair)))
                {
                    CameraSettingsEventGroup eventGroup = _captureEngineEvents.GetCameraSettingsEventGroup(client.CameraId);
                    IAppCamera? camToSyncAdd = null;
                    //remove camera from SynHub


                    foreach (var syncHub in _syncGroups.Values)
                    {
                        if (syncHub.IsCameraInGroup(client.CameraId))
                        {
                            camToSyncAdd = syncHub.RemoveCameraFromGroup(client.CameraId);
                            break;
                        }
                    }

                    //add camera to new SynHub or new Hub if it doesnt exist
                    if (camToSyncAdd != null)
                    {
                        GroupId changedGroupId = eventGroup.GroupId.Data;
                        if (!_syncGroups.ContainsKey(changedGroupId))
                        {
                            _syncGroups.Add(changedGroupId, new GroupSyncHub(_defaultPropertySyncList));
                        }
                        _syncGroups[changedGroupId].AddCameraToGroup(camToSyncAdd);
                    }
                }
            }


        }

        public Action<IAppCamera> OnCameraOpened { get; }

        public Action<IAppCamera, bool> OnCameraClosed { get; }
    }
}
