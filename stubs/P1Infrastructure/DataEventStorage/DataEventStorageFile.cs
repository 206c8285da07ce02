// Replaces part of the missing P1Infrastructure.DataEventStorage library: settings files (.set)
// for export, import and restore to default. For now only restore to default works (in memory);
// export and import answer false with a message (the settings-persistence issue adds them).
namespace P1Infrastructure.DataEventStorage;

public partial class DataEventStorageFile
{
    public enum VersionEnforcement
    {
        Disabled,
        Enabled
    }

    public DataEventStorageFile(int major, int minor, int build)
    {
        Version = new Version(major, minor, build);
    }

    public Version Version { get; }

    public string Message { get; protected set; }

    public partial bool Export(List<PersistentDataEventEntry> dataEventList, string fileName,
        VersionEnforcement versionEnforcement = VersionEnforcement.Disabled, Dictionary<string, bool> groups = null,
        Func<string, string> mapSerialToName = null, bool forceCopy = false);

    public partial bool Import(List<PersistentDataEventEntry> dataEventList, string fileName, Dictionary<string, bool> groups,
        bool forceCopy, Func<string, string> mapSerialToName, Func<string, (bool, string)> checkCameraSystemConfiguration,
        Func<string, bool> shouldImportBeDone);

    /// <summary>Sets the entries of the selected groups that take part in restore to their defaults.</summary>
    public bool RestoreToDefault(List<PersistentDataEventEntry> dataEventList, Dictionary<string, bool> groups)
    {
        foreach (var entry in dataEventList)
            if (entry.RestoreToDefault && (groups == null || groups.GetValueOrDefault(entry.Group)))
                entry.DataEvent.SetToDefault();
        Message = "";
        return true;
    }
}
