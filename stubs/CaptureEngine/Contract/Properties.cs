// Replaces the maker's capture-engine contract (CaptureEngine.Contract): camera properties and
// their values.
using System.ComponentModel;

namespace CaptureEngine.Contract;

public interface ICameraProperty : INotifyPropertyChanged
{
    int PropertyId { get; }
    string PropertyName { get; }
    bool IsEnabled { get; }
    bool IsReadOnly { get; }
}

public interface ICameraProperty<T> : ICameraProperty
{
    PropertyRange<T> Range { get; }
    NamedValue<T> Value { get; }
    void SetValue(T value);
}

/// <summary>A property whose value is picked from a list; it does not extend ICameraProperty&lt;T&gt;.</summary>
public interface ISelectableCameraProperty<T> : ICameraProperty
{
    IReadOnlyList<NamedValue<T>> Values { get; }
    NamedValue<T> Value { get; }
    int CurrentIndex { get; }
    void Select(int index);
    void SelectValue(T value);
}

/// <summary>A raw value with the text shown for it; equal when both parts are equal.</summary>
public readonly struct NamedValue<T> : IEquatable<NamedValue<T>>
{
    public NamedValue(T value, string presentation)
    {
        Raw = value;
        PresentationString = presentation;
    }

    public T Raw { get; }

    public string PresentationString { get; }

    public bool Equals(NamedValue<T> other) =>
        EqualityComparer<T>.Default.Equals(Raw, other.Raw) && PresentationString == other.PresentationString;

    public override bool Equals(object obj) => obj is NamedValue<T> other && Equals(other);

    public override int GetHashCode() => HashCode.Combine(Raw, PresentationString);

    public override string ToString() => PresentationString;
}

public readonly struct PropertyRange<T>
{
    public PropertyRange(bool available, T min, T max)
    {
        IsValid = available;
        MinValue = min;
        MaxValue = max;
    }

    public bool IsValid { get; }
    public T MinValue { get; }
    public T MaxValue { get; }
}
