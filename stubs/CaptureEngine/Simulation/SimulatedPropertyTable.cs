// Stands in for a camera's property table (a device): the properties a simulated camera exposes,
// keyed by property id.
using CaptureEngine.Contract;
using EngineUtils;

namespace CaptureEngine.Simulation;

/// <summary>A property table keyed by property id (what a camera's Properties is).</summary>
internal sealed class SimulatedPropertyTable : ICameraPropertyFactory
{
    private readonly IReadOnlyDictionary<int, ICanBeVisited<ICameraPropertyAllTypesDelegate>> _properties;

    public SimulatedPropertyTable(IReadOnlyDictionary<int, ICanBeVisited<ICameraPropertyAllTypesDelegate>> properties) =>
        _properties = properties;

    public void Apply<T>(int id, ICameraPropertyFactoryDelegate<T> receiver) =>
        Apply(id, new TypedCameraPropertyAction<T>(receiver));

    public void Apply(int id, ICameraPropertyAllTypesDelegate receiver)
    {
        if (_properties.TryGetValue(id, out var property))
            property.Accept(receiver);
        else
            receiver.NotFound(id);
    }

    public void ApplyForAll(ICameraPropertyAllTypesDelegate receiver)
    {
        foreach (var property in _properties.Values)
            property.Accept(receiver);
    }
}
