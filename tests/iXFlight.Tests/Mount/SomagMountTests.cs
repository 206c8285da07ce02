using iXFlight.EventGroups;
using iXFlight.Mount;
using iXFlight.Ports;
using P1Infrastructure.DataEvents;
using P1Infrastructure.DataEventStorage;
using P1Infrastructure.Logging;
using Xunit;

namespace iXFlight.Tests.Mount;

/// <summary>The Somag mount protocol read from a replayed mount raw log, as MountManager joins port and device.</summary>
public class SomagMountTests
{
    /// <summary>
    /// A frame as the mount sends it: "VM", three checksum digits, the ack character, " /", the
    /// payload. The checksum is the byte-folded sum of the complement of every character from the
    /// ack character on, "\r\n" included.
    /// </summary>
    private static string Frame(string payload)
    {
        var covered = "@ /" + payload + "\r\n";
        ushort sum = 0;
        foreach (var c in covered)
            sum += (byte)~c;
        return $"VM{(byte)((sum & 0xFF) + (sum >> 8)):000}@ /{payload}";
    }

    [Fact]
    public void TelemetryFramesGiveStatusAnglesAndLimitsAndABadChecksumIsDropped()
    {
        var folder = Directory.CreateTempSubdirectory("somag").FullName;
        var accessLevels = new DataEventStorage(false, folder, folder, "AccessLevels");
        MountPortSettingsEventGroup.AccessLevelStorage = accessLevels;
        MountSettingsEventGroup.AccessLevelStorage = accessLevels;
        FlightViewEventGroup.AccessLevelStorage = accessLevels;
        var data = new MountDataEventGroup();
        var portSettings = new MountPortSettingsEventGroup();
        var simulator = new MountSimulatorEventGroup { IsProjectLoaded = new DataEvent<bool>("IsProjectLoaded", true) };

        var rawLog = new ApplicationLog("MountRawLog", folder, "MountRawLog.txt");
        rawLog.LogInformation($":0:< :{Frame("MS 24000/GR 1234/GP -500/GY 9000")}");
        // The same kind of frame with its last checksum digit changed.
        var bad = Frame("GR 7777");
        rawLog.LogInformation($":1:< :{bad[..4]}{(bad[4] == '9' ? '8' : '9')}{bad[5..]}");
        rawLog.LogInformation($":2:< :{Frame("MRP 2000/MRN -2000")}");
        portSettings.MountLogFileName.Data = rawLog.LogFilePath;
        var log = new ApplicationLog("MountLog", folder, "MountLog.txt");
        var port = new PortMountLogSimulator(portSettings, simulator, log);
        Assert.True(port.OpenPort());

        var device = new MountDeviceSomag(data, new MountSettingsEventGroup(), new GpsDataEventGroup(), new FlightViewEventGroup(),
            log, new ApplicationLog("MountRawOut", folder, "MountRawOut.txt"));
        device.SetPort(port);
        device.EnableDevice();
        for (var i = 0; i < 100 && data.AngleLimits.Data.RollMax == 0; i++)
            Thread.Sleep(50);
        device.Terminate();

        Assert.Equal((20f, -20f), (data.AngleLimits.Data.RollMax, data.AngleLimits.Data.RollMin));
        Assert.Equal((12.34f, -5f, 90f), (data.Angles.Data.Roll, data.Angles.Data.Pitch, data.Angles.Data.Yaw));
        Assert.Equal(("Remote Control", "Stabilization Mode"), (data.Status.Data.SourceOfControl, data.Status.Data.MajorStatus));
    }
}
