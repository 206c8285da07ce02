/*
 * Sets up one camera manager for the "Cameras" test collection and records what it reports, so
 * tests can poll for it. The constructor fixes the simulated camera count, hands Initialize a
 * presenter that queues messages, and subscribes the fixture for opened cameras. It then keeps the
 * simulated manager from the entry point. WaitForOpened and WaitForMessage poll those queues until
 * a match appears or ten seconds pass. RecordingPipeline stands in for the application's capture
 * pipeline: it queues processed images, and its Saved task completes on the first saved image or
 * faults on a failed iteration.
 */
using System.Collections.Concurrent;
using AppEngine;
using AppEngine.Contract;
using CaptureEngine.Contract;
using CaptureEngine.Simulation;
using ImageEngine.Contract;

namespace iXFlight.Tests.Cameras;

/// <summary>
/// Starts the program's camera manager once over the simulated cameras (one found at start,
/// SIM00001) and records every camera it reports opened and every message it presents.
/// </summary>
public sealed class CameraFixture : IOpenCameraObserver
{
    // One fixture for every class that opens cameras: the manager keeps the first message presenter.
    public const string Collection = "Cameras";

    private readonly ConcurrentQueue<IAppCamera> _opened = new();
    private readonly ConcurrentQueue<string> _messages = new();

    public CameraFixture()
    {
        // The count is set ahead of Initialize, so it is already in place when the manager is
        // initialized.
        Environment.SetEnvironmentVariable(SimulatedCameraManager.CameraCountVariable, "1");
        AppCameraManager.Instance.Initialize((_, message) => _messages.Enqueue(message), null);
        AppCameraManager.Instance.SubscribeForCameraOpened(this);
        // The cast throws InvalidCastException if the entry point hands back anything other than a
        // SimulatedCameraManager.
        Simulator = (SimulatedCameraManager)CaptureEngine.Contract.EntryPoint.GetCameraManager();
    }

    public SimulatedCameraManager Simulator { get; }

    /// <summary>
    /// ToArray gives a snapshot, so cameras opened later do not change a collection a test already
    /// holds.
    /// </summary>
    public IReadOnlyCollection<IAppCamera> Opened => _opened.ToArray();

    /// <summary>
    /// The manager gets the queue's Enqueue as its callback; ConcurrentQueue lets enqueueing and
    /// WaitFor's polling run on different threads.
    /// </summary>
    public Action<IAppCamera> OnCameraOpened => _opened.Enqueue;

    /// <summary>
    /// Closing is ignored, so a closed camera stays in Opened.
    /// </summary>
    public Action<IAppCamera, bool> OnCameraClosed => (_, _) => { };

    public IAppCamera WaitForOpened(Func<IAppCamera, bool> match) => WaitFor(_opened, match);

    public string WaitForMessage(Func<string, bool> match) => WaitFor(_messages, match);

    /// <summary>
    /// Checks every 20 ms for up to ten seconds and returns the first match in arrival order; a
    /// null item counts as no match; on timeout it throws rather than returning default.
    /// </summary>
    private static T WaitFor<T>(IEnumerable<T> items, Func<T, bool> match)
    {
        var until = DateTime.UtcNow.AddSeconds(10);
        while (DateTime.UtcNow < until)
        {
            var item = items.FirstOrDefault(match);
            if (item != null)
                return item;
            Thread.Sleep(20);
        }
        throw new TimeoutException("Nothing matching arrived.");
    }
}

/// <summary>The application's side of a capture pipeline: names images and records what arrives.</summary>
public sealed class RecordingPipeline : ICapturePipelineDelegate
{
    public ConcurrentQueue<IHaveAuxAndMetaDataOfImage> Processed { get; } = new();
    /// <summary>
    /// RunContinuationsAsynchronously keeps an awaiting test's continuation off the pipeline thread
    /// that completes the task.
    /// </summary>
    public TaskCompletionSource<string> Saved { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public void IterationStarted(int counter) { }
    public Task ProcessImageAsync(int counter, IHaveAuxAndMetaDataOfImage image, CancellationToken stopper)
    {
        Processed.Enqueue(image);
        return Task.CompletedTask;
    }
    public Task NotifyImageSaved(int counter, IHaveAuxAndMetaDataOfImage image, string path, bool status)
    {
        // TrySetResult keeps only the first saved path; later saves are ignored.
        Saved.TrySetResult(path);
        return Task.CompletedTask;
    }
    /// <summary>
    /// Counter 7 gives "IMG_0007".
    /// </summary>
    public Task<string> GetImageFileName(int counter, IHaveAuxAndMetaDataOfImage image) => Task.FromResult($"IMG_{counter:D4}");
    /// <summary>
    /// A failed iteration faults Saved unless it already completed, so an awaiting test sees the
    /// failure instead of a timeout.
    /// </summary>
    public void IterationFailed(int counter) => Saved.TrySetException(new Exception($"Iteration {counter} failed."));
    public void IterationDone(int counter) { }
    /// <summary>
    /// Reports 2^30 bytes (1 GiB) free for any folder.
    /// </summary>
    public ulong GetDiskFreeSpace(string folder) => 1UL << 30;
    public Task NotifyPipelineClosing() => Task.CompletedTask;
}

[Xunit.CollectionDefinition(CameraFixture.Collection)]
public sealed class CameraCollection : Xunit.ICollectionFixture<CameraFixture> { }
