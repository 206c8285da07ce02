namespace iXFlight
{
    /// <summary>
    /// The map engine's licence lines, kept encoded and decoded by InstallLicense. The shipped lines
    /// are not part of this source, so the list is empty.
    /// </summary>
    internal static class TerraLensLicense
    {
        public static readonly string[] licenseLines = [];
    }
}
