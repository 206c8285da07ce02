/*
 * Writes two raw GPS log lines, one NMEA sentence and one POSAV line of comma-separated decimal
 * bytes, and checks what each log-simulator port gives back. The port made with false returns only
 * the NMEA sentence, and the one made with true returns the POSAV bytes as "$MSG". ReadAll drains
 * each port by a fixed number of reads rather than waiting for an end marker.
 */
using System.Text;
using iXFlight.Ports;
using Xunit;

namespace iXFlight.Tests.Gps;

public class GpsLogReplayTests
{
    /// <summary>
    /// Makes exactly six reads of up to 1024 bytes and appends whatever each returns, zero counts
    /// included, so the result is all the port delivered in those reads.
    /// </summary>
    private static byte[] ReadAll(Port port)
    {
        var all = new List<byte>();
        var buffer = new byte[1024];
        for (var i = 0; i < 6; i++)
        {
            var count = port.ReadData(buffer, buffer.Length);
            all.AddRange(buffer.Take(count));
        }
        return all.ToArray();
    }

    [Fact]
    public void RawGpsLogReplaysNmeaAndBinaryThroughTheLogSimulatorPorts()
    {
        var groups = new GpsTestGroups();
        const string gga = "$GPGGA,120000.00,5540.0000,N,01230.0000,E,1,10,0.9,100.0,M,40.0,M,,*6A";
        // Lines as the GPS devices write their raw log: ":<ms since start>:<kind>:<data>".
        groups.RawLog.LogInformation(":0:NMEA:" + gga);
        groups.RawLog.LogInformation(":5:POSAV:36,77,83,71");
        groups.PortSettings.GpsLogFileName.Data = groups.RawLog.LogFilePath;

        var nmeaPort = new PortGpsLogSimulator(groups.PortSettings, groups.Simulator, false, null, groups.Log);
        var binaryPort = new PortGpsLogSimulator(groups.PortSettings, groups.Simulator, true, null, groups.Log);
        Assert.True(nmeaPort.OpenPort() && binaryPort.OpenPort());

        // The sentence must come back alone, without its ":0:NMEA:" prefix and with nothing from
        // the POSAV line.
        Assert.Equal(gga, Encoding.ASCII.GetString(ReadAll(nmeaPort)));
        Assert.Equal("$MSG"u8.ToArray(), ReadAll(binaryPort));
    }
}
