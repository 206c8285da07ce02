// Replaces part of the missing P1Infrastructure.DataEventStorage library: export and import of
// settings files, not written yet (the settings-persistence issue brings them).
namespace P1Infrastructure.DataEventStorage;

public partial class DataEventStorageFile
{
    public partial bool Export(List<PersistentDataEventEntry> dataEventList, string fileName,
        VersionEnforcement versionEnforcement, Dictionary<string, bool> groups,
        Func<string, string> mapSerialToName, bool forceCopy)
    {
        Message = "Settings export is not available yet.";
        return false;
    }

    public partial bool Import(List<PersistentDataEventEntry> dataEventList, string fileName, Dictionary<string, bool> groups,
        bool forceCopy, Func<string, string> mapSerialToName, Func<string, (bool, string)> checkCameraSystemConfiguration,
        Func<string, bool> shouldImportBeDone)
    {
        Message = "Settings import is not available yet.";
        return false;
    }
}
