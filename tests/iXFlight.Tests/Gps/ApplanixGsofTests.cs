using iXFlight.EventGroups;
using iXFlight.Gps;
using iXFlight.Ports;
using P1Infrastructure.DataEventStorage;
using Xunit;

namespace iXFlight.Tests.Gps;

public class ApplanixGsofTests
{
    /// <summary>
    /// A GENOUT packet (type 64) on one page holding an INS full navigation record (type 49, 104
    /// bytes), big-endian as GSOF sends it: GPS week, milliseconds of week, IMU alignment and GNSS
    /// status, latitude, longitude, altitude (doubles), north/east/down velocity (floats), roll,
    /// pitch, heading (doubles). The frame is STX, status, type, length, data, the byte sum of
    /// status to data, ETX.
    /// </summary>
    private static byte[] InsPacket()
    {
        var record = new byte[106];
        record[0] = 49;
        record[1] = 104;
        void Put(int at, byte[] value)
        {
            Array.Reverse(value);
            value.CopyTo(record, at);
        }
        Put(2, BitConverter.GetBytes((ushort)2345));
        Put(4, BitConverter.GetBytes(302400500u));
        record[8] = 4;
        record[9] = 5;
        Put(10, BitConverter.GetBytes(55.5));
        Put(18, BitConverter.GetBytes(12.25));
        Put(26, BitConverter.GetBytes(1500.0));
        Put(34, BitConverter.GetBytes(30f));
        Put(38, BitConverter.GetBytes(40f));
        Put(42, BitConverter.GetBytes(-2f));
        Put(50, BitConverter.GetBytes(1.5));
        Put(58, BitConverter.GetBytes(-0.5));
        Put(66, BitConverter.GetBytes(36.87));
        var frame = new List<byte> { 0x02, 0x28, 64, 3 + 106, 0, 0, 0 };
        frame.AddRange(record);
        frame.Add((byte)frame.Skip(1).Sum(b => b));
        frame.Add(0x03);
        return frame.ToArray();
    }

    [Fact]
    public void InsRecordGivesPositionSpeedAttitudeTimeAndStatus()
    {
        var groups = new GpsTestGroups();
        var accessLevels = new DataEventStorage(false, groups.Folder, groups.Folder, "MountAndViewAccessLevels");
        MountSettingsEventGroup.AccessLevelStorage = accessLevels;
        FlightViewEventGroup.AccessLevelStorage = accessLevels;
        groups.Data.GpsDataFilterEnabled.Data = false;
        var file = Path.Combine(groups.Folder, "gsof.bin");
        File.WriteAllBytes(file, InsPacket());
        var port = new PortFileSimulator(file, groups.Simulator, groups.Log);
        Assert.True(port.OpenPort());
        var device = new GpsDeviceApplanixGsof(groups.Data, groups.PortSettings, new FlightViewEventGroup(), new MountSettingsEventGroup(),
            new MountDataEventGroup(), groups.Log, groups.RawLog);
        device.SetPort(port);
        device.EnableDevice();

        Assert.True(GpsTestGroups.WaitFor(() => groups.Data.Attitude.Data.TimeStampTicks != 0));
        device.Terminate();
        var data = groups.Data;
        Assert.Equal((2345, 302400.5, 'G'), (data.WeeksSeconds.Data.Weeks, data.WeeksSeconds.Data.WeekSeconds, data.WeeksSeconds.Data.TimeTag));
        Assert.Equal((4, 5), (data.Status.Data.ImuAlignmentStatus, data.Status.Data.GnssStatus));
        Assert.Equal((55.5, 12.25, 1500.0), (data.Position.Data.Latitude, data.Position.Data.Longitude, data.Position.Data.Altitude));
        // 50 m/s over ground (30 north, 40 east) on a track of 53.13 degrees, climbing at 2 m/s.
        Assert.Equal(50 / 0.514444, data.Speed.Data.GroundSpeed, 2);
        Assert.Equal(53.13, data.Speed.Data.GroundTrack, 2);
        Assert.Equal(2, data.Speed.Data.VerticalSpeed);
        Assert.Equal((1.5, -0.5, 36.87), (data.Attitude.Data.Roll, data.Attitude.Data.Pitch, data.Attitude.Data.Heading));
    }
}
