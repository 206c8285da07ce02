/*
 * Presents two camera heads that share one system serial number as a single camera, with the first
 * head as master and the second as slave. Both heads are held by weak reference, and most getters,
 * setters and actions run through DoWhenHeadsOpened, so they take effect only while both heads are
 * alive and opened. The constructor fills a list of property initializers through
 * RegisterCompoundProperties and then calls OnCameraOpened. OnCameraOpened turns that list into
 * compound properties, links each one to its master and slave parts, and exposes the result
 * through Properties. Setting CapturePipelineDelegate builds a MultiImageGenerator that gives each
 * head its own pipeline delegate. The transfer flag is recomputed from both heads whenever either
 * head reports a change.
 */
using AppEngine.Contract;
using CaptureEngine.Contract;
using EngineUtils;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace AppEngine
{
    /// <summary>
    /// Implementation of all properties and behaviors for multi-head camera.
    /// </summary>
    /// <inheritdoc cref="IMultiHeadCamera"/>
    /// <seealso cref="IAppCamera"/>
    /// <seealso cref="AppCamera"/>
    internal sealed partial class MultiHeadCamera : IMultiHeadCamera
    {
        /// <summary>
        /// Compound properties keyed by property ID. OnCameraOpened rebuilds this from
        /// _propertyInitializers, and the same dictionary instance is handed to
        /// CameraPropertyFactory and to the activators that link head properties.
        /// </summary>
        private readonly Dictionary<int, ICanBeVisited<ICameraPropertyAllTypesDelegate>> _properties;
        /// <summary>
        /// The list of Tuples: property ID, Factory for ICanBeVisited property -> ICameraPropertyAllTypesDelegate
        /// </summary>
        private readonly List<(int PropertyId, Func<ICanBeVisited<ICameraPropertyAllTypesDelegate>> Factory)> _propertyInitializers;

        /// <summary>
        /// The heads are not kept alive by this object. Every use goes through TryGetTarget, and a
        /// collected head is handled like a missing or unopened one.
        /// </summary>
        private readonly WeakReference<ICamera> _master;
        private readonly WeakReference<ICamera> _slave;

        /// <summary>
        /// Null until CapturePipelineDelegate is first set to a value different from the current
        /// one. Each later change replaces it.
        /// </summary>
        private MultiImageGenerator _multiImageGenerator;

        /// <summary>
        /// Token of the current generator. It is cancelled when a newer generator replaces it.
        /// </summary>
        private CancellationTokenSource _inClosingToken;

        private bool _isImageTransferInProgress;
        /// <inheritdoc />
        public string CameraId { get; }

        /// <inheritdoc />
        public bool IsImageTransferInProgress
        {
            get => _isImageTransferInProgress;
            private set
            {
                // Skips the notification when nothing changed. Both heads' handlers assign this
                // property on every transfer change, and many of those assignments repeat the same
                // value.
                if (value == _isImageTransferInProgress)
                    return;
                _isImageTransferInProgress = value;
                OnPropertyChanged(nameof(IsImageTransferInProgress));
            }
        }

        private ICameraPropertyFactory _propertiesFactory;
        /// <inheritdoc />
        public LinkType LinkType { get; }

        /// <inheritdoc />
        public bool IsOpened => DoWhenHeadsOpened((_, __) => true);

        /// <inheritdoc />
        public bool IsLiveViewEnable
        {
            // Reports true only when both heads are opened and both have live view enabled.
            // Otherwise it reports false.
            get => DoWhenHeadsOpened((m, s) => m.IsLiveViewEnable && s.IsLiveViewEnable);
            // The chained assignment sets both heads to the same value. If either head is not
            // opened, the value is dropped after a log line and no notification is raised.
            set => DoWhenHeadsOpened((m, s) =>
            {
                m.IsLiveViewEnable = s.IsLiveViewEnable = value;
                OnPropertyChanged(nameof(IsLiveViewEnable));
                return true;
            });
        }

        /// <inheritdoc />
        public ILiveViewPipelineDelegate LiveViewPipelineDelegate { get; set; }

        /// <inheritdoc />
        public string CaptureFolder
        {
            get
            {
                // Stays empty unless both heads are opened. Only the master's folder is reported
                // here, and the slave's is read through CaptureFolderSlave.
                string captureFolder = string.Empty;
                DoWhenHeadsOpened((m, s) =>
                {
                    captureFolder = m.CaptureFolder;
                    return true;
                });
                return captureFolder;
            }
            set => DoWhenHeadsOpened((m, s) =>
            {
                // Only the master's folder changes here, even though both heads must be opened for
                // the set to happen.
                m.CaptureFolder = value;
                OnPropertyChanged(nameof(CaptureFolder));
                return true;
            });
        }
        /// <inheritdoc />
        public ICameraPropertyFactory Properties
        {
            get => _propertiesFactory;
            private set
            {
                if (Equals(value, _propertiesFactory)) return;
                _propertiesFactory = value;
                OnPropertyChanged(nameof(Properties));
            }
        }
        /// <inheritdoc />
        public ICapturePipelineDelegate CapturePipelineDelegate
        {
            get => _multiImageGenerator?.CapturePipelineDelegate;
            set
            {
                // Interface-typed == compares references, so assigning the same delegate again
                // does nothing. When no generator exists yet, assigning null also does nothing,
                // because null equals null.
                if (_multiImageGenerator?.CapturePipelineDelegate == value)
                    return;

                // Signals cancellation to the previous generator before a new one takes over the
                // heads' pipelines.
                _inClosingToken?.Cancel();
                _inClosingToken = new CancellationTokenSource();
                _multiImageGenerator = new MultiImageGenerator(value, _inClosingToken.Token);

                // A head that has been collected gets no delegate. The generator is still
                // replaced.
                if (_master.TryGetTarget(out var master))
                    master.CapturePipelineDelegate = _multiImageGenerator.MasterPipelineDelegate;

                if (_slave.TryGetTarget(out var slave))
                    slave.CapturePipelineDelegate = _multiImageGenerator.SlavePipelineDelegate;

                OnPropertyChanged(nameof(CapturePipelineDelegate));
            }
        }

        public MultiHeadCamera(IAppCamera masterAppCamera, IAppCamera slaveAppCamera)
        {
            _master = new WeakReference<ICamera>(masterAppCamera.Camera);
            _slave = new WeakReference<ICamera>(slaveAppCamera.Camera);

            // The heads must report the same raw serial. Otherwise construction fails before any
            // properties are registered.
            if (masterAppCamera.SystemSerialNumber.Value.Raw != slaveAppCamera.SystemSerialNumber.Value.Raw)
            {
                throw new ArgumentException("Camera heads does not belong same multi-head camera.");
            }

            var masterLinkType = masterAppCamera.Camera.LinkType;
            var slaveLinkType = slaveAppCamera.Camera.LinkType;

            // All hardware BCAP links must be equal fro MH camera but Net ans USB (virtual for MH) could be ignored
            LinkType = (masterLinkType < slaveLinkType) ? masterLinkType : slaveLinkType;

            // The ID uses the smaller link type and the shared serial. Swapping master and slave
            // therefore yields the same CameraId.
            CameraId = CaptureEngine.Contract.CameraId.Generate(LinkType, masterAppCamera.SystemSerialNumber.Value.Raw);

            // 200 is only an initial capacity for both collections. They grow as needed.
            _properties = new Dictionary<int, ICanBeVisited<ICameraPropertyAllTypesDelegate>>(200);
            _propertyInitializers = new List<(int, Func<ICanBeVisited<ICameraPropertyAllTypesDelegate>>)>(200);
            // Must run before OnCameraOpened, which reads _propertyInitializers.
            RegisterCompoundProperties(masterAppCamera);

            // If the heads are not opened yet, the dictionary is still filled but nothing is
            // linked and Properties stays null. A later Open runs this again.
            OnCameraOpened();

            // These slave-only network and temperature properties are taken once from the slave
            // app camera. They are not compound and are not rebuilt on open.
            NetIpAddressSlave = slaveAppCamera.IPAddress;
            NetAddressMaskSlave = slaveAppCamera.Netmask;
            NetGatewaySlave = slaveAppCamera.Gateway;
            NetDhcpAddressSlave = slaveAppCamera.DHCPAddress;
            ShutterTemperatureSlave = slaveAppCamera.ShutterTemperature;
            SensorTemperatureSlave = slaveAppCamera.SensorTemperature;
        }

        #region Initializers

        /// <summary>
        /// Each helper pairs the prototype's ID with a factory but does not create the property.
        /// The factory runs only inside OnCameraOpened, once per rebuild.
        /// </summary>
        private static (int PropertyId, Func<ICanBeVisited<ICameraPropertyFactoryDelegate<T>>>)
            MakeSynchronized<T>(ISelectableCameraProperty<T> propertyPrototype)
        {
            int id = propertyPrototype.PropertyId;
            return (id, () => SynchronizedSelectableCameraProperty<T>.Factory(id));
        }

        private static (int PropertyId, Func<ICanBeVisited<ICameraPropertyFactoryDelegate<T>>>)
            MakeSynchronized<T>(ICameraProperty<T> propertyPrototype)
        {
            int id = propertyPrototype.PropertyId;
            return (id, () => SynchronizedCameraProperty<T>.Factory(id));
        }

        /// <summary>
        /// Registers a compound property of the Disabled kind under the prototype's ID. The
        /// selectable and plain overloads differ only in the factory used.
        /// </summary>
        private static (int PropertyId, Func<ICanBeVisited<ICameraPropertyFactoryDelegate<T>>>)
            MakeDisabled<T>(ISelectableCameraProperty<T> propertyPrototype)
        {
            int id = propertyPrototype.PropertyId;
            return (id, () => DisabledCompoundSelectableProperty<T>.Factory(id));
        }

        private static (int PropertyId, Func<ICanBeVisited<ICameraPropertyFactoryDelegate<T>>>)
            MakeDisabled<T>(ICameraProperty<T> propertyPrototype)
        {
            int id = propertyPrototype.PropertyId;
            return (id, () => DisabledCompoundCameraProperty<T>.Factory(id));
        }

        /// <summary>
        /// Registers a proxy that forwards the property with this ID to the master head.
        /// </summary>
        private static (int PropertyId, Func<ICanBeVisited<ICameraPropertyFactoryDelegate<T>>>)
            ForwardToMaster<T>(ISelectableCameraProperty<T> propertyPrototype)
        {
            int id = propertyPrototype.PropertyId;
            return (id, () => MasterProxySelectableCameraProperty<T>.Factory(id));
        }

        private static (int PropertyId, Func<ICanBeVisited<ICameraPropertyFactoryDelegate<T>>>)
            ForwardToMaster<T>(ICameraProperty<T> propertyPrototype)
        {
            int id = propertyPrototype.PropertyId;
            return (id, () => MasterProxyCameraProperty<T>.Factory(id));
        }

        /// <summary>
        /// Returns two entries, one under the synonym ID and one under the source ID. Both build a
        /// master proxy from the same ID pair, and each entry invokes the factory separately. If
        /// the source ID is also registered elsewhere, whichever entry comes first in the list is
        /// kept.
        /// </summary>
        private static (int PropertyId, Func<ICanBeVisited<ICameraPropertyFactoryDelegate<T>>>)[]
            MakeSynonym<T>(ICameraProperty<T> synonym, ICameraProperty<T> source)
        {
            int sourceId = source.PropertyId;
            int synonymId = synonym.PropertyId;
            return new (int PropertyId, Func<ICanBeVisited<ICameraPropertyFactoryDelegate<T>>>)[]
                {
                    (synonymId, () => MasterProxyCameraProperty<T>.Factory(synonymId, sourceId)),
                    (sourceId, () => MasterProxyCameraProperty<T>.Factory(synonymId, sourceId))
                };
        }

        /// <summary>
        /// The aggregator receives two named values and returns the single value that the compound
        /// property reports.
        /// </summary>
        private static (int PropertyId, Func<ICanBeVisited<ICameraPropertyFactoryDelegate<T>>>)
            MakeAggregator<T>(ISelectableCameraProperty<T> propertyPrototype,
                              Func<NamedValue<T>, NamedValue<T>, NamedValue<T>> aggregator)
        {
            int id = propertyPrototype.PropertyId;
            return (id, () => AggregatedSelectableCameraProperty<T>.Factory(id, aggregator));
        }

        /// <summary>
        /// Same as the overload above, but also takes a selector that receives a named value and a
        /// selectable property.
        /// </summary>
        private static (int PropertyId, Func<ICanBeVisited<ICameraPropertyFactoryDelegate<T>>>)
            MakeAggregator<T>(ISelectableCameraProperty<T> propertyPrototype,
                              Func<NamedValue<T>, NamedValue<T>, NamedValue<T>> aggregator,
                              Action<NamedValue<T>, ISelectableCameraProperty<T>> selector)
        {
            int id = propertyPrototype.PropertyId;
            return (id, () => AggregatedSelectableCameraProperty<T>.Factory(id, aggregator, selector));
        }

        private static (int PropertyId, Func<ICanBeVisited<ICameraPropertyFactoryDelegate<T>>>)
            MakeAggregator<T>(ICameraProperty<T> propertyPrototype, Func<NamedValue<T>,
                              NamedValue<T>, NamedValue<T>> aggregator)
        {
            int id = propertyPrototype.PropertyId;
            return (id, () => AggregatedCameraProperty<T>.Factory(id, aggregator));
        }

        #endregion

        #region Actions

        /// <summary>
        /// Master is checked first, so when both heads are closed only the master message is
        /// logged. A return of false means either that a head was unavailable or that the action
        /// itself returned false. IsOpened relies on this by passing an action that always returns
        /// true.
        /// </summary>
        private bool DoWhenHeadsOpened(Func<ICamera, ICamera, bool> action)
        {
            if (!_master.TryGetTarget(out var master) || !master.IsOpened)
            {
                Logger.LogInformation("Master head is not opened.");
                return false;
            }

            if (!_slave.TryGetTarget(out var slave) || !slave.IsOpened)
            {
                Logger.LogInformation("Slave head is not opened.");
                return false;
            }
            return action(master, slave);
        }

        private void OnCameraOpened()
        {
            // Cleared so that each open rebuilds every property from its factory instead of
            // keeping objects from the previous session.
            _properties.Clear();
            foreach (var (propertyId, factory) in _propertyInitializers)
            {
                // Entries carrying the unknown ID are skipped without logging.
                if (propertyId == Constants.UnknownPropertyId)
                    continue;

                // On a duplicate ID the first registered entry wins, and later ones are logged and
                // dropped.
                if (_properties.ContainsKey(propertyId))
                {
                    Logger.LogError(
                        $"ErrorCode: property duplication. Multi-head camera already contains property with ID {propertyId}");
                    continue;
                }

                _properties.Add(propertyId, factory());
            }
            // Linking and exposing Properties happen only when both heads are opened. Otherwise
            // Properties keeps its previous value, which is null before the first successful open.
            if (!DoWhenHeadsOpened((m, s) =>
            {
                // The master's properties are visited first with SetMasterAction, then the slave's
                // with AddSlaveAction. Each activator works on the compound entries in the shared
                // dictionary.
                m.Properties.ApplyForAll(new CompoundPropertyActionActivator(_properties, new SetMasterAction()));
                s.Properties.ApplyForAll(new CompoundPropertyActionActivator(_properties, new AddSlaveAction()));

                Properties = new CameraPropertyFactory(_properties);
                // Each successful call registers another handler on each head. The handler reaches
                // this object through its owner argument rather than capturing it.
                WeakEventHandler.PropertyChanged<ICamera, MultiHeadCamera>(m, this, (master, owner, args) =>
                {
                    if (nameof(master.IsImageTransferInProgress) != args.PropertyName)
                        return;

                    // The flag is recomputed from both heads. For example, if the master finishes
                    // (false) while the slave still transfers (true), the result stays true.
                    owner.IsImageTransferInProgress = CalculateIsImageTransferInProgress(master, owner._slave);
                });
                WeakEventHandler.PropertyChanged<ICamera, MultiHeadCamera>(s, this, (slave, owner, args) =>
                {
                    if (nameof(slave.IsImageTransferInProgress) != args.PropertyName)
                        return;

                    owner.IsImageTransferInProgress = CalculateIsImageTransferInProgress(slave, owner._master);
                });
                return true;
            }))
            {
                Logger.LogError("Failed to open multi-head camera. All heads must be opened!");
            }
        }

        /// <summary>
        /// Obtain IsImageTransferInProgress of multi-head camera
        /// </summary>
        /// <param name="firstCamera"></param>
        /// <param name="weakSecondCamera"></param>
        /// <returns>True, if one of the two heads has an image acquisition in progress.</returns>
        private static bool CalculateIsImageTransferInProgress(ICamera firstCamera,
            WeakReference<ICamera> weakSecondCamera)
        {
            // If the second head has been collected, only the first head decides the result.
            bool isTransfering = firstCamera.IsImageTransferInProgress;
            if (weakSecondCamera.TryGetTarget(out var secondCamera))
                isTransfering |= secondCamera.IsImageTransferInProgress;

            return isTransfering;
        }

        #endregion

        #region MultiHeadCamera methods

        /// <inheritdoc />
        public Task Open()
        {
            if (!_master.TryGetTarget(out var master))
            {
                Logger.LogInformation("Master head is not set before Open().");
                // The missing head is reported through a faulted task rather than a thrown
                // exception, so callers see it only when they await or inspect the task.
                return Task.FromException(new Exception("Master head is not set before Open()."));
            }

            if (!_slave.TryGetTarget(out var slave))
            {
                Logger.LogInformation("Slave head is not set before Open().");
                return Task.FromException(new Exception("Slave head is not set before Open()."));
            }

            // Both heads are opened in parallel. If either one faults, the errors are logged and
            // the returned task faults, without property setup and without an
            // IsOpened change notification.
            return Task.WhenAll(master.Open(), slave.Open()).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    Logger.LogError("Failed to open multi-head camera.");
                    int exIndex = 0;
                    foreach (var ex in t.Exception.InnerExceptions)
                    {
                        Logger.LogError($"Exception {++exIndex}: {ex.Message}");
                    }
                    // Rethrowing makes the continuation task fault, with this AggregateException
                    // as its inner exception. OnCameraOpened and the IsOpened notification are
                    // then skipped.
                    throw t.Exception;
                }
                // Both heads now report opened, so the rebuild can link properties and set
                // Properties before IsOpened is announced.
                OnCameraOpened();
                OnPropertyChanged(nameof(IsOpened));
            });
        }

        /// <inheritdoc cref="CaptureEngine.Contract.ICamera.TriggerCapture"/>
        /// <summary>
        /// Trigger only MASTER capture.
        /// CaptureCommand from UI calls AppController.StartCapture() -> ICamera.SendTriggerCapture() -> APP SendTriggerCapture() -> ICamera.TriggerCapture()
        /// </summary>
        public void TriggerCapture()
        {
            // Only the master is triggered. If the master has been collected, the failure is
            // logged and nothing else happens.
            if (_master.TryGetTarget(out var master))
            {
                master.TriggerCapture();
                return;
            }

            Logger.LogError("Failed to trigger capture manually. Master camera is not opened.");
        }

        /// <inheritdoc cref="CaptureEngine.Contract.ICamera.GetLiveViewConfiguration"/>
        public ILiveViewConfiguration GetLiveViewConfiguration()
        {
            // The slave's configuration is never consulted. A collected master leads to the
            // NullReferenceException below.
            if (null != _master && _master.TryGetTarget(out var master))
                return master.GetLiveViewConfiguration();
            throw new NullReferenceException("No live configuration available. Master head is not set or null.");
        }

        /// <inheritdoc />
        public Task CloseAsync()
        {
            if (!_master.TryGetTarget(out var master))
            {
                Logger.LogInformation("Master head is not set before Close().");
                return Task.FromException(new Exception("Master head is not set before Close()."));
            }

            if (!_slave.TryGetTarget(out var slave))
            {
                Logger.LogInformation("Slave head is not set before Close().");
                return Task.FromException(new Exception("Slave head is not set before Close()."));
            }

            // Both heads are closed in parallel. Unlike Open, a fault is only logged, so the
            // returned continuation task completes normally.
            return Task.WhenAll(master.CloseAsync(), slave.CloseAsync()).ContinueWith(t =>
            {
                // IsOpened is announced before the fault check, whether or not closing succeeded.
                OnPropertyChanged(nameof(IsOpened));
                if (t.IsFaulted)
                {
                    Logger.LogError("Failed to close multi-head camera.");
                    int exIndex = 0;
                    foreach (var ex in t.Exception.InnerExceptions)
                    {
                        Logger.LogError($"Exception {++exIndex}: {ex.Message}");
                    }
                }
            });
        }
        /// <inheritdoc />
        public bool IsMyCamera(ICamera camera)
        {
            // Uses reference comparison, and matches either this object or either live head.
            if (this == camera)
                return true;
            if (_master.TryGetTarget(out var m) && m == camera)
                return true;
            if (_slave.TryGetTarget(out var s) && s == camera)
                return true;
            return false;
        }

        /// <inheritdoc cref="CaptureEngine.Contract.ICamera.SendDiskFreeSpace"/>
        public void SendDiskFreeSpace()
        {
            // Each head is notified independently, and a collected head is skipped without
            // logging.
            if (_master.TryGetTarget(out var master))
                master.SendDiskFreeSpace();

            if (_slave.TryGetTarget(out var slave))
                slave.SendDiskFreeSpace();
        }
        #endregion

        #region Aggregated Camera Properties

        /// <inheritdoc />
        public string CaptureFolderSlave
        {
            get
            {
                // Stays empty unless both heads are opened, even when the slave alone is opened.
                string captureFolder = string.Empty;
                DoWhenHeadsOpened((_, s) =>
                {
                    captureFolder = s.CaptureFolder;
                    return true;
                });
                return captureFolder;
            }
            // Only the slave's folder is set, and both heads must be opened for the change and its
            // notification to happen.
            set => DoWhenHeadsOpened((_, s) =>
            {
                s.CaptureFolder = value;
                OnPropertyChanged(nameof(CaptureFolderSlave));
                return true;
            });
        }

        #endregion

        #region Network Properties

        /// <inheritdoc />
        public ICameraProperty<string> NetIpAddressSlave { get; }
        /// <inheritdoc />
        public ICameraProperty<string> NetAddressMaskSlave { get; }
        /// <inheritdoc />
        public ICameraProperty<string> NetGatewaySlave { get; }
        /// <inheritdoc />
        public ICameraProperty<string> NetDhcpAddressSlave { get; }
        /// <inheritdoc />
        public ICameraProperty<double> ShutterTemperatureSlave { get; }
        /// <inheritdoc />
        public ICameraProperty<double> SensorTemperatureSlave { get; }

        #endregion

    }
}
