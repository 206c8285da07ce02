// Replaces part of the missing P1Infrastructure.DataEvents library: the allowed range or list of
// values a data event carries, which the settings screens read to build sliders and drop-downs.
namespace P1Infrastructure.DataEvents;

public interface IDataEventValidator<T>
{
}

public class DataEventValidatorMinMax<T> : IDataEventValidator<T>
{
    public DataEventValidatorMinMax(T min, T max)
    {
        Min = min;
        Max = max;
    }

    public T Min { get; }
    public T Max { get; }
}

public class DataEventValidatorList<T> : IDataEventValidator<T>
{
    private readonly Func<List<T>> _list;

    public DataEventValidatorList(List<T> list) : this(() => list)
    {
    }

    public DataEventValidatorList(Func<List<T>> list)
    {
        _list = list;
    }

    /// <summary>The allowed values; a list given as a function is asked again each time (e.g. serial port names).</summary>
    public List<T> List => _list();
}
