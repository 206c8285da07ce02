// Replaces the missing P1Infrastructure.DataEventStorage library: the store of the program's
// settings events. It keeps their values as JSON (System.Text.Json, so the [JsonConverter] and
// [JsonIgnore] attributes of the value types apply) in "<name>.json" in the config folder: a
// registered event takes its stored value, and every change is saved. The first save of a run
// keeps the previous file in the backup folder. A damaged file is reported through
// ErrorMessageTitle/ErrorMessage and the defaults stay. Nothing is saved after Stop.
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;

namespace P1Infrastructure.DataEventStorage;

public partial class DataEventStorage
{
    private readonly object _lock = new();
    private readonly List<PersistentDataEventEntry> _entries = new();
    private readonly Dictionary<string, DataEventStorageGroup> _groups = new();
    private readonly JsonObject _values = new();
    private readonly string _file;
    private bool _backupDone;
    private bool _stopped;

    public DataEventStorage(bool firstTimeRun, string configFolder, string backupFolder, string name)
    {
        FirstTimeRun = firstTimeRun;
        ConfigFolder = configFolder;
        BackupFolder = backupFolder;
        Name = name;
        _file = Path.Combine(configFolder, name + ".json");
        if (firstTimeRun || !File.Exists(_file))
            return;
        try
        {
            _values = JsonNode.Parse(File.ReadAllText(_file)).AsObject();
        }
        catch (Exception e)
        {
            // The damaged file is not copied over the backup, which keeps the last good one.
            _backupDone = true;
            ErrorMessageTitle = "Settings could not be loaded";
            ErrorMessage = $"The settings file {_file} is damaged ({e.Message}). Default values are used; " +
                           $"the previous settings file is kept in {backupFolder}.";
            Logger.LogError(ErrorMessage);
        }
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

    /// <summary>
    /// Gives the event its stored value and saves it on every change from then on. A group not
    /// added before is added with all its defaults on. restoreToDefault: restore to default
    /// resets it; export: export writes it and import applies it (unless the copy is forced).
    /// </summary>
    public void RegisterDataEvent(DataEventBase dataEvent, string key, string group, bool restoreToDefault = true, bool export = true)
    {
        var entry = new PersistentDataEventEntry(dataEvent, key, group, restoreToDefault, export);
        JsonNode stored = null;
        bool isStored;
        lock (_lock)
        {
            if (!_groups.ContainsKey(group))
                _groups[group] = new DataEventStorageGroup("", true, true, true);
            _entries.RemoveAll(e => e.Key == key);
            _entries.Add(entry);
            isStored = _values.TryGetPropertyValue(key, out stored);
        }
        try
        {
            if (isStored)
                entry.SetData(stored);
        }
        catch (Exception e)
        {
            Logger.LogWarning($"Stored value of {key} could not be read, the default is kept: {e.Message}");
        }
        dataEvent.Subscribe((_, _, _, _) => Save(entry), 0);
    }

    public void Stop()
    {
        lock (_lock)
            _stopped = true;
    }

    private void Save(PersistentDataEventEntry entry)
    {
        lock (_lock)
        {
            if (_stopped || !_entries.Contains(entry))
                return;
            try
            {
                _values[entry.Key] = entry.GetData();
                Directory.CreateDirectory(ConfigFolder);
                if (!_backupDone && File.Exists(_file))
                {
                    Directory.CreateDirectory(BackupFolder);
                    File.Copy(_file, Path.Combine(BackupFolder, Path.GetFileName(_file)), true);
                }
                _backupDone = true;
                File.WriteAllText(_file, _values.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
            }
            catch (Exception e)
            {
                Logger.LogError($"Settings could not be saved to {_file}: {e.Message}");
            }
        }
    }
}
