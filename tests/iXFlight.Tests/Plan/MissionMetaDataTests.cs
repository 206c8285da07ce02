/*
 * Round-trips a mission's metadata through System.Text.Json and builds a Mission from the result.
 * The Mission must find its folder under the project's Missions folder, its plan folder and its
 * start time. A JSON array where an object belongs is rejected.
 */
using System.Text.Json;
using iXFlight.FlightManagement.Logics;
using Xunit;

namespace iXFlight.Tests.Plan;

public class MissionMetaDataTests
{
    [Fact]
    public void MetaDataOfIsFlyingFileRebuildsTheMission()
    {
        // Mission.Start names the folder so: its time format with the offset colon removed.
        var metaData = new Mission.MissionMetaData
        {
            CreationTime = "2026-03-07 14.22.10 GMT+02:00",
            SoftwareVersion = "1.0.0",
            ProjectFolder = Path.Combine(Path.GetTempPath(), "Proj"),
            MissionDirectory = "Mission 2026-03-07 14.22.10 GMT+0200",
            FlightPlanName = "Proj",
        };

        var json = JsonSerializer.Serialize(metaData);
        var read = JsonSerializer.Deserialize<Mission.MissionMetaData>(json);
        var mission = new Mission(read);

        // The read object serialises to the same text, so no property is lost or changed in the
        // round trip.
        Assert.Equal(json, JsonSerializer.Serialize(read));
        Assert.Equal(Path.Combine(metaData.ProjectFolder, "Missions", metaData.MissionDirectory), mission.MissionFolder);
        Assert.Equal(metaData.ProjectFolder, mission.FlightPlanFolder);
        // The creation time carries the offset +02:00, so 14:22:10 at UTC+2, converted to local
        // time, is what Mission.Time must hold.
        Assert.Equal(new DateTimeOffset(2026, 3, 7, 14, 22, 10, TimeSpan.FromHours(2)).LocalDateTime, mission.Time);
        Assert.Throws<JsonException>(() => JsonSerializer.Deserialize<Mission.MissionMetaData>("[]"));
    }
}
