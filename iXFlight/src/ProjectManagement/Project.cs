/*
 * Represents one flight-plan project and its on-disk layout. Construction runs InitProject, which
 * derives two sets of paths: the flight-plan folder's own Missions subfolder, and a per-project
 * tree under the application's projects folder. It creates any missing folders and deletes
 * leftover mission folders marked ".new" or ".old". It records whether a flight-line sequence file
 * exists, then rebuilds the time-sorted mission list from both Missions folders. Flight-plan data
 * and its event group are fetched on demand from the shared FlightPlanManager rather than stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Plan;
using iXFlight.FlightPlanManagement;
using P1Infrastructure.Logging;
using P1Infrastructure.Utils;
using iXFlight.Replan;
using iXFlight.FlightManagement.Logics;

namespace iXFlight.ProjectManagement;

internal class Project
{
    public const string MissionsDirectory = "Missions";
    private string _missionsFolder;
    private readonly FlightPlanManager _flightPlanManager;

    /// <summary>
    /// ProjectName is the last segment of the folder path, e.g. "D:\plans\Site7" gives "Site7". It
    /// must be set before InitProject, because the documents paths are built from it.
    /// </summary>
    public Project(string flightPlanFolder, FlightPlanManager flightPlanManager)
    {
        FlightPlanFolder = flightPlanFolder;
        ProjectName = Path.GetFileName(flightPlanFolder);
        _flightPlanManager = flightPlanManager;
        
        InitProject();


    }

    /// <summary>
    /// The steps depend on their order. Paths must exist before folders are created. The Missions
    /// folder is created before RemoveInvalidMissions lists it, so a new project does not log a
    /// missing-directory error. Invalid missions are deleted before UpdateMissionList, so they
    /// never become Mission objects.
    /// </summary>
    public void InitProject()
    {
        // An empty name or folder is only logged; initialization still continues with whatever
        // paths result.
        if (string.IsNullOrEmpty(ProjectName) || string.IsNullOrEmpty(FlightPlanFolder))
        {
            Logger.LogError("Project: Failed initializing project. " + ProjectName + " " + FlightPlanFolder);
        }
        
        BuildFoldersPaths();

        CreateFoldersIfNeeded();

        RemoveInvalidMissions();
        
        SearchForCachedData();

        
        UpdateMissionList();

    }

    private void BuildFoldersPaths()
    {
        // Casts the running WPF application to App, so this only works inside that application.
        var projectsFolder = ((App)System.Windows.Application.Current).ProjectsFolder;

        DocumentsProjectFolder = Path.Combine(projectsFolder, ProjectName);
        DocumentsMissionsFolder = Path.Combine(DocumentsProjectFolder, MissionsDirectory);
        DocumentsReportsFolder = Path.Combine(DocumentsProjectFolder, "Reports");
        DocumentsCompressedFolder = Path.Combine(DocumentsProjectFolder, "Compressed");
        DocumentsSettingsFolder = Path.Combine(DocumentsProjectFolder, "Settings");


        _missionsFolder = Path.Combine(FlightPlanFolder, MissionsDirectory);
    }

    private void CreateFoldersIfNeeded()
    {
        FileUtil.CreateDirectoryIfNeeded(DocumentsProjectFolder);
        FileUtil.CreateDirectoryIfNeeded(DocumentsMissionsFolder);
        FileUtil.CreateDirectoryIfNeeded(DocumentsReportsFolder);
        FileUtil.CreateDirectoryIfNeeded(DocumentsCompressedFolder);
        FileUtil.CreateDirectoryIfNeeded(DocumentsSettingsFolder);
        FileUtil.CreateDirectoryIfNeeded(_missionsFolder);
    }

    private void SearchForCachedData()
    {
        try
        {
            // Both files and subdirectories are collected, so an entry named FlightLineSeq.txt
            // counts whether it is a file or a folder. The comparison is an exact string match
            // against the combined path.
            List<string> files = new List<string>(Directory.GetFiles(FlightPlanFolder));
            files.AddRange(Directory.GetDirectories(FlightPlanFolder));

            var linesPath = Path.Combine(FlightPlanFolder, LinesTxt);
            // Stays false if listing the folder throws, because the exception is only logged.
            HasCachedData = files.Contains(linesPath);
        }
        catch (Exception ex)
        {
            Logger.LogDebug("SelectProjectItem: error in search for cached data. " + ex.Message);
        }
    }

    private void RemoveInvalidMissions()
    {
        try
         {
             var missionorigianlPath = Path.Combine(FlightPlanFolder, MissionsDirectory);
             // Folders ending in ".new" or ".old" are treated as incomplete leftovers and are
             // deleted recursively with their contents.
             var invalidMissions = Directory.GetDirectories(missionorigianlPath).Where(m => m.EndsWith(".new") || m.EndsWith(".old")).ToList();

             invalidMissions.ForEach(m => { Directory.Delete(m, true); });
         }
            
         catch (Exception e)
         {
             Logger.LogDebug("Project: failed Remove Invalid Missions. " + e.Message);
         }
    }
    /// <summary>
    /// Clears and refills the list in place, so callers holding MissionList see the new contents.
    /// </summary>
    public void UpdateMissionList()
    {
        MissionList.Clear();
            
            
        // Missions under the flight-plan folder are marked not archived, and those under the
        // documents project folder are marked archived. The second path is the same as
        // DocumentsMissionsFolder.
        AddMissionsFromDirectories(Path.Combine(FlightPlanFolder, MissionsDirectory), false);
        AddMissionsFromDirectories(Path.Combine(DocumentsProjectFolder, MissionsDirectory), true);
        MissionList.Sort((mission1, mission2) => mission1.Time.CompareTo(mission2.Time));
            
        // WasExecuted is only ever set to true here; an empty list leaves any earlier true value
        // unchanged.
        if(MissionList.Any())
            WasExecuted = true;
    }

    private void AddMissionsFromDirectories(string missionsParentDirectoryPath, bool isArchived)
    {
        string[] missionDirectories = null;
            
        // get missions arrary
        try
        {
            // A missing or unreadable parent folder is logged and contributes no missions, rather
            // than aborting the whole list.
            missionDirectories = Directory.GetDirectories(missionsParentDirectoryPath);
        }
        catch (Exception e)
        {
            Logger.LogDebug($"Project: failed getting missions from {missionsParentDirectoryPath}. {e.Message}");
            return;
        }

        if (missionDirectories == null || missionDirectories.Length < 1)
        {
            return;
        }

            
        foreach (var missionDirectory in missionDirectories)
        {
            try
            {
                // A directory whose Mission constructor throws is skipped with a warning; the
                // other directories are still loaded.
                var mission = new Mission(FlightPlanFolder, missionDirectory, isArchived);
                MissionList.Add(mission);
            }
            catch (Exception e)
            {
                Logger.LogWarning($"Unable to create mission in directory {FlightPlanFolder}\\{missionDirectory}. {e.Message}");
            }
        }
    }

    public void Cleanup()
    {
        // Rebuilds the documents project path from the application setting instead of reading
        // DocumentsProjectFolder. Deleting it removes the archived missions, reports, compressed
        // archives and settings.
        var projectFolder = Path.Combine(((App)System.Windows.Application.Current).ProjectsFolder, ProjectName);
        try
        {
            FileUtil.DeleteDirectory(projectFolder);
        }
        catch (Exception e)
        {
            Logger.LogDebug("Project: failed deleting folder " + projectFolder, e.Message);
        }
    }
        
       
        

    /// <summary>
    /// Each access asks the manager again, keyed by folder. The event group below is keyed by
    /// ProjectName instead.
    /// </summary>
    public FlightPlan FlightPLan => _flightPlanManager.GetFlightPlan(FlightPlanFolder);

    public FlightPlanDataEventGroup FlightPLanEventGroup => _flightPlanManager.GetFlightPlanDataEventGroup(ProjectName);

    public string FlightPlanFolder { get; set; }

    /// <summary>
    /// Name of the file whose presence sets HasCachedData.
    /// </summary>
    public static string LinesTxt => "FlightLineSeq.txt";

    public string ProjectName { get; set; }

    public string DateCreated { get; set; }

    public string DateModified { get; set; }

    public List<Mission> MissionList { get; } = new();

    public string StatusMessage { get; set; }
        

    public bool WasExecuted { get; set; }
        
        
    public bool HasCachedData { get; set; }
        
        
    public List<ReplanCapture> ReplanCaptures { get; set; }
    public List<ReplanLine> ReplanLines { get; set; }

    /// <summary>
    /// Root of this project's per-project tree under the application's projects folder; the four
    /// folders below sit inside it.
    /// </summary>
    public string DocumentsProjectFolder { get; private set; }

    /// <summary>
    /// Missions folder under <see cref="DocumentsProjectFolder"/>, wherein permanent mission data is located after import.
    /// </summary>
    public string DocumentsMissionsFolder { get; private set; }

    /// <summary>
    /// Reports folder under <see cref="DocumentsProjectFolder"/>, wherein reports can be created. 
    /// </summary>
    public string DocumentsReportsFolder { get; private set; }

    /// <summary>
    /// Folder under <see cref="DocumentsProjectFolder"/>, wherein compressed archives are located. 
    /// </summary>
    public string DocumentsCompressedFolder { get; private set; }

    /// <summary>
    /// Folder under <see cref="DocumentsProjectFolder"/>, wherein project & mission settings are stored. 
    /// </summary>
    public string DocumentsSettingsFolder { get; private set; }
}
