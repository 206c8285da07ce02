// Replaces part of the missing P1Infrastructure.Utils library: a worker thread running queued
// jobs one after another. Cancel drops a job that has not started; Terminate stops the worker
// (pending jobs are dropped), waiting for the running job if asked to.
namespace P1Infrastructure.Utils;

public class JobQueue
{
    private readonly LinkedList<Action> _jobs = new();
    private readonly Thread _thread;
    private bool _terminated;

    public JobQueue()
    {
        _thread = new Thread(Run) { IsBackground = true, Name = nameof(JobQueue) };
        _thread.Start();
    }

    public void Add(Action job)
    {
        lock (_jobs)
        {
            if (_terminated)
                return;
            _jobs.AddLast(job);
            Monitor.Pulse(_jobs);
        }
    }

    public void Cancel(Action job)
    {
        lock (_jobs)
            _jobs.Remove(job);
    }

    public void Terminate(bool wait)
    {
        lock (_jobs)
        {
            _terminated = true;
            _jobs.Clear();
            Monitor.Pulse(_jobs);
        }
        if (wait && Thread.CurrentThread != _thread)
            _thread.Join();
    }

    private void Run()
    {
        while (true)
        {
            Action job;
            lock (_jobs)
            {
                while (_jobs.Count == 0 && !_terminated)
                    Monitor.Wait(_jobs);
                if (_terminated)
                    return;
                job = _jobs.First!.Value;
                _jobs.RemoveFirst();
            }
            try
            {
                job();
            }
            catch (Exception e)
            {
                Logging.Logger.LogError(e, "JobQueue: job failed");
            }
        }
    }
}
