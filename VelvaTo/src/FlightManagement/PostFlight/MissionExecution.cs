/*
 * Builds a post-flight record of one mission plan from one or more log folders. It reads each
 * folder's camera system file, then parses execution logs and image logs in parallel into
 * flight-line statistics, captured images, marked-bad and missed captures, and mission start and
 * end times. Image logs produce LoggedLine runs; after both parsers finish, each run is paired
 * with the line statistics whose line id matches and whose start lies within 30 seconds of the
 * run's first image. Folders can later be added or dropped through UpdateExecutionsList, which
 * parses only new folders and strips the data tied to dropped ones, while cameras met in image
 * logs are merged into one shared CameraSystemConfiguration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using VelvaTo.CameraSystem;
using VelvaTo.FlightManagement.PostFlight.LogLineParsers;
using P1Infrastructure.Logging;
using static VelvaTo.FlightManagement.PostFlight.LogLineParsers.BasicLogLineParser;

namespace VelvaTo.FlightManagement.PostFlight
{
    /// <summary>
    /// Only the two parsing tasks inside AddExecutions run concurrently; every other method runs on
    /// the calling thread and reads or changes the collections directly.
    /// </summary>
    public class MissionExecution
    {
        /// <summary>
        /// GPS times are appended, with the log file they come from, as StartMission and
        /// EndMission lines are parsed. They are removed with the log folder that holds the file.
        /// </summary>
        private List<(string LogFile, Time Time)> _starts = new(), _ends = new();
        /// <summary>
        /// Folders currently included. It grows in AddExecutions and shrinks in RemoveExecustions,
        /// and DeleteFolders deletes exactly these.
        /// </summary>
        private List<string> _logFolders;
        /// <summary>
        /// Line statistics from execution logs. Each missions task replaces it with an empty list,
        /// so when CombineLinesWithInfo reads it, it holds only the folders of the latest
        /// AddExecutions call.
        /// </summary>
        private List<LoggedLineInfo> _loggedLinesInfo;
        /// <summary>
        /// Replaced on every AddExecutions call; its token is passed to both parsing tasks.
        /// </summary>
        private CancellationTokenSource _cancelAddExecutions;
        /// <summary>
        /// Cameras met in image logs that no camera of CameraSystemConfiguration matched by Id and
        /// Name. They wait here until AddNewCameraConfigurations moves them into the system at the
        /// end of the images task.
        /// </summary>
        private List<CameraConfiguration> _cameraConfigurations;
        /// <summary>
        /// The name becomes PlanName and the given folders are parsed at once, so construction
        /// blocks until both parsing tasks finish; the collections are created first because
        /// parsing writes into them straight away.
        /// </summary>
        public MissionExecution(string name, List<string> logFolders)
        {
            InitProps();
            PlanName = name;
            _logFolders = new List<string>();
            _cameraConfigurations = new List<CameraConfiguration>();

            AddExecutions(logFolders);
        }

        /// <summary>
        /// Compares the given folder list with _logFolders by exact string match: folders only in
        /// the argument are parsed, folders only in _logFolders are dropped. For example, current
        /// {A, B} and argument {B, C} parses C and removes A, and B is left untouched.
        /// </summary>
        public void UpdateExecutionsList(List<string> logFolders)
        {
            // make a list of new mission executions logs
            var newLogFolders = new List<string>();
            foreach (var folder in logFolders)
            {
                if(!_logFolders.Contains(folder))
                    newLogFolders.Add(folder);
            }

            // make a list of old mission executions logs
            var logFoldersToRemove = new List<string>();
            foreach (var folder in _logFolders)
            {
                if(!logFolders.Contains(folder))
                    logFoldersToRemove.Add(folder);
            }

            // Only lines, captures, starts and ends tied to a removed folder are taken out. Already
            // attached line info is kept.
            AddExecutions(newLogFolders);
            // Runs after AddExecutions, so the CombineLinesWithInfo of that call still sees lines
            // whose images are removed here; lines emptied this way are dropped by the next
            // CombineLinesWithInfo.
            RemoveExecustions(logFoldersToRemove);
        }

        /// <summary>
        /// Delete the folders of the mission executions from disk
        /// </summary>
        /// <returns>Always returns true; failures are logged</returns>
        public bool DeleteFolders()
        {
            // A single try wraps the loop, so the first folder that fails to delete ends it and
            // the folders after it are not attempted.
            try
            {
                foreach (var folder in _logFolders)
                {
                    // Passing true deletes the folder together with all its files and subfolders.
                    Directory.Delete(folder, true);
                }
            }
            catch (Exception e)
            {
                Logger.LogError($"MissionExecution {PlanName} - Failed Deleting log folders. {e.Message}");
            }
            return true;
        }
        public string PlanName { get; private set; }

        /// <summary>
        /// The first entry in insertion order that is not Time.Unknown; with no such entry the
        /// result is the default value of Time.
        /// </summary>
        public Time ExecutionStart => _starts.Select(s => s.Time).FirstOrDefault((i) => !i.Equals(Time.Unknown));
        /// <summary>
        /// Mirrors ExecutionStart from the other end: the last known end added, so with several
        /// logs it is the end from the file parsed last.
        /// </summary>
        public Time ExecutionEnd => _ends.Select(e => e.Time).LastOrDefault((i) => !i.Equals(Time.Unknown));

        /// <summary>
        /// Every image parsed so far keyed by UniqueId, including captures marked bad in execution
        /// logs. Both parsing tasks write it, each under a lock on this dictionary.
        /// </summary>
        public Dictionary<string, LoggedImage> LoggedImages { get; private set; }
        /// <summary>
        /// Missed captures keyed by UniqueId, filled only by the execution-log task;
        /// CorrectMissedImages removes those that an image log shows as Good.
        /// </summary>
        public Dictionary<string, LoggedImage> MissedCaptures { get; private set; }
        /// <summary>
        /// Runs of consecutive images of one line number, in the order the image logs produced
        /// them.
        /// </summary>
        public List<LoggedLine> LoggedLines { get; private set; }
        /// <summary>
        /// Runs that found no line statistics and hold a single NumInLine value, moved here out of
        /// LoggedLines. Nothing in this class clears it, so it accumulates across AddExecutions
        /// calls.
        /// </summary>
        public List<LoggedLine> LoggedLinesWithoutInfo { get; private set; }
        /// <summary>
        /// Set by ParseCameraSystem: null until the first folder is read, and replaced by a
        /// "Generic" system when reading any folder's file fails.
        /// </summary>
        public CameraSystemConfiguration CameraSystemConfiguration { get; private set; }

        /// <summary>
        /// Called only from the constructor, so these collections keep the same instances for the
        /// life of the object.
        /// </summary>
        private void InitProps()
        {
            LoggedImages = new Dictionary<string, LoggedImage>();
            MissedCaptures = new Dictionary<string, LoggedImage>();
            LoggedLines = new List<LoggedLine>();
            LoggedLinesWithoutInfo = new List<LoggedLine>();
        }

        /// <summary>
        /// The two log kinds are parsed in parallel and both tasks are awaited before merging.
        /// CombineLinesWithInfo needs both the image lines and _loggedLinesInfo. Both tasks write
        /// to LoggedImages, which is a plain Dictionary, so both lock it to write.
        /// </summary>
        private void AddExecutions(List<string> logFolders)
        {
            // Folders are recorded before parsing, so a folder whose logs fail to parse still
            // counts as included and is removed or deleted with the others.
            _logFolders.AddRange(logFolders);
            _cancelAddExecutions = new CancellationTokenSource();
            var options = new ParallelOptions()
            {
                CancellationToken = _cancelAddExecutions.Token,
                MaxDegreeOfParallelism = Environment.ProcessorCount
            };

            // Runs on the calling thread before the tasks start, because
            // MatchImageAndCameraConfigurationOfASystem in the images task reads
            // CameraSystemConfiguration.
            foreach (var folder in logFolders)
            {
                ParseCameraSystem(folder);
            }

            var missionsTask = new Task(() =>
            {
                // Only this task writes _loggedLinesInfo, so no lock is taken for it.
                _loggedLinesInfo = new List<LoggedLineInfo>();
                var w = new System.Diagnostics.Stopwatch();
                w.Start();
                // Each file comes with the date taken from its folder name, or DateTime.MinValue
                // when the name does not match, which sends ParseMissionExecutionLog to its
                // fallback date parse.
                foreach (var logFile in FindAllMissionLogs(logFolders))
                {
                    ParseMissionExecutionLog(logFile.Item1, logFile.Item2);
                }
                w.Stop();
                Logger.LogDebug($"missionsTask took {w.ElapsedMilliseconds}ms");

            }, _cancelAddExecutions.Token);

            var imagesTask = new Task(() =>
            {
                var w = new System.Diagnostics.Stopwatch();
                w.Start();
                foreach (var logFile in FindAllImageLogs(logFolders))
                {
                    ParseImageLog(logFile.Item1, logFile.Item2, logFile.Item3);
                }
                w.Stop();

                // Called inside the task after all image logs are read, so pending cameras join
                // the system once per AddExecutions call.
                AddNewCameraConfigurations();
                Logger.LogDebug($"imagesTask took {w.ElapsedMilliseconds}ms");
            }, _cancelAddExecutions.Token);

            missionsTask.Start();
            imagesTask.Start();
            // Parsing errors inside a log are caught and logged by the parse methods; an error
            // while listing a folder's files faults its task, and WaitAll then throws.
            Task.WaitAll(new[] {missionsTask, imagesTask});
            // Needs both tasks done: the lines come from the images task and their statistics from
            // the missions task.
            CombineLinesWithInfo();
            // Runs last so that good images from image logs are already in LoggedImages when
            // missed captures are checked against them.
            CorrectMissedImages();
        }

        /// <summary>
        /// Clearing the list after the move keeps the same pending entries from being added again
        /// on the next call.
        /// </summary>
        private void AddNewCameraConfigurations()
        {
            if (_cameraConfigurations.Any())
            {
                CameraSystemConfiguration.AddCameras(_cameraConfigurations);
                _cameraConfigurations.Clear();
            }
        }

        /// <summary>
        /// Strips everything tied to the given folders: their paths, start and end times recorded
        /// from a log file in one of them, and images whose MissionFolder is one of them, from
        /// LoggedImages, from each line and from MissedCaptures. The cameras those images used are
        /// then removed from the system.
        /// </summary>
        private void RemoveExecustions(List<string> logFolders)
        {
            // remove the folder paths from the mission executions
            foreach (var folder in logFolders)
            {
                _logFolders.Remove(folder);
            }
            // Starts and ends are matched to folders through the directory part of the log file
            // path they were recorded with.
            _starts.RemoveAll(s => logFolders.Contains(Path.GetDirectoryName(s.LogFile)));
            _ends.RemoveAll(e => logFolders.Contains(Path.GetDirectoryName(e.LogFile)));

            // remove the images from the dictionary
            var camerasToRemove = new List<CameraConfiguration>();
            RemoveImagesFromDictionary(LoggedImages, img => logFolders.Contains(img.MissionFolder), ref camerasToRemove);
            // Lines stay in LoggedLines even when emptied; CombineLinesWithInfo drops empty lines
            // on its next run.
            LoggedLines.ForEach((line) => RemoveImagesFromDictionary(line.Images, img => logFolders.Contains(img.MissionFolder), ref camerasToRemove));
            RemoveImagesFromDictionary(MissedCaptures, (img) => logFolders.Contains(img.MissionFolder), ref camerasToRemove);
            RemoveCamerasFromCameraSystem(camerasToRemove);
        }

        /// <summary>
        /// Works in two passes: matching images are collected first and removed afterwards, because
        /// removing from a Dictionary while enumerating its Values throws. Entries are removed by
        /// UniqueId, the key every add in this class uses. Each camera of a removed image is added
        /// to camerasToRemove once.
        /// </summary>
        private void RemoveImagesFromDictionary(Dictionary<string, LoggedImage> imageDictionary, Func<LoggedImage, bool> removalPredicate, ref List<CameraConfiguration> camerasToRemove)
        {
            var imagesToRemove = new List<LoggedImage>();
            foreach (var image in imageDictionary.Values)
            {
                if (removalPredicate(image))
                {
                    imagesToRemove.Add(image);
                    if (!camerasToRemove.Contains(image.CameraConfiguration))
                        camerasToRemove.Add(image.CameraConfiguration);
                }
            }
            foreach (var image in imagesToRemove)
            {
                imageDictionary.Remove(image.UniqueId);
            }
        }

        /// <summary>
        /// Removes each camera collected by RemoveExecustions from the shared system.
        /// </summary>
        private void RemoveCamerasFromCameraSystem(List<CameraConfiguration> camerasToRemove)
        {
            foreach (var cam in camerasToRemove)
            {
                CameraSystemConfiguration.RemoveCamera(cam);
            }
        }

        /// <summary>
        /// Reads the timestamp from a folder named "Mission " followed by a time in the pattern
        /// yyyy-MM-dd HH.mm.ss; Substring(8) skips that eight-character prefix. Any other name, or
        /// one with extra text after the time, gives DateTime.MinValue, which equals
        /// default(DateTime) and so selects the fallback date parse in both parse methods.
        /// </summary>
        private static DateTime GetMissionTime(string missionFolder)
        {
            var missionFolderName = Path.GetFileName(missionFolder);
            if (missionFolderName.StartsWith("Mission ") && DateTime.TryParseExact(missionFolderName.Substring(8), "yyyy-MM-dd HH.mm.ss", null, System.Globalization.DateTimeStyles.None, out var date))
            {
                return date;
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// Lists, for each non-null folder, the top-level files whose full path contains
        /// "ExecutionLog", each paired with the folder's mission time. Subfolders are not searched,
        /// and a missing folder makes GetFiles throw.
        /// </summary>
        private List<Tuple<string, DateTime>> FindAllMissionLogs(List<string> logsFolders)
        {
            var logFiles = new List<Tuple<string, DateTime>>();
            foreach (var logFolder in logsFolders)
            {
                if (logFolder != null)
                {
                    var date = GetMissionTime(logFolder);

                    var files = Directory.GetFiles(logFolder);
                    var logs = new List<string>(files);
                    foreach (var file in logs)
                    {
                        if (file.Contains("ExecutionLog"))
                        {
                            logFiles.Add(Tuple.Create(file, date));
                        }
                    }
                }
            }

            return logFiles;
        }
        /// <summary>
        /// Same search as FindAllMissionLogs for paths containing "ImageLog", also returning the
        /// folder, which ParseImageLog hands to its parser.
        /// </summary>
        private List<Tuple<string, string, DateTime>> FindAllImageLogs(List<string> logsFolders)
        {
            var logFiles = new List<Tuple<string, string, DateTime>>();
            foreach (var logFolder in logsFolders)
            {
                if (logFolder != null)
                {
                    var date = GetMissionTime(logFolder);

                    var logs = new List<string>(Directory.GetFiles(logFolder));
                    foreach (var log in logs)
                    {
                        if (log.Contains("ImageLog"))
                            logFiles.Add(Tuple.Create(log, logFolder, date));
                    }
                }
            }

            return logFiles;
        }

        private void CorrectMissedImages()
        {
            var missedImages = new List<LoggedImage>(MissedCaptures.Values);
            foreach (var missed in missedImages)
            {
                if (missed != null && LoggedImages.Values.FirstOrDefault((img) => img.LineNum == missed.LineNum && img.NumInLine == missed.NumInLine && img.State == LoggedImageState.Good) != null)
                {
                    MissedCaptures.Remove(missed.UniqueId);
                    continue;
                }
            }
        }

        /// <summary>
        /// Pairs each image run with its line statistics and sets aside runs that found none. Lines
        /// left empty, for instance by RemoveExecustions, are dropped first because the pairing
        /// reads each line's first image.
        /// </summary>
        private void CombineLinesWithInfo()
        {
            var emptyLines = LoggedLines.Where((l) => !l.Images.Any()).ToList();
            foreach (var emptyLine in emptyLines)
            {
                LoggedLines.Remove(emptyLine);
            }
            foreach (var loggedLine in LoggedLines)
            {
                // Time of the image the dictionary yields first, used as the reference for
                // matching statistics.
                var startTime = loggedLine.Images.First().Value.Time;
                // A candidate has the same line id and a start within 30 seconds of that image, as
                // judged by AreTimesClose.
                var owners = _loggedLinesInfo.Where(i => i.Id == loggedLine.LineNumber && AreTimesClose(i.Start, startTime)).ToList();
                // With several candidates nothing is attached, and the line keeps any Info it
                // already had.
                if (owners.Count() > 1)
                {
                    Logger.LogWarning($"MissionExecution: more than one info for line {loggedLine.LineNumber} at {startTime:G}");
                }
                else if (owners.Count() == 1)
                {
                    // The statistics' Start and End are overwritten with the first and last image
                    // times, so after pairing they describe the images rather than the log's line
                    // markers.
                    loggedLine.Info = owners[0];
                    loggedLine.Info.Start = loggedLine.Images.First().Value.Time;
                    loggedLine.Info.End = loggedLine.Images.Last().Value.Time;
                }
                else
                {
                    Logger.LogWarning($"MissionExecution: didn't find info for line {loggedLine.LineNumber} at {startTime:G}");

                    // this could be the case of a transit line, there is no info about start and end time for the line
                    // so we can just make sure this line includes more than one image, this way it won't be a transit line but rather a missed line
                    if (loggedLine.Images.Values.GroupBy((img) => img.NumInLine).Count() == 1)
                    {
                        LoggedLinesWithoutInfo.Add(loggedLine);
                    }
                }
            }

            // Done after the loop, since removing from LoggedLines while enumerating it would
            // throw.
            foreach (var lineWithoutInfo in LoggedLinesWithoutInfo)
            {
                LoggedLines.Remove(lineWithoutInfo);
            }
        }

        /// <summary>
        /// Loads CameraSystem.json from the folder. The first successful load becomes
        /// CameraSystemConfiguration, and a later folder with the same Name is ignored. A different
        /// Name, a missing or unreadable file, or any other error is logged and ends in
        /// CreateGenericCameraSystem.
        /// </summary>
        private void ParseCameraSystem(string folder)
        {
            try
            {
                var path = Path.Combine(folder, "CameraSystem.json");

                var cameraSystemConfiguration = JsonSerializer.Deserialize<CameraSystemConfiguration>(File.ReadAllText(path));
                if (CameraSystemConfiguration == null)
                {
                    CameraSystemConfiguration = cameraSystemConfiguration;
                    Logger.LogDebug("MissionExecution: parsed camera system: " + CameraSystemConfiguration.Name);
                }
                else if (cameraSystemConfiguration != null && CameraSystemConfiguration.Name != cameraSystemConfiguration.Name)
                {
                    Logger.LogWarning("MissionExecution: found 2 different camera system for the same mission execution. " +
                                      CameraSystemConfiguration.Name + " and " + cameraSystemConfiguration.Name);
                    // Thrown so that the catch below switches to the generic system.
                    throw new Exception("found more than one camera system");
                }
            }
            catch (Exception e)
            {
                Logger.LogWarning("MissionExecution: failed parsing camera system configuration. " + e.Message);
                CreateGenericCameraSystem();
            }
        }

        /// <summary>
        /// Replaces the system with an empty one named "Generic", copies over the cameras of the
        /// previous system if there was one, and resets the pending camera list.
        /// </summary>
        private void CreateGenericCameraSystem()
        {
            List<CameraConfiguration> cameras = null;
            if (CameraSystemConfiguration != null)
            {
                // ToList takes a copy before the old system is replaced.
                cameras = CameraSystemConfiguration.Cameras.ToList();
            }

            CameraSystemConfiguration = new CameraSystemConfiguration
            {
                Name = "Generic"
            };

            _cameraConfigurations = new List<CameraConfiguration>();

            if (cameras != null)
            {
                CameraSystemConfiguration.AddCameras(cameras);
            }
        }

        /// <summary>
        /// Reads an image log line by line and files each parsed image with a nonzero LineNum into
        /// LoggedImages and into a LoggedLine run. An already known UniqueId arriving with a new
        /// State only has its state updated. Runs are split per line number and numbered by pass
        /// within this file.
        /// </summary>
        private void ParseImageLog(string logFile, string folder, DateTime date = default(DateTime))
        {
            Logger.LogDebug("Start parsing image logs");
            try
            {
                using (var parser = new ImageLogLineParser(folder))
                {
                    // A known folder date is given to the parser. Otherwise the folder name minus
                    // its first eight characters is tried with a GMT offset pattern and only the
                    // date part is kept; a failed parse leaves DateTime.MinValue, and a name
                    // shorter than eight characters throws and is caught.
                    if (date != default(DateTime))
                    {
                        parser.ManualDateSetting = date;
                    }
                    else
                    {
                        try
                        {
                            DateTime.TryParseExact(Path.GetFileName(folder).Remove(0, 8), "yyyy-MM-dd HH.mm.ss 'GMT'zzzz", null, System.Globalization.DateTimeStyles.None, out DateTime parsedDate);
                            parser.ManualDateSetting = parsedDate.Date;
                        }
                        catch (Exception) // not mandatory - so if fails, don't panic
                        {
                            Logger.LogDebug("MissionExecution: could not parse date for image log parser");
                        }
                    }

                    // Pass counts per line number, local to this file, so passes restart at 1 for
                    // each image log.
                    var linesPasses = new Dictionary<int, int>();
                    var pass = 1;
                    foreach (var line in File.ReadAllLines(logFile))
                    {
                        // The lock statement is the body of this if, so only parsed images with a
                        // nonzero line number take the lock.
                        if (parser.Parse(line) && parser.Image.LineNum != 0)
                        lock (LoggedImages)
                        {
                            if (LoggedImages.ContainsKey(parser.Image.UniqueId))
                            {
                                var loggedImage = LoggedImages[parser.Image.UniqueId];

                                // if the image was already logged with a different state - update its state.
                                if (loggedImage != null && loggedImage.State != parser.Image.State)
                                {
                                    loggedImage.State = parser.Image.State;
                                    continue;
                                }
                            }

                            // Gives the image the shared camera instance before the run check
                            // below compares camera Ids.
                            MatchImageAndCameraConfigurationOfASystem(parser.Image);

                            // Only the most recent run can be extended; pass starts as its pass
                            // and is replaced below when a new run begins.
                            var restLine = LoggedLines.LastOrDefault();
                            if (restLine != null)
                            {
                                pass = restLine.LinePass;
                            }
                            if (restLine == null || restLine.LineNumber != parser.Image.LineNum ||
                                (restLine.Images.Any() &&
                                 Math.Abs((restLine.Images.Last().Value.Time.ToDateTime(DateTimeKind.Utc) -
                                           parser.Image.Time.ToDateTime(DateTimeKind.Utc)).TotalSeconds) > 25) ||
                                (restLine.Images.Any() &&
                                 restLine.Images.Values.Any(i =>
                                     i.NumInLine == parser.Image.NumInLine &&
                                     i.CameraConfiguration.Id == parser.Image.CameraConfiguration.Id)))
                            {
                                if (linesPasses.ContainsKey(parser.Image.LineNum))
                                {
                                    ++linesPasses[parser.Image.LineNum];
                                    pass = linesPasses[parser.Image.LineNum];
                                }
                                else
                                {
                                    linesPasses.Add(parser.Image.LineNum, 1);
                                    pass = 1;
                                }

                                restLine = new LoggedLine(parser.Image.LineNum, pass);
                                LoggedLines.Add(restLine);
                            }

                            restLine.Images.Add(parser.Image.UniqueId, parser.Image);
                            LoggedImages.Add(parser.Image.UniqueId, parser.Image);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, even one raised by a single line, ends the parse of the whole
                // file; images already added stay.
                Logger.LogWarning("Mission execution could not add image. " + e.Message);
            }
        }

        /// <summary>
        /// Makes images share camera objects. A system camera with the same Id and Name is
        /// preferred and receives the image's hardware settings if it has none; otherwise a pending
        /// camera with the same Id is used; otherwise the image's own camera becomes a new pending
        /// camera with the system set as its parent.
        /// </summary>
        private void MatchImageAndCameraConfigurationOfASystem(LoggedImage loggedImage)
        {
            var cameraConfiguration = CameraSystemConfiguration.Cameras.FirstOrDefault(cam =>
                cam.Id == loggedImage.CameraConfiguration.Id && cam.Name == loggedImage.CameraConfiguration.Name);
            if (cameraConfiguration != null)
            {
                if (cameraConfiguration.HwCameraConfiguration == null)
                {
                    cameraConfiguration.HwCameraConfiguration = loggedImage.CameraConfiguration.HwCameraConfiguration;
                }

                loggedImage.CameraConfiguration = cameraConfiguration;
                return;
            }

            cameraConfiguration = _cameraConfigurations.FirstOrDefault(cam => cam.Id == loggedImage.CameraConfiguration.Id);
            if (cameraConfiguration != null)
            {
                loggedImage.CameraConfiguration = cameraConfiguration;
                return;
            }

            _cameraConfigurations.Add(loggedImage.CameraConfiguration);
            loggedImage.CameraConfiguration.SetParentCameraSystem(CameraSystemConfiguration);
        }

        /// <summary>
        /// Reads one execution log as a stream of typed lines, keeping one open line statistic that
        /// collects samples until the next line start or the mission end. StartMission and
        /// EndMission times go to _starts and _ends with this path, and marked-bad and missed
        /// captures go to LoggedImages and MissedCaptures.
        /// </summary>
        private void ParseMissionExecutionLog(string path, DateTime date = default(DateTime))
        {
            try
            {
                Logger.LogDebug($"Start Parsing Mission Execution Log: {path}");
                using (var parser = new MissionExecutionLogLineParser(path))
                {
                    // FileShare.ReadWrite lets the file be opened while another process still has
                    // it open for writing.
                    using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        using (var reader = new StreamReader(fs, System.Text.Encoding.Default))
                        {
                            // Same date handling as ParseImageLog, except that the folder is the
                            // parent directory of the log file.
                            if (date != default(DateTime))
                            {
                                parser.ManualDateSetting = date;
                            }
                            else
                            {
                                try
                                {
                                    DateTime.TryParseExact(Path.GetFileName(Path.GetDirectoryName(path)).Remove(0, 8), "yyyy-MM-dd HH.mm.ss 'GMT'zzzz", null, System.Globalization.DateTimeStyles.None, out DateTime parsedDate);
                                    parser.ManualDateSetting = parsedDate.Date;
                                }
                                catch (Exception) // not mandatory - so if fails, don't panic
                                {
                                    Logger.LogDebug("MissionExecution: could not parse date for execution log parser");
                                }
                            }

                            // The statistic being filled. It is added to _loggedLinesInfo only on
                            // EndMission or when a different line starts, so one still open when
                            // the file ends is not added.
                            LoggedLineInfo loggedLineInfo = null;
                            string line;
                            while ((line = reader.ReadLine()) != null)
                            {
                                // Errors are caught per line, so a bad line is logged and reading
                                // continues.
                                try
                                {
                                    var success = parser.Parse(line);
                                    switch (parser.Type)
                                    {
                                        case MissionExecutionLogLineParser.LineType.StartMission:
                                            {
                                                _starts.Add((path, parser.GPSTime));
                                                break;
                                            }
                                        case MissionExecutionLogLineParser.LineType.EndMission:
                                            {
                                                // A mission end closes the open line, using the
                                                // mission end time as its End if no EndLine set one.
                                                if (loggedLineInfo != null)
                                                {
                                                    if (loggedLineInfo.End.Equals(Time.Unknown))
                                                    {
                                                        loggedLineInfo.End = parser.GPSTime;
                                                    }
                                                    _loggedLinesInfo.Add(loggedLineInfo);
                                                    loggedLineInfo = null;
                                                }

                                                _ends.Add((path, parser.GPSTime));
                                                break;
                                            }
                                        case MissionExecutionLogLineParser.LineType.StartLine:
                                            {
                                                if (loggedLineInfo != null)
                                                {
                                                    if (loggedLineInfo.Id == (int)parser.DoubleValue)
                                                    {
                                                        var currentTime = parser.GPSTime.ToDateTime(DateTimeKind.Utc);
                                                        var prevEnd = loggedLineInfo.End.ToDateTime(DateTimeKind.Utc);
                                                        if (currentTime.Subtract(prevEnd).TotalSeconds < 60) // checking to see if it the same line we are logging as when it started.
                                                            break;
                                                    }
                                                    // Otherwise the open statistic is stored and a new
                                                    // one starts with empty sample lists.
                                                    _loggedLinesInfo.Add(loggedLineInfo);
                                                    loggedLineInfo = new LoggedLineInfo
                                                    {
                                                        Id = (int)parser.DoubleValue,
                                                        Start = parser.GPSTime,
                                                        Pitch = new List<double>(),
                                                        Roll = new List<double>(),
                                                        GroundTrack = new List<double>(),
                                                        Altitude = new List<double>(),
                                                        Yaw = new List<double>()
                                                    };
                                                }
                                                else
                                                {
                                                    loggedLineInfo = new LoggedLineInfo
                                                    {
                                                        Id = (int)parser.DoubleValue,
                                                        Start = parser.GPSTime,
                                                        Pitch = new List<double>(),
                                                        Roll = new List<double>(),
                                                        GroundTrack = new List<double>(),
                                                        Altitude = new List<double>(),
                                                        Yaw = new List<double>()
                                                    };
                                                }

                                                break;
                                            }
                                        case MissionExecutionLogLineParser.LineType.EndLine:
                                            {
                                                // Here and in the following cases, values arriving
                                                // while no line is open are ignored.
                                                if (loggedLineInfo != null)
                                                    loggedLineInfo.End = parser.GPSTime;
                                                break;
                                            }
                                        case MissionExecutionLogLineParser.LineType.TargetGroundTrack:
                                            {
                                                if (loggedLineInfo != null)
                                                    loggedLineInfo.GroundTrackTarget = parser.DoubleValue;
                                                break;
                                            }
                                        case MissionExecutionLogLineParser.LineType.TargetAltitude:
                                            {
                                                if (loggedLineInfo != null)
                                                    loggedLineInfo.AltitudeTarget = parser.DoubleValue;
                                                break;
                                            }
                                        case MissionExecutionLogLineParser.LineType.Pitch:
                                            {
                                                if (loggedLineInfo != null)
                                                    loggedLineInfo.Pitch.Add(parser.DoubleValue);
                                                break;
                                            }
                                        case MissionExecutionLogLineParser.LineType.Roll:
                                            {
                                                if (loggedLineInfo != null)
                                                    loggedLineInfo.Roll.Add(parser.DoubleValue);
                                                break;
                                            }
                                        case MissionExecutionLogLineParser.LineType.GroundTrack:
                                            {
                                                if (loggedLineInfo != null)
                                                {
                                                    // Negative headings are brought into 0–360, for
                                                    // example -10 becomes 350. Near north the values are
                                                    // then unwrapped around the target. With a target
                                                    // under 10, a reading over 100 is stored as it
                                                    // minus 360. With a target over 349, a reading under
                                                    // 260 is stored as 360 plus it, so 5 becomes 365.
                                                    var normalizedTargetGroundTrack =
                                                        (parser.DoubleValue < 0
                                                            ? (parser.DoubleValue + 360) % 360
                                                            : parser.DoubleValue);
                                                    if (loggedLineInfo.GroundTrackTarget < 10 && normalizedTargetGroundTrack > 100)
                                                    {
                                                        loggedLineInfo.GroundTrack.Add(normalizedTargetGroundTrack - 360);
                                                    }
                                                    else if (loggedLineInfo.GroundTrackTarget > 349 && normalizedTargetGroundTrack < 260)
                                                    {
                                                        loggedLineInfo.GroundTrack.Add(360 + normalizedTargetGroundTrack);
                                                    }
                                                    else
                                                    {
                                                        loggedLineInfo.GroundTrack.Add(normalizedTargetGroundTrack);
                                                    }
                                                }

                                                break;
                                            }
                                        case MissionExecutionLogLineParser.LineType.Altitude:
                                            {
                                                if (loggedLineInfo != null)
                                                    loggedLineInfo.Altitude.Add(parser.DoubleValue);
                                                break;
                                            }
                                        case MissionExecutionLogLineParser.LineType.Yaw:
                                            {
                                                if (loggedLineInfo != null)
                                                {
                                                    // Yaw gets the same unwrapping around the target as
                                                    // the ground track, without first bringing negative
                                                    // values into 0–360; for example, target 355 and yaw
                                                    // 2 is stored as 362.
                                                    if (loggedLineInfo.GroundTrackTarget < 10 && parser.DoubleValue > 100)
                                                    {
                                                        loggedLineInfo.Yaw.Add(parser.DoubleValue - 360);
                                                    }
                                                    else if (loggedLineInfo.GroundTrackTarget > 349 && parser.DoubleValue < 260)
                                                    {
                                                        loggedLineInfo.Yaw.Add(360 + parser.DoubleValue);
                                                    }
                                                    else
                                                    {
                                                        loggedLineInfo.Yaw.Add(parser.DoubleValue);
                                                    }
                                                }

                                                break;
                                            }
                                        case MissionExecutionLogLineParser.LineType.DistanceMax:
                                            {
                                                if (loggedLineInfo != null)
                                                    loggedLineInfo.DistanceMax = parser.DoubleValue;
                                                break;
                                            }
                                        case MissionExecutionLogLineParser.LineType.DistanceAvg:
                                            {
                                                if (loggedLineInfo != null)
                                                    loggedLineInfo.DistanceAvg = parser.DoubleValue;
                                                break;
                                            }
                                        case MissionExecutionLogLineParser.LineType.DistanceStdev:
                                            {
                                                if (loggedLineInfo != null)
                                                    loggedLineInfo.DistanceStdev = parser.DoubleValue;
                                                break;
                                            }
                                        case MissionExecutionLogLineParser.LineType.MarkedBad:
                                            {
                                                // Only a successful parse yields a capture.
                                                // LoggedImages is shared with the images task, so
                                                // the add is locked; a UniqueId already present
                                                // makes Add throw, which the per-line catch logs.
                                                if (success)
                                                {
                                                    lock (LoggedImages)
                                                    {
                                                        LoggedImages.Add(parser.Capture.UniqueId, parser.Capture);
                                                    }
                                                }
                                                break;
                                            }
                                        case MissionExecutionLogLineParser.LineType.MissedImage:
                                            {
                                                if (success)
                                                {
                                                    // Captures whose id contains "EMPTY" are kept once
                                                    // per LineNum and NumInLine, and other ids once per
                                                    // UniqueId through TryAdd. Only this task writes
                                                    // MissedCaptures, so no lock is taken.
                                                    if (parser.Capture.UniqueId.Contains("EMPTY") && MissedCaptures.Values.Any((c) => c.UniqueId.Contains("EMPTY") && c.LineNum == parser.Capture.LineNum && c.NumInLine == parser.Capture.NumInLine))
                                                    {
                                                        // if we are trying to add an Empty missed capture when there is already one for this line & num in line - don't add this one...
                                                        break;
                                                    }

                                                    MissedCaptures.TryAdd(parser.Capture.UniqueId, parser.Capture);
                                                }
                                                break;
                                            }
                                        case MissionExecutionLogLineParser.LineType.Unknown:
                                            {
                                                break;
                                            }
                                    }
                                }
                                catch (Exception e)
                                {
                                    Logger.LogWarning("Exception: " + e.Message + ", Unable to parse line: " + line);
                                }
                            }
                            // Logged after every file, whether or not an end line was read.
                            Logger.LogDebug("no mission end line was found. Do we have another log file??");
                        }
                    }
                }
            }

            catch (Exception e)
            {
                Logger.LogDebug(e.Message);
            }
        }

        /// <summary>
        /// One run of consecutive images of a single line number, with its pass number among runs
        /// of that number in the same image log and, after pairing, its statistics.
        /// </summary>
        public class LoggedLine
        {
            public LoggedLine(int lineNumber, int linePass)
            {
                LineNumber = lineNumber;
                LinePass = linePass;
                Images = new Dictionary<string, LoggedImage>();
            }
            /// <summary>
            /// Keyed by image UniqueId.
            /// </summary>
            public Dictionary<string, LoggedImage> Images { get; }
            public LoggedLineInfo Info { get; set; }
            public int LineNumber { get; }
            public int LinePass { get; }
        }

        /// <summary>
        /// Statistics for one flown line gathered from an execution log: samples in log order,
        /// target values and distance figures. GroundTrack and Yaw hold values unwrapped around
        /// GroundTrackTarget, so they can lie below 0 or above 360.
        /// </summary>
        public class LoggedLineInfo
        {
            public int Id { get; set; }
            public List<double> Pitch { get; set; }
            public List<double> Roll { get; set; }
            public List<double> GroundTrack { get; set; }
            public List<double> Altitude { get; set; }
            public List<double> Yaw { get; set; }
            public Time Start { get; set; }
            public Time End { get; set; }
            public double GroundTrackTarget { get; set; }
            public double AltitudeTarget { get; set; }
            public double DistanceMax { get; set; }
            public double DistanceAvg { get; set; }
            public double DistanceStdev { get; set; }
        }

        /// <summary>
        /// Copies the clock, month and year fields into new Time values, converts both to UTC
        /// DateTime and reports whether they differ by less than 30 seconds; 29 seconds apart
        /// counts as close, 30 does not.
        /// </summary>
        internal static bool AreTimesClose(Time x, Time y)
        {
            var newX = new Time
            {
                Day = x.Day,
                GPSHours = x.GPSHours,
                GPSMinutes = x.GPSMinutes,
                GPSSeconds = x.GPSSeconds,
                Month = x.Month,
                Year = x.Year
            };

            var newY = new Time
            {
                Day = x.Day,
                GPSHours = y.GPSHours,
                GPSMinutes = y.GPSMinutes,
                GPSSeconds = y.GPSSeconds,
                Month = y.Month,
                Year = y.Year
            };

            return (Math.Abs((newX.ToDateTime(DateTimeKind.Utc) - newY.ToDateTime(DateTimeKind.Utc)).TotalSeconds) <
                    30);
        }
    }
}
