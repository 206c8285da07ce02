namespace VelvaTo.Utils;

/// <summary>
/// Splits an angle in decimal degrees into whole degrees, minutes and seconds for display.
/// </summary>
public static partial class MathExtended
{
    /// <summary>
    /// Degrees keep the sign of the angle (truncated towards zero); minutes and seconds are the
    /// truncated parts of its magnitude. For example, -12.5125 gives (-12, 30, 45).
    /// </summary>
    public static (int degrees, int minutes, int seconds) ConvertToDegMinSec(this double angle)
    {
        double magnitude = Math.Abs(angle);
        double totalSeconds = Math.Round(magnitude * 3600.0, 6);
        int minutes = (int)(totalSeconds / 60.0) % 60;
        int seconds = (int)(totalSeconds % 60.0);
        return ((int)angle, minutes, seconds);
    }
}
