// Replaces part of the missing P1Infrastructure.DataEvents library: an event without a value;
// Signal notifies its subscribers.
namespace P1Infrastructure.DataEvents;

public class TriggerEvent : DataEventBase
{
    public TriggerEvent(string name) : base(name)
    {
    }

    public override void SetToDefault()
    {
    }
}
