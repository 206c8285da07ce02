using System.Collections.Generic;
using System.Text.Json;
using Caliburn.Micro;
using P1Infrastructure.DataEvents;
using P1WindowsFoundation.Utils;
using iXFlight.Utils;

namespace iXFlight.EventGroups;

/// <summary>
/// Post-flight reporting, export and end-of-flight automation state.
/// </summary>
class PostFlightEventGroup
{
    private List<int> _chartDeviations;

    public TriggerEvent CancelPostFlightOperation { get; set; }
    public TriggerEvent GenerateProgramDataZip { get; set; }
    public DataEvent<bool> IncludeSysInfoToZip { get; set; }
    public DataEvent<string> LastZipGeneratedPath { get; set; }
    public DataEvent<MissionDebriefTypes> MissionReportType { get; set; }
    public DataEvent<DistanceUnit> DistanceDisplayUnit { get; set; }
    public DataEvent<DistanceUnit> AltitudeDisplayUnit { get; set; }
    public DataEvent<LinesTimeStyle> LineExecutionTimesStyle { get; set; }
    public DataEvent<MapsBackground> GeneratedMapsBackground { get; set; }
    /// <summary>
    /// Created lazily on first read, so the constructor can fill it before any DataEvent captures
    /// it.
    /// </summary>
    public List<int> ChartLimits
    {
        // The roll and pitch limits both receive this same list instance, so editing it changes
        // the allowed values for both.
        get { return _chartDeviations ??= new List<int>(); }
    }
    public DataEvent<int> RollChartLimit  { get; set; }
    public DataEvent<int> PitchChartLimit { get; set; }
    internal DataEvent<BindableCollection<DeprecatedProjectItem>> DeprecatedProjectList { get; set; }
    internal DataEvent<List<string>> ProjectsPathsList { get; set; }
    public DataEvent<bool> IncludeSettings { get; set; }
    public TriggerEvent UnloadProject { get; set; }

    public DataEvent<bool> EndOfFlightGenerateReport { get; } //Indicates if after a successful export the application should automatically generate the report
    public DataEvent<bool> EndOfFlightCopyDataToDrive { get; } //Indicates if after a successful export the projects folder is copied to another drive
    public DataEvent<string> EndOfFlightCopyDataToDriveName { get; } //Name of the path of the drive selected by the user to copy the projects folder when the export finishes successfully
    public DataEvent<bool> EndOfFlightArchiveMissions { get; } //Indicates if afte a successful export the projects are moved to the missions archive folder
    public DataEvent<bool> EndOfFlightApplicationShutdown { get; } //Indicates if after a successful export the application closes
    
    public DataEvent<string> PDFReportSelectedBackgroundMap { get; set; } //actual Project selected Map for report Background
    public DataEvent<List<string>> PDFReportBackgroundMapList { get; set; } //list of maps for report background generation

    public PostFlightEventGroup()
    {
        CancelPostFlightOperation = new TriggerEvent("CancelPostFlightOperation");
        GenerateProgramDataZip = new TriggerEvent("GenerateProgramDataZip");
        IncludeSysInfoToZip = new DataEvent<bool>("IncludeSysInfoToZip", false);
        LastZipGeneratedPath = new DataEvent<string>("LastZipGeneratedPath", "");
        MissionReportType = new DataEvent<MissionDebriefTypes>("MissionDebriefType", MissionDebriefTypes.Short);
        LineExecutionTimesStyle = new DataEvent<LinesTimeStyle>("LineExecutionTimesStyle", LinesTimeStyle.UTC);
        // The key has a trailing space. Renaming it changes the stored key, so values saved under
        // the old key would not be found.
        GeneratedMapsBackground = new DataEvent<MapsBackground>("GeneratedMapsBackground ", MapsBackground.GeoTiff);
        
        // The allowed chart limits are 2, 4, 6, 8 and 10. Both chart limits default to 4, so 4
        // must stay in this list.
        ChartLimits.Add(2);
        ChartLimits.Add(4);
        ChartLimits.Add(6);
        ChartLimits.Add(8);
        ChartLimits.Add(10);
        // This must come after the list is filled, because the event takes the list as its set of
        // allowed values.
        RollChartLimit = new DataEvent<int>("RollChartLimit", 4, ChartLimits);

        IncludeSettings = new DataEvent<bool>("IncludeSettings", true);

        PDFReportSelectedBackgroundMap = new DataEvent<string>("PDFReportSelectedBackgroundMap", "");
        PDFReportBackgroundMapList = new DataEvent<List<string>>("PDFReportBackgroundMapList", new List<string>());
        // The stored key "ProjectList" differs from the property name. Keep the key as it is so
        // that saved data still matches.
        DeprecatedProjectList = new DataEvent<BindableCollection<DeprecatedProjectItem>>("ProjectList", new BindableCollection<DeprecatedProjectItem>());
        ProjectsPathsList = new DataEvent<List<string>>("ProjectsPathsList", new List<string>());
        PitchChartLimit = new DataEvent<int>("PitchChartLimit", 4, ChartLimits);

        EndOfFlightGenerateReport = new DataEvent<bool>("EndOfFlightGenerateReport", true);
        EndOfFlightCopyDataToDrive = new DataEvent<bool>("EndOfFlightCopyDataToDrive", true);
        EndOfFlightCopyDataToDriveName = new DataEvent<string>("EndOfFlightCopyDataToDriveName", "");
        EndOfFlightArchiveMissions = new DataEvent<bool>("EndOfFlightArchiveMissions", true);
        EndOfFlightApplicationShutdown = new DataEvent<bool>("EndOfFlightApplicationShutdown", true);
    }

    internal class DeprecatedProjectItem
    {
        public string Folder  { get; set; }
    }
}
