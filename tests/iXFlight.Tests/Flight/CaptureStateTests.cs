using iXFlight.FlightManagement.Common.PositionedModels.CaptureModel;
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using Xunit;
using Position = VelvaTo.FlightManagement.Helpers.Position;

namespace iXFlight.Tests.Flight;

public class CaptureStateTests
{
    [Fact]
    public void LateMissedDoesNotUndoACaptureAndTheLineCompletesWhenAllAreCaptured()
    {
        var first = new Capture(null, new Position { Latitude = 47.0, Longitude = 8.0 });
        var second = new Capture(null, new Position { Latitude = 47.001, Longitude = 8.0 });
        var line = new FlightLine { Captures = { first, second } };

        first.State = CaptureState.Captured;
        first.SetMissed();
        second.SetMissed();

        Assert.Equal(CaptureState.Captured, first.State);
        Assert.False(first.CaptureNeeded);
        Assert.Equal(CaptureState.Missed, second.State);
        Assert.False(line.IsLineCompleted());

        second.State = CaptureState.CapturedPreviously;
        Assert.True(line.IsLineCompleted());
    }
}
