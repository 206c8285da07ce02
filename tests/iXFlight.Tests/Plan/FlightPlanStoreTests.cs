/*
 * Tests flight-plan storage. The manager builds a plan from the GeoJSON files, returns the cached
 * instance on a second request and writes the plan as FlightPlan.json, which wins on reload. The
 * JSON format rejects -1 for a line id or line number. The IxdeVik factory reads a FlightPlan.json
 * built in the test without any ROI. Each test gets its folder and factories from PlanTestSetup.
 */
using System.Text.Json;
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Plan;
using VelvaTo.FlightManagement.Helpers;
using Xunit;

namespace iXFlight.Tests.Plan;

public class FlightPlanStoreTests
{
    [Fact]
    public void ManagerCachesPlanAndSavesItAsFlightPlanJson()
    {
        var setup = new PlanTestSetup();
        setup.CopyGeoJsonPlan();
        var manager = setup.NewManager();

        // A second call for the same folder must return the same instance. By now FlightPlan.json
        // must exist, although only the GeoJSON files were copied in.
        var plan = manager.GetFlightPlan(setup.Folder);
        Assert.Same(plan, manager.GetFlightPlan(setup.Folder));

        var json = File.ReadAllText(Path.Combine(setup.Folder, "FlightPlan.json"));
        // The saved file is checked for camera system, line ids 12 and 13 in order, and the
        // capture's line number and position. Serialising the parsed plan again must give the same
        // text.
        var saved = IXFlightPlan.Deserialize(json);
        Assert.Equal("iXM-880i", saved.ExpectedCameraSystem);
        Assert.Equal(new[] { 12, 13 }, saved.PlanLines.Select(l => l.Id));
        var capture = saved.PlanLines[1].Captures[0];
        Assert.Equal(13, capture.LineNumber);
        Assert.Equal(plan.FlightLines[1].Captures[0].PlannedPosition.Latitude, capture.Position.Latitude);
        Assert.Equal(json, saved.Serialize());

        // Deleted from the cache, the plan is made again, now from FlightPlan.json, which wins over the GeoJSON files.
        manager.DeleteFlightPlan("Plan1");
        var reloaded = manager.GetFlightPlan(setup.Folder);
        Assert.NotSame(plan, reloaded);
        // After the delete, a new instance whose type is IxdeVikJson shows that FlightPlan.json
        // was read, not the GeoJSON files.
        Assert.Equal(FlightPlanType.IxdeVikJson, reloaded.PlanType);
    }

    [Fact]
    public void FlightPlanJsonRejectsUnsetValues()
    {
        var plan = new IXFlightPlan { ExpectedCameraSystem = "iXM-880i" };
        plan.PlanLines.Add(new PlanLine { Id = 1, AltitudeMeters = 900, MaxSpeedKnots = 100 });
        plan.PlanLines[0].Captures.Add(new PlanCapture
        {
            Position = new Position { Latitude = 45, Longitude = 15, Altitude = 900 },
            NumberInLine = 1, LineNumber = 1, MinGSDCm = 5, MaxGSDCm = 6, TargetGSDCm = 5.5, DistanceToNextMeters = 200
        });
        var json = plan.Serialize();
        Assert.Equal(200, IXFlightPlan.Deserialize(json).PlanLines[0].Captures[0].DistanceToNextMeters);

        // Replacing 1 with -1 must throw a JsonException naming the field. The replacement only
        // matches if Serialize writes a space after the colon; otherwise nothing changes and no
        // exception is thrown.
        var noLineNumber = Assert.Throws<JsonException>(() => IXFlightPlan.Deserialize(json.Replace("\"LineNumber\": 1", "\"LineNumber\": -1")));
        Assert.Contains("LineNumber", noLineNumber.Message);
        var noLineId = Assert.Throws<JsonException>(() => IXFlightPlan.Deserialize(json.Replace("\"Id\": 1", "\"Id\": -1")));
        Assert.Contains("Id", noLineId.Message);
    }

    [Fact]
    public void IxdeVikJsonPlanIsReadWithoutRoi()
    {
        var setup = new PlanTestSetup();
        // With RequireDtmAndRoi off, the plan loads although the folder holds no DTM or ROI files.
        setup.Control.RequireDtmAndRoi.Data = false;
        var plan = new IXFlightPlan { ExpectedCameraSystem = "iXM-880i" };
        plan.PlanLines.Add(new PlanLine { Id = 7, AltitudeMeters = 900, MaxSpeedKnots = 100 });
        plan.PlanLines.Add(new PlanLine { Id = 3, AltitudeMeters = 800, MaxSpeedKnots = 100 });
        plan.PlanLines.Add(new PlanLine { Id = 5, AltitudeMeters = 800, MaxSpeedKnots = 100 });
        for (var i = 1; i <= 2; i++)
            foreach (var line in plan.PlanLines.Take(2))
                line.Captures.Add(new PlanCapture
                {
                    Position = new Position { Latitude = 45 + i * 0.001, Longitude = 15 + line.Id * 0.001, Altitude = line.AltitudeMeters },
                    NumberInLine = i, LineNumber = line.Id, MinGSDCm = 5, MaxGSDCm = 6, TargetGSDCm = 5.5, DistanceToNextMeters = 110
                });
        File.WriteAllText(Path.Combine(setup.Folder, "FlightPlan.json"), plan.Serialize());
        var group = new FlightPlanDataEventGroup("Plan1");

        var read = setup.IxdeVik.CreateFlightPlan(setup.Folder, group);

        // Lines come sorted by id; line 5 has no captures and is not flown.
        Assert.Equal(new[] { 3, 7 }, read.FlightLines.Select(l => l.ID.Id));
        // 2 lines × 2 captures gives 4 capture points.
        Assert.Equal(4, group.NumberOfCapturePoints.Data);
        Assert.Equal(45.002, read.FlightLines[1].Captures[1].PlannedPosition.Latitude);
        Assert.Equal(6, group.ExpectedCamerasCount.Data);
        Assert.False(setup.View.IsEmptyFlightPlan.Data);
        Assert.True(read.CheckIfPlanIsValid(out _));
        Assert.Empty(read.RoiPolygons);
    }
}
