// Replaces OrderedTaskScheduler of the ParallelExtensionsExtras library (not served): a scheduler
// that runs its tasks one at a time, in the order they were queued, on thread-pool threads.
namespace System.Threading.Tasks.Schedulers;

public sealed class OrderedTaskScheduler : TaskScheduler
{
    [ThreadStatic] private static OrderedTaskScheduler _processing;
    private readonly LinkedList<Task> _tasks = new LinkedList<Task>();
    private bool _running;

    public override int MaximumConcurrencyLevel => 1;

    protected override void QueueTask(Task task)
    {
        lock (_tasks)
        {
            _tasks.AddLast(task);
            if (_running)
                return;
            _running = true;
        }
        ThreadPool.UnsafeQueueUserWorkItem(_ => Drain(), null);
    }

    private void Drain()
    {
        _processing = this;
        try
        {
            while (true)
            {
                Task next;
                lock (_tasks)
                {
                    if (_tasks.Count == 0)
                    {
                        _running = false;
                        return;
                    }
                    next = _tasks.First.Value;
                    _tasks.RemoveFirst();
                }
                TryExecuteTask(next);
            }
        }
        finally
        {
            _processing = null;
        }
    }

    /// <summary>Inline only on the thread already running this scheduler's tasks, so order holds.</summary>
    protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
    {
        if (_processing != this)
            return false;
        if (taskWasPreviouslyQueued && !TryDequeue(task))
            return false;
        return TryExecuteTask(task);
    }

    protected override bool TryDequeue(Task task)
    {
        lock (_tasks)
            return _tasks.Remove(task);
    }

    protected override IEnumerable<Task> GetScheduledTasks()
    {
        lock (_tasks)
            return _tasks.ToArray();
    }
}
