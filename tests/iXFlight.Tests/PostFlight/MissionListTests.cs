/*
 * Checks that Execution.Comparator sorts executions by Time, latest first. TimeStr holds only the
 * hour, so the result can be read back as text.
 */
using iXFlight.UiPostFlight;
using VelvaTo.FlightManagement.PostFlight.LogLineParsers;
using Xunit;

namespace iXFlight.Tests.PostFlight;

public class MissionListTests
{
    // MissionReportManager.FindMissionExecutions sorts the mission list with Execution.Comparator.
    [Fact]
    public void MissionListShowsTheNewestExecutionFirst()
    {
        Execution At(int hour) => new() { TimeStr = $"{hour}", Time = BasicLogLineParser.Time.FromDateTime(new DateTime(2026, 5, 3, hour, 0, 0, DateTimeKind.Utc)) };
        // Hours 9, 14 and 11 are out of order, so a sort that kept input order or sorted ascending
        // would both fail the check.
        var executions = new List<Execution> { At(9), At(14), At(11) };

        executions.Sort(Execution.Comparator);

        Assert.Equal(new[] { "14", "11", "9" }, executions.Select(e => e.TimeStr));
    }
}
