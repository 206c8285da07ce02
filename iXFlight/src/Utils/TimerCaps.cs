namespace iXFlight.Utils
{
    /// <summary>
    /// Combines the minimum resolution with the maximum resolution.
    /// </summary>
    public struct TimerCaps
    {
        /// <summary>
        /// Minimum supported resolution in milliseconds.
        /// </summary>
        public int periodMin;

        /// <summary>
        /// Maximum supported resolution in milliseconds.
        /// </summary>
        public int periodMax;
    }
}
