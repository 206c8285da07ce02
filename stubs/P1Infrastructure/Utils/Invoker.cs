// Replaces part of the missing P1Infrastructure.Utils library: hands work to the UI thread.
using System.Windows;
using System.Windows.Threading;

namespace P1Infrastructure.Utils;

public static class Invoker
{
    /// <summary>Runs the action on the UI thread and returns when it has run.</summary>
    public static void DispatchNow(Action action)
    {
        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher == null || dispatcher.CheckAccess())
            action();
        else
            dispatcher.Invoke(action);
    }
}

public static class Invoker<T>
{
    /// <summary>Wraps a callback so that, whichever thread calls it, it runs on the given dispatcher (the UI thread's by default).</summary>
    public static Action<T> Dispatch(Action<T> action, Dispatcher dispatcher = null)
    {
        dispatcher ??= Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
        return value => dispatcher.BeginInvoke(new Action(() => action(value)));
    }
}
