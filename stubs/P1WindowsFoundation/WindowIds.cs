// Replaces P1WindowsFoundation.WindowIdGenerator, P1WindowsFoundation.RestoreWindowPlace.RestoreWindowEntry
// and P1WindowsFoundation.Views.UiUtils.PopupResult (the maker's WPF foundation, not here). Window
// ids of pop-up windows are RADIO_POPUP followed by a number unique in the process; an entry holds
// the place of one such window.
using System.Threading;

namespace P1WindowsFoundation
{
    public static class WindowIdGenerator
    {
        public const string RADIO_POPUP = "RadioPopup";
        private static int _last;

        public static string getId() => RADIO_POPUP + Interlocked.Increment(ref _last);
    }
}

namespace P1WindowsFoundation.RestoreWindowPlace
{
    public class RestoreWindowEntry
    {
        public double Left { get; set; }
        public double Top { get; set; }
        public string subWindowID { get; set; }
        public string viewModelType { get; set; }
    }
}

namespace P1WindowsFoundation.Views.UiUtils
{
    /// <summary>How a pop-up was left.</summary>
    public enum PopupResult
    {
        None,
        OK,
        Cancel,
        Yes,
        No
    }
}
