// Replaces the maker's utility library (EngineUtils): access to an object serialised through one
// task scheduler, so that every action on it runs one at a time in submission order.
namespace EngineUtils;

public interface ISyncAccess<out T>
{
    /// <summary>Queues the action; it runs after every action queued before it.</summary>
    Task PerformAsync(Action<T> action);

    Task<TResult> PerformAsync<TResult>(Func<T, TResult> func);

    /// <summary>Runs at once when called from an action of the same context, otherwise queues.</summary>
    Task PerformInContext(Action<T> action);

    Task<TResult> PerformInContext<TResult>(Func<T, TResult> func);
}

public static class SyncAccess
{
    /// <summary>The scheduler must run one task at a time in order (an exclusive scheduler).</summary>
    public static ISyncAccess<T> For<T>(T value, TaskScheduler scheduler) => new Access<T>(value, scheduler);

    public static ISyncAccess<T> For<T>(T value) =>
        new Access<T>(value, new ConcurrentExclusiveSchedulerPair().ExclusiveScheduler);

    private sealed class Access<T> : ISyncAccess<T>
    {
        [ThreadStatic] private static TaskScheduler _running;
        private readonly T _value;
        private readonly TaskScheduler _scheduler;

        public Access(T value, TaskScheduler scheduler)
        {
            _value = value;
            _scheduler = scheduler;
        }

        public Task PerformAsync(Action<T> action) => PerformAsync(v => { action(v); return true; });

        public Task<TResult> PerformAsync<TResult>(Func<T, TResult> func) =>
            // HideScheduler: code inside the action that starts tasks gets the default scheduler.
            Task.Factory.StartNew(() => Run(func), CancellationToken.None, TaskCreationOptions.HideScheduler, _scheduler);

        public Task PerformInContext(Action<T> action) => PerformInContext(v => { action(v); return true; });

        public Task<TResult> PerformInContext<TResult>(Func<T, TResult> func)
        {
            if (_running != _scheduler)
                return PerformAsync(func);
            try
            {
                return Task.FromResult(func(_value));
            }
            catch (Exception e)
            {
                return Task.FromException<TResult>(e);
            }
        }

        private TResult Run<TResult>(Func<T, TResult> func)
        {
            var previous = _running;
            _running = _scheduler;
            try
            {
                return func(_value);
            }
            finally
            {
                _running = previous;
            }
        }
    }
}
