/*
 * Gathers diagnostics into a zip in the application's diagnostics folder on a background task.
 * First, wevtutil exports recent critical, error and warning entries of the Application and System
 * event logs into the debug log folder. Then every file in that folder and in the config folder is
 * copied into the archive, and Explorer is opened on the diagnostics folder. The three folders are
 * read from the running App object once, and a static flag lets only one export run at a time.
 * Failures go to the debug log rather than being thrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using P1Infrastructure.Logging;

namespace iXFlight.Diagnostics
{
    internal class DiagnosticLogsExport
    {
        private static readonly string _logsPath;
        private static readonly string _configPath;
        private static readonly string _diagnosticsPath;
        private static bool _isRunning;
        /// <summary>
        /// Runs before the first use of the class, on the caller's thread, so App must already be
        /// the current WPF application; the folders stay fixed for the rest of the process.
        /// </summary>
        static DiagnosticLogsExport()
        {
            _logsPath = ((App) System.Windows.Application.Current).DebugLogFolder;
            _configPath = ((App) System.Windows.Application.Current).ConfigFolder;
            _diagnosticsPath = ((App)  System.Windows.Application.Current).Diagnostics;
        }

        public static void ExportLogs()
        {
            // A second call while an export is in progress returns at once. The flag is cleared in
            // the finally block, so an export that throws still allows a later one.
            if (_isRunning)
            {
                return;
            }

            _isRunning = true;

            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    Logger.LogDebug("DiagnosticsLogsExport: start creating zip file");

                    // Day-month and time to the second, so each second of starting time gives its
                    // own archive name.
                    var now = DateTime.Now.ToString("dd-MM_HH-mm-ss");
                    var archivePath = _diagnosticsPath + $"\\Diagnostics_{now}.zip";
                    var sourcesDir = new[] { "Application", "System" };

                    foreach (var logFile in sourcesDir)
                    {
                        // The exports are written into the log folder itself, so the folder sweep
                        // below picks them up. Any earlier export is removed first so wevtutil
                        // writes a fresh file.
                        var logFilePath = Path.Combine(_logsPath, logFile + "Log.evtx");
                        if (File.Exists(logFilePath))
                        {
                            File.Delete(logFilePath);
                        }

                        using (var process = new Process())
                        {
                            // The query keeps levels 1 to 3 (critical, error, warning) no older
                            // than 604800000 ms, which is 7 × 24 × 3600 × 1000, one week.
                            var startInfo = new ProcessStartInfo("wevtutil ", $"epl {logFile} \"{logFilePath}\" /q:\" *[System[(Level = 1  or Level = 2 or Level = 3) and TimeCreated[timediff(@SystemTime) <= 604800000]]]\"");
                            process.StartInfo = startInfo;
                            process.Start();
                            const int exitDelay = 1 * 1000 * 60; //1min
                            // After 60000 ms the process is killed and only a debug line records
                            // it. The loop moves on, so that log may be absent or partial in the
                            // archive.
                            if (!process.WaitForExit(exitDelay))
                            {
                                if (!process.HasExited)
                                {
                                    process.Kill();
                                }
                                Logger.LogDebug($"DiagnosticsLogsExport: failed exporting EventViewer logs. waited for {exitDelay}ms");
                            }
                        }
                    }

                    string[] logs = null;
                    if (Directory.Exists(_logsPath))
                    {
                        // Only top-level files are collected; subfolders are not archived.
                        logs = Directory.GetFiles(_logsPath);
                    }

                    using (var zip = new FileStream(archivePath, FileMode.OpenOrCreate))
                    using (var zipArchive = new ZipArchive(zip, ZipArchiveMode.Update))
                    {
                        if (logs != null)
                        {
                            foreach (var file in logs)
                            {
                                // Entries are grouped under Logs/ and Config/ and named by file
                                // name only.
                                var entry = zipArchive.CreateEntry("Logs/" + Path.GetFileName(file));
                                WriteFileToArchive(file, entry);
                            }
                        }

                        if (Directory.Exists(_configPath))
                        {
                            foreach (var file in Directory.GetFiles(_configPath))
                            {
                                var entry = zipArchive.CreateEntry("Config/" + Path.GetFileName(file));
                                WriteFileToArchive(file, entry);
                            }
                        }
                        Process.Start("explorer.exe", new[] { _diagnosticsPath });
                    }

                    
                }
                catch (Exception ex)
                {
                    Logger.LogDebug("DiagnosticsLogsExport: failed creating zip file. "+ ex.Message);
                }
                finally
                {
                    _isRunning = false;
                }
            });
        }

        private static void WriteFileToArchive(string file, ZipArchiveEntry entry)
        {
            try
            {
                // Archives found in the source folders are not copied; the caller has already
                // created their entry, which stays empty.
                if (Path.GetExtension(file) == ".zip")
                {
                    return;
                }

                // FileShare.ReadWrite allows reading files that another writer still holds open.
                // An error on one file is logged and the caller goes on with the rest.
                using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var entryStream = entry.Open())
                    stream.CopyTo(entryStream);
            }
            catch(Exception e)
            {
                Logger.LogDebug(e.Message);
            }
        }
    }
}
