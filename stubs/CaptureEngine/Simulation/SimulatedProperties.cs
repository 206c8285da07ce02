// Stands in for the properties of a camera (a device): each holds its value, changes it as set and
// raises PropertyChanged("Value") only when the value really changes.
using System.ComponentModel;
using CaptureEngine.Contract;
using EngineUtils;

namespace CaptureEngine.Simulation;

internal sealed class SimulatedProperty<T> : ICameraProperty<T>, ICanBeVisited<ICameraPropertyFactoryDelegate<T>>
{
    private readonly Func<T, string> _present;

    public SimulatedProperty(int id, string name, T value, bool isReadOnly, Func<T, string> present = null)
    {
        PropertyId = id;
        PropertyName = name;
        IsReadOnly = isReadOnly;
        _present = present ?? (v => v?.ToString() ?? string.Empty);
        Value = new NamedValue<T>(value, _present(value));
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public int PropertyId { get; }
    public string PropertyName { get; }
    public bool IsEnabled => true;
    public bool IsReadOnly { get; }
    public PropertyRange<T> Range => new PropertyRange<T>(false, default, default);
    public NamedValue<T> Value { get; private set; }

    public void SetValue(T value)
    {
        if (IsReadOnly)
            throw new InvalidOperationException($"{PropertyName} is read-only.");
        Update(value);
    }

    /// <summary>The camera's own change of the value (also of a read-only one).</summary>
    internal void Update(T value)
    {
        if (EqualityComparer<T>.Default.Equals(value, Value.Raw))
            return;
        Value = new NamedValue<T>(value, _present(value));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
    }

    public void Accept(ICameraPropertyFactoryDelegate<T> visitor) => visitor.Perform(this);
}

internal sealed class SimulatedSelectableProperty<T> : ISelectableCameraProperty<T>, ICanBeVisited<ICameraPropertyFactoryDelegate<T>>
{
    public SimulatedSelectableProperty(int id, string name, IReadOnlyList<NamedValue<T>> values, T value, bool isReadOnly = false)
    {
        PropertyId = id;
        PropertyName = name;
        Values = values;
        IsReadOnly = isReadOnly;
        CurrentIndex = IndexOf(value);
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public int PropertyId { get; }
    public string PropertyName { get; }
    public bool IsEnabled => true;
    public bool IsReadOnly { get; }
    public IReadOnlyList<NamedValue<T>> Values { get; }
    public int CurrentIndex { get; private set; }
    public NamedValue<T> Value => Values[CurrentIndex];

    public void Select(int index)
    {
        if (IsReadOnly)
            throw new InvalidOperationException($"{PropertyName} is read-only.");
        if (index < 0 || index >= Values.Count)
            throw new ArgumentOutOfRangeException(nameof(index), index, $"{PropertyName} has {Values.Count} values.");
        Update(index);
    }

    public void SelectValue(T value)
    {
        var index = IndexOf(value);
        if (index < 0)
            throw new ArgumentException($"{value} is not a value of {PropertyName}.", nameof(value));
        Select(index);
    }

    /// <summary>The camera's own change of the selection (also of a read-only one).</summary>
    internal void Update(int index)
    {
        if (index == CurrentIndex)
            return;
        CurrentIndex = index;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentIndex)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
    }

    private int IndexOf(T value)
    {
        for (var i = 0; i < Values.Count; ++i)
            if (EqualityComparer<T>.Default.Equals(Values[i].Raw, value))
                return i;
        return -1;
    }

    public void Accept(ICameraPropertyFactoryDelegate<T> visitor) => visitor.Perform(this);
}
