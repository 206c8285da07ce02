/*
 * Keeps one property id in step across a group's cameras by holding one wrapper per camera.
 * ObserveCamera only registers an observer factory with AppCameraPropertyCentral. The wrapper is
 * created when the central calls back a factory method for the property's type; it is then seeded
 * with the group's current value and stored. Each wrapper is given SetValueToAll, which pushes a
 * value to every stored wrapper of the same type.
 */
#nullable enable
using System.Collections.Generic;
using System.Linq;
using AppEngine.Contract;
using CameraId = System.String;
using PropertyId = System.String;

namespace iXFlight.CameraManagement
{
    class PropertySyncHub
    {
        public string PropertyId { get; }

        public PropertySyncHub(PropertyId propertyId)
        {
            PropertyId = propertyId;
        }

        private readonly Dictionary<CameraId, BasePropertyWrapper> _wrappers = new Dictionary<string, BasePropertyWrapper>();

        public void ObserveCamera(CameraId cameraId)
        {
            AppCameraPropertyCentral.Instance.AddWeakPropertyObserver(new ObserverFactory(cameraId, PropertyId, this), cameraId, PropertyId);
        }

        //called from ObserverFactory if a new camera is added to the Hub
        //adds new Propertyision to group with latest available value
        private void AddWrapper(BasePropertyWrapper wrapper, CameraId cameraId)
        {
            // Dictionary.Add throws if this camera already has a wrapper.
            _wrappers.Add(cameraId, wrapper);
        }

        /// <summary>
        /// Cleans up and drops the camera's wrapper. An unknown camera id is ignored.
        /// </summary>
        public void RemoveWrapper(CameraId cameraId)
        {
            if (_wrappers.ContainsKey(cameraId))
            {
                _wrappers[cameraId].Cleanup();
                _wrappers.Remove(cameraId);
            }
        }

        public void RemoveAllWrappers()
        {
            foreach (KeyValuePair<CameraId, BasePropertyWrapper> SyncWrapper in _wrappers)
            {
                SyncWrapper.Value.Cleanup();
            }
            _wrappers.Clear();
        }


        /// <summary>
        /// Selectable wrappers are tried before plain ones, and a wrapper built for a type other
        /// than T is skipped.
        /// </summary>
        private void SetValueToAll<T>(T value)
        {
            foreach (var  wrapper in _wrappers.Values)
            {
                if (wrapper is SelectablePropertyWrapper<T> selectableWrapper)
                {
                    selectableWrapper.TrySetValue(value);
                }
                else if (wrapper is PropertyWrapper<T> propertyWrapper)
                {
                    propertyWrapper.TrySetValue(value);
                }
            }
        }

        /// <summary>
        /// Reads the value of the first wrapper in enumeration order. It returns false, leaving
        /// value at default, when there are no wrappers or that wrapper is not of type T.
        /// </summary>
        private bool GetGroupValue<T>(out T value)
        {
            value = default!;

            //if a new camera is added to the group => get the current value
            if (_wrappers.Count > 0)
            {
                if (_wrappers.First().Value is SelectablePropertyWrapper<T> selectableWrapper)
                {
                    value = selectableWrapper.Value;
                    return true;
                }
                if (_wrappers.First().Value is PropertyWrapper<T> propertyWrapper)
                {
                    value = propertyWrapper.Value;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when the hub has no wrappers.
        /// </summary>
        public bool IsEmpty => _wrappers.Count == 0;

        //needed to add new wrappers because we dont know the camera id
        private class ObserverFactory : IObserverFactoryForAppCameraProperty
        {
            private readonly PropertySyncHub _wrapperOwner;
            private readonly CameraId _cameraId;
            private readonly string _propertyId;

            public ObserverFactory(string cameraId, string propertyId, PropertySyncHub wrapperOwner)
            {
                _cameraId = cameraId;
                _propertyId = propertyId;
                _wrapperOwner = wrapperOwner;
            }

            public IAppCameraPropertyObserver<T> CreateAppCameraPropertyObserver<T>()
            {
                var wrapper = new PropertyWrapper<T>(_propertyId, _cameraId, _wrapperOwner.SetValueToAll);
                // The group value is read before this wrapper is stored, so it comes from a camera
                // already in the hub. Example: camera A holds 5 and camera B joins, so B's new
                // wrapper is set to 5. For the first camera nothing is set.
                if (_wrapperOwner.GetGroupValue(out T value))
                {
                    wrapper.TrySetValue(value);
                }
                _wrapperOwner.AddWrapper(wrapper, _cameraId);
                return wrapper;
            }

            public IAppSelectableCameraPropertyObserver<T> CreateSelectableAppCameraPropertyObserver<T>()
            {
                var wrapper = new SelectablePropertyWrapper<T>(_propertyId, _cameraId, _wrapperOwner.SetValueToAll);
                if (_wrapperOwner.GetGroupValue(out T value))
                {
                    wrapper.TrySetValue(value);
                }
                _wrapperOwner.AddWrapper(wrapper, _cameraId);
                return wrapper;
            }
        }
    }
}
