// Replaces part of the missing P1Infrastructure.Logging library: the text file behind a log,
// which can be paused (file closed, lines kept) and resumed (file reopened, kept lines written).
using System.IO;
namespace P1Infrastructure.Logging;

internal sealed class LogFile
{
    private readonly object _lock = new();
    private readonly List<string> _pending = new();
    private StreamWriter _writer;
    private bool _paused;

    public LogFile(string path, string header = null)
    {
        Path = path;
        if (header != null && !File.Exists(path))
            Write(header);
    }

    public string Path { get; }

    public void Write(string line)
    {
        lock (_lock)
        {
            if (_paused)
            {
                _pending.Add(line);
                return;
            }
            try
            {
                if (_writer == null)
                {
                    Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(Path))!);
                    _writer = new StreamWriter(new FileStream(Path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = true };
                }
                _writer.WriteLine(line);
            }
            catch (IOException)
            {
                // A log that cannot be written must not stop the program.
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }

    public void Pause()
    {
        lock (_lock)
        {
            _paused = true;
            _writer?.Dispose();
            _writer = null;
        }
    }

    public void Resume()
    {
        string[] lines;
        lock (_lock)
        {
            _paused = false;
            lines = _pending.ToArray();
            _pending.Clear();
        }
        foreach (var line in lines)
            Write(line);
    }

    internal static string Format(string message, object[] args)
    {
        if (args == null || args.Length == 0)
            return message ?? "";
        try
        {
            return string.Format(message ?? "", args);
        }
        catch (FormatException)
        {
            return message + " " + string.Join(" ", args);
        }
    }

    internal static string WithException(Exception exception, string message)
    {
        return exception == null ? message : $"{message} {exception.GetType().Name}: {exception.Message}";
    }
}
