namespace iXFlight.UiFlightView
{
    /// <summary>
    /// State of a device button in the flight view (GPS, mount), published as a byte.
    /// </summary>
    public enum ButtonState : byte { Disabled, Good, Warning, Stop }
}
