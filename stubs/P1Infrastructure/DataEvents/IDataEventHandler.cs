// Replaces part of the missing P1Infrastructure.DataEvents library: the receiver of data events.
// clientId is the number the receiver gave when it subscribed, so it knows which event fired.
namespace P1Infrastructure.DataEvents;

public interface IDataEventHandler
{
    void HandleDataEvent(int clientId, DataEventBase dataEvent);
}

/// <summary>Where a callback subscription runs: Dispatch posts it to the subscribing thread's dispatcher.</summary>
public enum ThreadKind
{
    Dispatch
}

/// <summary>A callback run on the publishing thread with the subscription key, the client id, the event and the publisher's action.</summary>
public delegate void DataEventCallback(int key, int clientId, DataEventBase dataEvent, Action<DataEventBase> action);
