// Replaces the missing P1Infrastructure.DataEventRecorder library: records the changes of chosen
// data events. For now it keeps the chosen names and the running state only (the
// settings-persistence issue adds writing to the opened file).
namespace P1Infrastructure.DataEventRecorder;

public partial class DataEventRecorder
{
    private readonly HashSet<string> _names = new();

    public string FileName { get; private set; }

    public bool IsRunning { get; private set; }

    public IReadOnlyCollection<string> DataEventNames => _names;

    public bool Open(string fileName)
    {
        FileName = fileName;
        return true;
    }

    public void Close()
    {
        Stop();
        FileName = null;
    }

    public void Start() => IsRunning = FileName != null;

    public void Stop() => IsRunning = false;

    public void Snapshot()
    {
    }

    public void AddDataEvent(string name) => _names.Add(name);

    public void RemoveDataEvent(string name) => _names.Remove(name);
}
