/*
 * Creates a temporary root with a plan-named folder in it and points the static access-level
 * storage of the flight control and view groups at the root. Builds the GeoJSON, IxdeVik and
 * empty-plan factories over one pair of groups and one log. NewManager joins these with a new
 * shapefile factory on each call, and CopyGeoJsonPlan fills the plan folder from the test data.
 */
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Plan.Factory;
using iXFlight.FlightPlanManagement;
using P1Infrastructure.DataEventStorage;
using P1Infrastructure.Logging;

namespace iXFlight.Tests.Plan;

/// <summary>The plan factories and manager as GlobalConfigurator wires them, over a temporary plan folder.</summary>
internal sealed class PlanTestSetup
{
    public PlanTestSetup(string planName = "Plan1")
    {
        var root = Directory.CreateTempSubdirectory("plan").FullName;
        // The plan folder carries the plan name that FlightPlanStoreTests passes to
        // DeleteFlightPlan. The access levels and the log sit one level up, in the root.
        Folder = Directory.CreateDirectory(Path.Combine(root, planName)).FullName;
        var accessLevels = new DataEventStorage(false, root, root, "AccessLevels");
        FlightControlEventGroup.AccessLevelStorage = accessLevels;
        FlightViewEventGroup.AccessLevelStorage = accessLevels;
        Control = new FlightControlEventGroup();
        View = new FlightViewEventGroup();
        Log = new ApplicationLog("FlightPlanLog", root, "FlightPlanLog.txt");
        GeoJson = new IxPlanGeoJsonFactory(Control, View, Log);
        IxdeVik = new IxdeVikFlightPlanFactory(Control, View, Log);
        Empty = new EmptyFlightPlanFactory(Control, View, Log);
    }

    public string Folder { get; }
    public FlightControlEventGroup Control { get; }
    public FlightViewEventGroup View { get; }
    public ApplicationLog Log { get; }
    public IxPlanGeoJsonFactory GeoJson { get; }
    public IxdeVikFlightPlanFactory IxdeVik { get; }
    public EmptyFlightPlanFactory Empty { get; }

    /// <summary>
    /// Each call makes a new manager and a new shapefile factory but reuses the GeoJSON, IxdeVik
    /// and empty factories held here.
    /// </summary>
    public FlightPlanManager NewManager() =>
        new(new IxPlanShapeFilesFactory(Control, View, Log), GeoJson, IxdeVik, Empty);

    /// <summary>
    /// Copies both files from Plan/Data under the test output folder. File.Copy without overwrite
    /// throws if a file already exists, so a second call on the same setup fails.
    /// </summary>
    public void CopyGeoJsonPlan()
    {
        foreach (var name in new[] { "FlightLines.geojson", "ImagePosition.geojson" })
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Plan", "Data", name), Path.Combine(Folder, name));
    }
}
