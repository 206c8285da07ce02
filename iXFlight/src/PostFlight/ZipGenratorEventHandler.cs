/*
 * Builds a diagnostic zip archive for a flight plan on a worker task while the caller blocks for
 * the result text. GenerateZipFile can first run msinfo32, and it exports recent Application and
 * System event logs into the logs folder. It then writes log, GPS, config, crash-dump, project and
 * plan files into one archive, filtering GPS files by execution date and copying mission folders
 * recursively. AddAnyCrashDumpsToZip matches dump files to each mission's time window, and
 * TryGetMissionEndTime reads each end time from the tail of the mission log. Progress and
 * cancellation share one callback wrapper, and failures inside the task end as a returned message
 * instead of an exception.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using iXFlight.EventGroups;
using iXFlight.ProjectManagement;
using iXFlight.UiPostFlight;
using VelvaTo.FlightManagement.PostFlight.LogLineParsers;
using P1Infrastructure.Logging;
using Execution = iXFlight.UiPostFlight.Execution;
using System.Threading.Tasks;

namespace iXFlight.PostFlight
{
    class ZipGenratorEventHandler
    {
        /// <summary>
        /// Initialized with an empty handler so it is never null when raised.
        /// </summary>
        public event Action OnCompletion = () => { return; };
        private readonly string _logsPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)+"\\iXFlight\\Logs";
        private readonly string _gpsPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\iXFlight\\Gps";
        private readonly string _configPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\iXFlight\\Config";
        /// <summary>
        /// The constructor overwrites _logsPath, _configPath and _dmpPath, so only _gpsPath keeps
        /// its initializer value.
        /// </summary>
        private readonly string _dmpPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "\\Local\\CrashDumps");
        
        private PostFlightEventGroup _postFlightEventGroup;
        /// <summary>
        /// Receives a progress message and whether the progress count should advance.
        /// GenerateZipFile calls it through a wrapper that checks cancellation first.
        /// </summary>
        private Action<string, bool> _updateProgress;

        public ZipGenratorEventHandler(PostFlightEventGroup postFlightEventGroup, Action<string,bool> updateProgress)
        {
            _postFlightEventGroup = postFlightEventGroup;
            _updateProgress = updateProgress;
            _logsPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\iXFlight\\Logs";
            _configPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\iXFlight\\Config";
            _dmpPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\CrashDumps";
        }

        /// <summary>
        /// Generates a new zip file that contains the application logs, system
        /// information, GPS, configuration and crash dump files together with
        /// the plan's reports, settings, flight-plan files and mission data.
        /// </summary>
        /// <param name="planName">The name of the plan the zip file is generated for.</param>
        /// <param name="planFolder"> The folder of the plan on disk</param>
        /// <param name="project">The project the plan belongs to.</param>
        /// <param name="missionExecutions">The executions that were performed, whose
        /// folders are added and whose dates select the GPS files.</param>
        /// <param name="cancelCreationToken">The cancelation token used to allow interrupting
        /// the zip file creation in the middle.</param>
        public string GenerateZipFile(string planName, string planFolder, Project project, IEnumerable<Execution> missionExecutions, CancellationToken cancelCreationToken)
        {
            // Day, month and time to the second keep exports made at different seconds in separate
            // files. The year is not part of the name.
            string dateTimeString = DateTime.Now.ToString("dd-MM_HH-mm-ss");

            string zipPath = $@"{project.DocumentsCompressedFolder}\{planName} _ {dateTimeString}.zip";

            bool includeSysInfo = _postFlightEventGroup.IncludeSysInfoToZip.Data;
            // Kept as UTC calendar dates only, for comparison with the date parsed from each GPS
            // file name.
            var executionsDates = missionExecutions.Select(m => m.Time.ToDateTime(DateTimeKind.Utc).Date).ToList();
            // Set inside the task and read by the continuation. It stays empty if the task is
            // cancelled before it starts.
            var resultMsg = "";

            // Every progress step first checks the token, so a cancellation surfaces as
            // OperationCanceledException at the next step and is caught below as a cancelled
            // export.
            void UpdateProgress(string msg, bool shouldIncrement)
            {
                cancelCreationToken.ThrowIfCancellationRequested();
                _updateProgress(msg, shouldIncrement);
            }
            
            // Passing the token to StartNew cancels the task only if it has not started yet.
            // ContinueWith runs either way, and .Result blocks the caller until the work ends,
            // then returns the final message.
            return Task.Factory.StartNew(() =>
        {
            try
            {
                if (includeSysInfo)
                {
                    UpdateProgress("Generating system information...", true);
                    // An old sysinfo.txt is removed first, so the later existence check proves
                    // that this run produced one. GetFiles throws if the logs folder is missing,
                    // and the export then ends as failed.
                    var existingSysInfo = Directory.GetFiles(_logsPath).FirstOrDefault(file => Path.GetFileName(file) == "sysinfo.txt");

                        if (existingSysInfo != null)
                        {
                            File.Delete(existingSysInfo);
                        }

                        using var p = new Process();
                        var ps = new ProcessStartInfo("msinfo32 ", $"/report {_logsPath}\\sysinfo.txt");
                        p.StartInfo = ps;
                        p.Start();
                    
#pragma warning disable 618
                        // Waits up to 420000 ms, which is seven minutes. On timeout the process is
                        // killed and the export fails rather than continuing without the report.
                        if (!p.WaitForExit(420000))
                        {
                            if(!p.HasExited)
                                p.Kill();
                            UpdateProgress("Failed getting system information", true);
                            throw new Exception("system info timeout");
                        }
#pragma warning restore 618
                    UpdateProgress("Finished getting system information", true);
                }
                var logsToTakeInEvtx = new string[] { "Application", "System" };

                foreach (var evtName in logsToTakeInEvtx)
                {
                    var evtxFilePath = Path.Combine(_logsPath, $"{evtName}Log.evtx");

                    if (File.Exists(evtxFilePath))
                    {
                        File.Delete(evtxFilePath);
                    }

                    using var p = new Process();
                    // Exports events of level 1 to 3 (critical, error and warning) from the last
                    // 604800000 ms, which is seven days. The .evtx file is written into the logs
                    // folder so that it is zipped with the logs.
                    var ps = new ProcessStartInfo("wevtutil ", $@"epl {evtName} {evtxFilePath} /q:"" *[System[(Level = 1  or Level = 2 or Level = 3) and TimeCreated[timediff(@SystemTime) <= 604800000]]]""");
                    p.StartInfo = ps;
                    p.Start();
#pragma warning disable 618
                    // Each log export gets one minute, and a timeout fails the whole export.
                    if (!p.WaitForExit(60000))
                    {
                        if(!p.HasExited)
                            p.Kill();
                        UpdateProgress($"Failed getting {evtName} event log", true);
                        throw new Exception($"{evtName} event log timeout");
                    }
#pragma warning restore 618
                }

                // Listed after the exports so that the new sysinfo.txt and .evtx files are
                // included.
                string[] logFiles = null;

                if (Directory.Exists(_logsPath))
                {
                    logFiles = Directory.GetFiles(_logsPath);
                }

                //If sys-info was required I don't want to allow the export to proceed without system info
                if (includeSysInfo && logFiles != null && !logFiles.Contains($"{_logsPath}\\sysinfo.txt"))
                {
                    throw new Exception("failed saving system info");
                }

                string[] currentGpsFiles = null;

                if (Directory.Exists(_gpsPath))
                {
                    currentGpsFiles = Directory.GetFiles(_gpsPath);
                }
                
                // Create the zip 
                using (FileStream fs = new FileStream(zipPath, FileMode.OpenOrCreate))
                {
                    using (ZipArchive archive = new ZipArchive(fs, ZipArchiveMode.Update))
                    {
                        // Log files
                        if (logFiles != null )
                        {
                            UpdateProgress("Zipping log files..", true);

                            foreach (string file in logFiles)
                            {
                                // Entry names are the folder prefix plus the file name only, so
                                // subfolders of these folders are not included.
                                var zipEntry = archive.CreateEntry("Logs/" + Path.GetFileName(file));
                                WriteFileToArchive(file, zipEntry, cancelCreationToken);
                            }
                        }

                        //Add GPS files
                        if (currentGpsFiles != null)
                        {
                            UpdateProgress($"Zipping GPS files..", true);
                            
                            foreach (string file in currentGpsFiles)
                            {
                                // Keeps only GPS files dated on a day that has an execution, or
                                // files whose date cannot be parsed.
                                if (!ShouldIncludeGpsFileInZip(file, executionsDates))
                                {
                                    continue;
                                }

                                var zipEntry = archive.CreateEntry("Gps/" + Path.GetFileName(file));
                                WriteFileToArchive(file, zipEntry, cancelCreationToken);
                            }
                        }

                        // Configuration folder
                        if (Directory.Exists(_configPath))
                        {
                            UpdateProgress("Zipping configuration files..", true);

                            foreach (string file in Directory.GetFiles(_configPath))
                            {
                                var zipEntry = archive.CreateEntry("Config/" + Path.GetFileName(file));
                                WriteFileToArchive(file, zipEntry, cancelCreationToken);
                            }

                        }

                        // Crash dumps folder
                        if (Directory.Exists(_dmpPath))
                        {
                            UpdateProgress("Zipping crash dump files..", true);

                            foreach (string file in Directory.GetFiles(_dmpPath))
                            {
                                // Only dumps whose path contains iXFlight are taken. These can
                                // also match the later per-mission step, which then skips them by
                                // name.
                                if (file.Contains("iXFlight"))
                                {
                                    var zipEntry = archive.CreateEntry("CrashDumps/" + Path.GetFileName(file));
                                    WriteFileToArchive(file, zipEntry, cancelCreationToken);
                                }
                            }

                        }
                        
                        // Reports folder
                        if (Directory.Exists(project.DocumentsReportsFolder))
                        {
                            UpdateProgress("Zipping reports..", true);

                            foreach (string file in Directory.GetFiles(project.DocumentsReportsFolder))
                            {
                                var zipEntry = archive.CreateEntry("Reports/" + Path.GetFileName(file));
                                WriteFileToArchive(file, zipEntry, cancelCreationToken);
                            }
                        }

                        // Old settings folder
                        if (Directory.Exists(project.DocumentsSettingsFolder))
                        {
                            UpdateProgress("Zipping old settings..", true);

                            foreach (string file in Directory.GetFiles(project.DocumentsSettingsFolder))
                            {
                                var zipEntry = archive.CreateEntry("Settings/" + Path.GetFileName(file));
                                WriteFileToArchive(file, zipEntry, cancelCreationToken);
                            }
                        }
                        
                        // Plan folder
                        if (Directory.Exists(planFolder))
                        {
                            var planFiles = Directory.GetFiles(planFolder);

                            UpdateProgress("Zipping flight plan files..", true);
                            foreach (string file in planFiles)
                            {
                                // Zip files in the plan folder are skipped before any entry is
                                // created for them.
                                if (Path.GetExtension(file) == ".zip")
                                {
                                    continue;
                                }
                                // PDFs go into Reports beside the project reports. Every other
                                // file goes under a folder named after the plan, where the
                                // missions are also placed.
                                var folder = Path.GetExtension(file) == ".pdf" ? "Reports" : $"{planName}";
                                var zipEntry = archive.CreateEntry($"{folder}/" + Path.GetFileName(file));
                                WriteFileToArchive(file, zipEntry, cancelCreationToken);
                            }
                        }

                        // Missions folder
                        UpdateProgress("Zipping mission logs and thumbnails..", true);
                        // The last path segment of each execution folder becomes its folder name
                        // under the plan's Missions folder.
                        var missionPaths = missionExecutions.Select(m => m.FolderPath);

                        // Add all of the mission files
                        foreach(var missionPath in missionPaths)
                        {
                            var missionDesc = Path.GetFileName(missionPath);
                           
                            AddFolderTreeToArchiveRecursively(missionPath, $"{planName}/Missions/{missionDesc}/",archive, cancelCreationToken);
                        }

                        // Runs last inside the same archive, so its name check can see entries
                        // already written by the crash dump folder step.
                        AddAnyCrashDumpsToZip(archive, UpdateProgress, missionExecutions, cancelCreationToken);
                    }
                }
                resultMsg = $"Finished zipping files to {zipPath}";
                UpdateProgress(resultMsg, true);
                // Set only on success, so a cancelled or failed export leaves the previous path.
                _postFlightEventGroup.LastZipGeneratedPath.Data = zipPath;
            }
            catch (OperationCanceledException)
            {
                resultMsg = $"Canceled export data";
                // Calls the raw callback, not the wrapper, because the wrapper would throw again
                // on the cancelled token.
                _updateProgress(resultMsg, true);

                Logger.LogDebug(resultMsg);
            }
            catch (Exception ex)
            {
                resultMsg = $"Failed export data";
                _updateProgress(resultMsg, true);
                Logger.LogDebug(resultMsg, ex);
            }
        },cancelCreationToken).ContinueWith(a => resultMsg).Result;
        }

        /// <summary>
        /// Recursively adds the files and sub-folders of the given folder
        /// to the archive until it reaches all of the folder's children.
        /// </summary>
        /// <param name="folder">The folder to archive all of theit sub-elements</param>
        /// <param name="archiveEntryPath">The path IN the archive for all of the items
        /// inside this folder.</param>
        /// <param name="archive">The archive to insert the items into.</param>
        /// <param name="cancelCreationToken">The cancelation token used to allow interrupting
        /// the zip file creation in the middle.</param>
        void AddFolderTreeToArchiveRecursively(string folder, string archiveEntryPath, ZipArchive archive, CancellationToken cancelCreationToken)
        {
            // Checked before the files and again before descending, so cancellation stops the walk
            // between folders as well as between files.
            cancelCreationToken.ThrowIfCancellationRequested();

            foreach (var file in Directory.GetFiles(folder))
            {
                var entry = archive.CreateEntry(archiveEntryPath + Path.GetFileName(file));
                WriteFileToArchive(file, entry, cancelCreationToken);
            }

            cancelCreationToken.ThrowIfCancellationRequested();

            foreach (var deeperFolder in Directory.GetDirectories(folder))
            {
                var folderName = Path.GetFileName(deeperFolder);
                // The entry path grows by one folder per level. For example, folder A with
                // subfolder B under prefix P/ puts B's files at P/B/.
                AddFolderTreeToArchiveRecursively(deeperFolder, archiveEntryPath + folderName + "/", archive, cancelCreationToken);
            }
        }


        /// <summary>
        /// Fills the given entry with the given file's
        /// content.
        /// </summary>
        /// <param name="file">The file to get the content from.</param>
        /// <param name="entry">The entry to write the content into.</param>
        /// <param name="cancelCreationToken">The cancelation token used to allow interrupting
        /// the zip file creation in the middle.</param>
        void WriteFileToArchive(string file, ZipArchiveEntry entry, CancellationToken cancelCreationToken)
        {
            // This check is outside the try, so it is the one that propagates cancellation.
            // Failures inside the try, including a cancelled copy, are only logged, and the export
            // continues.
            cancelCreationToken.ThrowIfCancellationRequested();
            try
            {
                // Not including actual zip files recursively
                if (Path.GetExtension(file) == ".zip")
                {
                    return;
                }
                // ReadWrite sharing lets the copy read files that another process still holds open
                // for writing.
                using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (Stream outStream = entry.Open())
                    {
                        // Wait blocks until the copy finishes, so the entry stream is not disposed
                        // in the middle of the copy.
                        fs.CopyToAsync(outStream,cancelCreationToken).Wait();
                    }
                }
            }
            catch(Exception e)
            {
                Logger.LogDebug(e.Message);
            }
        }
        
        /// <summary>
        /// Search pattern for dump files in the local CrashDumps folder.
        /// </summary>
        public static string wepFilePattern = "iXFlightPro.exe.*.dmp";
        private void AddAnyCrashDumpsToZip(ZipArchive archive, Action<string, bool> progressUpdate, IEnumerable<Execution> missionExecutions, CancellationToken cancelCreationToken)
        {
            DirectoryInfo di = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CrashDumps"));

            // The return on empty executions also protects First() in GetEarliestMissionExecution.
            if (!di.Exists || !missionExecutions.Any())
            {
                return;
            }

            var files = di.GetFiles(wepFilePattern);

            var oldestMissionTime = GetEarliestMissionExecution(missionExecutions).Time.ToDateTime(DateTimeKind.Local);

            //Get all the relevant dump files - those that were created since the earliest mission
            var relevantDumpFiles = files.Where(f => f.CreationTime > oldestMissionTime);

            if (!relevantDumpFiles.Any())
            {
                return;
            }


            Logger.LogDebug($"Found {relevantDumpFiles.Count()} crash dump file{(relevantDumpFiles.Count()== 1 ? "" : "s")}");
            
            // Only this call advances progress. The per-mission and per-file calls pass false,
            // which refreshes the message and checks cancellation.
            progressUpdate("Zipping Crash-dump reports...", true); 
            foreach (var mission in missionExecutions)
            {
                progressUpdate("Zipping Crash-dump reports...", false);
                var startTime = mission.Time.ToDateTime(DateTimeKind.Local);

                // Missions without a readable end time are skipped rather than matched to an
                // open-ended window.
                var endTime = TryGetMissionEndTime(mission);

                if (endTime == null)
                {
                    Logger.LogWarning("Zip file mission export: could not find the mission end time for: " + mission.FolderPath);
                    Logger.LogWarning("Skipping search for crash dumps for: " + mission.FolderPath);
                    continue;
                }

                // A dump whose time falls within two overlapping missions is matched to both but
                // gets only one entry.
                var missionDumpFiles = relevantDumpFiles.Where(f => startTime <= f.CreationTime && (f.CreationTime <= endTime));

                if (!missionDumpFiles.Any())
                {
                    continue;
                }

                Logger.LogDebug($"Adding {missionDumpFiles.Count()} mission crash dump{(missionDumpFiles.Count() ==1 ? "" : "s")} to zip file...");
                //Add these crash dumps to the zip inside a folder in the root folder named CrashDumps
                foreach (var file in missionDumpFiles)
                {
                    progressUpdate("Zipping Crash-dump reports...", false);
                    // Skips names that are already present, whether they came from an earlier
                    // mission or from the crash dump folder step.
                    if (archive.GetEntry("CrashDumps/" + file.Name) != null)
                    {
                        continue;
                    }
                    var entry = archive.CreateEntry("CrashDumps/" + file.Name);
                    WriteFileToArchive(file.FullName, entry, cancelCreationToken);
                }
            }
        }

        private Execution GetEarliestMissionExecution(IEnumerable<Execution> missions)
        {
            // Orders by local time. Callers must pass at least one execution, because First throws
            // on an empty sequence.
            return missions.OrderBy(m=>m.Time.ToDateTime(DateTimeKind.Local)).First();   
        }

        private DateTime? TryGetMissionEndTime(Execution mission)
        {
            // Uses the first file whose name contains Mission. If there is none, no end time can
            // be found.
            var fixedWingT01 = Directory.GetFiles(mission.FolderPath, "*Mission*").FirstOrDefault();

            if (fixedWingT01 == null)
            {
                return null;
            }

            using var missionParser = new MissionExecutionLogLineParser(mission.FolderPath);

            missionParser.ManualDateSetting = mission.Time.ToDateTime(DateTimeKind.Utc);
            

            using FileStream fs = new FileStream(fixedWingT01, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

            // Reading starts at the end of the file, past any trailing line break, so the first
            // line read is the last line of the log.
            BackwardsLineReading.SkipTrailingCRLF(fs);

            DateTime? firstParsedTime = null;

            int numOfLines = 0;

            // At most ten lines from the end are examined, blank lines included.
            while (BackwardsLineReading.SeekBackwardsUntilCRLF(fs) && numOfLines < 10)
            {
                using StreamReader reader = new StreamReader(fs, Encoding.Default, true, -1, true);
                
                var backStreamPosition = fs.Position;
                
                var line = reader.ReadLine();
                numOfLines++;
                // Moves to one byte before this line's start so that the next backwards seek finds
                // the previous line.
                fs.Position = backStreamPosition - 1;
                if (string.IsNullOrEmpty(line))
                {
                    continue;
                }

                if (!missionParser.Parse(line))
                {
                    continue;
                }

                // An EndMission line wins outright. Otherwise the time of the last parsed line in
                // the file, which is the first one met going backwards, is kept as a fallback.
                if (missionParser.Type == MissionExecutionLogLineParser.LineType.EndMission)
                {
                    return missionParser.LogLineTime;
                }
                else
                {
                    firstParsedTime ??= missionParser.LogLineTime;
                }
            }

            // Null when none of the examined lines parsed.
            return firstParsedTime;
        }

        private bool ShouldIncludeGpsFileInZip(string file, List<DateTime> executionsDates)
        {
            try
            {
                // The date is the second space-separated part of the file name and must read as
                // year-month-day. A name with fewer parts or another format throws and is handled
                // below.
                var flightDate = DateTime.ParseExact(Path.GetFileName(file).Split(" ")[1] ?? "", "yyyy-MM-dd", null);
                return executionsDates.Contains(flightDate.Date);
            }
            catch (Exception e)
            {
                Logger.LogError($"ZipGeneratorEventHandler: couldn't parse date of GPS T04 file. Will include the file in any case. " + e.Message);
            }

            // A file whose name cannot be parsed is included rather than dropped.
            return true;
        }
    }
}
