// Replaces part of the missing P1Infrastructure.DataEvents library: starts a named thread that runs
// a WPF Dispatcher loop and returns that Dispatcher, for handlers that must not run on the UI thread.
using System.Windows.Threading;

namespace P1Infrastructure.DataEvents;

public static class ThreadFactory
{
    public static Dispatcher CreateThread(string name, ThreadPriority priority, bool isBackground)
    {
        Dispatcher dispatcher = null;
        using var started = new ManualResetEventSlim();
        var thread = new Thread(() =>
        {
            dispatcher = Dispatcher.CurrentDispatcher;
            started.Set();
            Dispatcher.Run();
        })
        {
            Name = name,
            Priority = priority,
            IsBackground = isBackground
        };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        started.Wait();
        return dispatcher;
    }
}
