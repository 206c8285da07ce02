// Replaces the missing P1Infrastructure.DataEventRecorder library: records the chosen data events
// (by name from DataEventBase.DataEventList) to the opened file, while running, one line per change:
// time, event name and value (as JSON). Snapshot writes the current values of the chosen events.
using System.IO;
using System.Text.Json;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;

namespace P1Infrastructure.DataEventRecorder;

public partial class DataEventRecorder
{
    private readonly HashSet<string> _names = new();
    // Subscription keys of the chosen events while running.
    private readonly Dictionary<string, int> _keys = new();
    private readonly object _fileLock = new();
    private StreamWriter _writer;

    public string FileName { get; private set; }

    public bool IsRunning { get; private set; }

    public IReadOnlyCollection<string> DataEventNames => _names;

    public bool Open(string fileName)
    {
        Close();
        try
        {
            lock (_fileLock)
                _writer = new StreamWriter(fileName, append: true) { AutoFlush = true };
            FileName = fileName;
            return true;
        }
        catch (Exception e)
        {
            Logger.LogWarning($"DataEventRecorder: {fileName} could not be opened: {e.Message}");
            return false;
        }
    }

    public void Close()
    {
        Stop();
        lock (_fileLock)
        {
            _writer?.Dispose();
            _writer = null;
        }
        FileName = null;
    }

    public void Start()
    {
        lock (_names)
        {
            if (IsRunning || FileName == null)
                return;
            IsRunning = true;
            foreach (var name in _names)
                Watch(name);
        }
    }

    public void Stop()
    {
        lock (_names)
        {
            foreach (var name in _keys.Keys.ToList())
                Unwatch(name);
            IsRunning = false;
        }
    }

    public void Snapshot()
    {
        lock (_names)
            foreach (var name in _names)
                if (DataEventBase.DataEventList.TryGetValue(name, out var dataEvent))
                    Write(dataEvent);
    }

    public void AddDataEvent(string name)
    {
        lock (_names)
            if (_names.Add(name) && IsRunning)
                Watch(name);
    }

    public void RemoveDataEvent(string name)
    {
        lock (_names)
            if (_names.Remove(name))
                Unwatch(name);
    }

    private void Watch(string name)
    {
        if (DataEventBase.DataEventList.TryGetValue(name, out var dataEvent))
            _keys[name] = dataEvent.Subscribe((_, _, changed, _) => Write(changed), 0);
    }

    private void Unwatch(string name)
    {
        if (_keys.Remove(name, out int key) && DataEventBase.DataEventList.TryGetValue(name, out var dataEvent))
            dataEvent.Unsubscribe(key);
    }

    private void Write(DataEventBase dataEvent)
    {
        var data = dataEvent.GetType().GetProperty("Data");
        string value = "";
        if (data != null)
        {
            var current = data.GetValue(dataEvent);
            try
            {
                value = JsonSerializer.Serialize(current, data.PropertyType);
            }
            catch (Exception)
            {
                value = current?.ToString();
            }
        }
        lock (_fileLock)
            _writer?.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}\t{dataEvent.Name}\t{value}");
    }
}
