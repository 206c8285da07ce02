/*
 * Keeps the state behind the replan screen: which planned capture points exist, which were taken,
 * and which are selected to be flown again. Setup or OnMissionEnd runs LoadProject, which builds
 * or reuses the project's ReplanCaptures and ReplanLines and then draws them through a fresh
 * ReplanLayersManager. SetupDuringFlight instead filters the same project objects with live
 * capture data, an optional subplan and a prior selection. The selection methods set IsSelected
 * and IsAutoSelected on captures, and UpdateNumberOfSelectedCaptures mirrors those flags into
 * _reflyItems and two counters. GetSelectedItems, HasSelectionChanged and the subplan writers read
 * that mirror; the shared lists are guarded by lock (this).
 */
using SolviZa;
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Logics;
using iXFlight.FlightManagement.Plan;
using iXFlight.FlightManagement.Viewports.Common.TerralensExtended;
using iXFlight.FlightManagement.Viewports.Replan.Managers;
using iXFlight.ProjectManagement;
using iXFlight.Resources;
using iXFlight.UiPostFlight;
using iXFlight.UiProgressScreen;
using iXFlight.UiReplan;
using VelvaTo.FlightManagement.PostFlight;
using VelvaTo.FlightManagement.PostFlight.LogLineParsers;
using P1Infrastructure;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows;
using TerraLensUserControlLibrary;

namespace iXFlight.Replan;

class ReplanManager
{
    /// <summary>
    /// Line id to indexes of images taken in the current flight; a non-null value marks live data
    /// and switches several methods to their in-flight behaviour.
    /// </summary>
    Dictionary<int, List<int>> _captured;
    /// <summary>
    /// Line id to indexes chosen in an earlier in-flight replan; when set, it decides IsSelected in
    /// TryUpdateReplanCapture and is the baseline for HasSelectionChanged.
    /// </summary>
    Dictionary<int, List<int>> _currentSelection;

    /// <summary>
    /// When not null, only captures listed in this subplan are kept by TryUpdateReplanCapture.
    /// </summary>
    SubPlanFile _subplan;

    ReplanLayersManager _replanLayersManager; //New Replan Layers manager and drawer

    private readonly ReplanEventGroup _replanEventGroup;
    private readonly ProjectManager _projectManager;
    private MissionExecution _currentMission;
    /// <summary>
    /// Working list of captures shown and edited; it is replaced on every load and may be a
    /// filtered copy of Project.ReplanCaptures during flight.
    /// </summary>
    private List<ReplanCapture> _captures;
    /// <summary>
    /// Mirror of the selection, line id to selected or auto-selected indexes, kept in step with
    /// _numOfSelectedCaptures and _numOfSelectedLines; null until the first capture is counted.
    /// </summary>
    private Dictionary<int, List<int>> _reflyItems;

    private readonly DataEvent<int> _activeCameras;
    
    private IXViewport _viewport;
    private TerraLensBlackboard _blackboard;
    private int _numOfSelectedCaptures;
    private int _numOfSelectedLines;

    public event ReplanCapture.CaptureClicked CaptureClickedEvent = null;
    public event ReplanLine.LineClicked LineClickedEvent = null;

    public ReplanManager(ReplanEventGroup replanEventGroup, ProjectManager projectManager, DataEvent<int> activeCameras)
    {
        _replanEventGroup = replanEventGroup;
        _projectManager = projectManager;
        _activeCameras = activeCameras;
    }

    /// <summary>
    /// Must run before the other members: it stores the viewport that ClearOldData clears and
    /// forgets any in-flight state, so captures load as a plain post-flight project.
    /// </summary>
    public void Setup(TerraLensBlackboard blackboard, IXViewport viewPort, Project project, List<Mission> missionList, IProgress progress)
    {
        _blackboard = blackboard;
        _viewport = viewPort;
        Project = project;

        // Resetting these first makes TryUpdateReplanCapture see no live data, no subplan and no
        // prior selection, so every kept capture starts selected.
        _captured = null;
        _subplan = null;
        _currentSelection = null;

        LoadProject(progress);

        ReplanViewModel.SetupScreen(blackboard, viewPort, project.ProjectName, progress, missionList, GetReflyItems());
        ReplanViewModel.StartUpdatingViewport();
    }

    public void OnMissionEnd(IXViewport viewport, IProgress progress)
    {
        // The subplan of the finished flight is removed so the rebuilt screen is based on the
        // whole plan again; a failed delete is only logged.
        var subplanFile = Path.Combine(Project.FlightPlanFolder, "Subplan.json");
        if (File.Exists(subplanFile))
        {
            try
            {
                File.Delete(subplanFile);
            }
            catch (Exception ex)
            {
                Logger.LogWarning($"Unable to delete {subplanFile} directory. Exception: {ex.Message}");
            }
        }

        // Reloads with a fresh mission list so the mission just flown is shown and its results can
        // be applied.
        Setup(_blackboard, viewport, Project, GetMissionList(), progress);

        if (ReplanViewModel.Executions.Count > 0)
        {
            // select all previous missions.
            ReplanViewModel.AllMissionsIsChecked = true;

            // then deselect all captures and auto select untaken plus extra.
            ClearSelection();

            // finally select extra untaken captures.
            ReplanViewModel.SelectExtra = true;
        }
    }

    public void Close()
    {
        ReplanViewModel.Close();
    }

    /// <summary>
    /// Rebuilds Lines to hold only lines with some selection, each as a new ReplanLine holding just
    /// its selected or auto-selected captures; fully unselected lines are dropped.
    /// </summary>
    public void InitSelectedReplanLines()
    {
        var lines = new List<ReplanLine>();

        foreach (ReplanLine line in Project.ReplanLines)
        {
            if (line.SelectionStatus != SelectionStatus.kNoneSelected)
            {
                var captures = line.Captures.Where(cap => cap.IsSelected || cap.IsAutoSelected).ToList();
                ReplanLine newReplanLine = new ReplanLine(line.LineId, captures, _replanEventGroup.CurrentSkinName);
                lines.Add(newReplanLine);
                newReplanLine.ClickedEvent += OnLineClicked;
            }
        }

        Lines = lines;
    }

    /// <summary>
    /// The three arguments are stored before SetLinesAndCapturesDuringFlight because
    /// TryUpdateReplanCapture reads them for every capture.
    /// </summary>
    public void SetupDuringFlight(Dictionary<int, List<int>> captured, string subplanFile = null, Dictionary<int, List<int>> currentSelection = null)
    {
        ProgressScreenController progressScreen = new("Open Replan", "Load project..");
        progressScreen.MaxProgress = 8;

        _captured = captured;
        _currentSelection = currentSelection;
        
        if (subplanFile != null)
        {
            _subplan = SubPlanFile.Load(subplanFile);
        }
        else
        {
            _subplan = null;
        }

        SetLinesAndCapturesDuringFlight();

        ReplanViewModel.SetupScreenDuringFlight();
        ReplanViewModel.IsAnyMissionSelected = true;
        // Clearing resets only captures still in _captures; those dropped by the subplan were
        // deselected while being filtered.
        ClearSelection();

        // auto select extra untaken captures.
        ReplanViewModel.SelectExtra = true;
        
        progressScreen.Close();
    }   
    
    /// <summary>
    /// Order matters: captures must exist before lines are grouped from them, and both before
    /// presentations are drawn. Any failure, including the no-capture exception, is logged and
    /// shown in a popup rather than thrown.
    /// </summary>
    private void LoadProject(IProgress progress)
    {
        ClearOldData();

        try
        {
            progress.ProgressText = "Reading flight plan";
            progress.IncrementProgress = 1;

            InitReplanCaptures();
            InitReplanLines();

            progress.ProgressText = "Loading map elements";
            progress.IncrementProgress = 1;
            CreateViewportPresentations();
        }
        catch (Exception e)
        {
            Logger.LogError($"ReplanManager: could not read flight plan {e.Message}");
            PopupMessage.Show("Load project", $"Could not read flight plan.\n{e.Message}");
        }
    }

    /// <summary>
    /// First load builds captures from the flight plan and stores a copy in the project; later
    /// loads reuse the stored ReplanCapture objects and only refresh their active and selected
    /// state.
    /// </summary>
    private void InitReplanCaptures()
    {
        if (Project.ReplanCaptures == null)
        {
            var plan = Project.FlightPLan;
            if (plan.Captures != null)
            {
                lock (this)
                {
                    _captures = CreateReplanCaptures(plan.Captures);
                }
            }

            // An empty plan is treated as unreadable; the exception leaves Project.ReplanCaptures
            // unset so the next load tries the plan again.
            if (_captures == null || _captures.Count < 1)
                throw new Exception("Could not find capture points");

            Project.ReplanCaptures = new(_captures);
        }
        else
        {
            // Monitor locks are reentrant, so the nested lock taken by
            // UpdateNumberOfSelectedCaptures on this thread does not block.
            lock (this)
            {
                bool hasLiveData = _captured != null;
                _captures = new(Project.ReplanCaptures);

                // initial capture point state
                foreach (var capture in _captures)
                {
                    capture.IsActive = true;
                    TryUpdateReplanCapture(hasLiveData, capture);
                }
            }
        }
    }

    /// <summary>
    /// Dropping all subscribers here means handlers attached to these events before a reload are
    /// lost and must be added again.
    /// </summary>
    private void InitReplanLines()
    {
        LineClickedEvent = null;
        CaptureClickedEvent = null;
      
        // A new project gets one ReplanLine per flight line that has at least one capture; Lines
        // is the empty list from ClearOldData, so it must have run first.
        if (Project.ReplanLines == null) // New project
        {
            foreach (var line in Project.FlightPLan.FlightLinesAll)
            {
                var capturesPerLine = _captures.Where(c => c.LineId == line.ID.Id).ToList();

                if (capturesPerLine.Any())
                {
                    var replanLine = new ReplanLine(line.ID.Id, capturesPerLine, _replanEventGroup.CurrentSkinName);
                    replanLine.IsActive = true;
                    Lines.Add(replanLine);
                    replanLine.ClickedEvent += OnLineClicked;
                }
            }

            Project.ReplanLines = new(Lines);
        }
        else // Existing project
        {
            Lines = new(Project.ReplanLines);
            
            // initial replan lines state
            foreach (var replanLine in Lines)
            {
                replanLine.IsActive = true;
            }
        }
    }

    /// <summary>
    /// Works on a copy of Project.ReplanCaptures so rejected captures can be removed from _captures
    /// while the project list is still being iterated.
    /// </summary>
    private void SetLinesAndCapturesDuringFlight()
    {
        // we should rebuild the view for capture replan during flight since views are cached and tiled.
        // (just a design decision, other approach might be to mark capture points as 'inactive')
        lock (this)
        {
            _captures?.Clear();
            _captures = new(Project.ReplanCaptures);
            
            bool hasLiveData = _captured != null;
            foreach (var capture in Project.ReplanCaptures)
            {
                bool keep = TryUpdateReplanCapture(hasLiveData, capture);
                if (keep)
                {
                    capture.IsActive = true;
                }
                else
                {
                    // A dropped capture is deselected as ClearSelection would, so it leaves the
                    // refly items and counts; ClearSelection no longer reaches it.
                    capture.IsActive = false;
                    capture.IsSelected = false;
                    capture.IsAutoSelected = false;
                    _captures.Remove(capture);
                }
            }

            Lines = new(Project.ReplanLines);
            foreach (var replanLine in Lines)
            {
                // A line stays active while any of its captures survived the subplan filter; a
                // line with none is hidden.
                replanLine.IsActive = replanLine.Captures.Any(c => c.IsActive);
            }
        }
    }

    private void CreateViewportPresentations()
    {
        // The layers manager is the new instance made by ClearOldData, so these calls draw onto a
        // freshly cleared viewport.
        _replanLayersManager.LoadProject(_viewport, Project.FlightPLan);
        _replanLayersManager.CreatePresentations(_viewport, Lines, _captures);
    }

    public void ClearOldData()
    {
        SubplanFilename = null;
        _currentMission = null;
        lock (this)
        {
            _captures = null;
            _numOfSelectedCaptures = 0;
            _numOfSelectedLines = 0;
            _reflyItems = null;
        }
        Lines = new();
        // Requires _viewport to be set, which Setup does before LoadProject reaches this call.
        _viewport.Clear();

        _replanLayersManager = new(); //Initialize New Replan Layers Manager
    }

    /// <summary>
    /// Writes the refly JSON of a replan during flight (Replan.json). With no selection, nothing
    /// is written and SubplanFilename is cleared.
    /// </summary>
    public void GenerateJsonReplanOutput()
    {
        try
        {
            var selectedItems = GetSelectedItems();
            if (selectedItems.Count < 1)
            {
                SubplanFilename = null;
                return;
            }

            // While flying the file is written even when every point is selected, unlike
            // CreateSubplanFileIfNeeded.
            SubplanFilename = ReplanOutputCreator.CreateReflyJson(Project.FlightPlanFolder, selectedItems, whileFlying: true);
        }
        catch (Exception)
        {
            SubplanFilename = null;
            PopupMessage.ShowFileError("Couldn't generate refly plan, the original plan will be used.");
        }
    }

    /// <summary>
    /// With everything selected no subplan is needed: the name is cleared and any old Subplan.json
    /// removed, so the full plan is flown. A partial selection is written as refly JSON and its
    /// file name kept in SubplanFilename.
    /// </summary>
    public void CreateSubplanFileIfNeeded()
    {
        var selectedItems = GetSelectedItems();
        if (selectedItems.Count < 1)
        {
            SubplanFilename = null;
            PopupMessage.Show("Wait", "No capture points selected for flying");
            return;
        }
        try
        {
            // Compares the counter with the size of _captures, so an auto-selected capture also
            // counts toward all points selected.
            if (IsAllPointsSelected)
            {
                SubplanFilename = null;
                var planFile = Path.Combine(Project.FlightPlanFolder, "Subplan.json");
                if (File.Exists(planFile))
                {
                    File.Delete(planFile);
                }
            }
            else
            {
                SubplanFilename = ReplanOutputCreator.CreateReflyJson(Project.FlightPlanFolder, selectedItems, whileFlying: false);
            }
        }
        catch (Exception)
        {
            SubplanFilename = null;
            PopupMessage.ShowFileError("Couldn't generate refly plan, the original plan will be used.");
        }
    }

    public void ResumeOriginalFlight()
    {
        SelectAll();
    }

    /// <summary>
    /// Returns a copy sorted by line and by index. Two selections with the same content then
    /// serialize the same way in IsEqual. With nothing ever selected the copy is empty.
    /// </summary>
    public Dictionary<int, List<int>> GetSelectedItems()
    {
        // The outer OrderBy and the inner list copies keep callers from changing _reflyItems
        // itself.
        return (_reflyItems ?? new()).OrderBy(i => i.Key).ToDictionary(
            i => i.Key, 
            i => i.Value.OrderBy(val => val).ToList());
    }

    public int GetSelectedLinesNumber() => _numOfSelectedLines;

    /// <summary>
    /// Ignored during flight, where capture states come from _captured instead. An empty list
    /// resets every capture to state None and selects it.
    /// </summary>
    public void UpdateMissionExecution(List<string> execs)
    {
        if (_captured != null) return;

        if (execs.Count == 0)
        {
            _currentMission = null;

            lock (this)
            {
                if (_captures != null)
                {
                    foreach (var cap in _captures)
                    {
                        cap.SetState(ReplanCapture.ReplanCaptureState.None);
                        cap.IsSelected = true;
                    }
                }
            }
            return;
        }

        if (_currentMission is null)
        {
            // The first call creates the execution; later calls feed it the updated list so
            // LoggedImages reflects every execution passed in.
            _currentMission = new("TBD", execs);
        }
        else
        {
            _currentMission.UpdateExecutionsList(execs);
        }

        //Update captures according to the execution
        lock (this)
        {
            if (_captures != null)
            {
                foreach (var cap in _captures)
                {
                    //Get the image if was captured
                    var img = _currentMission.LoggedImages.Values.FirstOrDefault(img => img.LineNum == cap.LineId && img.NumInLine == cap.Index);

                    if (img == null)
                    {
                        //Image wasn't found, it was missed
                        cap.SetState(ReplanCapture.ReplanCaptureState.Missed);
                        cap.IsSelected = true;
                    }
                    else
                    {
                        // An entry only counts as taken with a non-zero image id and a Good state;
                        // anything else is treated as missed and selected for refly.
                        if (img.ImageID != 0 && img.State == BasicLogLineParser.LoggedImageState.Good)
                        {
                            //The image was captured
                            cap.SetState(ReplanCapture.ReplanCaptureState.Captured);
                            cap.IsSelected = false;
                        }
                        else
                        {
                            //The image entry exists but it wasn't captured(i.e. ID = 0, something went wrong during capture)
                            cap.SetState(ReplanCapture.ReplanCaptureState.Missed);
                            cap.IsSelected = true;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Replaces the selection with membership in the loaded subplan; nothing changes if the file
    /// does not load or no captures exist yet.
    /// </summary>
    public void UseSubplan(string fileName)
    {
        var subplanFile = SubPlanFile.Load(fileName);
        if (subplanFile == null || _captures == null)
        {
            return;
        }

        lock (this)
        {
            foreach(var cap in _captures)
            {
                cap.IsSelected = IsInSubplan(subplanFile, cap);
            }
        }
    }

    private bool IsInSubplan(SubPlanFile subplan, ReplanCapture cap)
    {
        var line = subplan.Lines.FirstOrDefault(l => l.Line == cap.LineId);
        if (line == null)
        {
            return false;
        }

        return line.Points.Any(p => p == cap.Index);
    }

    /// <summary>
    /// Only acts on the mission built by UpdateMissionExecution, and stops if its folders could not
    /// be deleted; otherwise the list is refreshed and every active capture reselected.
    /// </summary>
    public void DeleteSelectedMissions()
    {
        if (_currentMission == null)
        {
            return;
        }
        if (!_currentMission.DeleteFolders())
        {
            return;
        }

        _currentMission = null;

        UpdateMissionList();

        SelectAll();
    }

    public void UpdateMissionList()
    {
        ReplanViewModel.UpdateMissionsList(GetMissionList());
    }

    /// <summary>
    /// Clears auto-selection and selects active captures; inactive ones keep whatever IsSelected
    /// they had.
    /// </summary>
    public void SelectAll()
    {
        if (_captures == null)
        {
            Logger.LogWarning("ReplanManager: trying to select all captures when capture list is NULL");
            return;
        }

        var progressScreen = new ProgressScreenController("Load Project", "Select all capture points");
        // The progress bar advances once per thousand captures, at indexes 0, 1000, 2000 and so
        // on.
        progressScreen.MaxProgress = _captures.Count / 1000;

        lock (this)
        {
            int i = 0;
            foreach (var cap in _captures)
            {
                if (i++ % 1000 == 0)
                {
                    progressScreen.IncrementProgress = 1;
                    progressScreen.ProgressText = $"Line {cap.LineId:D3}";
                }

                if (cap.IsAutoSelected)
                {
                    cap.IsAutoSelected = false;
                }

                if (cap.IsActive)
                {
                    cap.IsSelected = true;
                }
            }
        }

        progressScreen.Close();
    }

    /// <summary>
    /// Makes the selection exactly the active captures not in state Captured; all others, inactive
    /// ones included, are deselected.
    /// </summary>
    public void SelectAllUntaken()
    {
        if (_captures == null)
        {
            Logger.LogWarning("ReplanManager: trying to select missed when capture list is NULL");
            return;
        }

        var progressScreen = new ProgressScreenController("Load Project", "Select all untaken points");
        progressScreen.MaxProgress = _captures.Count / 1000;
        int i = 0;

        lock (this)
        {
            foreach (var cap in _captures)
            {
                if (i++ % 1000 == 0)
                {
                    progressScreen.IncrementProgress = 1;
                    progressScreen.ProgressText = $"Line {cap.LineId:D3}";
                }

                if (cap.IsActive && cap.State != ReplanCapture.ReplanCaptureState.Captured)
                {
                    cap.IsSelected = true;
                }
                else
                {
                    cap.IsSelected = false;
                }
            }
        }

        progressScreen.Close();
    }

    /// <summary>
    /// For each active line: a line with nothing captured is selected whole; otherwise every
    /// untaken point is selected and up to extra captured points on each side of a missed run are
    /// auto-selected. Example with extra 2 and states M M C C C C M: indexes 0, 1 and 6 are
    /// selected, and 2, 3, 4 and 5 are auto-selected.
    /// </summary>
    public void SelectAllUntakenExtra()
    {
        if (_captures == null)
        {
            Logger.LogWarning("ReplanManager: trying to select missed when capture list is NULL");
            return;
        }

        lock (this)
        {
            var startTime = DateTime.Now;

            var progressScreen = new ProgressScreenController("Load Project", "Auto select capture points");
            progressScreen.MaxProgress = Lines.Count;

            // Number of captured points to add on each side of a missed run; zero or less adds
            // none.
            int extra = _replanEventGroup.ExtraPoints.Data;

            foreach (var line in Lines)
            {
                if (line.IsActive && line.Captures.Any())
                {
                    progressScreen.IncrementProgress = 1;
                    progressScreen.ProgressText = $"Line {line.LineId:D3}";

                    // No capture has been taken on this line
                    if (!line.Captures.Where(c => c.State == ReplanCapture.ReplanCaptureState.Captured).Any())
                    {
                        foreach (var cap in line.Captures)
                        {
                            if (cap.IsActive)
                            {
                                cap.IsSelected = true;
                            }
                        }
                        continue;
                    }

                    // Beginning of line is not captured.
                    if (line.Captures[0].State != ReplanCapture.ReplanCaptureState.Captured &&
                        line.Captures[0].IsActive)
                    {
                        line.Captures[0].IsSelected = true;
                    }

                    // Clone from Captured point to its previous missed
                    for (var c = 1; c < line.Captures.Count; c++)
                    {
                        // Our current point is not captured
                        if (line.Captures[c].State != ReplanCapture.ReplanCaptureState.Captured &&
                            !line.Captures[c].IsAutoSelected &&
                            line.Captures[c].IsActive)
                        {
                            line.Captures[c].IsSelected = true;
                        }

                        // If our previous point is not captured/not yet set and our current point is the beginning of a captured area
                        if (line.Captures[c-1].State != ReplanCapture.ReplanCaptureState.Captured &&
                            line.Captures[c-1].State != ReplanCapture.ReplanCaptureState.AutoSelected &&
                            line.Captures[c].State == ReplanCapture.ReplanCaptureState.Captured)
                        {
                            // Set the next N captured images as missed
                            var ic = c;
                            for (var i = 0; i < extra; i++)
                            {
                                if (ic >= 0 && ic < line.Captures.Count && line.Captures[ic].State == ReplanCapture.ReplanCaptureState.Captured)
                                {
                                    line.Captures[ic].IsAutoSelected = true;
                                }
                                ic++;
                            }
                        }

                        // if our previous point is captured and our current point is not captured and not yet set
                        if (line.Captures[c-1].State == ReplanCapture.ReplanCaptureState.Captured &&
                            line.Captures[c].State != ReplanCapture.ReplanCaptureState.Captured &&
                            line.Captures[c].State != ReplanCapture.ReplanCaptureState.AutoSelected)
                        {
                            // Set the previous N captured images as missed
                            var ic = c;
                            for (var i = 0; i < extra; i++)
                            {
                                ic--;
                                if (ic >= 0 && ic < line.Captures.Count && line.Captures[ic].State == ReplanCapture.ReplanCaptureState.Captured)
                                {
                                    line.Captures[ic].IsAutoSelected = true;
                                }
                            }
                        }
                    }
                }
            }

            progressScreen.Close();

            var completionTime = DateTime.Now - startTime;
            Logger.LogInformation($"Calculate untaken plus extra images took {completionTime}");
        }
    }

    /// <summary>
    /// Adds every capture whose position lies inside the polygon to the selection; captures outside
    /// keep their current flags.
    /// </summary>
    public void SelectPointsAt(List<GeoPoint> list)
    {
        if (_captures == null)
        {
            return;
        }

        GeoPolygon polygon = new GeoPolygon(list);
        lock (this)
        {
            foreach (var replanCapture in _captures)
            {
                if (PrimitiveIntersection.isIntersecting(polygon, replanCapture.GeoPoint))
                {
                    replanCapture.IsSelected = true;
                }
            }
        }
    }

    /// <summary>
    /// Resets both flags on every capture in _captures; it is the starting point before SelectExtra
    /// applies the untaken-plus-extra rule.
    /// </summary>
    public void ClearSelection()
    {
        if (_captures == null)
        {
            Logger.LogWarning("ReplanManager: trying to clear NULL capture list");
            return;
        }

        var progressScreen = new ProgressScreenController("Load Project", "Clear all capture points");
        progressScreen.MaxProgress = _captures.Count / 1000;
        int i = 0;

        lock (this)
        {
            foreach (var cap in _captures)
            {
                if (i++ % 1000 == 0)
                {
                    progressScreen.IncrementProgress = 1;
                    progressScreen.ProgressText = $"Line {cap.LineId:D3}";
                }

                cap.IsSelected = false;
                cap.IsAutoSelected = false;
            }
        }

        progressScreen.Close();
    }

    public void SetBackgroundMapVisibility(bool visibility)
    {
        _replanLayersManager.SetBackgroundMapVisibility(visibility);
    }

    public void SetCapturePointsVisibility(bool visibility)
    {
        _replanLayersManager.SetCapturePointsVisibility(visibility);       
    }

    /// <summary>
    /// Lists files whose full path contains Refly; on any directory error it logs and returns null
    /// rather than an empty list.
    /// </summary>
    private List<ReflyItem> GetReflyItems()
    {
        try
        {
            return Directory.GetFiles(Project.FlightPlanFolder)
                .Where(filename => filename.Contains("Refly"))
                .Select(filename => new ReflyItem(filename)).ToList();
        }
        catch (Exception e)
        {
            Logger.LogWarning("ReplanManager: Failed getting refly items. " + e.Message);
            return null;
        }
    }

    private List<Mission> GetMissionList()
    {
        Project.UpdateMissionList();
        return Project.MissionList;
    }

    /// <summary>
    /// Builds a ReplanCapture for each planned capture, dropping invalid ones and ones outside the
    /// subplan; kept ones forward clicks and recount the selection when IsSelected or
    /// IsAutoSelected raises PropertyChanged.
    /// </summary>
    private List<ReplanCapture> CreateReplanCaptures(List<iXFlight.FlightManagement.Common.PositionedModels.CaptureModel.Capture> plannedCaptures)
    {
        bool hasLiveData = _captured != null;
        List<ReplanCapture> captures = new();

        // Only the capture counter is reset here; the line counter and _reflyItems were cleared by
        // ClearOldData.
        _numOfSelectedCaptures = 0;

        //--- create capture points ---
        foreach (var cap in plannedCaptures)
        {
            ReplanCapture replanCapture = null;

            replanCapture = new ReplanCapture(cap.PlannedPosition, _replanEventGroup.CurrentSkinName);
            replanCapture.Index = cap.OriginalIndex;
            replanCapture.LineId = cap.LineNumber;
            replanCapture.IsActive = true;

            if (replanCapture.IsValid)
            {
                bool keep = TryUpdateReplanCapture(hasLiveData, replanCapture);

                if (keep)
                {
                    captures.Add(replanCapture);
                    replanCapture.ClickedEvent += OnCaptureClicked;
                    // Weakly subscribed, so the handler does not keep this manager reachable
                    // through each capture.
                    EngineUtils.WeakEventHandler.PropertyChanged(replanCapture, this, (rc, f, args) =>
                    {
                        if (args.PropertyName == nameof(ReplanCapture.IsSelected) || args.PropertyName == nameof(ReplanCapture.IsAutoSelected))
                        {
                            f.UpdateNumberOfSelectedCaptures(rc);
                        }
                    });
                }
            }
        }

        return captures;
    }

    /// <summary>
    /// Returns false when a subplan exists and omits the capture, before any count is touched.
    /// Otherwise the selection comes from the earlier in-flight selection if any, else from live
    /// data (untaken points), else all points; the result is then counted.
    /// </summary>
    private bool TryUpdateReplanCapture(bool hasLiveData, ReplanCapture capture)
    {
        if (hasLiveData)
        {
            UpdateCaptureState(capture);
        }

        if (_subplan != null)
        {
            var line = _subplan.Lines.FirstOrDefault(l => l.Line == capture.LineId);
            if (line == null) return false;
            if (!line.Points.Contains(capture.Index)) return false;
        }

        if (_currentSelection != null)
        {
            capture.IsSelected = IsInDictionary(_currentSelection, capture);
        }
        else if (hasLiveData)
        {
            capture.IsSelected = capture.State != ReplanCapture.ReplanCaptureState.Captured;
        }
        else
        {
            capture.IsSelected = true;
        }

        UpdateNumberOfSelectedCaptures(capture);
        return true;
    }

    private void UpdateNumberOfSelectedCaptures(ReplanCapture cap)
    {
        lock (this)
        {
            if (_reflyItems == null)
            {
                _reflyItems = new Dictionary<int, List<int>>();
            }

            if (cap.IsSelected || cap.IsAutoSelected)
            {
                List<int> capturesPerLine;
                if (_reflyItems.ContainsKey(cap.LineId))
                {
                    capturesPerLine = _reflyItems[cap.LineId];
                }
                else
                {
                    capturesPerLine = new List<int>();
                    _reflyItems.Add(cap.LineId, capturesPerLine);
                    _numOfSelectedLines++;
                }

                if (!capturesPerLine.Contains(cap.Index))
                {
                    capturesPerLine.Add(cap.Index);
                    _numOfSelectedCaptures++;
                }
            }
            else if (_reflyItems.ContainsKey(cap.LineId))
            {
                var capturesPerLine = _reflyItems[cap.LineId];
                int index = capturesPerLine.IndexOf(cap.Index);
                if (index != -1)
                {
                    capturesPerLine.RemoveAt(index);
                    _numOfSelectedCaptures--;
                    if (capturesPerLine.Count == 0)
                    {
                        _reflyItems.Remove(cap.LineId);
                        _numOfSelectedLines--;
                    }
                }
            }
        }
    }

    /// <summary>
    /// A missing line id leaves values null, which is read as not contained.
    /// </summary>
    private bool IsInDictionary(Dictionary<int, List<int>> dict, ReplanCapture capture)
    {
        dict.TryGetValue(capture.LineId, out var values);
        if (values != null)
        {
            if (values.Contains(capture.Index))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Any capture not listed in _captured is marked Missed, so every capture gets one of the two
    /// states.
    /// </summary>
    private void UpdateCaptureState(ReplanCapture capture)
    {
        if (IsInDictionary(_captured, capture))
        {
            // captured image
            capture.SetState(ReplanCapture.ReplanCaptureState.Captured);
            return;
        }

        // missed image
        capture.SetState(ReplanCapture.ReplanCaptureState.Missed);
    }

    /// <summary>
    /// Compares keys and each value list through their JSON text, so order matters; both sides must
    /// already be sorted the same way. Any exception, such as a null argument, yields false.
    /// </summary>
    private bool IsEqual(Dictionary<int, List<int>> dict1, Dictionary<int, List<int>> dict2)
    {
        try
        {
            if (!JsonSerializer.Serialize(dict1.Keys).Equals(JsonSerializer.Serialize(dict2.Keys)))
            {
                return false;
            }

            foreach (var (key, value) in dict1)
            {
                if (!JsonSerializer.Serialize(value).Equals(JsonSerializer.Serialize(dict2[key])))
                {
                    return false;
                }
            }

            // Same keys and same values
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    private void OnCaptureClicked(ReplanCapture replanCapture)
    {
        CaptureClickedEvent?.Invoke(replanCapture);
    }

    private void OnLineClicked(ReplanLine replanLine)
    {
        LineClickedEvent?.Invoke(replanLine);
    }

    public Project Project { get; private set; }

    public string SubplanFilename { get; set; }

    public List<ReplanLine> Lines { get; private set; }

    /// <summary>
    /// With no prior selection, any selection counts as a change; when both are empty, IsEqual
    /// throws on the null baseline inside its try, returns false, and the property reports a change
    /// too.
    /// </summary>
    public bool HasSelectionChanged
    {
        get
        {
            var selectedItems = GetSelectedItems();
            if (_currentSelection == null && selectedItems.Any())
            {
                return true;
            }

            return !IsEqual(_currentSelection, selectedItems);
        }
    }

    public bool HasBackgroundMap => _replanLayersManager.HasBackgroundMap;

    public int SelectedCaptures => _numOfSelectedCaptures;

    /// <summary>
    /// Counts only captures kept after filtering, so dropped subplan points are not part of the
    /// total.
    /// </summary>
    public int CapturesCount => _captures == null ? 0 : _captures.Count;

    public bool IsAllPointsSelected => _numOfSelectedCaptures == CapturesCount;

    public ReplanViewModel ReplanViewModel { get; set; }
}
