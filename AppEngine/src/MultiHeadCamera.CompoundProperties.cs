/*
 * Combines one camera property from several heads into a single compound: a master and any number
 * of slaves, each held through a weak reference. The synchronized variants read from the master
 * and send every write to the master and then to each slave that is still alive, and they also
 * mirror value changes between the master and each slave. The aggregated variant folds the
 * master's and slaves' values with a supplied aggregator and passes selections to a supplied
 * selector; the static helpers and NetStatusActionLogic match those signatures.
 * CompoundPropertyActionActivator visits a live property and calls SetMaster or AddSlave on the
 * compound stored under the same property id. The master can be set only once, and the subclasses
 * need it set before any slave is added.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using AppEngine.Contract;
using CaptureEngine;
using CaptureEngine.Contract;
using EngineUtils;

namespace AppEngine
{
    internal sealed partial class MultiHeadCamera : IMultiHeadCamera
    {
        /// <summary>
        /// Ranks status codes by their position in a fixed list, so that merging two heads keeps
        /// the more significant status.
        /// </summary>
        private class NetStatusActionLogic
        {
            /// <summary>
            /// The array index is the priority: a later entry outranks an earlier one.
            /// </summary>
            private readonly long[] _statusByPriority;

            public NetStatusActionLogic(IAppCameraActionsAndStates namedConstants)
            {
                // The order sets the ranking from Applied (0) up to RevertValue (6). If two
                // constants share a raw value, the loop in Aggregator keeps the later index for
                // it.
                _statusByPriority = new[] 
                {
                    namedConstants.Applied,
                    namedConstants.AppliedOnRestart,
                    namedConstants.Changed, 
                    namedConstants.Failed,
                    namedConstants.ActivateNowValue, 
                    namedConstants.ForOnRestartValue, 
                    namedConstants.RevertValue 
                };
            }

            /// <summary>
            /// Returns the higher-ranked of the two values. The start values -1 and -2 decide the
            /// unlisted cases: if neither is listed, current wins (-1 &gt; -2); if only current is
            /// unlisted, any listed slave wins. For example, current Failed (3) and slave Changed
            /// (2) return current.
            /// </summary>
            public NamedValue<long> Aggregator(NamedValue<long> current, NamedValue<long> slave)
            {
                var currentCasePriority = -1;
                var slaveCasePriority = -2;
                // The loop has no break, so it scans every entry and both lookups finish in one
                // pass.
                for (var i = 0; i < _statusByPriority.Length; ++i)
                {
                    if (current.Raw == _statusByPriority[i])
                    {
                        currentCasePriority = i;
                    }
                    if (slave.Raw == _statusByPriority[i])
                    {
                        slaveCasePriority = i;
                    }
                }
                // The comparison is strict, so equal ranks return slave.
                if (currentCasePriority > slaveCasePriority)
                {
                    return current;
                }
                else
                {
                    return slave;
                }
            }

            /// <summary>
            /// Selects the value only if the target head lists it (as judged by
            /// NamedValue&lt;long&gt; equality); otherwise it does nothing, so heads that lack the
            /// status are left unchanged.
            /// </summary>
            public void Selector(NamedValue<long> value, ISelectableCameraProperty<long> selectableProperty)
            {
                if (!selectableProperty.Values.Contains(value))
                {
                    return;
                }
                selectableProperty.SelectValue(value.Raw);
            }
        }

        /// <summary>
        /// Sums the raw values with an empty presentation. In the default unchecked context, a sum
        /// above uint.MaxValue wraps around.
        /// </summary>
        private static NamedValue<uint> Add(NamedValue<uint> current, NamedValue<uint> slave)
        {
            return new NamedValue<uint>(current.Raw + slave.Raw, "");
        }

        /// <summary>
        /// On a tie, slave is returned.
        /// </summary>
        private static NamedValue<uint> Min(NamedValue<uint> current, NamedValue<uint> slave)
        {
            return current.Raw < slave.Raw ? current : slave;
        }

        /// <summary>
        /// On a tie, slave is returned.
        /// </summary>
        private static NamedValue<uint> Max(NamedValue<uint> current, NamedValue<uint> slave)
        {
            return current.Raw > slave.Raw ? current : slave;
        }

        /// <summary>
        /// Averages one pair. Folded left to right over 10, 20 and 30 it gives ((10+20)/2+30)/2 =
        /// 22.5, so later inputs carry more weight than earlier ones.
        /// </summary>
        private static NamedValue<double> Average(NamedValue<double> current, NamedValue<double> slave)
        {
            return new NamedValue<double>((current.Raw + slave.Raw) / 2.0, "");
        }

        private static NamedValue<bool> And(NamedValue<bool> current, NamedValue<bool> slave)
        {
            var value = current.Raw && slave.Raw;
            // Takes the presentation from whichever input equals the result. For current true and
            // slave false the result is false, so slave's text is used; if current is false or
            // both are true, current's text is used.
            var presentation = value == current.Raw ? current.PresentationString : slave.PresentationString;
            return new NamedValue<bool>(value, presentation);
        }

        /// <summary>
        /// Merges the raw strings and the presentation strings separately, with the same rules for
        /// both.
        /// </summary>
        private static NamedValue<string> Concatenate(NamedValue<string> current, NamedValue<string> slave)
        {
            return new NamedValue<string>(
                value: MakeCompoundString(current.Raw, slave.Raw) ?? "",
                presentation: MakeCompoundString(current.PresentationString, slave.PresentationString) ?? ""
            );
        }

        /// <summary>
        /// Joins two strings with " + " and drops empty parts and exact duplicates. ("A","B") gives
        /// "A + B", ("A","A") gives "A", (null,"B") gives "B", and (null,null) gives "". Only the
        /// immediate pair is compared, so folding "A + B" with "A" gives "A + B + A".
        /// </summary>
        private static string MakeCompoundString(string m, string s)
        {
            var isCurrentEmpty = string.IsNullOrEmpty(m);
            var isSlaveEmpty = string.IsNullOrEmpty(s);
            var isSame = m != null && m.Equals(s);
            var result = !isCurrentEmpty ? m : string.Empty;
            if (!isCurrentEmpty && !isSlaveEmpty && !isSame)
            {
                result += " + ";
            }
            if (!isSlaveEmpty && !isSame)
            {
                result += s;
            }
            return result;
        }

        /// <summary>
        /// Stores the id and the factory function as a tuple in _propertyInitializers.
        /// </summary>
        private void AddPropertyInitializer((int, Func<ICanBeVisited<ICameraPropertyFactoryDelegate<string>>>) entry)
        {
            _propertyInitializers.Add((entry.Item1, entry.Item2));
        }

        /// <summary>
        /// Change notifications raised for the camera object itself.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling member's name when no name is passed.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Action that makes the visited property the compound's master; the overload is chosen by
        /// whether the property is selectable.
        /// </summary>
        private class SetMasterAction : ICompoundPropertyAction
        {
            public void Do<T>(ICompoundCameraProperty<ICameraProperty<T>> p, ICameraProperty<T> data)
            {
                p.SetMaster(data);
            }

            public void Do<T>(ICompoundCameraProperty<ISelectableCameraProperty<T>> p, ISelectableCameraProperty<T> data)
            {
                p.SetMaster(data);
            }
        }

        /// <summary>
        /// Action that adds the visited property as one more slave of the compound.
        /// </summary>
        private class AddSlaveAction : ICompoundPropertyAction
        {
            public void Do<T>(ICompoundCameraProperty<ICameraProperty<T>> p, ICameraProperty<T> data)
            {
                p.AddSlave(data);
            }

            public void Do<T>(ICompoundCameraProperty<ISelectableCameraProperty<T>> p, ISelectableCameraProperty<T> data)
            {
                p.AddSlave(data);
            }
        }

        /// <summary>
        /// Visitor that connects each visited property to the compound registered under its
        /// PropertyId. Properties whose id is not in the dictionary are skipped.
        /// </summary>
        private class CompoundPropertyActionActivator : GenericCameraPropertyAction
        {
            private readonly Dictionary<int, ICanBeVisited<ICameraPropertyAllTypesDelegate>> _properties;
            private readonly ICompoundPropertyAction _action;

            public CompoundPropertyActionActivator(Dictionary<int, ICanBeVisited<ICameraPropertyAllTypesDelegate>> properties, ICompoundPropertyAction action)
            {
                _properties = properties;
                _action = action;
            }

            /// <summary>
            /// Path for plain properties: the compound is looked up as the matching non-selectable
            /// type for T.
            /// </summary>
            protected override void Invoke<T>(ICameraProperty<T> property)
            {
                if (!_properties.ContainsKey(property.PropertyId))
                {
                    return;
                }
                var p = _properties[property.PropertyId] as ICompoundCameraProperty<ICameraProperty<T>>;
                _action.Do(p, property);
            }

            /// <summary>
            /// Path for selectable properties: the compound is looked up as the selectable type for
            /// T.
            /// </summary>
            protected override void Invoke<T>(ISelectableCameraProperty<T> property)
            {
                if (!_properties.ContainsKey(property.PropertyId))
                {
                    return;
                }
                var p = _properties[property.PropertyId] as ICompoundCameraProperty<ISelectableCameraProperty<T>>;
                _action.Do(p, property);
            }
        }

        /// <summary>
        /// Shared base for compounds. The heads are held through WeakReference, so the compound
        /// does not keep them alive, and every accessor must check TryGetTarget.
        /// </summary>
        private abstract class CompoundCameraProperty<TNative> : ICompoundCameraProperty<TNative> where TNative: class, ICameraProperty
        {
            private string _propertyName;
            private WeakReference<TNative> _master;
            /// <summary>
            /// Slaves are stored in the order they were added, and that order is used when
            /// aggregating and when writing.
            /// </summary>
            protected readonly IList<WeakReference<TNative>> Slaves = new List<WeakReference<TNative>>(1);

            protected CompoundCameraProperty(int propertyId)
            {
                PropertyId = propertyId;
            }

            public int PropertyId { get; }

            /// <summary>
            /// True only if the master and every slave are still alive and enabled. A master that
            /// was never set, or a head that has been collected, makes this false.
            /// </summary>
            public bool IsEnabled => Slaves.Append(Master).All(weak => weak != null && weak.TryGetTarget(out var property) && property.IsEnabled);

            /// <summary>
            /// The counterpart of IsEnabled: a missing or collected head counts as read-only.
            /// </summary>
            public bool IsReadOnly => Slaves.Append(Master).Any(weak => weak == null || !weak.TryGetTarget(out var property) || property.IsReadOnly);

            public string PropertyName
            {
                get => _propertyName;
                // Raises a change only when the name actually differs.
                private set
                {
                    if (value == _propertyName)
                    {
                        return;
                    }
                    _propertyName = value;
                    OnPropertyChanged(nameof(PropertyName));
                }
            }

            /// <summary>
            /// Write-once: assigning the same reference again is ignored, and any other value after
            /// the first throws. After assignment, the state properties are re-announced and
            /// PropertyName is copied from the master.
            /// </summary>
            protected WeakReference<TNative> Master
            {
                get => _master;
                private set
                {
                    if (value == _master)
                    {
                        return;
                    }
                    if (_master != null)
                    {
                        throw new Exception("Master property is already set.");
                    }
                    _master = value;
                    OnPropertyChanged(nameof(IsEnabled));
                    OnPropertyChanged(nameof(IsReadOnly));
                    OnPropertyChanged(nameof(Master));
                    //raise property changed
                    if (Master.TryGetTarget(out var property))
                    {
                        PropertyName = property.PropertyName;
                    }
                }
            }

            /// <summary>
            /// Rejects null. A master with a different id is only logged, unlike AddSlave, which
            /// throws. Every change on the master is re-raised under the same name as a change on
            /// the compound.
            /// </summary>
            public virtual void SetMaster(TNative master)
            {
                if (master == null)
                {
                    throw new ArgumentNullException(nameof(master));
                }
                if (master.PropertyId != PropertyId)
                {
                    Logger.LogInformation($"Master property ID is different from thr ID of the compound property {master.PropertyName}");
                }
                WeakEventHandler.PropertyChanged(master, this, (_, d, args) => d.OnPropertyChanged(args.PropertyName));
                Master = new WeakReference<TNative>(master);
            }

            /// <summary>
            /// Throws ArgumentException for a null slave or one with a different id. Only IsEnabled
            /// and IsReadOnly changes from the slave are forwarded, and both are raised at once so
            /// listeners re-read the combined state that now includes this slave.
            /// </summary>
            public virtual void AddSlave(TNative slave)
            {
                if (slave == null || slave.PropertyId != PropertyId)
                {
                    throw new ArgumentException(nameof(slave));
                }
                Slaves.Add(new WeakReference<TNative>(slave));
                //observe state properties
                WeakEventHandler.PropertyChanged(slave, this, UpdateState);
                UpdateState(slave, this, new PropertyChangedEventArgs("IsEnabled"));
                UpdateState(slave, this, new PropertyChangedEventArgs("IsReadOnly"));
            }

            /// <summary>
            /// Static so the subscription receives the compound as a parameter instead of capturing
            /// it.
            /// </summary>
            private static void UpdateState(TNative slave, CompoundCameraProperty<TNative> c, PropertyChangedEventArgs args)
            {
                if (nameof(ICameraProperty.IsEnabled) != args.PropertyName && nameof(ICameraProperty.IsReadOnly) != args.PropertyName)
                {
                    return;
                }
                c.OnPropertyChanged(args.PropertyName);
            }

            public event PropertyChangedEventHandler PropertyChanged;

            [NotifyPropertyChangedInvocator]
            protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private sealed partial class SynchronizedCameraProperty<T> : CompoundCameraProperty<ICameraProperty<T>>, ICameraProperty<T>, ICanBeVisited<ICameraPropertyFactoryDelegate<T>>
        {
            /// <summary>
            /// Creates an empty compound; the master and slaves are attached afterwards.
            /// </summary>
            public static SynchronizedCameraProperty<T> Factory(int propertyId)
            {
                return new SynchronizedCameraProperty<T>(propertyId);
            }

            private SynchronizedCameraProperty(int propertyId) : base(propertyId)
            {
                
            }

            /// <summary>
            /// Needs a live master. It links master to slave and slave to master through Update,
            /// then calls Update once for a Value change from master to the new slave so it starts
            /// in line with the master.
            /// </summary>
            public override void AddSlave(ICameraProperty<T> slave)
            {
                if (!Master.TryGetTarget(out var master))
                {
                    throw new Exception("Master property must be set before slave.");
                }
                base.AddSlave(slave);
                WeakEventHandler.PropertyChanged(master, slave, Update);
                WeakEventHandler.PropertyChanged(slave, master, Update);
                Update(master, slave, new PropertyChangedEventArgs("Value"));
            }

            /// <summary>
            /// Reads come only from the master; if the master has been collected, an explicit
            /// NullReferenceException is thrown.
            /// </summary>
            public PropertyRange<T> Range
            {
                get
                {
                    if (Master.TryGetTarget(out var property))
                    {
                        return property.Range;
                    }
                    throw new NullReferenceException("Master property is null.");
                }
            }

            public NamedValue<T> Value
            {
                get 
                {
                    if (Master.TryGetTarget(out var property))
                    {
                        return property.Value;
                    }
                    throw new NullReferenceException("Master property is null.");
                }
            }

            /// <summary>
            /// Writes the master first, then each slave that is still alive; collected slaves are
            /// skipped without error.
            /// </summary>
            public void SetValue(T value)
            {
                if (!Master.TryGetTarget(out var property))
                {
                    throw new NullReferenceException("Master property is null.");
                }
                property.SetValue(value);
                foreach (var weak in Slaves)
                {
                    if (!weak.TryGetTarget(out var p))
                    {
                        continue;
                    }
                    p.SetValue(value);
                }
            }

            /// <summary>
            /// Passes itself to the visitor as the typed property.
            /// </summary>
            public void Accept(ICameraPropertyFactoryDelegate<T> visitor)
            {
                visitor.Perform(this);
            }
        }

        /// <summary>
        /// Selectable form of the synchronized compound. Unlike the plain form, its reads fall back
        /// to defaults when the master is gone.
        /// </summary>
        private sealed class SynchronizedSelectableCameraProperty<T> : CompoundCameraProperty<ISelectableCameraProperty<T>>, ISelectableCameraProperty<T>, ICanBeVisited<ICameraPropertyFactoryDelegate<T>>
        {
            public static SynchronizedSelectableCameraProperty<T> Factory(int propertyId)
            {
                return new SynchronizedSelectableCameraProperty<T>(propertyId);
            }

            private SynchronizedSelectableCameraProperty(int propertyId) : base(propertyId)
            {
                
            }

            /// <summary>
            /// Same wiring as the plain variant. In the second subscription the slave is passed as
            /// Update's first argument, so a value change on the slave is copied back onto the
            /// master.
            /// </summary>
            public override void AddSlave(ISelectableCameraProperty<T> slave)
            {
                if (!Master.TryGetTarget(out var master))
                {
                    throw new Exception("Master property must be set before slave.");
                }
                base.AddSlave(slave);
                WeakEventHandler.PropertyChanged(master, slave, (m, s, args) => Update(m, s, args));
                WeakEventHandler.PropertyChanged(slave, master, (m, s, args) => Update(m, s, args));
                Update(master, slave, new PropertyChangedEventArgs("Value"));
            }

            /// <summary>
            /// Reacts only to Value changes and copies the source's CurrentIndex to the target,
            /// provided the source is enabled and the target is writable. Because it copies by
            /// position, both properties need to list their Values in the same order.
            /// </summary>
            public static void Update(ISelectableCameraProperty<T> m, ISelectableCameraProperty<T> s, PropertyChangedEventArgs args)
            {
                if (args.PropertyName != nameof(ICameraProperty<T>.Value))
                {
                    return;
                }
                if (m.IsEnabled && !s.IsReadOnly)
                {
                    s.Select(m.CurrentIndex);
                }
            }

            /// <summary>
            /// Returns an empty list when no live master is set.
            /// </summary>
            public IReadOnlyList<NamedValue<T>> Values
            {
                get
                {
                    if (Master != null && Master.TryGetTarget(out var property))
                    {
                        return property.Values;
                    }
                    return new List<NamedValue<T>>();
                }
            }

            /// <summary>
            /// Returns default(NamedValue&lt;T&gt;) when no live master is set.
            /// </summary>
            public NamedValue<T> Value
            {
                get
                {
                    if (Master != null && Master.TryGetTarget(out var property))
                    {
                        return property.Value;
                    }
                    return default(NamedValue<T>);
                }
            }

            /// <summary>
            /// Returns -1 when no live master is set.
            /// </summary>
            public int CurrentIndex
            {
                get
                {
                    if (Master != null && Master.TryGetTarget(out var property))
                    {
                        return property.CurrentIndex;
                    }
                    return -1;
                }
            }

            /// <summary>
            /// If the master is gone, nothing is selected; otherwise the master is selected first,
            /// then each live slave.
            /// </summary>
            public void Select(int index)
            {
                if (!Master.TryGetTarget(out var property))
                {
                    return;
                }
                property.Select(index);
                foreach (var weak in Slaves)
                {
                    if (!weak.TryGetTarget(out var p))
                    {
                        continue;
                    }
                    p.Select(index);
                }
            }

            /// <summary>
            /// Same order as Select, but each head is matched by value instead of by position.
            /// </summary>
            public void SelectValue(T value)
            {
                if (!Master.TryGetTarget(out var property))
                {
                    return;
                }
                property.SelectValue(value);
                foreach (var weak in Slaves)
                {
                    if (!weak.TryGetTarget(out var p))
                    {
                        continue;
                    }
                    p.SelectValue(value);
                }
            }

            /// <summary>
            /// Passes itself to the visitor as the typed selectable property.
            /// </summary>
            public void Accept(ICameraPropertyFactoryDelegate<T> visitor)
            {
                visitor.Perform(this);
            }
        }

        /// <summary>
        /// Base for compounds whose values are computed from all heads. Master changes are
        /// forwarded in full by SetMaster, while slave changes are forwarded only for the listed
        /// names.
        /// </summary>
        private class AggregatedProperty<TProperty> : CompoundCameraProperty<TProperty> where TProperty : class, ICameraProperty
        {
            private readonly IEnumerable<string> _propertyNamesToObserve;

            protected AggregatedProperty(int propertyId, params string[] propertyNamesToObserve) : base(propertyId)
            {
                // Copies the names; a null array gives an empty list, so no slave change is
                // forwarded.
                _propertyNamesToObserve = propertyNamesToObserve != null ? new List<string>(propertyNamesToObserve) : new List<string>();
            }

            public override void AddSlave(TProperty slave)
            {
                if (!Master.TryGetTarget(out var master))
                {
                    throw new Exception("Master property must be set before slave.");
                }
                base.AddSlave(slave);
                // The handler receives the compound as h, so the filter uses that instance's list
                // of names.
                WeakEventHandler.PropertyChanged(slave, this, (_, h, args) => 
                { 
                    if (!h._propertyNamesToObserve.Contains(args.PropertyName))
                    {
                        return;
                    }
                    h.OnPropertyChanged(args.PropertyName);
                });
                // Raises each observed name once, so that bound readers recompute with the new
                // slave included.
                foreach (var observedProperty in _propertyNamesToObserve)
                {
                    OnPropertyChanged(observedProperty);
                }
            }
        }

        private sealed partial class AggregatedSelectableCameraProperty<T> : AggregatedProperty<ISelectableCameraProperty<T>>, ISelectableCameraProperty<T>, ICanBeVisited<ICameraPropertyFactoryDelegate<T>>
        {
            /// <summary>
            /// Folds two heads' values into one; it is applied pairwise from the master across the
            /// slaves.
            /// </summary>
            private readonly Func<NamedValue<T>, NamedValue<T>, NamedValue<T>> _aggregator;
            /// <summary>
            /// Applies a chosen value to a single head; it is called for the master and each live
            /// slave.
            /// </summary>
            private readonly Action<NamedValue<T>, ISelectableCameraProperty<T>> _selector;

            /// <summary>
            /// Factory for a compound without writes: any selection that reaches the selector
            /// throws NotSupportedException.
            /// </summary>
            public static AggregatedSelectableCameraProperty<T> Factory(int propertyId, Func<NamedValue<T>, NamedValue<T>, NamedValue<T>> aggregator)
            {
                return new AggregatedSelectableCameraProperty<T>(propertyId, aggregator, (_, __) => throw new NotSupportedException($"AggregatedSelectableCameraProperty {propertyId} does not support modification of Value property."));
            }

            public static AggregatedSelectableCameraProperty<T> Factory(int propertyId, Func<NamedValue<T>, NamedValue<T>, NamedValue<T>> aggregator, Action<NamedValue<T>, ISelectableCameraProperty<T>> selector)
            {
                return new AggregatedSelectableCameraProperty<T>(propertyId, aggregator, selector);
            }

            /// <summary>
            /// Observes Value, Values and CurrentIndex on the slaves.
            /// </summary>
            private AggregatedSelectableCameraProperty(int propertyId, Func<NamedValue<T>, NamedValue<T>, NamedValue<T>> aggregator, Action<NamedValue<T>, ISelectableCameraProperty<T>> selector) : base(propertyId, nameof(Value), nameof(Values), nameof(CurrentIndex))
            {
                _aggregator = aggregator;
                _selector = selector;
            }

            /// <summary>
            /// Concatenates the master's list and then each slave's list in order, keeping
            /// duplicates: master [A,B] and slave [A,C] give [A,B,A,C]. A collected slave throws.
            /// </summary>
            public IReadOnlyList<NamedValue<T>> Values
            {
                get
                {
                    var all = new List<NamedValue<T>>();
                    if (Master != null && Master.TryGetTarget(out var property))
                    {
                        all.AddRange(property.Values);
                    }
                    return Slaves.Aggregate(all, (combined, slave) =>
                    {
                        if (!slave.TryGetTarget(out var p))
                        {
                            throw new NullReferenceException("Slave property is null.");
                        }
                        combined.AddRange(p.Values);
                        return combined;
                    });
                }
            }

            /// <summary>
            /// Left fold that starts from the master's value. With Max, a master of 5 and slaves of
            /// 7 and 3 give Max(Max(5,7),3) = 7. A collected slave throws.
            /// </summary>
            public NamedValue<T> Value
            {
                get
                {
                    if (!Master.TryGetTarget(out var master))
                    {
                        throw new NullReferenceException("Master property is null.");
                    }
                    return Slaves.Aggregate(
                        master.Value,
                        (value, slave) =>
                        {
                            if (!slave.TryGetTarget(out var property))
                            {
                                throw new NullReferenceException("Slave property is null.");
                            }
                            return _aggregator(value, property.Value);
                        }
                    );
                }
            }

            /// <summary>
            /// Position of the first entry in the combined Values list equal to the aggregated
            /// Value. In [A,B,A,C] with Value A this is 0. If no entry matches, First throws
            /// InvalidOperationException.
            /// </summary>
            public int CurrentIndex
            {
                get
                {
                    var value = Value;
                    return Values.Select(static (v, i) => (value: v, index: i)).First(p => Equals(p.value, value)).index;
                }
            }

            /// <summary>
            /// The index refers to the combined list, not to any single head; an index outside that
            /// list makes First throw InvalidOperationException.
            /// </summary>
            public void Select(int index)
            {
                Select(Values.Where((_, i) => i == index).First());
            }

            /// <summary>
            /// Takes the first combined entry whose Raw equals the value; if none matches, First
            /// throws InvalidOperationException.
            /// </summary>
            public void SelectValue(T value)
            {
                Select(Values.Where((v, _) => v.Raw.Equals(value)).First());
            }

            public void Accept(ICameraPropertyFactoryDelegate<T> visitor)
            {
                visitor.Perform(this);
            }

            /// <summary>
            /// Hands the chosen entry to the selector for the live master and each live slave. The
            /// selector decides per head; for example, NetStatusActionLogic.Selector skips heads
            /// that do not list the value.
            /// </summary>
            private void Select(NamedValue<T> value)
            {
                if (Master != null && Master.TryGetTarget(out var master))
                {
                    _selector(value, master);
                }
                foreach (var weak in Slaves)
                {
                    if (!weak.TryGetTarget(out var p))
                    {
                        continue;
                    }
                    _selector(value, p);
                }
            }
        }
    }
}
