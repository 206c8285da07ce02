// Replaces the missing P1Infrastructure.Logging.ApplicationLog: a named log of one subsystem
// (GPS, mount, images, mission execution, ...) in its own file, registered by name. A line is
// "HH:mm:ss.fff " and the message (the post-flight parsers read that 13-character prefix);
// warnings and errors carry their level after the time. TerminateAll pauses every log while the
// program moves its folders, ContinueAll resumes them.
using System.IO;
namespace P1Infrastructure.Logging;

public class ApplicationLog
{
    private static readonly object _registryLock = new();
    private static readonly Dictionary<string, ApplicationLog> _logs = new();
    private readonly LogFile _file;
    private readonly BufferSink _sink;

    public ApplicationLog(string name, string folder, string fileName)
        : this(name, folder, fileName, null, false, false, null)
    {
    }

    public ApplicationLog(string name, string folder, string fileName, string header, bool unused1, bool unused2, BufferSink sink)
    {
        Name = name;
        _file = new LogFile(Path.Combine(folder ?? "", fileName), header);
        _sink = sink;
        lock (_registryLock)
            _logs[name] = this;
    }

    public string Name { get; }

    public string LogFilePath => _file.Path;

    public static IReadOnlyDictionary<string, ApplicationLog> Logs
    {
        get
        {
            lock (_registryLock)
                return new Dictionary<string, ApplicationLog>(_logs);
        }
    }

    public static ApplicationLog Get(string name)
    {
        lock (_registryLock)
            return _logs.TryGetValue(name, out var log) ? log : null;
    }

    public static void TerminateAll()
    {
        foreach (var log in Logs.Values)
            log._file.Pause();
    }

    public static void ContinueAll()
    {
        foreach (var log in Logs.Values)
            log._file.Resume();
    }

    internal void Pause() => _file.Pause();
    internal void Resume() => _file.Resume();

    public void LogDebug(string message, params object[] args) => Write("DEBUG ", null, message, args);
    public void LogDebug(Exception exception, string message, params object[] args) => Write("DEBUG ", exception, message, args);
    public void LogInformation(string message, params object[] args) => Write("", null, message, args);
    public void LogWarning(string message, params object[] args) => Write("WARNING ", null, message, args);
    public void LogError(string message, params object[] args) => Write("ERROR ", null, message, args);
    public void LogError(Exception exception, string message, params object[] args) => Write("ERROR ", exception, message, args);

    private void Write(string level, Exception exception, string message, object[] args)
    {
        var text = LogFile.WithException(exception, LogFile.Format(message, args));
        WriteLine($"{DateTime.Now:HH:mm:ss.fff} {level}{text}");
        _sink?.Add(text);
    }

    protected void WriteLine(string line) => _file.Write(line);
}
