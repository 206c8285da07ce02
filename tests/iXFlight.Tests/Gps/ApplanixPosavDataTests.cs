using System.Text;
using iXFlight.Gps;
using iXFlight.Ports;
using Xunit;

namespace iXFlight.Tests.Gps;

public class ApplanixPosavDataTests
{
    /// <summary>
    /// A POS AV navigation solution (group 1) as the data channel reads it: "$GRP", group id,
    /// byte count 132, then time 1 (s of week), the time-type byte (low nibble 1: GPS time),
    /// latitude, longitude, altitude (doubles), north/east/down velocity (floats), roll, pitch,
    /// heading (doubles), the alignment status at byte 134, the checksum word and "$#". Words are
    /// little-endian; the checksum makes the 16-bit sum of the whole packet zero.
    /// </summary>
    private static byte[] NavigationSolution()
    {
        var p = new byte[132 + 8];
        Encoding.ASCII.GetBytes("$GRP").CopyTo(p, 0);
        BitConverter.GetBytes((ushort)1).CopyTo(p, 4);
        BitConverter.GetBytes((ushort)132).CopyTo(p, 6);
        BitConverter.GetBytes(302400.5).CopyTo(p, 8);
        p[32] = 0x21;
        BitConverter.GetBytes(55.5).CopyTo(p, 34);
        BitConverter.GetBytes(12.25).CopyTo(p, 42);
        BitConverter.GetBytes(1500.0).CopyTo(p, 50);
        BitConverter.GetBytes(30f).CopyTo(p, 58);
        BitConverter.GetBytes(40f).CopyTo(p, 62);
        BitConverter.GetBytes(-2f).CopyTo(p, 66);
        BitConverter.GetBytes(1.5).CopyTo(p, 70);
        BitConverter.GetBytes(-0.5).CopyTo(p, 78);
        BitConverter.GetBytes(36.87).CopyTo(p, 86);
        Encoding.ASCII.GetBytes("$#").CopyTo(p, p.Length - 2);
        ushort sum = 0;
        for (var i = 0; i < p.Length; i += 2)
            sum += BitConverter.ToUInt16(p, i);
        BitConverter.GetBytes((ushort)(0 - sum)).CopyTo(p, p.Length - 4);
        return p;
    }

    [Fact]
    public void NavigationSolutionGivesPositionSpeedAttitudeAndTime()
    {
        var groups = new GpsTestGroups();
        // Filter off, as GpsStatusMonitor sets it above 4 knots: the packet goes straight to Position.
        groups.Data.GpsDataFilterEnabled.Data = false;
        var file = Path.Combine(groups.Folder, "posav.bin");
        File.WriteAllBytes(file, NavigationSolution());
        var port = new PortFileSimulator(file, groups.Simulator, groups.Log);
        Assert.True(port.OpenPort());
        var device = new GpsDeviceApplanixPosav(groups.Data, groups.Log, groups.RawLog);
        device.SetPort(port);
        device.EnableDevice();

        Assert.True(GpsTestGroups.WaitFor(() => groups.Data.Status.Data.TimeStampTicks != 0));
        device.Terminate();
        var data = groups.Data;
        Assert.Equal((55.5, 12.25, 1500.0), (data.Position.Data.Latitude, data.Position.Data.Longitude, data.Position.Data.Altitude));
        Assert.Equal((302400.5, 'G'), (data.WeeksSeconds.Data.WeekSeconds, data.WeeksSeconds.Data.TimeTag));
        // 50 m/s over ground (30 north, 40 east) on a track of 53.13 degrees, climbing at 2 m/s.
        Assert.Equal(50 / 0.514444, data.Speed.Data.GroundSpeed, 2);
        Assert.Equal(53.13, data.Speed.Data.GroundTrack, 2);
        Assert.Equal(2, data.Speed.Data.VerticalSpeed);
        Assert.Equal((1.5, -0.5, 36.87), (data.AircraftAttitude.Data.Roll, data.AircraftAttitude.Data.Pitch, data.AircraftAttitude.Data.Heading));
        // A zero alignment status byte is published as aligned (0x04).
        Assert.Equal(0x04, data.Status.Data.ImuAlignmentStatus);
    }
}
