/*
 * Loads a GeoJSON plan given in UTM through PlanTestSetup and checks the flight lines and captures
 * it yields in WGS84, the counts it sets on the event group, and the FlightPlan.json it writes
 * into the plan folder.
 */
using System.Text.Json;
using iXFlight.FlightManagement.Plan;
using Xunit;

namespace iXFlight.Tests.Plan;

public class PlanImportTests
{
    [Fact]
    public void GeoJsonPlanInUtmIsReadAsWgs84LinesAndCaptures()
    {
        var setup = new PlanTestSetup();
        setup.CopyGeoJsonPlan();
        var group = new iXFlight.EventGroups.FlightPlanDataEventGroup("Plan1");

        var plan = setup.GeoJson.CreateFlightPlan(setup.Folder, group);

        Assert.Equal(FlightPlanType.iXPlan_GeoJson, plan.PlanType);
        Assert.Equal("iXM-880i", plan.ExpectedCameraSystem);
        Assert.Equal(new[] { 12, 13 }, plan.FlightLines.Select(l => l.ID.Id));
        Assert.Equal(4, group.NumberOfCapturePoints.Data);
        Assert.Equal(6, group.ExpectedCamerasCount.Data);
        // AltFt 3000 in the file is held in metres, as FlightPlan.json's AltitudeMeters.
        Assert.Equal(914.4, plan.FlightLines[0].Height, 6);
        // "12-A" names line 12; easting 500000 of UTM 33N lies on its central meridian, 15 degrees east.
        var first = plan.FlightLines[0].Captures[0].PlannedPosition;
        Assert.Equal(15.0, first.Longitude, 6);
        Assert.Equal(45.1535, first.Latitude, 4);
        // The capture altitude compares equal to 914 rather than to the line's 914.4.
        Assert.Equal(914, first.Altitude);
        Assert.True(plan.FlightLines[1].Captures[0].PlannedPosition.Longitude > 15.003);
        Assert.True(File.Exists(Path.Combine(setup.Folder, "FlightPlan.json")));
    }
}
