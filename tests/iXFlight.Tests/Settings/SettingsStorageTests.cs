using P1Infrastructure.DataEvents;
using P1Infrastructure.DataEventStorage;
using Xunit;

namespace iXFlight.Tests.Settings;

public class SettingsStorageTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("settings").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    private DataEventStorage NewStorage() =>
        new(false, _folder, Path.Combine(_folder, "Backup"), "settings");

    private static DataEvent<int> Register(DataEventStorage storage, bool restoreToDefault = true, bool export = true)
    {
        var ev = new DataEvent<int>("TestStoredValue", 5);
        storage.RegisterDataEvent(ev, "StoredValue", "System Settings", restoreToDefault, export);
        return ev;
    }

    [Fact]
    public void ChangedValueComesBackInANewStorageAndThePreviousFileIsKept()
    {
        var storage = NewStorage();
        Register(storage).Data = 42;

        var storage2 = NewStorage();
        var ev = Register(storage2);
        Assert.Equal(42, ev.Data);
        ev.Data = 43;
        Assert.Contains("42", File.ReadAllText(Path.Combine(_folder, "Backup", "settings.json")));

        storage2.Stop();
        ev.Data = 44;
        Assert.Equal(43, Register(NewStorage()).Data);
    }

    [Fact]
    public void DamagedFileIsReportedAndDefaultsStay()
    {
        File.WriteAllText(Path.Combine(_folder, "settings.json"), "{ \"StoredValue\": ");
        var storage = NewStorage();

        Assert.NotNull(storage.ErrorMessageTitle);
        Assert.Contains("settings.json", storage.ErrorMessage);
        Assert.Equal(5, Register(storage).Data);
    }
}
