/*
 * Caches flight plans and their data event groups by plan name, which is the last segment of the
 * plan folder path. GetFlightPlan returns a cached plan or creates one, choosing a factory from
 * the files in the folder. The event group for that name is fetched or created first and passed to
 * the factory. UpdateFlightPlan sends a plan back to the factory of its type, and DeleteFlightPlan
 * cleans up and removes both the plan and its event group.
 */
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Plan;
using iXFlight.FlightManagement.Plan.Factory;
using P1Infrastructure.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace iXFlight.FlightPlanManagement;

class FlightPlanManager
{
    private static readonly object _flightPlanDataEventGroupsLock = new object();
    private readonly Dictionary<string, FlightPlanDataEventGroup> _flightPlanDataEventGroup;

    private static readonly object _flightPlansLock = new object();
    private readonly Dictionary<string, FlightPlan> _flightPlans;

    private readonly IxPlanShapeFilesFactory _ixPlanShapeFilesFactory;
    private readonly IxPlanGeoJsonFactory _ixPlanGeoJsonFactory;
    private readonly IxdeVikFlightPlanFactory _ixdeVikFlightPlanFactory;
    private readonly EmptyFlightPlanFactory _emptyFlightPlanFactory;

    public FlightPlanManager(
        IxPlanShapeFilesFactory iXPlanFlightPlanFactory,
        IxPlanGeoJsonFactory ixPlanGeoJsonFactory,
        IxdeVikFlightPlanFactory ixdeVikFlightPlanFactory,
        EmptyFlightPlanFactory emptyFlightPlanFactory)
    {
        _flightPlanDataEventGroup = new Dictionary<string, FlightPlanDataEventGroup>();

        _flightPlans = new Dictionary<string, FlightPlan>();

        _ixPlanShapeFilesFactory = iXPlanFlightPlanFactory;
        _ixPlanGeoJsonFactory = ixPlanGeoJsonFactory;
        _ixdeVikFlightPlanFactory = ixdeVikFlightPlanFactory;
        _emptyFlightPlanFactory = emptyFlightPlanFactory;
    }
    #region plan
    public FlightPlan GetFlightPlan(string flightPlanFolder)
    {
        string flightName;
        try
        {
            // A folder path ending in \Plans\Alpha gives Alpha; a path ending with a separator
            // gives an empty name, which is logged and returns null.
            flightName = System.IO.Path.GetFileName(flightPlanFolder);
            if (String.IsNullOrEmpty(flightName)) { throw new Exception("Name is empty"); }
        }
        catch (Exception exception)
        {
            Logger.LogError($"{nameof(FlightPlanManager)}: couldn't get plan name. {exception.Message}");
            return null;
        }

        lock (_flightPlansLock)
        {
            // Whatever CreateNewFlightPlan returns is stored, null included, so later calls for
            // the same name return it without reading the folder again.
            if (_flightPlans.ContainsKey(flightName))
            {
                return _flightPlans[flightName];
            }
            var plan = CreateNewFlightPlan(flightPlanFolder);
            _flightPlans.Add(flightName, plan);
            return plan;
        }
    }
    private FlightPlan CreateNewFlightPlan(string flightPlanFolder)
    {
        var planName = System.IO.Path.GetFileName(flightPlanFolder);
        var flightPlanDataEventGroup = GetFlightPlanDataEventGroup(planName);

        // If the folder cannot be listed, no plan is created.
        if (!TryFindPlanType(flightPlanFolder, out FlightPlanType flightPlanType, out var isIxdeVikJsonExist)) { return null; };

        FlightPlan flightPlan = null;
        // A FlightPlan.json file takes precedence over every other file type.
        if (isIxdeVikJsonExist)
        {
            flightPlan = _ixdeVikFlightPlanFactory.CreateFlightPlan(flightPlanFolder, flightPlanDataEventGroup);
        }

        // If that factory returns null, the switch below runs with planType still EmptyFlightPlan,
        // because the extension scan was skipped, so an empty plan is created.
        if (flightPlan != null) { return flightPlan; }

        // Types with no matching arm yield null.
        flightPlan = flightPlanType switch
        {
            FlightPlanType.EmptyFlightPlan =>
                _emptyFlightPlanFactory.CreateFlightPlan(flightPlanFolder, flightPlanDataEventGroup),
            FlightPlanType.iXPlan_Shpefile =>
                _ixPlanShapeFilesFactory.CreateFlightPlan(flightPlanFolder, flightPlanDataEventGroup),
            FlightPlanType.iXPlan_GeoJson =>
                _ixPlanGeoJsonFactory.CreateFlightPlan(flightPlanFolder, flightPlanDataEventGroup),
            _ => null
        };
        return flightPlan;
    }

    private bool TryFindPlanType(string flightPlanFolder, out FlightPlanType planType, out bool isIxdeVikJsonExist)
    {
        planType = FlightPlanType.EmptyFlightPlan;
        isIxdeVikJsonExist = false;

        try
        {
            //get the files list
            string[] files = System.IO.Directory.GetFiles(flightPlanFolder);

            // Contains matches any full path holding that text, not only an exact file name.
            if (files.Any((file) => file.Contains("FlightPlan.json"))) { isIxdeVikJsonExist = true; }
            else
            {
                // The first matching file in listing order decides; a folder with no geojson or
                // shp files keeps EmptyFlightPlan.
                foreach (string inputFile in files)
                {
                    string file = System.IO.Path.GetExtension(inputFile);
                    // Comparison is case-sensitive: .geojson must be lowercase, and for shapefiles
                    // only .shp or .SHP match.
                    if (file == ".geojson")
                    {
                        planType = FlightPlanType.iXPlan_GeoJson;
                        break;
                    }
                    else if (file == ".SHP" || file == ".shp")
                    {
                        planType = FlightPlanType.iXPlan_Shpefile;
                        break;
                    }
                };
            }
            return true;
        }
        catch (Exception ex)
        {
            Logger.LogError($"{nameof(FlightPlanManager)}: Cannot determine plan type. {flightPlanFolder}. {ex.Message}");
            return false;
        }
    }

    public void UpdateFlightPlan(FlightPlan flightPlan)
    {
        // Plan types without a case do nothing.
        switch (flightPlan.PlanType)
        {
            case FlightPlanType.EmptyFlightPlan:
                _emptyFlightPlanFactory.UpdateFlightPlanMaps(flightPlan);
                break;
            case FlightPlanType.iXPlan_Shpefile:
                _ixPlanShapeFilesFactory.UpdateFlightPlanMaps(flightPlan);
                break;
            case FlightPlanType.iXPlan_GeoJson:
                _ixPlanGeoJsonFactory.UpdateFlightPlanMaps(flightPlan);
                break;
            case FlightPlanType.IxdeVikJson:
                _ixdeVikFlightPlanFactory.UpdateFlightPlanMaps(flightPlan);
                break;
            default:
                break;
        }
    }
    #endregion plan
    #region event group
    public FlightPlanDataEventGroup GetFlightPlanDataEventGroup(string projectName)
    {
        lock (_flightPlanDataEventGroupsLock)
        {
            if (_flightPlanDataEventGroup.ContainsKey(projectName))
            {
                return _flightPlanDataEventGroup[projectName];
            }
            // Created once per project name and shared by later calls, including the one made
            // while the plan is being created.
            var flightPlanDate = new FlightPlanDataEventGroup(projectName);
            _flightPlanDataEventGroup.Add(projectName, flightPlanDate);
            return flightPlanDate;
        }
    }

    public void DeleteFlightPlan(string projectName)
    {
        // The plan is removed first, then its event group is reset to defaults and removed; both
        // are keyed by the name GetFlightPlan derives from the folder.
        DeleteFlightPlanFromList(projectName);
        DeleteFlightPlanEventGroup(projectName);
    }
    private void DeleteFlightPlanFromList(string projectName)
    {
        lock (_flightPlansLock)
        {
            if (_flightPlans.ContainsKey(projectName))
            {
                // The null-conditional covers entries that were stored as null.
                _flightPlans[projectName]?.Cleanup();
                _flightPlans.Remove(projectName);
            }
        }
    }
    private void DeleteFlightPlanEventGroup(string projectName)
    {
        lock (_flightPlanDataEventGroupsLock)
        {
            if (_flightPlanDataEventGroup.ContainsKey(projectName))
            {
                _flightPlanDataEventGroup[projectName].RestoreToDefaults();
                _flightPlanDataEventGroup.Remove(projectName);
            }
        }
    }
    #endregion event group
}
