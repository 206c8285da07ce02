// Replaces part of the missing P1Infrastructure.DataEvents library: a data event holding a value.
// Setting Data stores the value (through the Copy delegate, if given) and notifies subscribers
// only when it differs from the stored one (by the IsEqual delegate, else by Equals). The value
// given at construction is the default that SetToDefault restores.
using System.Reflection;

namespace P1Infrastructure.DataEvents;

public class DataEvent<T> : DataEventBase
{
    public delegate bool IsEqual(T oldValue, T newValue);
    public delegate T Copy(T value);

    private readonly object _lock = new();
    private readonly IsEqual _isEqual;
    private readonly Copy _copy;
    private T _data;
    private T _default;

    public DataEvent(string name, T initialValue) : this(name, initialValue, null, null)
    {
    }

    public DataEvent(string name, T initialValue, T min, T max) : this(name, initialValue)
    {
        Validator = new DataEventValidatorMinMax<T>(min, max);
    }

    public DataEvent(string name, T initialValue, List<T> list) : this(name, initialValue)
    {
        Validator = new DataEventValidatorList<T>(list);
    }

    public DataEvent(string name, T initialValue, Func<List<T>> listUpdateAction) : this(name, initialValue)
    {
        Validator = new DataEventValidatorList<T>(listUpdateAction);
    }

    public DataEvent(string name, T initialValue, IsEqual equalDelegate, Copy copyDelegate) : base(name)
    {
        _isEqual = equalDelegate;
        _copy = copyDelegate;
        _default = initialValue;
        _data = CopyOf(initialValue);
    }

    public IDataEventValidator<T> Validator { get; set; }

    public T Data
    {
        get
        {
            lock (_lock)
                return _data;
        }
        set
        {
            lock (_lock)
            {
                if (_isEqual != null ? _isEqual(_data, value) : EqualityComparer<T>.Default.Equals(_data, value))
                    return;
                _data = CopyOf(value);
            }
            Signal();
        }
    }

    public void SetDefaultValue(T value)
    {
        lock (_lock)
            _default = value;
    }

    public override void SetToDefault()
    {
        T value;
        lock (_lock)
            value = _default;
        Data = CopyOf(value);
    }

    public override string ToString() => Data?.ToString() ?? "";

    /// <summary>Copies every public read-write property of source onto target.</summary>
    public static void CopyAllProperties(T source, T target)
    {
        foreach (var property in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
                property.SetValue(target, property.GetValue(source));
    }

    private T CopyOf(T value) => _copy != null ? _copy(value) : value;
}
