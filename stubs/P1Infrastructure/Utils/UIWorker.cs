// Replaces part of the missing P1Infrastructure.Utils library: the check that code runs on the UI
// thread, and a shared job queue for work taken off the UI thread.
using System.Windows;

namespace P1Infrastructure.Utils;

public static class UIWorker
{
    public static JobQueue JobQueue { get; } = new();

    /// <summary>Logs an error (with the caller's stack) when called from a thread other than the UI thread.</summary>
    public static void ValidateIsUIThread()
    {
        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher != null && !dispatcher.CheckAccess())
            Logging.Logger.LogError("Called from a thread other than the UI thread: {0}", Environment.StackTrace);
    }
}
