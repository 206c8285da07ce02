// Replaces the missing P1Infrastructure.Logging.ExifApplicationLog: a log file with a header line
// (CSV logs such as camera temperatures) that can be paused and resumed by its file path while the
// program rewrites that file.
using System.IO;
namespace P1Infrastructure.Logging;

public class ExifApplicationLog : ApplicationLog
{
    public ExifApplicationLog(string name, string folder, string fileName, string header)
        : base(name, folder, fileName, header, false, false, null)
    {
    }

    public static void Terminate(string path) => Find(path)?.Pause();

    public static void Continue(string path) => Find(path)?.Resume();

    private static ApplicationLog Find(string path)
    {
        var full = Path.GetFullPath(path);
        return Logs.Values.FirstOrDefault(l => l is ExifApplicationLog && Path.GetFullPath(l.LogFilePath) == full);
    }
}
