// Replaces part of the missing P1Infrastructure.DataEventStorage library: one registered settings
// event with its storage key and group, and a settings group with its description and defaults.
using P1Infrastructure.DataEvents;

namespace P1Infrastructure.DataEventStorage;

public partial class PersistentDataEventEntry
{
    public PersistentDataEventEntry(DataEventBase dataEvent, string key, string group, bool restoreToDefault, bool export)
    {
        DataEvent = dataEvent;
        Key = key;
        Group = group;
        RestoreToDefault = restoreToDefault;
        Export = export;
    }

    public DataEventBase DataEvent { get; }
    public string Key { get; }
    public string Group { get; }
    public bool RestoreToDefault { get; }
    public bool Export { get; }
}

public partial class DataEventStorageGroup
{
    public DataEventStorageGroup(string description, bool includeInRestoreDefault, bool includeInImportDefault, bool includeInExportDefault)
    {
        Description = description;
        IncludeInRestoreDefault = includeInRestoreDefault;
        IncludeInImportDefault = includeInImportDefault;
        IncludeInExportDefault = includeInExportDefault;
    }

    public string Description { get; }
    public bool IncludeInRestoreDefault { get; }
    public bool IncludeInImportDefault { get; }
    public bool IncludeInExportDefault { get; }
}
