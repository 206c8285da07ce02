namespace iXFlight.Utils
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading;
    using EngineUtils;

    /// <summary>
    /// This is a high performance Windows multimedia timer object. It provides notifications at a prescribed time
    /// interval for registered delegates. Native methods are used when constructing the class, registering the delegates,
    /// starting, stopping, and dispose. Managed methods are used to register and unregister callback delegates and track
    /// the state of the timer.
    /// </summary>
    public static class Timer
    {
        /// <summary>
        /// The returned timer is not disposed here. The caller owns it and must dispose it. T must
        /// be a reference type.
        /// </summary>
        [SuppressMessage(
            "Microsoft.Reliability",
            "CA2000:DisposeObjectsBeforeLosingScope",
            Justification = "HPTimer was specifically disposed in MainViewModel.OnClosed")]
        public static Timer<T> Create<T>(T context)
            where T : class =>
            new(context);
    }

    /// <summary>Custom exception is thrown when an internal timer set call fails.</summary>
    public class TimerStartException : ApplicationException
    {
        /// <summary>Initializes a new instance of the class.</summary>
        /// <param name="message">The exception message.</param>
        public TimerStartException(string message)
            : base(message)
        {
        }
    }
}
