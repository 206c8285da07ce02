namespace iXFlight.Utils
{
    /// <summary>
    /// Execution modes for a delegate timer.
    /// </summary>
    public enum TimerMode
    {
        /// <summary>
        /// Timer is only executed once.
        /// </summary>
        OneShot,

        /// <summary>
        /// Timer is executed periodically.
        /// </summary>
        Periodic,
    }
}
