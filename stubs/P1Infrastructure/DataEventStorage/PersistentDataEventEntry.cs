// Replaces part of the missing P1Infrastructure.DataEventStorage library: one registered settings
// event with its storage key, group and flags (restore to default; export, which also rules
// import), and a settings group with its description and defaults.
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using P1Infrastructure.DataEvents;

namespace P1Infrastructure.DataEventStorage;

public partial class PersistentDataEventEntry
{
    private readonly PropertyInfo _data;

    public PersistentDataEventEntry(DataEventBase dataEvent, string key, string group, bool restoreToDefault, bool export)
    {
        DataEvent = dataEvent;
        Key = key;
        Group = group;
        RestoreToDefault = restoreToDefault;
        Export = export;
        _data = dataEvent.GetType().GetProperty("Data");
    }

    public DataEventBase DataEvent { get; }
    public string Key { get; }
    public string Group { get; }
    public bool RestoreToDefault { get; }
    public bool Export { get; }

    /// <summary>The event's value as JSON, by the type the event holds; null for a trigger event.</summary>
    internal JsonNode GetData() =>
        _data == null ? null : JsonSerializer.SerializeToNode(_data.GetValue(DataEvent), _data.PropertyType);

    internal void SetData(JsonNode value)
    {
        if (_data != null)
            _data.SetValue(DataEvent, value.Deserialize(_data.PropertyType));
    }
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
