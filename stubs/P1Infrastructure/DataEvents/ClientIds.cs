// Replaces part of the missing P1Infrastructure.DataEvents library: the client ids that subscriptions are made under.
namespace P1Infrastructure.DataEvents;

public static class DataEvents
{
    public enum ClientIds
    {
        // The client id of a subscription made without one.
        eCAP_CLIENT_ID = 0
    }
}
