/*
 * Writes a plan with two lines as FlightPlan.json, loads it, and applies a refly sub-plan built
 * from selected capture numbers. It then checks how the lines are split and which captures are
 * active, and that with no sub-plan the full plan comes back. A separate test checks that a
 * ReplanManager with no captures returns an empty selection.
 */
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Plan;
using iXFlight.Replan;
using VelvaTo.FlightManagement.Helpers;
using Xunit;

namespace iXFlight.Tests.Plan;

public class ReflyTests
{
    [Fact]
    public void SubplanFliesSelectedPointsAndSplitsLinesAtLongGaps()
    {
        var setup = new PlanTestSetup();
        setup.Control.RequireDtmAndRoi.Data = false;
        var source = new IXFlightPlan { ExpectedCameraSystem = "iXM-880i" };
        foreach (var (id, count) in new[] { (4, 14), (6, 3) })
        {
            var line = new PlanLine { Id = id, AltitudeMeters = 900, MaxSpeedKnots = 100 };
            for (var i = 1; i <= count; i++)
                line.Captures.Add(new PlanCapture
                {
                    Position = new Position { Latitude = 45 + i * 0.001, Longitude = 15 + id * 0.001, Altitude = 900 },
                    NumberInLine = i, LineNumber = id, MinGSDCm = 5, MaxGSDCm = 6, TargetGSDCm = 5.5, DistanceToNextMeters = 110
                });
            source.PlanLines.Add(line);
        }
        File.WriteAllText(Path.Combine(setup.Folder, "FlightPlan.json"), source.Serialize());
        var plan = setup.IxdeVik.CreateFlightPlan(setup.Folder, new FlightPlanDataEventGroup("Plan1"));

        // Line 4: points 2..6 (5, the configured count) between 1 and 7 are flown; 8..13 (6) split the line.
        var subplan = ReplanOutputCreator.CreateReflyJson(setup.Folder, new Dictionary<int, List<int>> { [4] = new() { 1, 7, 14 } });
        plan.UseSubPlanIfNeeded(subplan, setup.Control.SubPlanIgnoreCaptureHoles.Data);

        Assert.EndsWith("Subplan.json", subplan);
        Assert.Equal(new[] { "4.1", "4.2" }, plan.FlightLines.Select(l => l.ID.ToString()));
        // The first part keeps original indices 1 to 7 (the selected 1 and 7 plus the gap between
        // them), and the second keeps only 14.
        Assert.Equal(Enumerable.Range(1, 7), plan.FlightLines[0].Captures.Select(c => c.OriginalIndex));
        Assert.Equal(new[] { 14 }, plan.FlightLines[1].Captures.Select(c => c.OriginalIndex));
        Assert.Equal(8, plan.FlightLinesAll.SelectMany(l => l.Captures).Count(c => c.IsActive));
        // The selected line moves to the first part of the split line.
        Assert.Equal(plan.FlightLines[0].ID, setup.Control.FlightLineSelected.Data);

        // Without a sub-plan the whole plan is flown again.
        plan.UseSubPlanIfNeeded(null, setup.Control.SubPlanIgnoreCaptureHoles.Data);
        Assert.Equal(new[] { "4", "6" }, plan.FlightLines.Select(l => l.ID.ToString()));
    }

    [Fact]
    public void AReplanWhoseProjectGaveNoCapturesHasAnEmptySelection()
    {
        // What a failed project load leaves: no capture listed, none ever selected.
        var replan = new ReplanManager(new ReplanEventGroup(), null, null);

        Assert.Empty(replan.GetSelectedItems());
    }
}
