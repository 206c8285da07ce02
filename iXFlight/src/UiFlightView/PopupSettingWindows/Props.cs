using iXFlight.Utils;
using P1Infrastructure.DataEvents;

namespace iXFlight.UiFlightView.PopupSettingWindows
{
    /// <summary>
    /// The values that the stand-alone speed settings window edits when it is opened without the
    /// program's event groups; they start at 100 knots (the target speed default), the slider's top
    /// of 4 frames per second, and knots.
    /// </summary>
    internal static class Props
    {
        public static readonly DataEvent<double> targetSpeed = new("TargetSpeed", new SolviZa.Knots(100).MetersPerSecondValue);
        public static readonly DataEvent<double> maxAllowedFps = new("MaxAllowedFPS", 4.0);
        public static readonly DataEvent<SpeedUnit> unitOfSpeedMode = new("SpeedUnit", SpeedUnit.Knots);
    }
}
