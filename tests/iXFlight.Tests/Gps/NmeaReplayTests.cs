using iXFlight.Gps;
using iXFlight.Ports;
using Xunit;

namespace iXFlight.Tests.Gps;

/// <summary>
/// NMEA input through the Applanix NMEA device. GpsDeviceNmea's own ProcessMessage (GGA, GSA, ...)
/// calls PopupMessage, whose Task&lt;MessageBoxResult&gt; pulls in WPF when it is compiled, so these
/// logs hold only the event sentences that GpsDeviceApplanixNmea handles itself; the reading,
/// framing, checksum and coordinate parsing are GpsDeviceNmea's.
/// </summary>
public class NmeaReplayTests
{
    /// <summary>
    /// A raw GPS log from Gps/Data replayed as GpsManager joins it for an Applanix NMEA receiver:
    /// the log-simulator port in NMEA mode feeding a GpsDeviceApplanixNmea.
    /// </summary>
    private static GpsTestGroups Replay(string logName, uint lastEventId)
    {
        var groups = new GpsTestGroups();
        // Event sentences are replayed only when they go on to the camera (no camera port here).
        groups.PortSettings.IsSendNmeaToCamera.Data = true;
        groups.PortSettings.GpsLogFileName.Data = Path.Combine(AppContext.BaseDirectory, "Gps", "Data", logName);
        var port = new PortGpsLogSimulator(groups.PortSettings, groups.Simulator, false, null, groups.Log);
        Assert.True(port.OpenPort());
        var device = new GpsDeviceApplanixNmea(groups.Data, groups.Log, groups.RawLog, false);
        device.SetPort(port);
        device.EnableDevice();
        Assert.True(GpsTestGroups.WaitFor(() => groups.Data.Capture.Data.eventId.EventId == lastEventId));
        device.Terminate();
        return groups;
    }

    [Fact]
    public void ReplayedEventSentenceGivesCapturePositionTimeAndAttitude()
    {
        var capture = Replay("applanix-nmea-event.log", 17).Data.Capture.Data;

        Assert.True(capture.IsValid);
        Assert.Equal((345600.125, 'G'), (capture.weeksSeconds.WeekSeconds, capture.weeksSeconds.TimeTag));
        Assert.Equal(48 + 7.038 / 60, capture.position.Latitude, 9);
        Assert.Equal(11 + 31.0 / 60, capture.position.Longitude, 9);
        Assert.Equal((545.4, 46.9), (capture.position.Altitude, capture.geoid.HeightOfGeoid));
        Assert.Equal((1.25, -0.5, 87.3), (capture.attitude.Roll, capture.attitude.Pitch, capture.attitude.Heading));
    }

    [Fact]
    public void SentenceFailingItsChecksumIsRejected()
    {
        // The PAPLEVT has its geoid changed after the checksum was made; the EVNT1PA after it
        // carries no geoid, so a geoid in the result could only come from the rejected sentence.
        var capture = Replay("applanix-nmea-bad-checksum.log", 18).Data.Capture.Data;

        Assert.Equal(345601.0, capture.weeksSeconds.WeekSeconds);
        Assert.Equal(0, capture.geoid.TimeStampTicks);
    }

    [Fact]
    public void VectorNavInsSentenceGivesClimbAsPositiveVerticalSpeed()
    {
        var groups = new GpsTestGroups();
        groups.PortSettings.GpsLogFileName.Data = Path.Combine(AppContext.BaseDirectory, "Gps", "Data", "vectornav-vnins.log");
        var port = new PortGpsLogSimulator(groups.PortSettings, groups.Simulator, false, null, groups.Log);
        Assert.True(port.OpenPort());
        var device = new GpsDeviceVectorNavNmea(groups.Data, groups.Log, groups.RawLog);
        device.SetPort(port);
        device.EnableDevice();
        Assert.True(GpsTestGroups.WaitFor(() => groups.Data.Capture.Data.IsValid));
        device.Terminate();

        // The sentence carries the NED velocities north 3, east 4 and down -1.5 m/s: a climb.
        var speed = groups.Data.Capture.Data.speed;
        Assert.Equal((1.5, 53.13), (speed.VerticalSpeed, Math.Round(speed.GroundTrack, 2)));
    }
}
