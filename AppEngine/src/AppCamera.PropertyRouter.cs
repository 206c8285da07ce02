/*
 * Routes typed property callbacks into an AppCamera. PropertyRouter implements a factory delegate
 * for each supported value type. Each Perform overload picks the setter table for its type, finds
 * the entry whose key matches the incoming property's id, and runs it against the AppCamera held
 * through a weak reference. Subclasses such as IxuPropertyRouter supply the setter tables, the
 * auto and manual exposure values, and the rule for comparing ids. The same tables reset the
 * camera: an initializer installs a DisabledCameraProperty for every registered id, runs once on
 * registration and again on each ResetAllProperties call. CameraMatcherByModelId records in Result
 * whether the model-id property reports a model its subclass accepts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using AppEngine.Contract;
using CaptureEngine.Contract;
using EngineUtils;
using GARTARO.CameraSdk;
using ImageEngine.Contract;

namespace AppEngine
{
    internal partial class AppCamera
    {
        private static partial class PropertyRouterFactory
        {
            private sealed partial class IxuPropertyRouter : PropertyRouter
            {
                /// <summary>
                /// Called by the base Perform when no table key matches an incoming id, or when the
                /// lookup or the setter throws. Enum.IsDefined picks between the Ixu enum member
                /// name and a "#id" form of the number.
                /// </summary>
                public override void NotFound(int id)
                {
                    if (Enum.IsDefined(typeof(CamProps.Ixu), id))
                    {
                        ((CamProps.Ixu) id).ToString();
                    }
                    else
                    {
                        string.Format("#{0}", id);
                    }
                }

                /// <summary>
                /// Setter tables, one per value type. Each Perform overload in PropertyRouter reads
                /// the table of its own type, and within it the selectable or plain half depending
                /// on the overload.
                /// </summary>
                protected override PropertySetters<bool> SettersBool { get; }
                protected override PropertySetters<int> SettersInt { get; }
                protected override PropertySetters<uint> SettersUint { get; }
                protected override PropertySetters<long> SettersLong { get; }
                protected override PropertySetters<ulong> SettersUlong { get; }
                protected override PropertySetters<double> SettersDouble { get; }
                protected override PropertySetters<string> SettersString { get; }
                protected override PropertySetters<Enum> SettersEnum { get; }
                protected override PropertySetters<ValueColorFloat> SettersValueColorFloat { get; }
                protected override PropertySetters<ValueArea> SettersValueArea { get; }
                protected override PropertySetters<ValueAreaFloat> SettersValueAreaFloat { get; }
                protected override PropertySetters<ValueRange> SettersValueRange { get; }
                protected override PropertySetters<ValueRangeFloat> SettersValueRangeFloat { get; }
                protected override PropertySetters<ValuePoint> SettersValuePoint { get; }
                protected override PropertySetters<ValueRect> SettersValueRect { get; }
                /// <summary>
                /// AE on and off are reported as the Auto and Manual exposure programs, cast to
                /// long.
                /// </summary>
                public override long AEOnValue => (long)ExposureProgram.Ixu.Auto;
                public override long AEOffValue => (long)ExposureProgram.Ixu.Manual;
                /// <summary>
                /// Every remaining action and state value is -1 for this router.
                /// </summary>
                public override long ActivateNowValue => -1;
                public override long ForOnRestartValue => -1;
                public override long RevertValue => -1;
                public override long Applied => -1;
                public override long AppliedOnRestart => -1;
                public override long Changed => -1;
                public override long Failed => -1;

                /// <summary>
                /// Projects a setter-table entry to its key through the implicit conversion from
                /// IxuPropertyId to PropertyId, so the key keeps the Ixu comparison delegate.
                /// </summary>
                static PropertyId KeyOf<T>(KeyValuePair<IxuPropertyId, Action<AppCamera, T>> p)
                {
                    return p.Key;
                }

                /// <summary>
                /// Projects any IxuPropertyId-keyed entry to its value.
                /// </summary>
                static T ValueOf<T>(KeyValuePair<IxuPropertyId, T> p)
                {
                    return p.Value;
                }

                /// <summary>
                /// Accepts a camera when the property whose id is CamProps.Ixu.DigitalBack_ModelId
                /// carries a raw value found in _ixuModelIds.
                /// </summary>
                public class Matcher : CameraMatcherByModelId
                {
                    /// <summary>
                    /// Raw model ids accepted by this matcher. The lookup is a linear Contains over
                    /// the array, so order does not matter.
                    /// </summary>
                    private readonly uint[] _ixuModelIds = new uint[]
                    {
                        8305,
                        8306,
                        8310,
                        8320,
                        8326,
                        8328,
                        24689,
                        24690,
                        24694,
                        24710,
                        16497,
                        16498,
                        16502,
                        16512,
                        16518,
                        16520,
                        17030
                    };

                    public Matcher() : base((int)CamProps.Ixu.DigitalBack_ModelId)
                    {
                    }

                    /// <summary>
                    /// Requires an exact match on the raw value; any value not in the array gives
                    /// false.
                    /// </summary>
                    protected override bool IsModelMatches(uint modelId) => _ixuModelIds.Contains(modelId);
                }

                /// <summary>
                /// Wraps a PropertyId whose comparison delegate is IsSame, so ids built here carry
                /// their own matching rule into the setter tables.
                /// </summary>
                private class IxuPropertyId
                {
                    /// <summary>
                    /// Ids below this bound are compared by number; ids at or above it are compared
                    /// by name.
                    /// </summary>
                    private const int kDeviceProperty_BaseCustom = 100000;
                    private readonly PropertyId _propertyId;

                    /// <summary>
                    /// Reached only through the implicit conversion from CamProps.Ixu, which leaves
                    /// Name as string.Empty.
                    /// </summary>
                    private IxuPropertyId(CamProps.Ixu id) =>
                        _propertyId = new PropertyId((int) id, (left, right) => IsSame(left, right));

                    /// <summary>
                    /// Keeps the given name, which IsSame needs for ids at or above
                    /// kDeviceProperty_BaseCustom.
                    /// </summary>
                    public IxuPropertyId(CamProps.Ixu id, string name) =>
                        _propertyId = new PropertyId((int) id, name, (left, right) => IsSame(left, right));

                    /// <summary>
                    /// Lets an IxuPropertyId stand wherever a PropertyId is expected, such as a
                    /// setter-table key.
                    /// </summary>
                    public static implicit operator PropertyId(IxuPropertyId @this) => @this._propertyId;

                    public PropertyId FullPropertyId => _propertyId;

                    /// <summary>
                    /// Allows a bare CamProps.Ixu value to be written where an IxuPropertyId is
                    /// expected.
                    /// </summary>
                    public static implicit operator IxuPropertyId(CamProps.Ixu id) => new IxuPropertyId(id);

                    /// <summary>
                    /// Only the left id decides the mode. With left.Id 42, any right with Id 42
                    /// matches whatever its name. With left.Id 100005 and name "A", any right named
                    /// "A" matches whatever its Id. PropertyRouter.Perform passes the table key as
                    /// left.
                    /// </summary>
                    private static bool IsSame(PropertyId left, PropertyId right)
                    {
                        return left.Id < kDeviceProperty_BaseCustom ? left.Id == right.Id : left.Name == right.Name;
                    }
                }
            }

            /// <summary>
            /// Receives typed property callbacks and forwards each to the setter registered for
            /// that property's id, writing into the AppCamera. Subclasses supply the tables and the
            /// action and state values.
            /// </summary>
            internal abstract class PropertyRouter : ICameraPropertyAllTypesDelegate, ICameraPropertyFactoryDelegate<bool>,
                ICameraPropertyNotFoundDelegate, ICameraPropertyFactoryDelegate<int>,
                ICameraPropertyFactoryDelegate<uint>, ICameraPropertyFactoryDelegate<long>,
                ICameraPropertyFactoryDelegate<ulong>, ICameraPropertyFactoryDelegate<double>,
                ICameraPropertyFactoryDelegate<string>, ICameraPropertyFactoryDelegate<Enum>,
                ICameraPropertyFactoryDelegate<ValueColorFloat>, ICameraPropertyFactoryDelegate<ValueArea>,
                ICameraPropertyFactoryDelegate<ValueAreaFloat>, ICameraPropertyFactoryDelegate<ValueRange>,
                ICameraPropertyFactoryDelegate<ValueRangeFloat>, ICameraPropertyFactoryDelegate<ValuePoint>,
                ICameraPropertyFactoryDelegate<ValueRect>, IAppCameraActionsAndStates
            {
                protected abstract PropertySetters<bool> SettersBool { get; }
                protected abstract PropertySetters<int> SettersInt { get; }
                protected abstract PropertySetters<uint> SettersUint { get; }
                protected abstract PropertySetters<long> SettersLong { get; }
                protected abstract PropertySetters<ulong> SettersUlong { get; }
                protected abstract PropertySetters<double> SettersDouble { get; }
                protected abstract PropertySetters<string> SettersString { get; }
                protected abstract PropertySetters<Enum> SettersEnum { get; }
                protected abstract PropertySetters<ValueColorFloat> SettersValueColorFloat { get; }
                protected abstract PropertySetters<ValueArea> SettersValueArea { get; }
                protected abstract PropertySetters<ValueAreaFloat> SettersValueAreaFloat { get; }
                protected abstract PropertySetters<ValueRange> SettersValueRange { get; }
                protected abstract PropertySetters<ValueRangeFloat> SettersValueRangeFloat { get; }
                protected abstract PropertySetters<ValuePoint> SettersValuePoint { get; }
                protected abstract PropertySetters<ValueRect> SettersValueRect { get; }
                /// <summary>
                /// Device-specific values exposed through IAppCameraActionsAndStates; each subclass
                /// fixes them.
                /// </summary>
                public abstract long AEOnValue { get; }
                public abstract long AEOffValue { get; }
                public abstract long ActivateNowValue { get; }
                public abstract long ForOnRestartValue { get; }
                public abstract long RevertValue { get; }
                public abstract long Applied { get; }
                public abstract long AppliedOnRestart { get; }
                public abstract long Failed { get; }
                public abstract long Changed { get; }

                /// <summary>
                /// Held weakly so the router does not keep its AppCamera alive. Every use first
                /// calls TryGetTarget and does nothing once the camera is gone.
                /// </summary>
                private readonly WeakReference<AppCamera> _appCamera;
                /// <summary>
                /// Initializers recorded by RegisterAndPerformInitializerForAppProperties and
                /// replayed in registration order by ResetAllProperties.
                /// </summary>
                private readonly IList<Action> _propertyInitializers;

                protected PropertyRouter(WeakReference<AppCamera> appCamera)
                {
                    _appCamera = appCamera;
                    // 150 is only the starting capacity; the list grows past it.
                    _propertyInitializers = new List<Action>(150);
                }

                /// <summary>
                /// Runs the initializer at once and records it, so the first registration and every
                /// later reset leave the camera in the same disabled state. Registering the same
                /// table twice records it twice, and it then runs twice per reset.
                /// </summary>
                protected void RegisterAndPerformInitializerForAppProperties<T>(PropertySetters<T> setters)
                {
                    Action initializer = () => InitAppCameraProperties(setters);
                    initializer();
                    _propertyInitializers.Add(initializer);
                }

                /// <summary>
                /// Replays every recorded initializer; if none were registered, nothing happens.
                /// </summary>
                public void ResetAllProperties()
                {
                    foreach (var initializer in _propertyInitializers)
                    {
                        initializer();
                    }
                }

                /// <summary>
                /// Installs a DisabledCameraProperty, built from each key's Id, through every
                /// setter of the table: selectable setters first, then plain ones. The key's Name
                /// is not passed on.
                /// </summary>
                private void InitAppCameraProperties<T>(PropertySetters<T> setters)
                {
                    if (!_appCamera.TryGetTarget(out AppCamera appCamera)) return;
                    foreach (var (propertyId, setter) in setters.SelectablePropertySetters)
                    {
                        setter(appCamera, new DisabledCameraProperty<T>(propertyId.Id));
                    }
                    foreach (var (propertyId, setter) in setters.CameraPropertySetters)
                    {
                        setter(appCamera, new DisabledCameraProperty<T>(propertyId.Id));
                    }
                }

                /// <summary>
                /// Each public overload forwards to the generic Perform with the table of its value
                /// type. The argument's interface decides between the plain map and the selectable
                /// map.
                /// </summary>
                public void Perform(ICameraProperty<bool> property)
                {
                    Perform(property, SettersBool.CameraPropertySetters);
                }

                public void Perform(ISelectableCameraProperty<bool> property)
                {
                    Perform(property, SettersBool.SelectablePropertySetters);
                }

                public void Perform(ICameraProperty<int> property)
                {
                    Perform(property, SettersInt.CameraPropertySetters);
                }

                public void Perform(ISelectableCameraProperty<int> property)
                {
                    Perform(property, SettersInt.SelectablePropertySetters);
                }

                public void Perform(ICameraProperty<uint> property)
                {
                    Perform(property, SettersUint.CameraPropertySetters);
                }

                public void Perform(ISelectableCameraProperty<uint> property)
                {
                    Perform(property, SettersUint.SelectablePropertySetters);
                }

                public void Perform(ICameraProperty<long> property)
                {
                    Perform(property, SettersLong.CameraPropertySetters);
                }

                public void Perform(ISelectableCameraProperty<long> property)
                {
                    Perform(property, SettersLong.SelectablePropertySetters);
                }

                public void Perform(ICameraProperty<ulong> property)
                {
                    Perform(property, SettersUlong.CameraPropertySetters);
                }

                public void Perform(ISelectableCameraProperty<ulong> property)
                {
                    Perform(property, SettersUlong.SelectablePropertySetters);
                }

                public void Perform(ICameraProperty<double> property)
                {
                    Perform(property, SettersDouble.CameraPropertySetters);
                }

                public void Perform(ISelectableCameraProperty<double> property)
                {
                    Perform(property, SettersDouble.SelectablePropertySetters);
                }

                public void Perform(ICameraProperty<string> property)
                {
                    Perform(property, SettersString.CameraPropertySetters);
                }

                public void Perform(ISelectableCameraProperty<string> property)
                {
                    Perform(property, SettersString.SelectablePropertySetters);
                }

                public void Perform(ICameraProperty<Enum> property)
                {
                    Perform(property, SettersEnum.CameraPropertySetters);
                }

                public void Perform(ISelectableCameraProperty<Enum> property)
                {
                    Perform(property, SettersEnum.SelectablePropertySetters);
                }

                public void Perform(ICameraProperty<ValueColorFloat> property)
                {
                    Perform(property, SettersValueColorFloat.CameraPropertySetters);
                }

                public void Perform(ISelectableCameraProperty<ValueColorFloat> property)
                {
                    Perform(property, SettersValueColorFloat.SelectablePropertySetters);
                }

                public void Perform(ICameraProperty<ValueArea> property)
                {
                    Perform(property, SettersValueArea.CameraPropertySetters);
                }

                public void Perform(ISelectableCameraProperty<ValueArea> property)
                {
                    Perform(property, SettersValueArea.SelectablePropertySetters);
                }

                public void Perform(ICameraProperty<ValueAreaFloat> property)
                {
                    Perform(property, SettersValueAreaFloat.CameraPropertySetters);
                }

                public void Perform(ISelectableCameraProperty<ValueAreaFloat> property)
                {
                    Perform(property, SettersValueAreaFloat.SelectablePropertySetters);
                }

                public void Perform(ICameraProperty<ValueRange> property)
                {
                    Perform(property, SettersValueRange.CameraPropertySetters);
                }

                public void Perform(ISelectableCameraProperty<ValueRange> property)
                {
                    Perform(property, SettersValueRange.SelectablePropertySetters);
                }

                public void Perform(ICameraProperty<ValueRangeFloat> property)
                {
                    Perform(property, SettersValueRangeFloat.CameraPropertySetters);
                }

                public void Perform(ISelectableCameraProperty<ValueRangeFloat> property)
                {
                    Perform(property, SettersValueRangeFloat.SelectablePropertySetters);
                }

                public void Perform(ICameraProperty<ValuePoint> property)
                {
                    Perform(property, SettersValuePoint.CameraPropertySetters);
                }

                public void Perform(ISelectableCameraProperty<ValuePoint> property)
                {
                    Perform(property, SettersValuePoint.SelectablePropertySetters);
                }

                public void Perform(ICameraProperty<ValueRect> property)
                {
                    Perform(property, SettersValueRect.CameraPropertySetters);
                }

                public void Perform(ISelectableCameraProperty<ValueRect> property)
                {
                    Perform(property, SettersValueRect.SelectablePropertySetters);
                }

                /// <summary>
                /// Builds the incoming id from the property's own id and name with no comparison
                /// delegate, so matching relies on the delegate attached to the table key.
                /// </summary>
                private void Perform<T>(
                    ISelectableCameraProperty<T> property,
                    IReadOnlyDictionary<PropertyId, Action<AppCamera, ISelectableCameraProperty<T>>> actionMap
                )
                {
                    Perform(new PropertyId(property), property, actionMap);
                }

                private void Perform<T>(
                    ICameraProperty<T> property,
                    IReadOnlyDictionary<PropertyId, Action<AppCamera, ICameraProperty<T>>> actionMap
                )
                {
                    Perform(new PropertyId(property), property, actionMap);
                }

                /// <summary>
                /// Scans the table linearly with IsSame instead of a dictionary lookup, because
                /// keys may match by a rule other than Equals and GetHashCode, such as
                /// IxuPropertyId matching by Id alone. The first matching entry wins, so with
                /// overlapping keys the dictionary's enumeration order decides.
                /// </summary>
                private void Perform<TProperty>(
                    PropertyId propertyId,
                    TProperty property,
                    IReadOnlyDictionary<PropertyId, Action<AppCamera, TProperty>> actionMap
                )
                {
                    try
                    {
                        // A collected AppCamera returns silently, without reporting NotFound.
                        if (!_appCamera.TryGetTarget(out AppCamera appCamera)) return;
                        // When nothing matches, FirstOrDefault yields a default pair whose action
                        // is null, which leads to NotFound.
                        var (_, action) = actionMap.FirstOrDefault(i => i.Key.IsSame(propertyId));
                        if (action != null)
                        {
                            action(appCamera, property);
                        }
                        else
                        {
                            NotFound(propertyId.Id);
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception from a comparison delegate or from the setter is reported
                        // as NotFound for the same id and not rethrown.
                        NotFound(propertyId.Id);
                    }
                }

                /// <summary>
                /// Reports an id that could not be routed; every Perform failure goes through here.
                /// </summary>
                public abstract void NotFound(int id);

                /// <summary>
                /// Identifies a property by Id and Name. Equality and hashing use those two fields,
                /// while IsSame may use an attached comparison rule instead.
                /// </summary>
                protected readonly struct PropertyId : IEquatable<PropertyId>
                {
                    /// <summary>
                    /// Optional matching rule. It is not part of Equals or GetHashCode, so two ids
                    /// with the same Id and Name but different rules are equal.
                    /// </summary>
                    private readonly Func<PropertyId, PropertyId, bool> _isSame;
                    public readonly int Id;
                    public readonly string Name;

                    public PropertyId(int id, string name, Func<PropertyId, PropertyId, bool> isSame = null)
                    {
                        Id = id;
                        Name = name;
                        _isSame = isSame;
                    }

                    /// <summary>
                    /// Name becomes string.Empty, so under plain equality such an id equals only
                    /// ids whose name is also empty.
                    /// </summary>
                    public PropertyId(int id, Func<PropertyId, PropertyId, bool> isSame = null)
                        : this(id, string.Empty, isSame)
                    {
                    }

                    /// <summary>
                    /// Takes Id and Name from the property and attaches no rule.
                    /// </summary>
                    public PropertyId(ICameraProperty p) : this(p.PropertyId, p.PropertyName)
                    {
                    }

                    public bool Equals(PropertyId other)
                    {
                        return Id == other.Id && Name == other.Name;
                    }

                    public override bool Equals(object obj)
                    {
                        return obj is PropertyId && Equals((PropertyId) obj);
                    }

                    /// <summary>
                    /// Combines the Id and Name hashes by XOR, consistent with Equals comparing
                    /// both fields.
                    /// </summary>
                    public override int GetHashCode()
                    {
                        return Id.GetHashCode() ^ Name.GetHashCode();
                    }

                    public static bool operator ==(PropertyId left, PropertyId right) => left.Equals(right);

                    public static bool operator !=(PropertyId left, PropertyId right) => !left.Equals(right);

                    /// <summary>
                    /// Uses this id's own rule if it has one, otherwise plain equality. For
                    /// example, an id without a rule built from (7, "") matches only (7, "").
                    /// </summary>
                    public bool IsSame(PropertyId other) => _isSame?.Invoke(this, other) ?? this == other;
                }

                /// <summary>
                /// Pairs a read-only map of plain-property setters with a map of
                /// selectable-property setters for value type T.
                /// </summary>
                protected sealed class PropertySetters<T>
                {
                    /// <summary>
                    /// Shared per closed type T and built once by the static constructor, with both
                    /// maps empty.
                    /// </summary>
                    public static PropertySetters<T> Empty { get; }

                    static PropertySetters()
                    {
                        Empty = new PropertySetters<T>(
                            new Dictionary<PropertyId, Action<AppCamera, ICameraProperty<T>>>(),
                            new Dictionary<PropertyId, Action<AppCamera, ISelectableCameraProperty<T>>>()
                        );
                    }

                    public PropertySetters(
                        IDictionary<PropertyId, Action<AppCamera, ICameraProperty<T>>> cameraPropertySetters,
                        IDictionary<PropertyId, Action<AppCamera, ISelectableCameraProperty<T>>> selectablePropertySetters
                    )
                    {
                        // ReadOnlyDictionary wraps the given dictionaries rather than copying
                        // them, so later changes to them by the caller show through.
                        SelectablePropertySetters = new ReadOnlyDictionary<PropertyId, Action<AppCamera, ISelectableCameraProperty<T>>>(selectablePropertySetters);
                        CameraPropertySetters = new ReadOnlyDictionary<PropertyId, Action<AppCamera, ICameraProperty<T>>>(cameraPropertySetters);
                    }

                    /// <summary>
                    /// Each one-map constructor fills the other map with a new empty dictionary.
                    /// </summary>
                    public PropertySetters(
                        IDictionary<PropertyId, Action<AppCamera, ISelectableCameraProperty<T>>> selectablePropertySetters
                    )
                        : this(new Dictionary<PropertyId, Action<AppCamera, ICameraProperty<T>>>(),
                            selectablePropertySetters)
                    {
                    }

                    public PropertySetters(
                        IDictionary<PropertyId, Action<AppCamera, ICameraProperty<T>>> cameraPropertySetters
                    )
                        : this(cameraPropertySetters,
                            new Dictionary<PropertyId, Action<AppCamera, ISelectableCameraProperty<T>>>())
                    {
                    }

                    public IReadOnlyDictionary<PropertyId, Action<AppCamera, ISelectableCameraProperty<T>>>
                        SelectablePropertySetters { get; }

                    public IReadOnlyDictionary<PropertyId, Action<AppCamera, ICameraProperty<T>>>
                        CameraPropertySetters { get; }
                }
            }

            /// <summary>
            /// Delegate that decides from a single uint property whether a connected camera is a
            /// supported model. Subclasses give the key id and the accepted raw values.
            /// </summary>
            private abstract class CameraMatcherByModelId : ICameraPropertyFactoryDelegate<uint>,
                ICameraPropertyNotFoundDelegate
            {
                public readonly int ModelIdKey;
                protected abstract bool IsModelMatches(uint modelId);

                protected CameraMatcherByModelId(int modelIdKey)
                {
                    ModelIdKey = modelIdKey;
                }

                /// <summary>
                /// Holds the outcome of the most recent callback only; each callback overwrites it.
                /// </summary>
                public bool Result { get; private set; }

                /// <summary>
                /// A missing property counts as no match.
                /// </summary>
                public void NotFound(int id)
                {
                    Result = false;
                }

                /// <summary>
                /// True only if this property is the model-id key and its raw value is accepted.
                /// Any other uint property sets false, so a later unrelated callback clears an
                /// earlier match.
                /// </summary>
                public void Perform(ICameraProperty<uint> property)
                {
                    Result = property.PropertyId == ModelIdKey && IsModelMatches(property.Value.Raw);
                }

                /// <summary>
                /// A selectable uint property never counts as a model-id match.
                /// </summary>
                public void Perform(ISelectableCameraProperty<uint> property)
                {
                    Result = false;
                }
            }
        }
    }
}
