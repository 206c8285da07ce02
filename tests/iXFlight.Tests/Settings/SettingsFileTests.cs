using P1Infrastructure.DataEvents;
using P1Infrastructure.DataEventStorage;
using Xunit;

namespace iXFlight.Tests.Settings;

public class SettingsFileTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("settingsfile").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    private (DataEventStorage Storage, DataEvent<string> Restored, DataEvent<string> Kept) NewSettings(bool firstTimeRun = false)
    {
        var storage = new DataEventStorage(firstTimeRun, _folder, Path.Combine(_folder, "Backup"), "settings");
        var restored = new DataEvent<string>("TestWebServerAddress", "127.0.0.1");
        var kept = new DataEvent<string>("TestCameraSerial", "");
        storage.RegisterDataEvent(restored, "WebServerAddress", "System Settings", true, true);
        storage.RegisterDataEvent(kept, "CameraSerial", "System Settings", false, false);
        return (storage, restored, kept);
    }

    [Fact]
    public void ExportedGroupIsImportedIntoFreshEvents()
    {
        var (storage, restored, kept) = NewSettings();
        restored.Data = "10.0.0.2";
        kept.Data = "S1";
        var file = Path.Combine(_folder, "iXFlightProSettings.set");
        Assert.True(new DataEventStorageFile(1, 2, 3).Export(storage.DataEventList, file, DataEventStorageFile.VersionEnforcement.Enabled,
            new Dictionary<string, bool> { ["System Settings"] = true }));

        var fresh = NewSettings(firstTimeRun: true);
        Assert.True(new DataEventStorageFile(1, 2, 3).Import(fresh.Storage.DataEventList, file,
            new Dictionary<string, bool> { ["System Settings"] = true }, false, null, null, null));
        Assert.Equal("10.0.0.2", fresh.Restored.Data);
        Assert.Equal("", fresh.Kept.Data);
    }

    [Fact]
    public void FileOfAnotherVersionIsRefusedWithEnforcementOn()
    {
        var (storage, restored, _) = NewSettings();
        var file = Path.Combine(_folder, "old.set");
        new DataEventStorageFile(1, 2, 3).Export(storage.DataEventList, file, DataEventStorageFile.VersionEnforcement.Enabled);
        restored.Data = "10.0.0.9";

        var storageFile = new DataEventStorageFile(1, 3, 0);
        Assert.False(storageFile.Import(storage.DataEventList, file, null, false, null, null, null));
        Assert.Contains("1.2.3", storageFile.Message);
        Assert.Equal("10.0.0.9", restored.Data);
    }

    [Fact]
    public void RestoreToDefaultResetsOnlyEventsRegisteredForIt()
    {
        var (storage, restored, kept) = NewSettings();
        restored.Data = "10.0.0.2";
        kept.Data = "S1";

        Assert.True(new DataEventStorageFile(1, 2, 3).RestoreToDefault(storage.DataEventList, null));
        Assert.Equal("127.0.0.1", restored.Data);
        Assert.Equal("S1", kept.Data);
    }
}
