// Replaces the missing P1Infrastructure.DataEventStorage library: the store of the program's
// settings events. For now it only keeps in memory which events are registered, under which key
// and group (the settings-persistence issue adds loading and saving).
using P1Infrastructure.DataEvents;

namespace P1Infrastructure.DataEventStorage;

public partial class DataEventStorage
{
    private readonly object _lock = new();
    private readonly List<PersistentDataEventEntry> _entries = new();
    private readonly Dictionary<string, DataEventStorageGroup> _groups = new();

    public DataEventStorage(bool firstTimeRun, string configFolder, string backupFolder, string name)
    {
        FirstTimeRun = firstTimeRun;
        ConfigFolder = configFolder;
        BackupFolder = backupFolder;
        Name = name;
    }

    public bool FirstTimeRun { get; }
    public string ConfigFolder { get; }
    public string BackupFolder { get; }
    public string Name { get; }

    /// <summary>A copy of the registered entries.</summary>
    public List<PersistentDataEventEntry> DataEventList
    {
        get
        {
            lock (_lock)
                return new List<PersistentDataEventEntry>(_entries);
        }
    }

    public Dictionary<string, DataEventStorageGroup> GroupList
    {
        get
        {
            lock (_lock)
                return new Dictionary<string, DataEventStorageGroup>(_groups);
        }
    }

    public string ErrorMessageTitle { get; protected set; }
    public string ErrorMessage { get; protected set; }

    public void AddGroup(string name, string description, bool includeInRestoreDefault, bool includeInImportDefault, bool includeInExportDefault)
    {
        lock (_lock)
            _groups[name] = new DataEventStorageGroup(description, includeInRestoreDefault, includeInImportDefault, includeInExportDefault);
    }

    public void RegisterDataEvent(DataEventBase dataEvent, string key, string group, bool restoreToDefault, bool export)
    {
        lock (_lock)
            _entries.Add(new PersistentDataEventEntry(dataEvent, key, group, restoreToDefault, export));
    }

    public void Stop()
    {
    }
}
