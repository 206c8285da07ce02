/*
 * Rebuilds the WebProtocolEvents settings over JSON files in a temporary folder to test saving,
 * backup, damaged files, export, import, version checks and restore to default. Each Start call
 * creates fresh storages over the same folder, so a later call reads what an earlier one saved.
 * xUnit builds a new instance per test, so each test gets its own folder, which Dispose deletes.
 */
using iXFlight.EventGroups;
using P1Infrastructure.DataEvents;
using P1Infrastructure.DataEventStorage;
using Xunit;

namespace iXFlight.Tests.Settings;

// The settings of WebProtocolEvents, registered as GlobalConfigurator does: the group through
// EventGroup<TGroup>.Instance, the access levels of its SettingsDataEvents in their own store, and
// ProtectedPassword (restore and export flags off) beside it.
public class SettingsPersistenceTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("settings").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    /// <summary>
    /// The access-level store goes to WebProtocolEvents.Init before Group.Instance builds the
    /// group. The password shares the "System Settings" category, so the category filters below
    /// cover it too.
    /// </summary>
    private (DataEventStorage Storage, WebProtocolEvents Group, DataEvent<string> Password) Start(bool firstTimeRun = false)
    {
        var backup = Path.Combine(_folder, "Backup");
        WebProtocolEvents.Init(new DataEventStorage(firstTimeRun, _folder, backup, "AccessLevels"));
        var storage = new DataEventStorage(firstTimeRun, _folder, backup, "settings");
        var password = new DataEvent<string>("ProtectedPassword", "");
        storage.RegisterDataEvent(password, "ProtectedPassword", "System Settings", false, false);
        return (storage, WebProtocolEvents.Group.Instance(storage, "System Settings"), password);
    }

    private static Dictionary<string, bool> SystemSettings => new() { ["System Settings"] = true };

    [Fact]
    public void ChangedValueComesBackInANewStorageAndThePreviousFileIsKept()
    {
        // A throwaway Start saves the changed address, and the next Start has to read it back from
        // settings.json.
        Start().Group.ServerAddressEvent.Data = "10.0.0.2";

        var (storage, group, _) = Start();
        Assert.Equal("10.0.0.2", group.ServerAddressEvent.Data);
        group.ServerPortEvent.Data = 9000;
        // Saving the port leaves a copy of the previous file, which already held the address, in
        // Backup.
        Assert.Contains("10.0.0.2", File.ReadAllText(Path.Combine(_folder, "Backup", "settings.json")));

        // After Stop, changes are no longer saved, so a new storage still reads port 9000, a uint.
        storage.Stop();
        group.ServerPortEvent.Data = 9001;
        Assert.Equal(9000u, Start().Group.ServerPortEvent.Data);
    }

    [Fact]
    public void DamagedFileIsReportedAndDefaultsStay()
    {
        // Writes a cut-off JSON object. The storage reports the file by name instead of throwing,
        // and the group keeps its default server address.
        File.WriteAllText(Path.Combine(_folder, "settings.json"), "{ \"WebServerAddress\": ");
        var (storage, group, _) = Start();

        Assert.NotNull(storage.ErrorMessageTitle);
        Assert.Contains("settings.json", storage.ErrorMessage);
        Assert.Equal("127.0.0.1", group.ServerAddressEvent.Data);
    }

    [Fact]
    public void ExportedGroupIsImportedIntoFreshEventsWithoutTheEventsNotForExport()
    {
        var (storage, group, password) = Start();
        group.ServerAddressEvent.Data = "10.0.0.2";
        password.Data = "secret";
        var file = Path.Combine(_folder, "iXFlightProSettings.set");
        // Writes the events of the categories set to true in SystemSettings, stamped with version
        // 1.2.3.
        Assert.True(new DataEventStorageFile(1, 2, 3).Export(storage.DataEventList, file,
            DataEventStorageFile.VersionEnforcement.Enabled, SystemSettings, null, forceCopy: true));

        var fresh = Start(firstTimeRun: true);
        Assert.True(new DataEventStorageFile(1, 2, 3).Import(fresh.Storage.DataEventList, file, SystemSettings, false, null, null, null));
        Assert.Equal("10.0.0.2", fresh.Group.ServerAddressEvent.Data);
        // The value is empty, not "secret": the password was left out of the export file.
        Assert.Equal("", fresh.Password.Data);
    }

    [Fact]
    public void FileOfAnotherVersionIsRefusedWithEnforcementOn()
    {
        var (storage, group, _) = Start();
        var file = Path.Combine(_folder, "old.set");
        new DataEventStorageFile(1, 2, 3).Export(storage.DataEventList, file, DataEventStorageFile.VersionEnforcement.Enabled);
        group.ServerAddressEvent.Data = "10.0.0.9";

        var storageFile = new DataEventStorageFile(1, 3, 0);
        // An importer at version 1.3.0 refuses a 1.2.3 file, names the file's version in Message
        // and leaves the event values as they were.
        Assert.False(storageFile.Import(storage.DataEventList, file, null, false, null, null, null));
        Assert.Contains("1.2.3", storageFile.Message);
        Assert.Equal("10.0.0.9", group.ServerAddressEvent.Data);
    }

    [Fact]
    public void RestoreToDefaultResetsOnlyEventsRegisteredForIt()
    {
        var (storage, group, password) = Start();
        group.ServerAddressEvent.Data = "10.0.0.2";
        password.Data = "secret";

        // Resets the events registered with restore on. The password was registered with restore
        // off, so it keeps its value.
        Assert.True(new DataEventStorageFile(1, 2, 3).RestoreToDefault(storage.DataEventList, SystemSettings));
        Assert.Equal("127.0.0.1", group.ServerAddressEvent.Data);
        Assert.Equal("secret", password.Data);
    }
}
