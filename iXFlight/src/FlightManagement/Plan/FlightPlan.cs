using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Common.PositionedModels.CaptureModel;
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using iXFlight.FlightManagement.Logics;
using iXFlight.FlightManagement.Viewports.Common.PositionedModels.CaptureModel;
using SolviZa;
using VelvaTo.FlightManagement.Helpers;
using VelvaTo.FlightManagement.PostFlight;
using VelvaTo.FlightManagement.PostFlight.LogLineParsers;
using VelvaTo.Utils;
using P1Infrastructure.Logging;

namespace iXFlight.FlightManagement.Plan;

/// <summary>
/// A loaded flight plan: the lines and captures built by a plan factory, the maps and area of
/// interest found in the plan folder, the selected line and capture while flying, and the capture
/// counters of its data event group.
/// </summary>
internal class FlightPlan
{
    private readonly FlightControlEventGroup _flightControlEventGroup;
    private readonly FlightViewEventGroup _flightViewEventGroup;
    private readonly object _selectionLock = new object();
    private int _selectedLineIndex = -1;
    private int _selectedCaptureIndex = -1;
    private List<FlightLine> _flightLines = new List<FlightLine>();
    private List<Capture> _captures = new List<Capture>();
    private string _roiShapeFileTitle = "";
    private bool _hasElevationData;
    /// <summary>
    /// Set while many captures change at once, so the counters are published once at the end.
    /// </summary>
    private bool _isBulkUpdate;

    public delegate void CaptureChanged(Capture capture);
    public delegate void ImageCollectionReceived(CaptureImageCollection collection);

    /// <summary>
    /// Raised on every state or marked-bad change of one of the plan's captures.
    /// </summary>
    public event CaptureChanged OnCaptureStateChanged;
    public event CaptureChanged OnNewUnplannedCapture;
    public event ImageCollectionReceived OnImageCollectionReceived;

    public FlightPlan(string flightPlanFolder, FlightPlanType planType, FlightControlEventGroup flightControlEventGroup,
        FlightViewEventGroup flightViewEventGroup, FlightPlanDataEventGroup flightPlanDataEventGroup, ApplicationLog flightPlanLog)
    {
        ProjectDirectory = flightPlanFolder;
        IXPlanName = Path.GetFileName(flightPlanFolder);
        PlanType = planType;
        _flightControlEventGroup = flightControlEventGroup;
        _flightViewEventGroup = flightViewEventGroup;
        FlightPlanEventGroup = flightPlanDataEventGroup;
        Log = flightPlanLog;
        ExpectedCameraSystem = Constants.cUnknownCameraSystem;
    }

    #region plan content

    public string ProjectDirectory { get; }
    public string IXPlanName { get; }
    public FlightPlanType PlanType { get; }
    public FlightPlanDataEventGroup FlightPlanEventGroup { get; }
    public ApplicationLog Log { get; }
    public string ExpectedCameraSystem { get; set; }
    public bool IsEmptyFlightPlan { get; set; }
    public List<string> ListOfReflyPlanFiles { get; set; } = new List<string>();

    /// <summary>
    /// Every line read from the plan that has captures, in plan order.
    /// </summary>
    public List<FlightLine> FlightLinesAll { get; set; } = new List<FlightLine>();

    /// <summary>
    /// The lines flown: all lines, or the lines of the sub-plan in use. Setting it publishes the
    /// line count.
    /// </summary>
    public List<FlightLine> FlightLines
    {
        get => _flightLines;
        set
        {
            _flightLines = value;
            FlightPlanEventGroup.NumberOfFlightLines.Data = value.Count;
        }
    }

    public List<Capture> Captures
    {
        get => _captures;
        set
        {
            _captures = value;
            FlightPlanEventGroup.NumberOfCapturePoints.Data = value.Count;
        }
    }

    /// <summary>
    /// Captures triggered by hand or by time outside the planned points.
    /// </summary>
    public List<Capture> CapturesManual { get; } = new List<Capture>();

    public string UtmZone { get; set; }
    public double PlanRange { get; set; }
    public GeoPoint PlanCenter { get; set; }
    public double PlanOrientation { get; set; }
    public Position FirstCapturePosition { get; set; }
    public Mission CurrentMission { get; private set; }

    #endregion plan content

    #region maps and area of interest

    public MapSource FlightLinesMap { get; set; }
    public MapSource CapturesMap { get; set; }
    public MapSource ElevationMap { get; set; }
    public List<MapSource> BackgroundMaps { get; } = new List<MapSource>();

    public bool HasElevationData
    {
        get => _hasElevationData;
        set
        {
            _hasElevationData = value;
            FlightPlanEventGroup.HasElevationData.Data = value;
        }
    }

    /// <summary>
    /// Title of the area of interest file; the plan status screen reads it from the event group.
    /// </summary>
    public string ROIShapeFileTitle
    {
        get => _roiShapeFileTitle;
        set
        {
            _roiShapeFileTitle = value;
            FlightPlanEventGroup.ROIShapeFileTitle.Data = value;
        }
    }

    public List<GeoPolygon> RoiPolygons { get; } = new List<GeoPolygon>();
    public GeoExtent RoiExtent { get; set; }

    #endregion maps and area of interest

    #region flying

    /// <summary>
    /// A plan can be flown when it has lines with captures and one known camera system; an empty
    /// plan needs its area of interest instead.
    /// </summary>
    public bool CheckIfPlanIsValid(out string message)
    {
        if (IsEmptyFlightPlan)
        {
            if (RoiExtent == null)
            {
                message = "Empty plan without AOI";
                return false;
            }
            message = "";
            return true;
        }

        if (FlightLines.Count == 0)
        {
            message = "No flight lines";
            return false;
        }

        if (Captures.Count == 0)
        {
            message = "No capture points";
            return false;
        }

        if (ExpectedCameraSystem == Constants.cErrorInCameraSystem)
        {
            message = "Flight lines use different camera systems";
            return false;
        }

        message = "";
        return true;
    }

    /// <summary>
    /// Binds the plan to the mission that flies it. A new mission starts with every capture
    /// waiting and no manual captures; a replan during flight keeps the states already reached.
    /// The first line is selected.
    /// </summary>
    public void InitializeForFlying(Mission mission)
    {
        CurrentMission = mission;

        if (!mission.IsInReplanDuringFlight)
        {
            _isBulkUpdate = true;
            foreach (var capture in Captures)
            {
                capture.Cleanup();
            }
            _isBulkUpdate = false;
            CapturesManual.Clear();
        }

        lock (_selectionLock)
        {
            FlightLinesAll.ForEach(line => line.IsSelected = false);
            FlightLines.ForEach(line => line.IsSelected = false);
            _selectedLineIndex = -1;
            _selectedCaptureIndex = -1;
        }

        if (FlightLines.Count > 0)
        {
            SelectFlightLineByIndex(0);
        }

        UpdateCaptureStateCounters();
        FlightPlanEventGroup.Status.Data = true;
    }

    /// <summary>
    /// Flies only the points of the sub-plan file when one is given and readable, otherwise the
    /// whole plan. Gaps of up to ignoreCaptureHoles unselected points inside a line are flown as
    /// well; a longer gap splits the line into segments. The first flown line is selected.
    /// </summary>
    public void UseSubPlanIfNeeded(string subPlanFilename, int ignoreCaptureHoles)
    {
        SubPlanFile subPlan = null;
        if (!string.IsNullOrEmpty(subPlanFilename) && File.Exists(subPlanFilename))
        {
            subPlan = SubPlanFile.Load(subPlanFilename);
        }

        var lines = new List<FlightLine>();
        foreach (var line in FlightLinesAll)
        {
            foreach (var capture in line.Captures)
            {
                capture.FlightLineId = line.ID;
                capture.IsActive = subPlan == null;
            }

            if (subPlan == null)
            {
                lines.Add(line);
                continue;
            }

            var subPlanLine = subPlan.Lines?.FirstOrDefault(l => l.Line == line.ID.Id);
            if (subPlanLine == null || subPlanLine.Points == null)
            {
                continue;
            }

            var segments = SplitIntoSegments(line, subPlanLine.Points, ignoreCaptureHoles);
            for (int i = 0; i < segments.Count; i++)
            {
                var segment = line.Clone();
                segment.ID = new FlightLineId(line.ID.Id, segments.Count > 1 ? i + 1 : 0);
                segment.Captures = segments[i];
                segment.IsSelected = false;
                foreach (var capture in segment.Captures)
                {
                    capture.FlightLineId = segment.ID;
                    capture.IsActive = true;
                }
                lines.Add(segment);
            }
        }

        if (subPlan != null)
        {
            Log.LogInformation("Using sub-plan {0}: {1} lines", subPlanFilename, lines.Count);
        }

        lock (_selectionLock)
        {
            FlightLines = lines;
            _selectedLineIndex = -1;
            _selectedCaptureIndex = -1;
        }

        if (lines.Count > 0)
        {
            SelectFlightLineByIndex(0);
        }
    }

    /// <summary>
    /// Groups the line's captures, in list order, into runs that start and end on a selected point
    /// and have no gap longer than ignoreCaptureHoles unselected points.
    /// </summary>
    private static List<List<Capture>> SplitIntoSegments(FlightLine line, int[] points, int ignoreCaptureHoles)
    {
        var segments = new List<List<Capture>>();
        List<Capture> current = null;
        var pending = new List<Capture>();

        foreach (var capture in line.Captures)
        {
            if (points.Contains(capture.OriginalIndex))
            {
                if (current == null)
                {
                    current = new List<Capture>();
                    segments.Add(current);
                }
                else if (pending.Count > ignoreCaptureHoles)
                {
                    current = new List<Capture>();
                    segments.Add(current);
                }
                else
                {
                    current.AddRange(pending);
                }

                pending.Clear();
                current.Add(capture);
            }
            else if (current != null)
            {
                pending.Add(capture);
            }
        }

        return segments;
    }

    /// <summary>
    /// Marks the captures found in the log of a mission that ended unexpectedly as captured, so
    /// the continued flight does not take them again.
    /// </summary>
    public void UpdateCaptureStatesBasedOnCrashedMission(MissionExecution missionExecution)
    {
        _isBulkUpdate = true;
        foreach (var image in missionExecution.LoggedImages.Values)
        {
            if (image.ImageID == 0 || image.State != BasicLogLineParser.LoggedImageState.Good)
                continue;

            var capture = Captures.FirstOrDefault(c => c.LineNumber == image.LineNum && c.OriginalIndex == image.NumInLine);
            if (capture != null)
            {
                capture.State = CaptureState.CapturedPreviously;
            }
        }
        _isBulkUpdate = false;

        UpdateCaptureStateCounters();
    }

    /// <summary>
    /// Keeps a capture taken outside the plan and returns its number, counted from 1.
    /// </summary>
    public int AddUnplannedCaptureAndReturnIndex(Capture capture)
    {
        int index;
        lock (CapturesManual)
        {
            capture.IsPlannedCapture = false;
            CapturesManual.Add(capture);
            index = CapturesManual.Count;
        }

        OnNewUnplannedCapture?.Invoke(capture);
        return index;
    }

    /// <summary>
    /// Points on the approach to the line, before its first capture in flight order, spaced by
    /// distanceMeters and listed from the farthest to the nearest, at that capture's altitude.
    /// </summary>
    public List<Position> GetInFlightPointsToLine(FlightLine line, int numberOfPoints, double distanceMeters)
    {
        var points = new List<Position>();
        if (line == null || line.Captures.Count == 0)
            return points;

        var start = line.GetFirstCaptureInFlightOrder().PlannedPosition;
        var track = line.Reversed ? line.GetGroundTrack() + 180 : line.GetGroundTrack();
        var approachBearing = (track + 180) % 360;

        for (int i = numberOfPoints; i >= 1; i--)
        {
            points.Add(MathExtended.CalculatePointWithDisplacement(start, approachBearing, i * distanceMeters));
        }

        return points;
    }

    /// <summary>
    /// The target altitude shown to the pilot goes back to the planned height of the selected
    /// line, or of the first line when none is selected.
    /// </summary>
    public void ResetTargetAltitude()
    {
        var line = GetSelectedFlightLine() ?? FlightLines.FirstOrDefault();
        if (line != null)
        {
            _flightViewEventGroup.TargetAltitudeDataEvent.Data = line.Height;
        }
    }

    public int GetNumberOfUnsavedImages()
    {
        int unsaved = Captures.Sum(c => c.NoOfUnsavedImages);
        lock (CapturesManual)
        {
            unsaved += CapturesManual.Sum(c => c.NoOfUnsavedImages);
        }
        return unsaved;
    }

    #endregion flying

    #region selection

    public FlightLine GetSelectedFlightLine()
    {
        lock (_selectionLock)
        {
            return SelectedLine;
        }
    }

    public Capture GetSelectedCapture()
    {
        lock (_selectionLock)
        {
            var line = SelectedLine;
            if (line == null || _selectedCaptureIndex < 0 || _selectedCaptureIndex >= line.Captures.Count)
                return null;
            return line.Captures[_selectedCaptureIndex];
        }
    }

    private FlightLine SelectedLine =>
        _selectedLineIndex >= 0 && _selectedLineIndex < FlightLines.Count ? FlightLines[_selectedLineIndex] : null;

    /// <summary>
    /// Selects the line and its first capture in flight order, and publishes both. An index
    /// outside the flown lines is ignored.
    /// </summary>
    public void SelectFlightLineByIndex(int index)
    {
        FlightLine line;
        Capture capture;
        lock (_selectionLock)
        {
            if (index < 0 || index >= FlightLines.Count)
            {
                Logger.LogDebug($"FlightPlan: flight line index {index} is out of range");
                return;
            }

            var previous = SelectedLine;
            if (previous != null)
                previous.IsSelected = false;

            _selectedLineIndex = index;
            line = FlightLines[index];
            line.IsSelected = true;
            capture = line.Captures.Count == 0 ? null : line.GetFirstCaptureInFlightOrder();
            _selectedCaptureIndex = capture == null ? -1 : line.Captures.IndexOf(capture);
        }

        Log.LogInformation("Selected flight line {0}", line.ID);
        _flightControlEventGroup.CurrentFlightLine.Data = line;
        _flightControlEventGroup.FlightLineSelected.Data = line.ID;
        if (capture != null)
            _flightViewEventGroup.CurrentImageNoDataEvent.Data = capture.OriginalIndex;
        _flightViewEventGroup.TargetAltitudeDataEvent.Data = line.Height;
    }

    public void SelectNextFlightLine()
    {
        int index;
        lock (_selectionLock)
        {
            index = _selectedLineIndex + 1;
        }
        SelectFlightLineByIndex(index);
    }

    public void SelectPrevFlightLine()
    {
        int index;
        lock (_selectionLock)
        {
            index = _selectedLineIndex - 1;
        }
        SelectFlightLineByIndex(index);
    }

    /// <summary>
    /// Selects the current line again, e.g. after its direction was reversed, so its first capture
    /// in flight order becomes the selected one.
    /// </summary>
    public void ReselectFlightLine()
    {
        int index;
        lock (_selectionLock)
        {
            index = _selectedLineIndex;
        }
        SelectFlightLineByIndex(index);
    }

    /// <summary>
    /// Selects a capture by its position in the selected line's capture list.
    /// </summary>
    public void SelectCaptureFromSelectedLineByIndex(int index)
    {
        Capture capture;
        lock (_selectionLock)
        {
            var line = SelectedLine;
            if (line == null || index < 0 || index >= line.Captures.Count)
                return;
            _selectedCaptureIndex = index;
            capture = line.Captures[index];
        }
        _flightViewEventGroup.CurrentImageNoDataEvent.Data = capture.OriginalIndex;
    }

    /// <summary>
    /// Moves the selection to the next capture in flight order; at the line's end it stays.
    /// </summary>
    public void SelectNextCapture()
    {
        int index;
        lock (_selectionLock)
        {
            var line = SelectedLine;
            if (line == null)
                return;
            index = line.Reversed ? _selectedCaptureIndex - 1 : _selectedCaptureIndex + 1;
        }
        SelectCaptureFromSelectedLineByIndex(index);
    }

    /// <summary>
    /// Turns the flight direction of the selected line and selects its new first capture.
    /// </summary>
    public void ReverseCurrentLineCaptures()
    {
        int index;
        lock (_selectionLock)
        {
            var line = SelectedLine;
            if (line == null || line.Captures.Count == 0)
                return;
            line.ReverseCaptureNumbers();
            index = line.Captures.IndexOf(line.GetFirstCaptureInFlightOrder());
        }
        SelectCaptureFromSelectedLineByIndex(index);
    }

    /// <summary>
    /// The first and the last capture of every flown line, keyed by the line's index.
    /// </summary>
    public List<KeyValuePair<int, Capture>> GetAllLinesFirstAndLastCaptures()
    {
        var list = new List<KeyValuePair<int, Capture>>();
        lock (_selectionLock)
        {
            for (int i = 0; i < FlightLines.Count; i++)
            {
                var line = FlightLines[i];
                if (line.Captures.Count == 0)
                    continue;
                list.Add(new KeyValuePair<int, Capture>(i, line.Captures.First()));
                list.Add(new KeyValuePair<int, Capture>(i, line.Captures.Last()));
            }
        }
        return list;
    }

    /// <summary>
    /// Orders the flown lines as the given ids; lines not named keep their order after them. The
    /// selected line stays selected.
    /// </summary>
    public void UpdateLinesOrder(List<FlightLineId> order)
    {
        lock (_selectionLock)
        {
            var selected = SelectedLine;
            var ordered = order.Select(id => FlightLines.FirstOrDefault(line => line.ID == id))
                               .Where(line => line != null)
                               .ToList();
            ordered.AddRange(FlightLines.Where(line => !ordered.Contains(line)));
            FlightLines = ordered;
            _selectedLineIndex = selected == null ? -1 : ordered.IndexOf(selected);
        }
        _flightControlEventGroup.FlightLineOrderChanged.Signal();
    }

    #endregion selection

    #region capture events

    /// <summary>
    /// Called by a capture when its state or marked-bad flag changed.
    /// </summary>
    public void SignalCaptureChanged(Capture capture, CaptureState state, bool markedBad, int imageCount, int cameraCount)
    {
        Log.LogDebug($"Capture {capture.LineNumber}:{capture.OriginalIndex} {state} bad={markedBad} images={imageCount}/{cameraCount}");
        if (!_isBulkUpdate)
            UpdateCaptureStateCounters();
        OnCaptureStateChanged?.Invoke(capture);
    }

    public void SignalImageCollectionReceived(CaptureImageCollection collection)
    {
        OnImageCollectionReceived?.Invoke(collection);
    }

    /// <summary>
    /// Publishes how many planned captures wait, were taken, missed, marked bad (deleted) and
    /// saved, and how many images are not yet saved.
    /// </summary>
    public void UpdateCaptureStateCounters()
    {
        var captures = Captures.ToList();
        var group = FlightPlanEventGroup;
        group.NumberOfCapturesWaiting.Data = captures.Count(c => c.State == CaptureState.Waiting || c.State == CaptureState.ReceivedMep || c.State == CaptureState.Partial);
        group.NumberOfCapturesTaken.Data = captures.Count(c => c.State == CaptureState.Captured || c.State == CaptureState.CapturedPreviously);
        group.NumberOfCapturesMissed.Data = captures.Count(c => c.State == CaptureState.Missed);
        group.NumberOfCapturesDeleted.Data = captures.Count(c => c.MarkedBad);
        group.NumberOfCapturesSaved.Data = captures.Count(c => c.Completed && c.NoOfUnsavedImages == 0);
        group.NumberOfImagesNotSaved.Data = captures.Sum(c => c.NoOfUnsavedImages);
    }

    #endregion capture events

    /// <summary>
    /// Drops the captures' images and every listener when the plan leaves the cache.
    /// </summary>
    public void Cleanup()
    {
        OnCaptureStateChanged = null;
        OnNewUnplannedCapture = null;
        OnImageCollectionReceived = null;
        CurrentMission = null;

        _isBulkUpdate = true;
        foreach (var capture in Captures)
        {
            capture.Cleanup();
        }
        lock (CapturesManual)
        {
            CapturesManual.ForEach(c => c.Cleanup());
            CapturesManual.Clear();
        }
        _isBulkUpdate = false;
    }
}
