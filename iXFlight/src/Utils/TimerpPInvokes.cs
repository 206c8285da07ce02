/*
 * Declares the winmm multimedia timer entry points, and reads the timer device capabilities once
 * in the static constructor, when the class is first used.
 */
namespace iXFlight.Utils
{
    using System.Runtime.InteropServices;

    internal static class TimerpPInvokes
    {
        private static readonly TimerCaps Caps;

        static TimerpPInvokes()
        {
            timeGetDevCaps(ref Caps, Marshal.SizeOf(Caps));
        }

        // Constants
        public const int TimerrNoerror = 0; // No error.

        public static TimerCaps Capabilities
        {
            get { return Caps; }
        }

        [DllImport("winmm.dll")]
        public static extern int timeGetDevCaps(ref TimerCaps caps, int sizeOfTimerCaps);

        // Timer callback function.
        public delegate void TimeProc(
            int id,
            int msg,
            int user,
            int param1,
            int param2);

        /// <summary>
        /// Returns the new timer's id, or 0 on failure. The TimeProc delegate must stay referenced
        /// until timeKillEvent, or it may be garbage-collected while native code still calls it.
        /// </summary>
        [DllImport("winmm.dll")]
        public static extern int timeSetEvent(
            int delay,
            int resolution,
            TimeProc proc,
            int user,
            int mode);

        [DllImport("winmm.dll")]
        public static extern int timeKillEvent(int id);
    }
}
