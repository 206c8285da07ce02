// Stand-in for the vendor raw-image SDK (a codec that is not here): conversion settings, bitmap and
// histogram types, and the SDK's global settings and version.
namespace P1.ImageSdk;

public enum PolynomialTransformStage
{
    None,
    EndPipeline,
}

public struct ConvertConfig
{
    /// <summary>Six coefficients of the normalised gain polynomial, or null for none.</summary>
    public float[] PolynomialTransform;

    public PolynomialTransformStage PolynomialTransformStage;

    public void SetPolynomialTransformationNormalized_EndPipeline(float a, float b, float c, float d, float e, float f)
    {
        PolynomialTransform = new[] { a, b, c, d, e, f };
        PolynomialTransformStage = PolynomialTransformStage.EndPipeline;
    }
}

public enum BitmapFormat
{
    Rgb24,
}

public readonly record struct Rect(int X, int Y, int Width, int Height);

public readonly record struct Point2D(double X, double Y);

public sealed class Histogram
{
    public Histogram(uint[] bins) => Bins = bins;

    public uint[] Bins { get; }
}

public static class Sdk
{
    public static int ThreadPoolThreadCount { get; private set; }

    public static string SensorProfilesLocation { get; private set; }

    public static void SetThreadPoolThreadCount(int count) => ThreadPoolThreadCount = count;

    public static void SetSensorProfilesLocation(string path) => SensorProfilesLocation = path;

    public static Version GetVersion() => typeof(Sdk).Assembly.GetName().Version;

    public static string GetBuildDate() => File.GetLastWriteTimeUtc(typeof(Sdk).Assembly.Location).ToString("yyyy-MM-dd");

    public static string GetBuildHash() => "stand-in";
}
