// Replaces part of the missing P1Infrastructure.DataEvents library: base of the program's logic
// classes that handle their data events on a thread of their own (GpsManager, MountManager, ...).
// Terminate runs OnTerminate on that thread and ends it; TerminateAllThreads ends every one.
using System.Windows.Threading;

namespace P1Infrastructure.DataEvents;

public abstract class EventHandlerThread : IDataEventHandler
{
    private static readonly List<EventHandlerThread> _threads = new();
    private readonly Dispatcher _dispatcher;
    private bool _terminated;

    protected EventHandlerThread(string name, ThreadPriority priority = ThreadPriority.Normal, bool isBackground = true)
    {
        _dispatcher = ThreadFactory.CreateThread(name, priority, isBackground);
        DataEventDispatcher = new DataEventDispatcher(this, _dispatcher);
        lock (_threads)
            _threads.Add(this);
    }

    protected DataEventDispatcher DataEventDispatcher { get; }

    /// <summary>The dispatcher of this thread, for handlers that subscribe with their own priority.</summary>
    protected Dispatcher Dispatcher => _dispatcher;

    public abstract void HandleDataEvent(int clientId, DataEventBase dataEvent);

    protected virtual void OnTerminate()
    {
    }

    public void Terminate()
    {
        lock (_threads)
        {
            if (_terminated)
                return;
            _terminated = true;
            _threads.Remove(this);
        }
        if (_dispatcher.CheckAccess())
            OnTerminate();
        else
            _dispatcher.Invoke(OnTerminate);
        _dispatcher.InvokeShutdown();
    }

    public static void TerminateAllThreads()
    {
        EventHandlerThread[] threads;
        lock (_threads)
            threads = _threads.ToArray();
        foreach (var thread in threads)
            thread.Terminate();
    }
}
