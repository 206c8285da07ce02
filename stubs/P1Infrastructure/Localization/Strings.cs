// Replaces the missing P1Infrastructure.Localization.Strings: looks up the program's string
// resources by key, falling back to the given text.
using System.Resources;

namespace P1Infrastructure.Localization;

public static class Strings
{
    public static ResourceManager StringResourceManager { get; set; }

    public static string Lookup(string key, string fallback)
    {
        try
        {
            return StringResourceManager?.GetString(key) ?? fallback;
        }
        catch (MissingManifestResourceException)
        {
            return fallback;
        }
    }
}
