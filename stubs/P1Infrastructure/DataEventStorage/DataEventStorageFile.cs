// Replaces part of the missing P1Infrastructure.DataEventStorage library: settings files (.set)
// for export and import, and restore to default. A file carries the writer's version and whether
// import must enforce it, and the chosen events by key with their group and value (JSON).
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace P1Infrastructure.DataEventStorage;

public partial class DataEventStorageFile
{
    public enum VersionEnforcement
    {
        Disabled,
        Enabled
    }

    // The key of the active camera system configuration, whose value import hands to its check.
    private const string CameraSystemConfigurationKey = "ActiveCameraSystemConfigurations";

    public DataEventStorageFile(int major, int minor, int build)
    {
        Version = new Version(major, minor, build);
    }

    public Version Version { get; }

    public string Message { get; protected set; }

    /// <summary>
    /// Writes the entries of the selected groups (all when groups is null) that are flagged for
    /// export, or all of them with forceCopy, under their keys as mapSerialToName gives them.
    /// </summary>
    public bool Export(List<PersistentDataEventEntry> dataEventList, string fileName,
        VersionEnforcement versionEnforcement = VersionEnforcement.Disabled, Dictionary<string, bool> groups = null,
        Func<string, string> mapSerialToName = null, bool forceCopy = false)
    {
        try
        {
            var dataEvents = new JsonObject();
            foreach (var entry in dataEventList)
                if (entry != null && IsSelected(entry, groups) && (entry.Export || forceCopy))
                    dataEvents[mapSerialToName?.Invoke(entry.Key) ?? entry.Key] =
                        new JsonObject { ["Group"] = entry.Group, ["Data"] = entry.GetData() };
            var file = new JsonObject
            {
                ["Version"] = Version.ToString(),
                ["VersionEnforcement"] = versionEnforcement.ToString(),
                ["DataEvents"] = dataEvents
            };
            File.WriteAllText(fileName, file.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
            Message = $"Settings exported to {fileName}";
            return true;
        }
        catch (Exception e)
        {
            Message = $"Export to {fileName} failed: {e.Message}";
            return false;
        }
    }

    /// <summary>
    /// Applies the file's values to the entries of the selected groups that are flagged for export
    /// (all of them with forceCopy) and that shouldImportBeDone accepts; keys of both sides are
    /// matched through mapSerialToName. A file written with version enforcement by another version
    /// is refused, and so is one whose camera system configuration the check rejects.
    /// </summary>
    public bool Import(List<PersistentDataEventEntry> dataEventList, string fileName, Dictionary<string, bool> groups,
        bool forceCopy, Func<string, string> mapSerialToName, Func<string, (bool, string)> checkCameraSystemConfiguration,
        Func<string, bool> shouldImportBeDone)
    {
        try
        {
            var file = JsonNode.Parse(File.ReadAllText(fileName)).AsObject();
            var version = (string)file["Version"];
            if ((string)file["VersionEnforcement"] == nameof(VersionEnforcement.Enabled) && version != Version.ToString())
            {
                Message = $"The file was written by version {version}; this is version {Version}.";
                return false;
            }

            var values = new Dictionary<string, JsonNode>();
            foreach (var (key, value) in file["DataEvents"].AsObject())
                values[mapSerialToName?.Invoke(key) ?? key] = value["Data"];

            if (checkCameraSystemConfiguration != null)
            {
                values.TryGetValue(CameraSystemConfigurationKey, out var configuration);
                var (ok, name) = checkCameraSystemConfiguration(configuration?.ToJsonString() ?? "");
                if (!ok)
                {
                    Message = $"The file's camera system configuration \"{name}\" is not the active one.";
                    return false;
                }
            }

            int count = 0;
            foreach (var entry in dataEventList)
            {
                if (!IsSelected(entry, groups) || !(entry.Export || forceCopy)
                    || !values.TryGetValue(mapSerialToName?.Invoke(entry.Key) ?? entry.Key, out var value)
                    || shouldImportBeDone?.Invoke(entry.Key) == false)
                    continue;
                entry.SetData(value);
                count++;
            }
            Message = $"{count} settings imported from {fileName}";
            return true;
        }
        catch (Exception e)
        {
            Message = $"Import from {fileName} failed: {e.Message}";
            return false;
        }
    }

    /// <summary>Sets the entries of the selected groups that take part in restore to their defaults.</summary>
    public bool RestoreToDefault(List<PersistentDataEventEntry> dataEventList, Dictionary<string, bool> groups)
    {
        foreach (var entry in dataEventList)
            if (entry.RestoreToDefault && IsSelected(entry, groups))
                entry.DataEvent.SetToDefault();
        Message = "";
        return true;
    }

    private static bool IsSelected(PersistentDataEventEntry entry, Dictionary<string, bool> groups) =>
        groups == null || groups.GetValueOrDefault(entry.Group);
}
