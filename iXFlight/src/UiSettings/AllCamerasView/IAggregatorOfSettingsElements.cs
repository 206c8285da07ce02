/*
 * Contract for a type that exposes its child settings elements as an array.
 */
namespace iXFlight.UiSettings.AllCamerasView
{
    interface IAggregatorOfSettingsElements
    {
        SettingsElement[] SubElements { get; }
    }
}
