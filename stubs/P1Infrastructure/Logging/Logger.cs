// Replaces the missing P1Infrastructure.Logging.Logger: the program's main log. After MainLogSetup
// each line goes to the main log of the mission folder and to a log per program run in the log
// folder (MainLogAppExeFilename, copied into a mission when it finishes). Before setup, nothing
// is written. Filter (from -LogFilter) keeps only lines matching that regular expression.
using System.IO;
using System.Text.RegularExpressions;

namespace P1Infrastructure.Logging;

public static class Logger
{
    private static LogFile _missionLog;
    private static LogFile _appExeLog;
    private static Regex _filter;
    private static string _filterText;

    public static string Filter
    {
        get => _filterText;
        set
        {
            _filterText = value;
            _filter = string.IsNullOrEmpty(value) ? null : new Regex(value, RegexOptions.IgnoreCase);
        }
    }

    public static string MainLogAppExeFilename => _appExeLog?.Path;

    public static void MainLogSetup(string missionFolder, string logFolder, string fileName)
    {
        _missionLog = new LogFile(Path.Combine(missionFolder, fileName));
        var exeName = Path.GetFileNameWithoutExtension(Environment.ProcessPath ?? "Main");
        _appExeLog = new LogFile(Path.Combine(logFolder, $"{exeName} {DateTime.Now:yyyy-MM-dd HH.mm.ss}.txt"));
    }

    public static void LogDebug(string message, params object[] args) => Write("DEBUG", null, message, args);
    public static void LogDebug(Exception exception, string message, params object[] args) => Write("DEBUG", exception, message, args);
    public static void LogInformation(string message, params object[] args) => Write("INFO", null, message, args);
    public static void LogWarning(string message, params object[] args) => Write("WARNING", null, message, args);
    public static void LogWarning(Exception exception, string message, params object[] args) => Write("WARNING", exception, message, args);
    public static void LogError(string message, params object[] args) => Write("ERROR", null, message, args);
    public static void LogError(Exception exception, string message, params object[] args) => Write("ERROR", exception, message, args);

    private static void Write(string level, Exception exception, string message, object[] args)
    {
        var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff zzz} {level} {LogFile.WithException(exception, LogFile.Format(message, args))}";
        if (_filter != null && !_filter.IsMatch(line))
            return;
        _missionLog?.Write(line);
        _appExeLog?.Write(line);
    }
}
