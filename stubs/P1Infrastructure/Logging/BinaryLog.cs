// Replaces the missing P1Infrastructure.Logging.BinaryLog: a named raw byte log (receiver data),
// registered by name until disposed. Mission logs (isMissionLog) are paused with
// TerminateMissionLogs and resumed with ContinueAll; TerminateAll closes every one at shutdown.
using System.IO;
namespace P1Infrastructure.Logging;

public class BinaryLog : IDisposable
{
    private static readonly object _registryLock = new();
    private static readonly Dictionary<string, BinaryLog> _logs = new();
    private readonly object _lock = new();
    private readonly string _path;
    private readonly bool _isMissionLog;
    private FileStream _stream;
    private bool _paused;

    public BinaryLog(string name, string folder, string fileName, bool isMissionLog)
    {
        Name = name;
        _path = Path.Combine(folder ?? "", fileName);
        _isMissionLog = isMissionLog;
        lock (_registryLock)
            _logs[name] = this;
    }

    public string Name { get; }

    public static BinaryLog Get(string name)
    {
        lock (_registryLock)
            return _logs.TryGetValue(name, out var log) ? log : null;
    }

    public void Write(byte[] buffer, int length)
    {
        lock (_lock)
        {
            if (_paused)
                return;
            try
            {
                _stream ??= new FileStream(_path, FileMode.Append, FileAccess.Write, FileShare.Read);
                _stream.Write(buffer, 0, length);
            }
            catch (IOException)
            {
                // A log that cannot be written must not stop the program.
            }
        }
    }

    public static void TerminateMissionLogs()
    {
        foreach (var log in All().Where(l => l._isMissionLog))
            log.Close(true);
    }

    public static void ContinueAll()
    {
        foreach (var log in All())
            lock (log._lock)
                log._paused = false;
    }

    public static void TerminateAll()
    {
        foreach (var log in All())
            log.Dispose();
    }

    public void Dispose()
    {
        Close(false);
        lock (_registryLock)
            if (_logs.TryGetValue(Name, out var log) && log == this)
                _logs.Remove(Name);
    }

    private void Close(bool pause)
    {
        lock (_lock)
        {
            _paused = pause;
            _stream?.Dispose();
            _stream = null;
        }
    }

    private static BinaryLog[] All()
    {
        lock (_registryLock)
            return _logs.Values.ToArray();
    }
}
