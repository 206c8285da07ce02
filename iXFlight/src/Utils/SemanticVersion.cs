/*
 * Reports this assembly's version as a three-part semantic version, and its file version as
 * written in the file. Each value is computed once and then cached in a static field.
 */
using System.Diagnostics;
using System.Reflection;

namespace iXFlight.Utils;

public static class SemanticVersion
{
    private static Version? cachedVersion;
    private static Version? cachedFileVersion;

    public static Version Version
    {
        get
        {
            if (cachedVersion is not null)
            {
                return cachedVersion;
            }

            cachedVersion = PrunedNonSematicVersion(ThisAssembly.GetName().Version ?? new Version("0.0.0"));
            return cachedVersion;
        }
    }

    public static Version FileVersion
    {
        get
        {
            if (cachedFileVersion is not null)
            {
                return cachedFileVersion;
            }

            // Unlike Version, the file version is not pruned and keeps every part it has.
            cachedFileVersion = new Version(FileVersionInfo.GetVersionInfo(ThisAssembly.Location).FileVersion!);
            return cachedFileVersion;
        }
    }

    private static Assembly ThisAssembly => typeof(SemanticVersion).Assembly;

    private static Version PrunedNonSematicVersion(Version version)
    {
        return new Version(version.Major, version.Minor, version.Build); // Rev has no semantic meaning
    }
}
