/*
 * Debug helpers that log how long UI work takes, either until the dispatcher goes idle or for one
 * synchronous action.
 */
namespace iXFlight.Utils
{
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Threading;
    using P1Infrastructure.Logging;

    public static class UiDebug
    {
        public static void UiTimeToIdle(string msg)
        {
            DateTime now = DateTime.Now;

            // Queuing at ApplicationIdle runs the callback only after higher-priority dispatcher
            // work such as rendering, so the logged time includes that work; Application.Current
            // must not be null.
            Application.Current.Dispatcher.BeginInvoke(
                DispatcherPriority.ApplicationIdle,
                new Action<DateTime>(start =>
                {
                    double elapsed = (DateTime.Now - start).TotalMilliseconds;
                    Logger.LogDebug($"************ Operation {msg} took {elapsed}ms (until idle) *************");
                }),
                now);
        }

        public static long MeasureAndLogActionRuntime(Action action, string actionTitle)
        {
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            // If the action throws, nothing is logged and the exception propagates.
            action();
            stopWatch.Stop();

            Logger.LogDebug($"-=-=-=-=-=-=-={actionTitle} took {stopWatch.ElapsedMilliseconds}ms-=-=-=-=-=-=-=");

            return stopWatch.ElapsedMilliseconds;
        }
    }
}
