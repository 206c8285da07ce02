using CaptureEngine;
using CaptureEngine.Contract;
using AppEngine.Contract;
using ImageEngine;
using ImageEngine.Contract;
using EngineUtils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using static AppEngine.MultiHeadCamera;

namespace AppEngine
{
    internal sealed partial class MultiHeadCamera : IMultiHeadCamera
    {
        // Second version of AggregatedSelectableCameraProperty<T> (this block and the one further down):
        // left out of the build. MultiHeadCamera.MakeAggregator calls Factory(id, aggregator[, selector]),
        // which only the version in MultiHeadCamera.CompoundProperties.cs has, so that one is built.
#if AGGREGATED_SELECTABLE_VERSION_B
        private sealed partial class AggregatedSelectableCameraProperty<T> : AggregatedProperty<ISelectableCameraProperty<T>>
        {
            /// <summary>
            /// Mutates and returns the same list, so the Aggregate seed is filled in place.
            /// Contains relies on NamedValue&lt;T&gt; equality, and this makes the scan quadratic
            /// in the number of values.
            /// </summary>
            internal static List<NamedValue<T>> AddMissing(List<NamedValue<T>> to, IEnumerable<NamedValue<T>> from)
            {
                foreach (NamedValue<T> value in from)
                {
                    if (!to.Contains(value))
                    {
                        to.Add(value);
                    }
                }
                return to;
            }
        }
#endif
        private sealed class AggregatedCameraProperty<T> : AggregatedProperty<ICameraProperty<T>>, ICameraProperty<T>, ICanBeVisited<ICameraPropertyFactoryDelegate<T>>
        {
            private readonly Func<NamedValue<T>, NamedValue<T>, NamedValue<T>> _aggregator;

            public static AggregatedCameraProperty<T> Factory(int propertyId, Func<NamedValue<T>, NamedValue<T>, NamedValue<T>> aggregator)
            {
                return new AggregatedCameraProperty<T>(propertyId, aggregator);
            }

            private AggregatedCameraProperty(int propertyId, Func<NamedValue<T>, NamedValue<T>, NamedValue<T>> aggregator)
                : base(propertyId, "Value")
            {
                _aggregator = aggregator;
            }

            /// <summary>
            /// Minimum and maximum values of this property.
            /// </summary>
            public PropertyRange<T> Range
            {
                get
                {
                    if (Master!.TryGetTarget(out var master))
                    {
                        return master.Range;
                    }
                    throw new NullReferenceException("Master property is null.");
                }
            }

            /// <summary>
            /// Current value of the property.
            /// </summary>
            public NamedValue<T> Value
            {
                get
                {
                    if (!Master!.TryGetTarget(out var master))
                    {
                        throw new NullReferenceException("Master property is null.");
                    }

                    // Folds the slave values onto the master's value from left to right with the
                    // supplied aggregator. With no slaves, this is just the master's value. A
                    // slave whose weak target has been collected throws instead of being skipped.
                    return Slaves.Aggregate(
                        master.Value, 
                        (v, slave) =>
                        {
                            if (!slave.TryGetTarget(out var slaveProperty))
                            {
                                throw new NullReferenceException("Slave property is null.");
                            }

                            return _aggregator(v, slaveProperty.Value);
                        });
                }
            }

            public void SetValue(T value)
            {
                throw new NotSupportedException($"{nameof(AggregatedCameraProperty<T>)} {PropertyName} does not support modification of {nameof(Value)} property.");
            }

            public void Accept(ICameraPropertyFactoryDelegate<T> visitor)
            {
                visitor.Perform(this);
            }
        }
        private sealed class MasterProxyCameraProperty<T> : CompoundCameraProperty<ICameraProperty<T>>, ICameraProperty<T>, ICanBeVisited<ICameraPropertyFactoryDelegate<T>>
        {
            public static MasterProxyCameraProperty<T> Factory(int propertyId)
            {
                return MasterProxyCameraProperty<T>.Factory(propertyId, propertyId);
            }
            public static MasterProxyCameraProperty<T> Factory(int propertyId, int masterPropertyId)
            {
                return new MasterProxyCameraProperty<T>(propertyId, masterPropertyId);
            }

            private readonly int _masterPropertyId;

            private MasterProxyCameraProperty(int propertyId, int masterPropertyId)
                : base(propertyId)
            {
                _masterPropertyId = masterPropertyId;
            }

            public override void SetMaster(ICameraProperty<T> master)
            {
                // The master is accepted only if either this proxy's id or the offered master's id
                // matches the configured master id. Any other master is silently ignored, and
                // Master then stays unset.
                if (PropertyId != _masterPropertyId && master.PropertyId != _masterPropertyId)
                {
                    return;
                }

                base.SetMaster(master);
            }

            /// <summary>
            /// Intentionally empty. All reads and writes go through the master alone.
            /// </summary>
            public override void AddSlave(ICameraProperty<T> slave)
            {
                // Not supported as only ONE master and ONE slave is allowed.
            }

            public PropertyRange<T> Range
            {
                get
                {
                    if (Master!.TryGetTarget(out var master))
                    {
                        return master.Range;
                    }
                    throw new NullReferenceException("Master property is null.");
                }
            }

            public NamedValue<T> Value
            {
                get
                {
                    if (Master!.TryGetTarget(out var master))
                    {
                        return master.Value;
                    }
                    throw new NullReferenceException("Master property is null.");
                }
            }

            public void SetValue(T value)
            {
                if (Master!.TryGetTarget(out var master))
                {
                    master.SetValue(value);
                    return;
                }
                throw new NullReferenceException("Master property is null.");
            }

            public void Accept(ICameraPropertyFactoryDelegate<T> visitor)
            {
                visitor.Perform(this);
            }
        }
        private sealed class MasterProxySelectableCameraProperty<T> : CompoundCameraProperty<ISelectableCameraProperty<T>>, ISelectableCameraProperty<T>, ICanBeVisited<ICameraPropertyFactoryDelegate<T>>
        {
            public static MasterProxySelectableCameraProperty<T> Factory(int propertyId)
            {
                return new MasterProxySelectableCameraProperty<T>(propertyId);
            }

            private MasterProxySelectableCameraProperty(int propertyId)
                : base(propertyId)
            {
            }
            public override void AddSlave(ISelectableCameraProperty<T> slave)
            {
                // No need to support this since there will be only one slave.
            }

            public IReadOnlyList<NamedValue<T>> Values
            {
                get
                {
                    // Unlike the other members, a missing or collected master yields an empty list
                    // here rather than an exception.
                    return Master != null && Master.TryGetTarget(out var master) ? master.Values : new List<NamedValue<T>>();
                }
            }

            public NamedValue<T> Value
            {
                get
                {
                    if (Master!.TryGetTarget(out var master))
                    {
                        return master.Value;
                    }
                    throw new NullReferenceException("Master property is null.");
                }
            }

            public int CurrentIndex
            {
                get
                {
                    if (Master!.TryGetTarget(out var master))
                    {
                        return master.CurrentIndex;
                    }
                    throw new NullReferenceException("Master property is null.");
                }
            }

            public void Select(int index)
            {
                if (!Master!.TryGetTarget(out var master))
                {
                    throw new NullReferenceException("Master property is null.");
                }

                master.Select(index);
            }

            public void SelectValue(T value)
            {
                if (!Master!.TryGetTarget(out var master))
                {
                    throw new NullReferenceException("Master property is null.");
                }

                master.SelectValue(value);
            }


            public void Accept(ICameraPropertyFactoryDelegate<T> visitor)
            {
                visitor.Perform(this);
            }
        }

        private sealed class DisabledCompoundCameraProperty<T> : ICameraProperty<T>, ICompoundCameraProperty<ICameraProperty<T>>, ICanBeVisited<ICameraPropertyFactoryDelegate<T>>
        {
            public static DisabledCompoundCameraProperty<T> Factory(int propertyId)
            {
                return new DisabledCompoundCameraProperty<T>(propertyId);
            }

            /// <summary>
            /// The range is marked as not available and holds default bounds. The value holds
            /// default(T) with an empty name. PropertyName stays null until SetMaster is called.
            /// </summary>
            private DisabledCompoundCameraProperty(int propertyId)
            {
                PropertyId = propertyId;
                Range = new PropertyRange<T>(false, default, default);
                Value = new NamedValue<T>(default, string.Empty);
            }

            public PropertyRange<T> Range { get; }

            public NamedValue<T> Value { get; }

            public void SetValue(T value)
            {
                throw new NotSupportedException();
            }

            public void Accept(ICameraPropertyFactoryDelegate<T> visitor)
            {
                visitor.Perform(this);
            }

            public int PropertyId { get; }

            public bool IsEnabled => false;

            public bool IsReadOnly => true;

            public string PropertyName { get; private set; }

            public void SetMaster(ICameraProperty<T> master)
            {
                PropertyName = master.PropertyName;
            }

            public void AddSlave(ICameraProperty<T> slave)
            {
                // Not supported as only ONE master and ONE slave is allowed.
            }

#pragma warning disable 0067
            public event PropertyChangedEventHandler PropertyChanged;
#pragma warning restore 0067
        }

        private sealed class DisabledCompoundSelectableProperty<T> : ISelectableCameraProperty<T>, ICompoundCameraProperty<ISelectableCameraProperty<T>>, ICanBeVisited<ICameraPropertyFactoryDelegate<T>>
        {
            public static DisabledCompoundSelectableProperty<T> Factory(int propertyId)
            {
                return new DisabledCompoundSelectableProperty<T>(propertyId);
            }

            private DisabledCompoundSelectableProperty(int propertyId)
            {
                PropertyId = propertyId;
                Values = new List<NamedValue<T>>();
                Value = new NamedValue<T>(default, string.Empty);
                // A value of -1 means nothing is selected, which matches the empty Values list.
                CurrentIndex = -1;
            }

            public int PropertyId { get; }

            public bool IsEnabled => false;

            public bool IsReadOnly => true;

            public string PropertyName { get; private set; }

            public IReadOnlyList<NamedValue<T>> Values { get; }

            public NamedValue<T> Value { get; }

            public int CurrentIndex { get; }

            public void Select(int index)
            {
                throw new NotSupportedException();
            }

            public void SelectValue(T value)
            {
                throw new NotSupportedException();
            }

            public void SetMaster(ISelectableCameraProperty<T> master)
            {
                PropertyName = master.PropertyName;
            }

            public void AddSlave(ISelectableCameraProperty<T> slave)
            {
                // Not supported as only ONE master and ONE slave is allowed.
            }

            public void Accept(ICameraPropertyFactoryDelegate<T> visitor)
            {
                visitor.Perform(this);
            }

#pragma warning disable 0067
            public event PropertyChangedEventHandler PropertyChanged;
#pragma warning restore 0067
        }

        // Second version of AggregatedSelectableCameraProperty<T>: left out of the build (see above).
#if AGGREGATED_SELECTABLE_VERSION_B
        private sealed partial class AggregatedSelectableCameraProperty<T> : AggregatedProperty<ISelectableCameraProperty<T>>, ISelectableCameraProperty<T>
        {
            public void Accept(ICameraPropertyFactoryDelegate<T> visitor)
            {
                visitor.Perform(this);
            }

            /// <summary>
            /// Values of the discrete values of this property.
            /// </summary>
            public IReadOnlyList<NamedValue<T>> Values => Slaves.Aggregate(new List<NamedValue<T>>(), (v, slave) =>
            {
                if (!slave.TryGetTarget(out var _slave))
                {
                    throw new NullReferenceException("Slave property is null.");
                }


                return AddMissing(v, (_slave.Values ?? throw new ArgumentNullException(nameof(_slave.Values))));
            });


            /// <summary>
            /// Value of the selected discrete item.
            /// </summary>
            public NamedValue<T> Value
            {
                get
                {
                    if (!Master!.TryGetTarget(out var master))
                    {
                        throw new NullReferenceException("Master property is null.");
                    }
                    if (master.Values == null)
                    {
                        throw new ArgumentNullException(nameof(master.Values));
                    }

                    // Picks the master's selected value if the slaves also offer it. If the master and
                    // slaves do not share it, it falls back to the first entry in Values whose raw
                    // value equals the master's selected raw value. First() throws when neither is
                    // found, for example when there are no slaves and Values is empty.
                    return (from value in master.Values
                            where value.Raw.Equals(master.Values[master.CurrentIndex].Raw)
                            from slave in Slaves
                            let found = !slave.TryGetTarget(out var _slave)
                                ? throw new NullReferenceException("Slave property is null.")
                                : _slave
                            where found.Values.Contains(value)
                            select value)
                        .Concat(from value in Values
                                where value.Raw.Equals(master.Values[master.CurrentIndex].Raw)
                                select value).First();
                }
            }

            /// <summary>
            /// Index in the Values that gives the Value.
            /// </summary>
            public int CurrentIndex => Slaves.Aggregate(new[] { Master!, }, (madeList, slave) =>
                {
                    if (!slave.TryGetTarget(out var _slave))
                    {
                        throw new NullReferenceException("Slave property is null.");
                    }

                    // The seed array holds Master first, so the master's values always come before
                    // any slave's values in the concatenation.
                    return madeList.Concat(new[] { slave }).ToArray();
                })
                .Aggregate(new List<NamedValue<T>>().AsEnumerable(), (v, prop) =>
                {
                    if (!prop.TryGetTarget(out var _prop))
                    {
                        throw new NullReferenceException("Master or Slave property is null.");
                    }
                    if (_prop.Values == null)
                    {
                        throw new ArgumentNullException(nameof(_prop.Values));
                    }

                    return v.Concat(_prop.Values);
                })
                .Select((v, i) => (v, i))
                .Where(t => t.v.Raw.Equals(Value.Raw))
                .Select(t => t.i).First();

            public void Select(int index)
            {
                // The index refers to Values (the merged slave list), not to the master's list. An
                // index past the end makes First() throw InvalidOperationException.
                var item = Values.Select((v, i) => (v, i)).Where((c, i) => i == index).Select(c => c.v).First();
                var value = item.Raw;

                SelectValue(value);
            }

            /// <summary>
            /// All derived slaves will also be set to that value.
            /// </summary>
            public void SelectValue(T value)
            {
                if (!Master!.TryGetTarget(out var master))
                {
                    throw new NullReferenceException("Master property is null.");
                }
                if (master.Values == null)
                {
                    throw new ArgumentNullException(nameof(master.Values));
                }

                foreach (var slave in Slaves)
                {
                    if (!slave.TryGetTarget(out var _slave))
                    {
                        throw new NullReferenceException("Slave property is null.");
                    }

                    int index = _slave.Values
                        .Select((v, c) => (v, c))
                        .Where(t => t.v.Raw.Equals(value))
                        .Select(t => t.c)
                        .First();

                    _slave.Select(index);
                }

                // The master is looked up by raw value, not by index, because its list order may
                // differ from the slaves'.
                int masterIndex = master.Values
                    .Select((v, c) => (v, c))
                    .Where(t => t.v.Raw.Equals(value))
                    .Select(t => t.c)
                    .First();

                master.Select(masterIndex);
            }
        }
#endif

        private class CameraPropertyFactory 
            : ICameraPropertyFactory
        {
            private readonly Dictionary<int, ICanBeVisited<ICameraPropertyAllTypesDelegate>> _properties;

            public CameraPropertyFactory(Dictionary<int, ICanBeVisited<ICameraPropertyAllTypesDelegate>> properties)
            {
                this._properties = properties;
            }

            /// <summary>
            /// Only a missing id is reported as NotFound. Any exception thrown by the visitor
            /// itself propagates.
            /// </summary>
            void ICameraPropertyFactory.Apply<T>(int id, ICameraPropertyFactoryDelegate<T> receiver)
            {
                var proxy = new TypedCameraPropertyAction<T>(receiver);

                try
                {
                    _properties[id].Accept(proxy);
                }
                catch (KeyNotFoundException)
                {
                    receiver.NotFound(id);
                }
            }

            /// <summary>
            /// Unlike the typed overload, this catches every exception, so a failure inside the
            /// receiver is also reported as NotFound.
            /// </summary>
            void ICameraPropertyFactory.Apply(int id, ICameraPropertyAllTypesDelegate receiver)
            {
                try
                {
                    _properties[id].Accept(receiver);
                }
                catch (Exception)
                {
                    receiver.NotFound(id);
                }
            }

            void ICameraPropertyFactory.ApplyForAll(ICameraPropertyAllTypesDelegate receiver)
            {
                // Relies on a deconstruction extension for KeyValuePair. The id is not used.
                // Iteration order is the dictionary's enumeration order.
                foreach (var (id, prop) in _properties)
                {
                    prop.Accept(receiver);
                }
            }
        }

        private partial class MultiImageGenerator
        {
            private readonly CancellationToken _pipelineRunningToken;
            /// <summary>
            /// The per-head caches are mutated only inside _multiImageDataCache.PerformAsync
            /// callbacks, so that lock also guards them.
            /// </summary>
            private readonly IList<MultiImageData.ImageData> _masterImageDataCache = new List<MultiImageData.ImageData>(20);
            private readonly IList<MultiImageData.ImageData> _slaveImageDataCache = new List<MultiImageData.ImageData>(20);
            private readonly ISyncAccess<IList<KeyedMultiImageData>> _multiImageDataCache = SyncAccess.For<List<KeyedMultiImageData>>(new List<KeyedMultiImageData>(20));

            /// <summary>
            /// Counter handed to the outer delegate for combined iterations, starting at 1.
            /// </summary>
            private int _multiImageDataCounter = 1;

            public MultiImageGenerator(ICapturePipelineDelegate capturePipelineDelegate, CancellationToken pipelineRunningToken)
            {
                // Without a delegate, free space is reported as 1L << 30 bytes (1 GiB), so
                // disk-space checks pass.
                Func<string, ulong> getDiskFreeSpace = capturePipelineDelegate != null
                    ? new Func<string, ulong>(capturePipelineDelegate.GetDiskFreeSpace)
                    : _ => 1L << 30;
                // The fallback file-name provider uses the local time with a 12-hour clock ("hh")
                // and no AM/PM marker. Names taken 12 hours apart can therefore repeat.
                CapturePipelineDelegate = capturePipelineDelegate
                                          ?? new RelayCameraPipelineDelegate((_, __) => Task.FromResult(DateTime.Now.ToString("hh-mm-ss-fffff")), getDiskFreeSpace);

                _pipelineRunningToken = pipelineRunningToken;

                MasterPipelineDelegate = new RelayCameraPipelineDelegate(
                    getImageFilename: async (c, i) => await GetFileName(c, i) + 'L',
                    processImageAsync: ProcessMasterImageAsync,
                    getDiskFreeSpace: getDiskFreeSpace,
                    notifyImageSaved: NotifyMasterImageSaved,
                    notifyPipelineClosing: NotifyMasterClosingPipeline,
                    iterationStarted: MasterIterationStarted,
                    iterationFailed: MasterIterationFailed,
                    iterationDone: MasterIterationDone
                );
                SlavePipelineDelegate = new RelayCameraPipelineDelegate(
                    getImageFilename: async (c, i) => await GetFileName(c, i) + 'R',
                    processImageAsync: ProcessSlaveImageAsync,
                    getDiskFreeSpace: getDiskFreeSpace,
                    notifyImageSaved: NotifySlaveImageSaved,
                    notifyPipelineClosing: NotifySlaveClosingPipeline,
                    iterationStarted: SlaveIterationStarted,
                    iterationFailed: SlaveIterationFailed,
                    iterationDone: SlaveIterationDone
                );
            }

            public ICapturePipelineDelegate MasterPipelineDelegate { get; }

            public ICapturePipelineDelegate SlavePipelineDelegate { get; }

            public ICapturePipelineDelegate CapturePipelineDelegate { get; }

            private void MasterIterationStarted(int masterCounter)
            {
                // This is queued without awaiting, so the entry is added later than the call
                // returns. An iteration counter that repeats is logged and dropped.
                _multiImageDataCache.PerformAsync(_ =>
                {
                    if (_masterImageDataCache.Any(d => d.Counter == masterCounter))
                    {
                        Logger.LogError($"MHI: Broken logic - iteration counter of master camera pipeline ({masterCounter}) already exist!");
                        return;
                    }

                    var data = new MultiImageData.ImageData(masterCounter);
                    _masterImageDataCache.Add(data);
                });
            }

            private void SlaveIterationStarted(int slaveCounter)
            {
                _multiImageDataCache.PerformAsync(_ =>
                {
                    if (_slaveImageDataCache.Any(d => d.Counter == slaveCounter))
                    {
                        Logger.LogError($"MHI: Broken logic - iteration counter of slave camera pipeline ({slaveCounter}) already exist!");
                        return;
                    }

                    var data = new MultiImageData.ImageData(slaveCounter);
                    _slaveImageDataCache.Add(data);
                });
            }

            private void MasterIterationFailed(int masterCounter)
            {
                // The entry is matched by its master counter. A missing entry is only logged, and
                // the outer delegate is not notified.
                InvokeForMultiImageDataAsync(counters => counters.MasterCounter == masterCounter, data =>
                {
                    if (data == null)
                    {
                        Logger.LogError($"MHI: {nameof(MasterIterationFailed)}() can't find iteration entry for master counter {masterCounter}.");
                        return CacheEntryAction.Remove;
                    }

                    return NotifyIterationFailed(data);
                });
            }

            private void SlaveIterationFailed(int slaveCounter)
            {
                InvokeForMultiImageDataAsync(counters => counters.SlaveCounter == slaveCounter, data =>
                {
                    if (data == null)
                    {
                        Logger.LogError($"MHI: {nameof(SlaveIterationFailed)}() can't find iteration entry for slave counter {slaveCounter}.");
                        return CacheEntryAction.Remove;
                    }

                    return NotifyIterationFailed(data);
                });
            }

            /// <summary>
            /// A failure from either head fails the whole combined iteration at once. The entry is
            /// then removed, so a later Done or Failed from the other head finds nothing and is
            /// only logged.
            /// </summary>
            private CacheEntryAction NotifyIterationFailed(KeyedMultiImageData keyedData)
            {
                CapturePipelineDelegate.IterationFailed(keyedData.Counter);
                keyedData.Data.CompoundWillNeverArrive();

                return CacheEntryAction.Remove;
            }

            private void MasterIterationDone(int masterCounter)
            {
                InvokeForMultiImageDataAsync(counters => counters.MasterCounter == masterCounter, data =>
                {
                    if (data == null)
                    {
                        Logger.LogError($"MHI: {nameof(MasterIterationDone)}() can't find iteration entry for master counter {masterCounter}.");
                        return CacheEntryAction.Remove;
                    }

                    // The outer IterationDone fires only when the second of the two heads
                    // finishes. Until then the entry is kept. The slave handler mirrors this.
                    data.Data.Master.Done();
                    if (!data.Data.Slave.IsDone())
                    {
                        return CacheEntryAction.Leave;
                    }

                    CapturePipelineDelegate.IterationDone(data.Counter);
                    return CacheEntryAction.Remove;
                });
            }

            private void SlaveIterationDone(int slaveCounter)
            {
                InvokeForMultiImageDataAsync(counters => counters.SlaveCounter == slaveCounter, data =>
                {
                    if (data == null)
                    {
                        Logger.LogError($"MHI: {nameof(SlaveIterationDone)}() can't find iteration entry for slave counter {slaveCounter}.");
                        return CacheEntryAction.Remove;
                    }

                    data.Data.Slave.Done();
                    if (!data.Data.Master.IsDone())
                    {
                        return CacheEntryAction.Leave;
                    }

                    CapturePipelineDelegate.IterationDone(data.Counter);
                    return CacheEntryAction.Remove;
                });
            }

            /// <summary>
            /// Entries are matched using a counter of 0 for any side that has no data yet. Only the
            /// first match is handled. When nothing matches, the delegate is called with null, and
            /// its returned action is ignored.
            /// </summary>
            private Task InvokeForMultiImageDataAsync(Func<(int MasterCounter, int SlaveCounter), bool> predicate,
                Func<KeyedMultiImageData, CacheEntryAction> dataDelegate)
            {
                return _multiImageDataCache.PerformAsync(cache =>
                {
                    for (int index = 0; index < cache.Count; index++)
                    {
                        KeyedMultiImageData data = cache[index];
                        if (predicate((data.Data.Master?.Counter ?? 0, data.Data.Slave?.Counter ?? 0)))
                        {
                            if (dataDelegate(data) == CacheEntryAction.Remove)
                            {
                                // Removing by index is safe here because the loop returns
                                // immediately afterwards.
                                cache.RemoveAt(index);
                            }

                            return;
                        }
                    }

                    dataDelegate(null);
                });
            }
        }
    }
}
