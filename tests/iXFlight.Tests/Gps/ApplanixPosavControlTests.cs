using System.Text;
using iXFlight.Gps;
using iXFlight.Ports;
using Xunit;

namespace iXFlight.Tests.Gps;

public class ApplanixPosavControlTests
{
    /// <summary>
    /// An acknowledge frame as the control channel reads it: "$MSG", message id 0, byte count 44,
    /// transaction, acknowledged message id, response code, padding, checksum word, "$#". Words
    /// are little-endian and the checksum makes the 16-bit sum of the whole frame zero.
    /// </summary>
    private static byte[] AcknowledgeFrame(ushort ackedMessageId, ushort response)
    {
        var frame = new byte[44 + 8];
        Encoding.ASCII.GetBytes("$MSG").CopyTo(frame, 0);
        BitConverter.GetBytes((ushort)0).CopyTo(frame, 4);
        BitConverter.GetBytes((ushort)44).CopyTo(frame, 6);
        BitConverter.GetBytes((ushort)7).CopyTo(frame, 8);
        BitConverter.GetBytes(ackedMessageId).CopyTo(frame, 10);
        BitConverter.GetBytes(response).CopyTo(frame, 12);
        Encoding.ASCII.GetBytes("$#").CopyTo(frame, frame.Length - 2);
        ushort sum = 0;
        for (var i = 0; i < frame.Length; i += 2)
            sum += BitConverter.ToUInt16(frame, i);
        BitConverter.GetBytes((ushort)(0 - sum)).CopyTo(frame, frame.Length - 4);
        return frame;
    }

    private static (GpsTestGroups, GpsDeviceApplanixPosavControl) ReplayToControlChannel(byte[] bytes)
    {
        var groups = new GpsTestGroups();
        groups.PortSettings.GpsApplanixLogging.Data = false;
        groups.PortSettings.AllowControlGpsSettings.Data = false;
        var file = Path.Combine(groups.Folder, "posav.bin");
        File.WriteAllBytes(file, bytes);
        var port = new PortFileSimulator(file, groups.Simulator, groups.Log);
        Assert.True(port.OpenPort());
        var device = new GpsDeviceApplanixPosavControl(groups.Data, groups.PortSettings, groups.Log, groups.RawLog);
        // The start request goes out before the port is set, so the replayed answer is read as its acknowledgement.
        device.StartGpsLogging();
        device.SetPort(port);
        device.EnableDevice();
        return (groups, device);
    }

    [Fact]
    public void AcknowledgedLoggingStartMarksApplanixLoggingRunning()
    {
        var (groups, device) = ReplayToControlChannel(AcknowledgeFrame(ackedMessageId: 53, response: 1));

        Assert.True(GpsTestGroups.WaitFor(() => groups.PortSettings.GpsApplanixLoggingIsRunning.Data));
        Assert.NotEqual(0, groups.Data.PosavTimeStampTicks.Data);
        device.Terminate();
    }

    [Fact]
    public void FrameWithBadChecksumIsRejected()
    {
        var frame = AcknowledgeFrame(ackedMessageId: 53, response: 1);
        frame[20] ^= 0x40; // a padding byte: only the checksum tells the frame is damaged
        // A good frame after the bad one shows when the bad one would have been handled.
        var (groups, device) = ReplayToControlChannel(frame.Concat(AcknowledgeFrame(ackedMessageId: 62, response: 1)).ToArray());

        Assert.True(GpsTestGroups.WaitFor(() => groups.Data.PosavTimeStampTicks.Data != 0));
        Assert.False(groups.PortSettings.GpsApplanixLoggingIsRunning.Data);
        device.Terminate();
    }
}
