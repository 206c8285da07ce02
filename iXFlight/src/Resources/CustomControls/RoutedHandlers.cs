/*
 * Delegate types for handlers of routed active-item and item-text change events.
 */
namespace iXFlight.Resources.CustomControls
{
    public delegate void ActiveItemChangedRoutedHandler(object sender, ActiveItemChangedRoutedEventArgs e);
    public delegate void ItemTextChangedRoutedHandler(object sender, ItemTextChangedRoutedEventArgs e);
}
