// Stand-in for the vendor camera SDK (a device SDK that is not here): its version query, which the
// program only logs. It reports this stand-in's own assembly version.
namespace P1.CameraSdk;

public sealed class Sdk
{
    public static Sdk Get { get; } = new Sdk();

    private Sdk()
    {
    }

    public Version GetVersion() => typeof(Sdk).Assembly.GetName().Version;

    public string GetBuildDate() => File.GetLastWriteTimeUtc(typeof(Sdk).Assembly.Location).ToString("yyyy-MM-dd");

    public string GetBuildHash() => "stand-in";
}
