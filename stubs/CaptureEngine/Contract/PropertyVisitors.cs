// Replaces the maker's capture-engine contract (CaptureEngine.Contract): the property factory of a
// camera and the visitors it hands properties to, typed for the 15 value types a property can have.
using EngineUtils;
using GARTARO.CameraSdk;

namespace CaptureEngine.Contract;

public interface ICameraPropertyNotFoundDelegate
{
    void NotFound(int id);
}

public interface ICameraPropertyFactoryDelegate<T> : ICameraPropertyNotFoundDelegate
{
    void Perform(ICameraProperty<T> property);
    void Perform(ISelectableCameraProperty<T> property);
}

public interface ICameraPropertyAllTypesDelegate :
    ICameraPropertyFactoryDelegate<bool>, ICameraPropertyFactoryDelegate<int>, ICameraPropertyFactoryDelegate<uint>,
    ICameraPropertyFactoryDelegate<long>, ICameraPropertyFactoryDelegate<ulong>, ICameraPropertyFactoryDelegate<double>,
    ICameraPropertyFactoryDelegate<string>, ICameraPropertyFactoryDelegate<Enum>,
    ICameraPropertyFactoryDelegate<ValueColorFloat>, ICameraPropertyFactoryDelegate<ValueArea>,
    ICameraPropertyFactoryDelegate<ValueAreaFloat>, ICameraPropertyFactoryDelegate<ValueRange>,
    ICameraPropertyFactoryDelegate<ValueRangeFloat>, ICameraPropertyFactoryDelegate<ValuePoint>,
    ICameraPropertyFactoryDelegate<ValueRect>
{
}

public interface ICameraPropertyFactory
{
    /// <summary>Hands the property to the receiver, or calls NotFound when the id is unknown or of another type.</summary>
    void Apply<T>(int id, ICameraPropertyFactoryDelegate<T> receiver);

    void Apply(int id, ICameraPropertyAllTypesDelegate receiver);

    void ApplyForAll(ICameraPropertyAllTypesDelegate receiver);
}

public static class CameraPropertyFactoryExtensions
{
    /// <summary>
    /// For a receiver typed for several value types: the property goes to the receiver's Perform
    /// for its type, or to NotFound when the receiver has none for it.
    /// </summary>
    public static void Apply(this ICameraPropertyFactory factory, int id, ICameraPropertyNotFoundDelegate receiver) =>
        factory.Apply(id, new AnyTypeAction(receiver));

    private sealed class AnyTypeAction : GenericCameraPropertyAction
    {
        private readonly ICameraPropertyNotFoundDelegate _receiver;

        public AnyTypeAction(ICameraPropertyNotFoundDelegate receiver) => _receiver = receiver;

        public override void NotFound(int id) => _receiver.NotFound(id);

        protected override void Invoke<T>(ICameraProperty<T> property)
        {
            if (_receiver is ICameraPropertyFactoryDelegate<T> typed)
                typed.Perform(property);
            else
                _receiver.NotFound(property.PropertyId);
        }

        protected override void Invoke<T>(ISelectableCameraProperty<T> property)
        {
            if (_receiver is ICameraPropertyFactoryDelegate<T> typed)
                typed.Perform(property);
            else
                _receiver.NotFound(property.PropertyId);
        }
    }
}

/// <summary>A visitor for every value type that handles all of them in two generic methods.</summary>
public abstract class GenericCameraPropertyAction : ICameraPropertyAllTypesDelegate
{
    protected abstract void Invoke<T>(ICameraProperty<T> property);

    protected abstract void Invoke<T>(ISelectableCameraProperty<T> property);

    /// <summary>Nothing to do by default: a visitor over all properties skips missing ones.</summary>
    public virtual void NotFound(int id)
    {
    }

    public void Perform(ICameraProperty<bool> p) => Invoke(p);
    public void Perform(ISelectableCameraProperty<bool> p) => Invoke(p);
    public void Perform(ICameraProperty<int> p) => Invoke(p);
    public void Perform(ISelectableCameraProperty<int> p) => Invoke(p);
    public void Perform(ICameraProperty<uint> p) => Invoke(p);
    public void Perform(ISelectableCameraProperty<uint> p) => Invoke(p);
    public void Perform(ICameraProperty<long> p) => Invoke(p);
    public void Perform(ISelectableCameraProperty<long> p) => Invoke(p);
    public void Perform(ICameraProperty<ulong> p) => Invoke(p);
    public void Perform(ISelectableCameraProperty<ulong> p) => Invoke(p);
    public void Perform(ICameraProperty<double> p) => Invoke(p);
    public void Perform(ISelectableCameraProperty<double> p) => Invoke(p);
    public void Perform(ICameraProperty<string> p) => Invoke(p);
    public void Perform(ISelectableCameraProperty<string> p) => Invoke(p);
    public void Perform(ICameraProperty<Enum> p) => Invoke(p);
    public void Perform(ISelectableCameraProperty<Enum> p) => Invoke(p);
    public void Perform(ICameraProperty<ValueColorFloat> p) => Invoke(p);
    public void Perform(ISelectableCameraProperty<ValueColorFloat> p) => Invoke(p);
    public void Perform(ICameraProperty<ValueArea> p) => Invoke(p);
    public void Perform(ISelectableCameraProperty<ValueArea> p) => Invoke(p);
    public void Perform(ICameraProperty<ValueAreaFloat> p) => Invoke(p);
    public void Perform(ISelectableCameraProperty<ValueAreaFloat> p) => Invoke(p);
    public void Perform(ICameraProperty<ValueRange> p) => Invoke(p);
    public void Perform(ISelectableCameraProperty<ValueRange> p) => Invoke(p);
    public void Perform(ICameraProperty<ValueRangeFloat> p) => Invoke(p);
    public void Perform(ISelectableCameraProperty<ValueRangeFloat> p) => Invoke(p);
    public void Perform(ICameraProperty<ValuePoint> p) => Invoke(p);
    public void Perform(ISelectableCameraProperty<ValuePoint> p) => Invoke(p);
    public void Perform(ICameraProperty<ValueRect> p) => Invoke(p);
    public void Perform(ISelectableCameraProperty<ValueRect> p) => Invoke(p);
}

/// <summary>Passes properties of type T to a typed receiver; a property of another type counts as not found.</summary>
public sealed class TypedCameraPropertyAction<T> : GenericCameraPropertyAction
{
    private readonly ICameraPropertyFactoryDelegate<T> _receiver;

    public TypedCameraPropertyAction(ICameraPropertyFactoryDelegate<T> receiver) => _receiver = receiver;

    public override void NotFound(int id) => _receiver.NotFound(id);

    protected override void Invoke<TValue>(ICameraProperty<TValue> property)
    {
        if (property is ICameraProperty<T> typed)
            _receiver.Perform(typed);
        else
            _receiver.NotFound(property.PropertyId);
    }

    protected override void Invoke<TValue>(ISelectableCameraProperty<TValue> property)
    {
        if (property is ISelectableCameraProperty<T> typed)
            _receiver.Perform(typed);
        else
            _receiver.NotFound(property.PropertyId);
    }
}
