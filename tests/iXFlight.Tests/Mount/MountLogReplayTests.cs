/*
 * Writes a mount raw log with a header line, a sent frame and a received frame, then reads it back
 * through the log-playback port. Only the received frame's text may come back, ended by CRLF.
 * Seven reads of up to 256 bytes are joined, so any other replayed line would show up in the
 * result.
 */
using System.Text;
using iXFlight.EventGroups;
using iXFlight.Ports;
using P1Infrastructure.DataEvents;
using P1Infrastructure.DataEventStorage;
using P1Infrastructure.Logging;
using Xunit;

namespace iXFlight.Tests.Mount;

public class MountLogReplayTests
{
    [Fact]
    public void MountLogReplaysOnlyTheReceivedLines()
    {
        var folder = Directory.CreateTempSubdirectory("mount").FullName;
        MountPortSettingsEventGroup.AccessLevelStorage = new DataEventStorage(false, folder, folder, "AccessLevels");
        var portSettings = new MountPortSettingsEventGroup();
        // GlobalConfigurator hands the simulator the flight control group's IsProjectLoaded event.
        var simulator = new MountSimulatorEventGroup { IsProjectLoaded = new DataEvent<bool>("IsProjectLoaded", true) };
        // Lines as the Somag mount writes its raw log (the frames themselves are not read here).
        var rawLog = new ApplicationLog("MountRawLog", folder, "MountRawLog.txt");
        rawLog.LogInformation(":0:Somag Mount");
        // The test expects neither this " >" line nor the header above it in the output; only the
        // "< " line counts as received.
        rawLog.LogInformation(":3: >:frame sent");
        rawLog.LogInformation(":6:< :frame received");
        portSettings.MountLogFileName.Data = rawLog.LogFilePath;
        var port = new PortMountLogSimulator(portSettings, simulator, new ApplicationLog("MountLog", folder, "MountLog.txt"));
        Assert.True(port.OpenPort());

        var replayed = new StringBuilder();
        var buffer = new byte[256];
        // Each read's returned count limits the decoded bytes, so bytes left in the buffer by an
        // earlier read never reach the result.
        for (var i = 0; i < 7; i++)
            replayed.Append(Encoding.ASCII.GetString(buffer, 0, port.ReadData(buffer, buffer.Length)));

        // The replayed text must end with "\r\n".
        Assert.Equal("frame received\r\n", replayed.ToString());
    }
}
