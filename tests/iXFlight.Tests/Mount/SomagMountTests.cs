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

    /// <summary>
    /// Replays the raw log lines (frames as the mount sends them) through the log-playback port
    /// into a device, until <paramref name="done"/> holds or five seconds pass.
    /// </summary>
    private static MountDataEventGroup Replay(Func<MountDataEventGroup, bool> done, params string[] frames)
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
        for (var i = 0; i < frames.Length; i++)
            rawLog.LogInformation($":{i}:< :{frames[i]}");
        portSettings.MountLogFileName.Data = rawLog.LogFilePath;
        var log = new ApplicationLog("MountLog", folder, "MountLog.txt");
        var port = new PortMountLogSimulator(portSettings, simulator, log);
        Assert.True(port.OpenPort());

        var device = new MountDeviceSomag(data, new MountSettingsEventGroup(), new GpsDataEventGroup(), new FlightViewEventGroup(),
            log, new ApplicationLog("MountRawOut", folder, "MountRawOut.txt"));
        device.SetPort(port);
        device.EnableDevice();
        for (var i = 0; i < 100 && !done(data); i++)
            Thread.Sleep(50);
        device.Terminate();
        return data;
    }

    [Fact]
    public void TelemetryFramesGiveStatusAnglesAndLimitsAndABadChecksumIsDropped()
    {
        // The same kind of frame with its last checksum digit changed.
        var bad = Frame("GR 7777");
        var data = Replay(d => d.AngleLimits.Data.RollMax != 0,
            Frame("MS 24000/GR 1234/GP -500/GY 9000"), $"{bad[..4]}{(bad[4] == '9' ? '8' : '9')}{bad[5..]}", Frame("MRP 2000/MRN -2000"));

        Assert.Equal((20f, -20f), (data.AngleLimits.Data.RollMax, data.AngleLimits.Data.RollMin));
        Assert.Equal((12.34f, -5f, 90f), (data.Angles.Data.Roll, data.Angles.Data.Pitch, data.Angles.Data.Yaw));
        Assert.Equal(("Remote Control", "Stabilization Mode"), (data.Status.Data.SourceOfControl, data.Status.Data.MajorStatus));
    }

    [Fact]
    public void AMotorErrorInTheErrorListTurnsTheUnchangedStatusWordIntoAnError()
    {
        // A critical error in stabilization mode is a warning until the error list names a motor
        // that is off; the status word then repeats unchanged.
        var data = Replay(d => d.GeneralStatus.Data == MountState.Error,
            Frame("MS 24002"), Frame("ERG 000.000.200.000"), Frame("MS 24002"));

        Assert.Equal(MountState.Error, data.GeneralStatus.Data);
    }
}
