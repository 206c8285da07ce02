/*
 * Builds a flight plan in a temporary folder with one line of three captures, then drives the
 * capture selection and states by hand. Both event groups' static access-level storage is assigned
 * before any group is constructed.
 */
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Common.PositionedModels.CaptureModel;
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using iXFlight.FlightManagement.Plan;
using P1Infrastructure.DataEventStorage;
using P1Infrastructure.Logging;
using Xunit;
using Position = VelvaTo.FlightManagement.Helpers.Position;

namespace iXFlight.Tests.Flight;

/// <summary>
/// The plan side of capture triggering: CaptureLogic fires the plan's selected capture, steps the
/// selection in flight order and sets each capture's state, which the plan counts.
/// </summary>
public class CaptureStateTests
{
    [Fact]
    public void SelectionStepsInFlightOrderAndALateMissedDoesNotUndoACapture()
    {
        var folder = Directory.CreateTempSubdirectory("flight").FullName;
        var accessLevels = new DataEventStorage(false, folder, folder, "AccessLevels");
        // These are static, so the storage assigned here is shared with every later plan in the
        // same test process.
        FlightControlEventGroup.AccessLevelStorage = accessLevels;
        FlightViewEventGroup.AccessLevelStorage = accessLevels;
        var control = new FlightControlEventGroup();
        var counts = new FlightPlanDataEventGroup("FlightPlan");
        var plan = new FlightPlan(folder, FlightPlanType.EmptyFlightPlan, control, new FlightViewEventGroup(), counts,
            new ApplicationLog("FlightPlanLog", folder, "FlightPlanLog.txt"));
        var line = new FlightLine { ID = new FlightLineId(4) };
        for (var i = 1; i <= 3; i++)
            line.Captures.Add(new Capture(plan, new Position { Latitude = 47 + i * 0.001, Longitude = 8 })
                { OriginalIndex = i, FlightLineId = line.ID });
        plan.FlightLines = new List<FlightLine> { line };
        plan.Captures = line.Captures.ToList();

        plan.SelectFlightLineByIndex(0);
        Assert.Equal(line.ID, control.FlightLineSelected.Data);
        // Marking the first capture missed after it was captured must not undo it: the expected
        // counts keep one taken.
        plan.GetSelectedCapture().State = CaptureState.Captured;
        plan.GetSelectedCapture().SetMissed();
        plan.SelectNextCapture();
        // The second capture is missed and the third is never touched, so taken, missed and
        // waiting are one each.
        plan.GetSelectedCapture().SetMissed();

        Assert.Equal((1, 1, 1), (counts.NumberOfCapturesTaken.Data, counts.NumberOfCapturesMissed.Data,
            counts.NumberOfCapturesWaiting.Data));
        // The waiting capture keeps the line open.
        Assert.False(line.IsLineCompleted());

        // A reversed line is flown from its last capture back.
        plan.ReverseCurrentLineCaptures();
        // After reversing, selection starts at the original third capture and steps back to the
        // second.
        Assert.Equal(3, plan.GetSelectedCapture().OriginalIndex);
        plan.SelectNextCapture();
        Assert.Equal(2, plan.GetSelectedCapture().OriginalIndex);
    }
}
