/*
 * Builds GPS data, port-settings and simulator groups and two application logs in a fresh
 * temporary folder, and gives a polling wait for the devices and ports under test.
 */
using iXFlight.EventGroups;
using P1Infrastructure.DataEvents;
using P1Infrastructure.DataEventStorage;
using P1Infrastructure.Logging;

namespace iXFlight.Tests.Gps;

/// <summary>The GPS event groups and logs as GlobalConfigurator makes them, in a temporary folder.</summary>
internal sealed class GpsTestGroups
{
    public GpsTestGroups()
    {
        Folder = Directory.CreateTempSubdirectory("gps").FullName;
        // These access-level storages are static and are assigned before the groups are made, so
        // each new instance points them at its own folder for the whole process.
        var accessLevels = new DataEventStorage(false, Folder, Folder, "AccessLevels");
        GpsPortSettingsEventGroup.AccessLevelStorage = accessLevels;
        GpsSimulatorEventGroup.AccessLevelStorage = accessLevels;
        Data = new GpsDataEventGroup();
        PortSettings = new GpsPortSettingsEventGroup();
        Simulator = new GpsSimulatorEventGroup();
        // GlobalConfigurator hands the simulator the flight control group's IsProjectLoaded event.
        Simulator.IsProjectLoaded = new DataEvent<bool>("IsProjectLoaded", true);
        Log = new ApplicationLog("GpsLog", Folder, "GpsLog.txt");
        RawLog = new ApplicationLog("GpsRawLog", Folder, "GpsRawLog.txt");
    }

    public string Folder { get; }
    public GpsDataEventGroup Data { get; }
    public GpsPortSettingsEventGroup PortSettings { get; }
    public GpsSimulatorEventGroup Simulator { get; }
    public ApplicationLog Log { get; }
    public ApplicationLog RawLog { get; }

    /// <summary>
    /// Polls up to 100 times with 50 ms sleeps, about five seconds, then returns the condition once
    /// more. A late success still passes, and a condition that never holds gives false.
    /// </summary>
    public static bool WaitFor(Func<bool> condition)
    {
        for (var i = 0; i < 100 && !condition(); i++)
            Thread.Sleep(50);
        return condition();
    }
}
