/*
 * Models one run of a flight plan: its folder under the plan's Missions directory, its start time,
 * its display text, and the metadata written while flying. A mission is created either new, with
 * no folder yet, or from an existing folder or metadata, whose name is parsed back into a time.
 * Start stops the application and binary logs, then creates the timestamped folder for a new
 * mission or copies an existing one into the shared execution folder. It writes IsFlying.json and
 * then continues logging. Finish swaps the execution folder's content into the mission folder,
 * carries the previews over, and copies the main log file in.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using iXFlight.UiProgressScreen;
using iXFlight.JsonConverters;
using P1Infrastructure.Logging;
using P1Infrastructure.Utils;

namespace iXFlight.FlightManagement.Logics;

/// <summary>
///     Represents the execution of a FlightPlanCommon in a single project.
/// </summary>
public class Mission
{
    public const string LowResPreviewsDirectory = "LowRes";
    public const string PreviewsDirectory = "Previews";
    /// <summary>
    /// Folder-name time format. Its zzz part yields an offset such as +02:00, whose colon Start
    /// strips from the folder name because Windows file names cannot contain one.
    /// </summary>
    private const string Format = "yyyy-MM-dd HH.mm.ss 'GMT'zzz";
    private const string FormatFallback = "yyyy-MM-dd HH.mm.ss";

    /// <summary>
    /// A null missionFolder marks a new mission; isArchived only changes the display text.
    /// </summary>
    public Mission(string flightPlanFolder, string? missionFolder = null, bool isArchived = false)
    {
        FlightPlanFolder = flightPlanFolder;
        IsInReplanDuringFlight = false;

        MetaData = new MissionMetaData
        {
            FlightPlanName = Path.GetFileName(flightPlanFolder),
            SoftwareVersion = iXFlight.Utils.SemanticVersion.Version.ToString(),
            ProjectFolder = FlightPlanFolder,
        };

        // For a new mission, MissionFolder stays null, and therefore IsNewMission stays true,
        // until Start creates the folder.
        if (missionFolder == null)
        {
            // new mission
            Time = DateTime.Now;
            Presentation = "New mission";
            IsFinished = false;
        }
        else
        {
            // existing mission
            var name = Path.GetFileName(missionFolder);
            // The name without the "Mission " prefix is both parsed as a time and used as display
            // text and MissionDirectory.
            name = name.Replace("Mission ", string.Empty);
            TryParseTime(name);

            MissionFolder = missionFolder;
            MetaData.MissionDirectory = name;
            // Counts as finished only when the folder has files whose names contain both ImageLog
            // and MissionExecutionLog.
            IsFinished = IsMissionFolderContainsLogFiles();
            Presentation = isArchived ? $"{name} Archived" : name;
        }
    }

    /// <summary>
    /// Tries Format in the current culture, then FormatFallback; if neither matches, the thrown
    /// exception is logged and Time keeps its default value.
    /// </summary>
    private void TryParseTime(string folderName)
    {
        try
        {
            if (!DateTime.TryParseExact(folderName, Format, CultureInfo.CurrentCulture, DateTimeStyles.None,
                    out var parsedTime))
            {
                // try to parse fallback format (today's missions before settings the UTC time format)
                Time = DateTime.ParseExact(folderName, FormatFallback, null);
            }
            else
            {
                Time = parsedTime;
            }
        }
        catch (Exception e)
        {
            Logger.LogWarning($"Mission: failed parsing time from name " + folderName + ". " + e.Message);
        }
    }

    /// <summary>
    /// The directory name must match Format exactly, because ParseExact here has neither a fallback
    /// nor a catch. IsFinished is left false.
    /// </summary>
    public Mission(MissionMetaData missionMetaData)
    {
        MetaData = missionMetaData;

        var name = Path.GetFileName(missionMetaData.MissionDirectory);
        name = name.Replace("Mission ", string.Empty);
        Time = DateTime.ParseExact(name, Format, null);
        Presentation = name;
        FlightPlanFolder = missionMetaData.ProjectFolder;
        MissionFolder = missionMetaData.FullMissionFolderPath;
    }

    /// <summary>
    ///     The execution folder that is used to:
    ///     * Store required files when a new mission start.
    ///     * Store logs while a mission runs.
    ///     * Copy required files & directories when an existing mission starts.
    ///     Should be used instead of all other folder names in the flight logic.
    /// </summary>
    public static readonly string MissionExecutionFolder = ((App)Application.Current).MissionFolder;
    /// <summary>
    /// Static fields read the running App when the Mission type is first initialised, so
    /// Application.Current must already be an App at that point.
    /// </summary>
    public static readonly string ProgramDataFolder = ((App)Application.Current).ExecutionFolder;
    public string FlightPlanFolder { get; }
    public string? MissionFolder { get; private set;}
    public DateTime Time { get; private set; }
    public string Presentation { get; }
    public bool IsNewMission => MissionFolder == null;
    /// <summary>
    /// The ! only quiets the nullable check. For a new mission before Start, MissionFolder is null
    /// and Path.Combine throws.
    /// </summary>
    public string PreviewsFolder => Path.Combine(MissionFolder!, PreviewsDirectory);
    public string LowResPreviewsFolder => Path.Combine(PreviewsFolder, LowResPreviewsDirectory);

    /// <summary>
    ///     Contains data that represent an existing mission. Could also be converted to JSON for serving purposes.
    /// </summary>
    [JsonConverter(typeof(MissionMetaDataJsonConverter))]
    public class MissionMetaData
    {
        // Mission creation time
        public string CreationTime { get; set; } = "";
        public string SoftwareVersion { get; set; } = "";
        public string ProjectFolder { get; set; } = "";
        public string MissionDirectory { get; set; } = "";
        public string FlightPlanName { get; set; } = "";
        /// <summary>
        /// Example: ProjectFolder P and MissionDirectory D give P\Missions\D, the same layout Start
        /// uses when it creates a new mission folder.
        /// </summary>
        public string FullMissionFolderPath => Path.Combine(ProjectFolder, "Missions", MissionDirectory);
    }

    public MissionMetaData MetaData { get; }

    public bool IsInReplanDuringFlight { get; set; }
    public bool IsFinished { get; set; }

    /// <summary>
    ///     Start all required resources and copy needed files before a flight starts
    /// </summary>
    public void Start()
    {
        Logger.LogInformation("Mission.Start()");
        // Logs are terminated before any folder work and continued with ContinueAll only after it,
        // bracketing the whole setup.
        ApplicationLog.TerminateAll();
        BinaryLog.TerminateMissionLogs();

        if (IsNewMission)
        {
            // Time is reset to the actual start, replacing the construction-time value, and the
            // folder name, CreationTime and MissionDirectory all derive from it.
            Time = DateTime.Now;
            var missionName = "Mission " + Time.ToString(Format);
            // Removes the character three places from the end, the colon of the zzz offset, so a
            // name ending GMT+02:00 becomes GMT+0200; CreationTime keeps the colon.
            missionName = missionName.Remove(missionName.Length - 3, 1); // remove the :GMT

            var missionFolder = Directory.CreateDirectory(Path.Combine(FlightPlanFolder, "Missions", missionName));
            MissionFolder = missionFolder.FullName;
            MetaData.CreationTime = Time.ToString(Format);
            MetaData.MissionDirectory = missionName;
        }
        else
        {
            // Copies the existing mission's content into the shared execution folder, naming
            // PreviewsDirectory in the third argument. Finish later moves previews from the old
            // mission folder, not from the execution folder.
            FileUtil.CopyDirectoryContent(MissionFolder!, MissionExecutionFolder, new[] { PreviewsDirectory });
        }

        // Written after MetaData is complete for a new mission, so the file holds its directory
        // name and creation time.
        WriteMetadataToIsFlyingFile();
        // The previews folders are created in the mission folder itself, not the execution folder;
        // CreateDirectory does nothing when they already exist.
        Directory.CreateDirectory(PreviewsFolder);
        Directory.CreateDirectory(LowResPreviewsFolder);

        ApplicationLog.ContinueAll();
        BinaryLog.ContinueAll();
        Logger.LogInformation("Mission.Start() completed");
    }

    public void Finish(IProgress progress)
    {
        // Returns at once when already finished, so a second call leaves the folders untouched.
        if (IsFinished)
        {
            Logger.LogDebug("Trying to Finish a finished mission. " + (MissionFolder ?? "unknown mission"));
            return;
        }
        IsInReplanDuringFlight = false;
        ApplicationLog.TerminateAll();
        BinaryLog.TerminateMissionLogs();
        
        progress.ProgressText = "Copy mission file";
        progress.IncrementProgress = 1;

        progress.ProgressText = $"Delete folder {MissionFolder}";
        progress.IncrementProgress = 1;

        // Leftover .old and .new folders from an earlier attempt are deleted first, because
        // Directory.Move throws when its target already exists.
        var oldMissionFolder = MissionFolder + ".old";
        FileUtil.DeleteDirectory(oldMissionFolder);
        var newMissionFolder = MissionFolder + ".new";
        FileUtil.DeleteDirectory(newMissionFolder);

        progress.ProgressText = $"Move mission execution folder {MissionExecutionFolder}->{newMissionFolder}";
        progress.IncrementProgress = 1;
        
        // The swap runs in steps: execution content goes to .new, the current folder becomes .old,
        // .new takes the mission name, and the old Previews move into it. An exception at any step
        // skips the remaining moves and only shows a popup.
        try
        {
            // Move the content of the mission execution.
            FileUtil.MoveDirectory(MissionExecutionFolder, newMissionFolder);
            // Move old mission into .OLD - move the NEW to the old and delete it with all it's content.
            Directory.Move(MissionFolder, oldMissionFolder);
            Directory.Move(newMissionFolder, MissionFolder);
            // Move old mission previews.
            Directory.Move(Path.Combine(oldMissionFolder, PreviewsDirectory), Path.Combine(MissionFolder, PreviewsDirectory));
            // Remove old mission dir if is empty.
            if (Directory.GetFiles(oldMissionFolder).Length != 0)
            {
                var backupFolder = MissionFolder + ".Backup";
                if (Directory.Exists(backupFolder))
                {
                    backupFolder += "." + DateTime.Now.Ticks.ToString(CultureInfo.InvariantCulture);
                }
                Directory.Move(oldMissionFolder, backupFolder);
                Logger.LogWarning("old mission folder is not empty. save it as backup");
            }
            else
            {
                Directory.Delete(oldMissionFolder, true);
            }
        }
        catch (Exception ex)
        {
            PopupMessage.Show("Finish Mission", $"Could not move mission execution folder\n{MissionExecutionFolder}->{newMissionFolder}\n{ex.Message}");
        }
        
        progress.ProgressText = "Cleanup journals";
        progress.IncrementProgress = 1;
        
        progress.ProgressText = "Save log file";
        progress.IncrementProgress = 1;

        try
        {
            // Copies the main log into the mission folder, overwriting any earlier copy; a failure
            // only logs a warning.
            File.Copy(Logger.MainLogAppExeFilename,
                Path.Combine(MissionFolder, Path.GetFileName(Logger.MainLogAppExeFilename)),
                true);
        }
        catch (Exception exception)
        {
            Logger.LogWarning($"Exception when copying log files: {exception.Message}");
        }

        // Set even when the folder swap failed, so any later Finish call returns early.
        IsFinished = true;

        ApplicationLog.ContinueAll();
        BinaryLog.ContinueAll();
    }

    /// <summary>
    /// Writes into the execution folder, not the mission folder, so the file reaches the mission
    /// only when Finish moves that folder's content.
    /// </summary>
    public void SaveCameraSystem(string jsonCameraSystem)
    {
        var path = "";
        try
        {
            path = Path.Combine(MissionExecutionFolder, "CameraSystem.json");
            File.WriteAllText(path, jsonCameraSystem);
        }
        catch (Exception ex)
        {
            Logger.LogError($"Mission: could not save camera system to json. {ex.Message}");
            PopupMessage.ShowFileError($"Could not save \"{path}\"");
        }
    }

    private void WriteMetadataToIsFlyingFile()
    {
        try
        {
            var path = Path.Combine(ProgramDataFolder, "IsFlying.json");
            var json = JsonSerializer.Serialize(MetaData);
            File.WriteAllText(path, json);
        }
        catch (Exception e)
        {
            Logger.LogError($"Mission: failed writing IsFlying.json. {e.Message}");
        }
    }

    private bool IsMissionFolderContainsLogFiles()
    {
        // Both names must appear. Matching is by substring of the full paths that GetFiles
        // returns, and a missing folder throws, which is logged and reported as not finished.
        var contents = new[] { "ImageLog", "MissionExecutionLog" };
        try
        {
            var files = Directory.GetFiles(MissionFolder!);
            return contents.All(logName => files.Any(fileName => fileName.Contains(logName)));
        }
        catch (Exception e)
        {
            Logger.LogError($"Mission: failed searching for files in mission directory! ({MissionFolder}) {e.Message}");
            return false;
        }
    }
}
