// Replaces the missing P1Infrastructure.DataObjects library: adapters that show a data event in a
// settings widget (check box, drop-down, number, text). Name is the shown label, localised
// through DataObjectBase.Lookup; the value is read from and written to the wrapped event.
using System.Globalization;
using System.Numerics;
using P1Infrastructure.DataEvents;

namespace P1Infrastructure.DataObjects;

public interface IDataObject
{
    string Name { get; }
    DataEventBase DataEventBase { get; }
}

public interface IEmptyDataObject : IDataObject
{
}

public interface IStringDataObject : IDataObject
{
    string ValueAsString { get; set; }
}

public interface IListDataObject : IStringDataObject
{
    List<string> ValueAsStringList { get; }
}

public interface IBoolDataObject : IDataObject
{
    bool Value { get; set; }
    bool IsEnabled { get; }
}

public interface INumericDataObject<T> : IStringDataObject
{
    T Value { get; set; }
    T MinValue { get; }
    T MaxValue { get; }
    T StepValue { get; }
}

/// <summary>A value with a flag telling whether it is available (enabled) at all.</summary>
public readonly record struct Available<T>(bool IsEnabled, T Data);

public abstract class DataObjectBase : IDataObject
{
    private readonly string _name;

    protected DataObjectBase(string name, DataEventBase dataEvent)
    {
        _name = name;
        DataEventBase = dataEvent;
    }

    /// <summary>The localisation hook: (key, fallback) to the shown text.</summary>
    public static Func<string, string, string> Lookup { get; set; }

    public string Name => Lookup?.Invoke(_name, _name) ?? _name;

    public DataEventBase DataEventBase { get; }
}

public class BoolDataObject : DataObjectBase, IBoolDataObject
{
    private readonly DataEvent<bool> _dataEvent;

    public BoolDataObject(string name, DataEvent<bool> dataEvent) : base(name, dataEvent)
    {
        _dataEvent = dataEvent;
    }

    public bool Value
    {
        get => _dataEvent.Data;
        set => _dataEvent.Data = value;
    }

    public bool IsEnabled => true;
}

public class AvailableBoolDataObject : DataObjectBase, IBoolDataObject
{
    private readonly DataEvent<Available<bool>> _dataEvent;

    public AvailableBoolDataObject(string name, DataEvent<Available<bool>> dataEvent) : base(name, dataEvent)
    {
        _dataEvent = dataEvent;
    }

    public bool Value
    {
        get => _dataEvent.Data.Data;
        set => _dataEvent.Data = new Available<bool>(IsEnabled, value);
    }

    public bool IsEnabled => _dataEvent.Data.IsEnabled;
}

public class StringDataObject : DataObjectBase, IListDataObject
{
    private readonly DataEvent<string> _dataEvent;

    public StringDataObject(string name, DataEvent<string> dataEvent) : base(name, dataEvent)
    {
        _dataEvent = dataEvent;
    }

    public string ValueAsString
    {
        get => _dataEvent.Data;
        set => _dataEvent.Data = value;
    }

    /// <summary>The allowed values when the event has a list validator, else null.</summary>
    public List<string> ValueAsStringList => (_dataEvent.Validator as DataEventValidatorList<string>)?.List;
}

/// <summary>A numeric event whose allowed values come from its list validator.</summary>
public class NumericListDataObject<T> : DataObjectBase, IListDataObject where T : IParsable<T>
{
    private readonly DataEvent<T> _dataEvent;

    public NumericListDataObject(string name, DataEvent<T> dataEvent) : base(name, dataEvent)
    {
        _dataEvent = dataEvent;
    }

    public string ValueAsString
    {
        get => Convert.ToString(_dataEvent.Data, CultureInfo.InvariantCulture);
        set
        {
            if (T.TryParse(value, CultureInfo.InvariantCulture, out var parsed))
                _dataEvent.Data = parsed;
        }
    }

    public List<string> ValueAsStringList =>
        (_dataEvent.Validator as DataEventValidatorList<T>)?.List.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)).ToList();
}

/// <summary>A value chosen from a fixed map of values to shown texts.</summary>
public class EnumListDataObject<T> : DataObjectBase, IListDataObject
{
    private readonly DataEvent<T> _dataEvent;
    private readonly Dictionary<T, string> _map;

    public EnumListDataObject(string name, DataEvent<T> dataEvent, Dictionary<T, string> map) : base(name, dataEvent)
    {
        _dataEvent = dataEvent;
        _map = map;
    }

    public string ValueAsString
    {
        get => _map.TryGetValue(_dataEvent.Data, out var text) ? text : Convert.ToString(_dataEvent.Data, CultureInfo.InvariantCulture);
        set
        {
            foreach (var pair in _map.Where(p => p.Value == value))
                _dataEvent.Data = pair.Key;
        }
    }

    public List<string> ValueAsStringList => _map.Values.ToList();
}

/// <summary>A number typed in; its range is the event's min/max, or the whole range of T without one.</summary>
public class NumericDataObject<T> : DataObjectBase, INumericDataObject<T> where T : struct, INumber<T>, IMinMaxValue<T>
{
    private readonly DataEvent<T> _dataEvent;

    public NumericDataObject(string name, DataEvent<T> dataEvent) : base(name, dataEvent)
    {
        _dataEvent = dataEvent;
        var range = dataEvent.Validator as DataEventValidatorMinMax<T>;
        MinValue = range?.Min ?? T.MinValue;
        MaxValue = range?.Max ?? T.MaxValue;
    }

    public T Value
    {
        get => _dataEvent.Data;
        set => _dataEvent.Data = value;
    }

    public string ValueAsString
    {
        get => Value.ToString(null, CultureInfo.InvariantCulture);
        set
        {
            if (T.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed))
                Value = parsed;
        }
    }

    public T MinValue { get; init; }
    public T MaxValue { get; init; }
    public T StepValue { get; init; } = T.One;
}

public class DoubleDataObject : NumericDataObject<double>
{
    public DoubleDataObject(string name, DataEvent<double> dataEvent) : base(name, dataEvent)
    {
    }
}
