// Replaces TaskFactoryExtensions.StartNewDelayed of the ParallelExtensionsExtras library (not
// served): starts an action on the factory after a delay.
namespace System.Threading.Tasks;

public static class TaskFactoryExtensions
{
    public static Task StartNewDelayed(this TaskFactory factory, int millisecondsDelay, Action action)
    {
        return Task.Delay(millisecondsDelay, factory.CancellationToken)
            .ContinueWith(_ => action(), factory.CancellationToken,
                TaskContinuationOptions.OnlyOnRanToCompletion, factory.Scheduler ?? TaskScheduler.Default);
    }
}
