/*
 * Registers camera settings groups by camera id and subscribes to each one's installed
 * orientation. It raises one change event whenever a camera is added or removed, or any subscribed
 * orientation changes.
 */
using iXFlight.EventGroups;
using P1Infrastructure.DataEvents;
using System.Collections.Generic;
using System.Windows.Threading;

namespace iXFlight.FlightManagement
{
    class ConfiguredCameras : IDataEventHandler
    {
        private DataEventDispatcher _dispatcher; // subscription manager to orientation event
        private int _uniqueId; // camera id as appears on events key is cameraId set from database
        private Dictionary<string, int> _id2index = new Dictionary<string, int>(); // cameraId (key) ,uniqueid is value
        /// <summary>
        /// Keyed by the per-camera number from _uniqueId, which is also the subscription client id.
        /// </summary>
        private Dictionary<int, CameraSettingsEventGroup> _eventGroups = new Dictionary<int, CameraSettingsEventGroup>();

        public event System.Action ConfiguredCamerasChangedEvent;

        #region init
        public ConfiguredCameras()
        {
            _dispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
        }
        #endregion init

        public void Add(CameraSettingsEventGroup eventGroup)
        {
            string cameraId = eventGroup.Id.Data;
            // Duplicate camera ids are ignored, and no event is raised for them.
            if (_id2index.ContainsKey(cameraId)) { return; }
            _id2index.Add(cameraId, _uniqueId);
            _eventGroups.Add(_uniqueId, eventGroup);
            eventGroup.InstalledOrientation.Subscribe(_dispatcher, _uniqueId);
            // The counter only grows, so numbers freed by Remove are not reused: adding A and B,
            // removing A, then adding C gives C the number 2.
            _uniqueId++;
            ConfiguredCamerasChangedEvent?.Invoke();
        }

        public void Remove(CameraSettingsEventGroup eventGroup)
        {
            string cameraId = eventGroup.Id.Data;
            if (!_id2index.ContainsKey(cameraId)) { return; }
            int index = _id2index[cameraId];
            _id2index.Remove(cameraId);
            _eventGroups.Remove(index);
            eventGroup.InstalledOrientation.Unsubscribe(index);
            ConfiguredCamerasChangedEvent?.Invoke();
        }

        #region IDataEventHandler
        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            // Neither the client id nor the event is inspected, so every orientation change is
            // reported the same way.
            ConfiguredCamerasChangedEvent?.Invoke();
        }
        #endregion IDataEventHandler

    }

}
