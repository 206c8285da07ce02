/*
 * Keeps one shared registry that hands each registered observer the current property object for a
 * camera id and property key, or a shared unavailable placeholder when that camera is not open.
 * Three stores meet here: open cameras by id, descriptors by property key, and weakly held
 * observer adapters per camera id and key. Adding a descriptor, adding an observer, or a camera
 * opening or closing each calls NotifyObserver for the affected pairs, so observers may register
 * before or after the descriptor and the camera exist. Delivery is a visitor: the descriptor calls
 * back into the adapter with its own value type, and the adapter resolves the property from the
 * camera set just before.
 */
using AppEngine;
using AppEngine.Contract;
using CaptureEngine.Contract;
using EngineUtils;
using iXFlight.EventGroups;
using P1Infrastructure.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace iXFlight.CameraManagement
{
    /// <summary>
    /// This class handles dispatching camera properties to observers:
    /// - Observers may observe cameras that exit e.g. poll and get 'notified' when property value changes due to change of camera
    /// - Observers may observe a property that does not exist for an existing camera e.g. a specific exposure value for HDR
    /// The connection between camera and its properties is a dynamic expression: camera={e.g. 'abc254'}, property = 'Exposure' ... includes sdk related fields not fully defined by the interface
    /// Observer may subscribe to per camera/property combination or after the camera & property combination has already been added..
    /// </summary>
    internal class AppCameraPropertyCentral : IOpenCameraObserver
    {
        /// <summary>
        /// Null until Initialize runs; later calls to Initialize keep the first instance.
        /// </summary>
        public static AppCameraPropertyCentral? Instance
        {
            get;
            private set;
        }

        /// <summary>
        /// Handed to the capture engine through IOpenCameraObserver; each read returns a delegate
        /// bound to this instance's private handler.
        /// </summary>
        public Action<IAppCamera> OnCameraOpened => OnCameraAdded;
        public Action<IAppCamera, bool> OnCameraClosed => OnCameraRemoved;

        /// <summary>
        /// Currently open cameras keyed by CameraId; a camera is present from its open callback
        /// until its close callback.
        /// </summary>
        private readonly Dictionary<string, IAppCamera> _cameras;
        /// <summary>
        /// Observer adapters indexed first by camera id, then by property key; entries are created
        /// on first subscription and nothing in this class removes them.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, List<PropertyObserverAdapter>>> _propertyObservers;
        /// <summary>
        /// Descriptors keyed by the member name taken from their expression; plain and selectable
        /// descriptors share one key space, so the first one registered for a name wins.
        /// </summary>
        private readonly Dictionary<string, ICanBeVisited<IAppCameraPropertyFactory>> _propertyDescriptors;

        private AppCameraPropertyCentral()
        {
            _cameras = new(7);
            _propertyObservers = new(7);
            _propertyDescriptors = new(100);
        }

        /// <summary>
        /// Creates the singleton and registers it for camera open and close callbacks; a second
        /// call returns without subscribing again, so the engine events passed then are ignored.
        /// </summary>
        public static void Initialize(CaptureEngineEvents captureEngineEvents)
        {
            if (Instance != null)
                return;
            Instance = new AppCameraPropertyCentral();
            captureEngineEvents.SubscribeForCameraOpened(Instance);
        }
        /// <summary>
        /// Registers how to read a plain property from any camera and returns its key, e.g. camera
        /// =&gt; camera.Exposure yields "Exposure". If the key is already known the new expression
        /// is dropped and nobody is renotified; otherwise every observer already waiting on that
        /// key is notified for each camera id it watches.
        /// </summary>
        public string AddPropertyDescriptor<T>(Expression<Func<IAppCamera, ICameraProperty<T>>> cameraPropertyExpression)
        {
            IAppCameraPropertyDescriptor<T> descriptor = new AppCameraPropertyDescriptor<T>(cameraPropertyExpression);
            string key = descriptor.Key;
            if (_propertyDescriptors.ContainsKey(key))
                return key;
            _propertyDescriptors.Add(key, descriptor);
            OnDescriptorAdded(key, descriptor);
            return key;
        }

        /// <summary>
        /// Selectable counterpart of the overload above; it shares the same key dictionary.
        /// </summary>
        public string AddPropertyDescriptor<T>(Expression<Func<IAppCamera, ISelectableCameraProperty<T>>> cameraPropertyExpression)
        {
            IAppSelectableCameraPropertyDescriptor<T> descriptor = new AppSelectableCameraPropertyDescriptor<T>(cameraPropertyExpression);
            string key = descriptor.Key;
            if (_propertyDescriptors.ContainsKey(key))
                return key;
            _propertyDescriptors.Add(key, descriptor);
            OnDescriptorAdded(key, descriptor);
            return key;
        }

        /// <summary>
        /// Wraps the observer in an adapter that holds it through a WeakReference, files it under
        /// the camera id and key, and notifies it at once if the descriptor is already registered.
        /// The caller must keep the observer alive; once it is collected, deliveries to it do
        /// nothing.
        /// </summary>
        public void AddWeakPropertyObserver<T>(IAppCameraPropertyObserver<T> observer, string cameraId, string propertyId)
        {
            var adapter = PropertyObserverAdapter.Create(observer);
            GetObserversForProperty(cameraId, propertyId).Add(adapter);
            OnObserverAdded(adapter, cameraId, propertyId);

        }

        public void AddWeakPropertyObserver<T>(IAppSelectableCameraPropertyObserver<T> observer, string cameraId, string propertyId)
        {
            var adapter = PropertyObserverAdapter.Create(observer);
            GetObserversForProperty(cameraId, propertyId).Add(adapter);
            OnObserverAdded(adapter, cameraId, propertyId);

        }

        /// <summary>
        /// Registers a factory instead of an observer; the adapter asks it for a fresh typed
        /// observer on each notification, see PropertyObserverAdapterForFactory.
        /// </summary>
        public void AddWeakPropertyObserver(IObserverFactoryForAppCameraProperty factory, string cameraId, string propertyId)
        {
            var adapter = PropertyObserverAdapter.Create(factory);
            GetObserversForProperty(cameraId, propertyId).Add(adapter);
            OnObserverAdded(adapter, cameraId, propertyId);
        }

        /// <summary>
        /// Returns the list for the pair, creating the inner dictionary and the list on first use,
        /// so callers never meet a missing key.
        /// </summary>
        private List<PropertyObserverAdapter> GetObserversForProperty(string cameraId, string propertyId)
        {
            if (!_propertyObservers.ContainsKey(cameraId))
            {
                _propertyObservers.Add(cameraId, new(100));
            }
            var dictEntry = _propertyObservers[cameraId];
            if (!dictEntry.ContainsKey(propertyId))
            {
                dictEntry.Add(propertyId, new(2));
            }
            return dictEntry[propertyId];
        }

        private void OnObserverAdded(PropertyObserverAdapter observer, string cameraId, string propertyId)
        {
            // Without a descriptor the value type is unknown, so the observer waits until
            // OnDescriptorAdded reaches it.
            if (!_propertyDescriptors.ContainsKey(propertyId))
            {
                return;
            }
            var descriptor = _propertyDescriptors[propertyId];
            // A camera that is not open yet is passed as null, which makes the adapter deliver the
            // unavailable placeholder.
            var camera = _cameras.ContainsKey(cameraId) ? _cameras[cameraId] : null;
            NotifyObserver(observer, descriptor, camera);
        }

        /// <summary>
        /// Walks every watched camera id and notifies each observer registered under this key,
        /// using the open camera when there is one.
        /// </summary>
        private void OnDescriptorAdded(string propertyId, ICanBeVisited<IAppCameraPropertyFactory> descriptor)
        {
            foreach (var (cameraId, observerProperties) in _propertyObservers)
            {
                if (observerProperties.ContainsKey(propertyId))
                {
                    var camera = _cameras.ContainsKey(cameraId) ? _cameras[cameraId] : null;
                    foreach (var observer in observerProperties[propertyId])
                    {
                        NotifyObserver(observer, descriptor, camera);
                    }
                }
            }
        }

        private void OnCameraAdded(IAppCamera camera)
        {
            string cameraId = camera.CameraId;
            // Dictionary.Add throws if the id is already present, so each open must be matched by
            // a close before the same id opens again.
            _cameras.Add(cameraId, camera);
            NotifyOnCameraListChanged(cameraId, camera);
        }

        /// <summary>
        /// Drops the camera and renotifies its observers with a null camera, so each receives the
        /// unavailable placeholder.
        /// </summary>
        private void OnCameraRemoved(IAppCamera camera, bool beenDisconnected)
        {
            string cameraId = camera.CameraId;
            _cameras.Remove(cameraId);
            NotifyOnCameraListChanged(cameraId, null);
        }

        /// <summary>
        /// Shared by open and close: for every registered descriptor that has observers under this
        /// camera id, renotifies them with the given camera or null. Observers whose key has no
        /// descriptor yet are skipped.
        /// </summary>
        private void NotifyOnCameraListChanged(string cameraId, IAppCamera? camera)
        {
            if (!_propertyObservers.ContainsKey(cameraId))
                return;

            var observerProperties = _propertyObservers[cameraId];
            foreach (var (propertyId, descriptor) in _propertyDescriptors)
            {
                if (observerProperties.ContainsKey(propertyId))
                {
                    foreach (var observer in observerProperties[propertyId])
                    {
                        NotifyObserver(observer, descriptor, camera);
                    }
                }
            }
        }

        /// <summary>
        /// The camera is set only for the duration of Accept and cleared afterwards, so the adapter
        /// holds no camera between notifications and a Create without a camera falls back to the
        /// placeholder.
        /// </summary>
        private void NotifyObserver(PropertyObserverAdapter observer, ICanBeVisited<IAppCameraPropertyFactory> descriptor, IAppCamera? camera)
        {
            observer.SetCameraForObserver(camera);
            descriptor.Accept(observer);
            observer.SetCameraForObserver(null);
        }


        /// <summary>
        /// Factory side of the visitor, letting one list hold observers of any value type; the
        /// private constructor limits subclasses to the nested types.
        /// </summary>
        private abstract class PropertyObserverAdapter : IAppCameraPropertyFactory
        {

            public abstract void SetCameraForObserver(IAppCamera? camera);

            public static PropertyObserverAdapter Create<T>(IAppCameraPropertyObserver<T> observer)
            {
                return new PropertyObserverAdapterImpl<T>(observer);
            }

            public static PropertyObserverAdapter Create<T>(IAppSelectableCameraPropertyObserver<T> observer)
            {

                return new SelectablePropertyObserverAdapterImpl<T>(observer);
            }

            public static PropertyObserverAdapter Create(IObserverFactoryForAppCameraProperty factory)
            {
                return new PropertyObserverAdapterForFactory(factory);
            }

            /// <summary>
            /// Default type match: yields the adapter itself when it was built for the same T and
            /// the plain kind, otherwise null.
            /// </summary>
            public virtual IAppCameraPropertyFactory<T>? ForType<T>(IAppCameraPropertyDescriptor<T> descriptor)
            {
                return this as IAppCameraPropertyFactory<T>;
            }
            /// <summary>
            /// Same match for selectable descriptors; a plain adapter yields null here.
            /// </summary>
            public virtual IAppSelectableCameraPropertyFactory<T>? ForType<T>(IAppSelectableCameraPropertyDescriptor<T> descriptor)
            {
                return this as IAppSelectableCameraPropertyFactory<T>;
            }

            //don't inherit from private abstract class
            private PropertyObserverAdapter()
            {
            }

            /// <summary>
            /// Adapter for a plain property observer; the observer is weakly held so this registry
            /// does not keep it alive.
            /// </summary>
            private class PropertyObserverAdapterImpl<T> : PropertyObserverAdapter, IAppCameraPropertyFactory<T>
            {
                private readonly WeakReference<IAppCameraPropertyObserver<T>> _observer;
                /// <summary>
                /// Chooses what Create delivers: the placeholder by default, or a one-shot lambda
                /// that reads the property from the camera set last.
                /// </summary>
                private Action<IAppCameraPropertyDescriptor<T>> _descriptorAction;

                public PropertyObserverAdapterImpl(IAppCameraPropertyObserver<T> observer)
                {
                    _observer = new(observer);
                    _descriptorAction = SetDisabledProperty;
                }

                public void Create(IAppCameraPropertyDescriptor<T> descriptor)
                {
                    _descriptorAction.Invoke(descriptor);
                }

                public override void SetCameraForObserver(IAppCamera? camera)
                {
                    if (camera == null)
                    {
                        _descriptorAction = SetDisabledProperty;
                    }
                    else
                    {
                        // Captures the camera for one delivery: after handing the resolved
                        // property to the observer it resets itself to the placeholder, so a
                        // repeated Create does not reuse a stale camera.
                        _descriptorAction = descriptor =>
                        {
                            if (_observer.TryGetTarget(out var observer))
                            {
                                observer.OnPropertyReplaced(descriptor.GetProperty(camera));
                            }
                            _descriptorAction = SetDisabledProperty;
                        };
                    }


                }


                /// <summary>
                /// Gives the observer UnavailableCameraProperty&lt;T&gt;.Shared; does nothing if
                /// the observer has been collected.
                /// </summary>
                private void SetDisabledProperty(IAppCameraPropertyDescriptor<T> _)
                {
                    if (_observer.TryGetTarget(out var observer))
                    {
                        observer.OnPropertyReplaced(UnavailableCameraProperty<T>.Shared);
                    }
                }
            }

            /// <summary>
            /// Same mechanism as PropertyObserverAdapterImpl, for selectable properties.
            /// </summary>
            private class SelectablePropertyObserverAdapterImpl<T> : PropertyObserverAdapter, IAppSelectableCameraPropertyFactory<T>
            {
                private readonly WeakReference<IAppSelectableCameraPropertyObserver<T>> _observer;
                private Action<IAppSelectableCameraPropertyDescriptor<T>> _descriptorAction;

                public SelectablePropertyObserverAdapterImpl(IAppSelectableCameraPropertyObserver<T> observer)
                {
                    _observer = new(observer);
                    _descriptorAction = SetDisabledProperty;
                }

                private void SetDisabledProperty(IAppSelectableCameraPropertyDescriptor<T> _)
                {
                    if (_observer.TryGetTarget(out var observer))
                    {
                        observer.OnPropertyReplaced(UnavailableCameraProperty<T>.Shared);
                    }
                }

                public void Create(IAppSelectableCameraPropertyDescriptor<T> descriptor)
                {
                    _descriptorAction.Invoke(descriptor);
                }

                public override void SetCameraForObserver(IAppCamera? camera)
                {
                    if (camera == null)
                    {
                        _descriptorAction = SetDisabledProperty;
                    }
                    else
                    {
                        _descriptorAction = descriptor =>
                        {
                            if (_observer.TryGetTarget(out var observer))
                            {
                                observer.OnPropertyReplaced(descriptor.GetProperty(camera));
                            }
                            _descriptorAction = SetDisabledProperty;
                        };
                    }


                }
            }

            /// <summary>
            /// Defers observer creation to a weakly held factory; each ForType call builds a new
            /// observer and adapter for the descriptor's T and remembers the latest, so later
            /// camera changes reach it.
            /// </summary>
            private class PropertyObserverAdapterForFactory : PropertyObserverAdapter
            {
                private readonly WeakReference<IObserverFactoryForAppCameraProperty> _observerFactory;
                private PropertyObserverAdapter? _observerAdapter;
                private IAppCamera? _camera;

                public PropertyObserverAdapterForFactory(IObserverFactoryForAppCameraProperty factory)
                {
                    _observerFactory = new(factory);
                }

                /// <summary>
                /// Example: when a camera with a descriptor of type double opens, this asks the
                /// factory for a double observer, applies the camera stored by
                /// SetCameraForObserver, and returns the adapter so Accept can call Create on it.
                /// </summary>
                public override IAppCameraPropertyFactory<T> ForType<T>(IAppCameraPropertyDescriptor<T> descriptor)
                {
                    if (_observerFactory.TryGetTarget(out var factory))
                    {
                        var adapterImpl = new PropertyObserverAdapterImpl<T>(factory.CreateAppCameraPropertyObserver<T>());
                        _observerAdapter = adapterImpl;
                        adapterImpl.SetCameraForObserver(_camera);
                        return adapterImpl;
                    }
                    // The factory was collected: a no-op factory gives Accept a non-null target,
                    // and nothing is delivered.
                    return NullAppCameraPropertyFactory<T>.Shared;
                }

                public override IAppSelectableCameraPropertyFactory<T> ForType<T>(IAppSelectableCameraPropertyDescriptor<T> descriptor)
                {
                    if (_observerFactory.TryGetTarget(out var factory))
                    {
                        var adapterImpl = new SelectablePropertyObserverAdapterImpl<T>(factory.CreateSelectableAppCameraPropertyObserver<T>());
                        _observerAdapter = adapterImpl;
                        adapterImpl.SetCameraForObserver(_camera);
                        return adapterImpl;
                    }
                    return NullAppCameraPropertyFactory<T>.Shared;
                }


                /// <summary>
                /// Stores the camera for adapters created later in the same notification and
                /// forwards it to the most recently created one.
                /// </summary>
                public override void SetCameraForObserver(IAppCamera? camera)
                {
                    _camera = camera;
                    _observerAdapter?.SetCameraForObserver(camera);
                }

                /// <summary>
                /// Shared no-op target whose Create methods ignore the descriptor.
                /// </summary>
                private class NullAppCameraPropertyFactory<T> : IAppCameraPropertyFactory<T>, IAppSelectableCameraPropertyFactory<T>
                {
                    public static readonly NullAppCameraPropertyFactory<T> Shared = new();

                    private NullAppCameraPropertyFactory()
                    {
                    }

                    public void Create(IAppCameraPropertyDescriptor<T> _)
                    {
                    }

                    public void Create(IAppSelectableCameraPropertyDescriptor<T> _)
                    {
                    }
                }
            }
        }
        /// <summary>
        /// Describes a plain property by its access expression; the key and a compiled getter are
        /// derived once in the constructor.
        /// </summary>
        private class AppCameraPropertyDescriptor<T> : IAppCameraPropertyDescriptor<T>, ICanBeVisited<IAppCameraPropertyFactory>
        {
            public AppCameraPropertyDescriptor(Expression<Func<IAppCamera, ICameraProperty<T>>> cameraPropertyExpression)
            {
                PropertyExpression = cameraPropertyExpression;
                // The body must be a member access such as camera.Exposure; any other shape fails
                // the cast, and only the last member name is kept, so camera.A.Exposure also gets
                // the key "Exposure".
                Key = ((MemberExpression)cameraPropertyExpression.Body).Member.Name;
                GetProperty = cameraPropertyExpression.Compile();
            }

            public Expression<Func<IAppCamera, ICameraProperty<T>>> PropertyExpression { get; }
            public string Key { get; }
            public Func<IAppCamera, ICameraProperty<T>> GetProperty { get; }

            /// <summary>
            /// Visitor entry: picks the typed factory matching T and this descriptor kind, then
            /// lets it resolve the property through GetProperty.
            /// </summary>
            public void Accept(IAppCameraPropertyFactory factory)
            {
                factory.ForType(this).Create(this);
            }
        }

        /// <summary>
        /// Selectable counterpart of AppCameraPropertyDescriptor; its Accept picks the selectable
        /// ForType overload.
        /// </summary>
        private class AppSelectableCameraPropertyDescriptor<T> : IAppSelectableCameraPropertyDescriptor<T>, ICanBeVisited<IAppCameraPropertyFactory>
        {
            public AppSelectableCameraPropertyDescriptor(Expression<Func<IAppCamera, ISelectableCameraProperty<T>>> cameraPropertyExpression)
            {
                PropertyExpression = cameraPropertyExpression;
                Key = ((MemberExpression)cameraPropertyExpression.Body).Member.Name;
                GetProperty = cameraPropertyExpression.Compile();
            }

            public Expression<Func<IAppCamera, ISelectableCameraProperty<T>>> PropertyExpression { get; }
            public string Key { get; }
            public Func<IAppCamera, ISelectableCameraProperty<T>> GetProperty { get; }

            public void Accept(IAppCameraPropertyFactory factory)
            {
                factory.ForType(this).Create(this);
            }
        }

    }
}
