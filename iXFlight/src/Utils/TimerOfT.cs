namespace iXFlight.Utils
{
    using System;

    /// <summary>
    /// The multimedia timer that Timer.Create returns (no file held it): Start sets a winmm timer
    /// event of Period ms, once or periodic by Mode, and each expiry raises Tick with this timer as
    /// sender, on the timer's own thread.
    /// </summary>
    public sealed class Timer<T> : IDisposable
        where T : class
    {
        // Held in a field so the callback is not collected while winmm still calls it.
        private readonly TimerpPInvokes.TimeProc _timeProc;

        private int _timerId;

        internal Timer(T context)
        {
            Context = context;
            _timeProc = OnTimerEvent;
        }

        public event Action<Timer<T>, EventArgs> Tick;

        public T Context { get; }

        public TimerMode Mode { get; set; } = TimerMode.Periodic;

        /// <summary>Time between ticks in milliseconds.</summary>
        public int Period { get; set; } = 1;

        public bool IsRunning { get; private set; }

        public void Start()
        {
            if (IsRunning)
                return;

            // TimerMode's values are winmm's TIME_ONESHOT (0) and TIME_PERIODIC (1).
            _timerId = TimerpPInvokes.timeSetEvent(Period, TimerpPInvokes.Capabilities.periodMin, _timeProc, 0, (int)Mode);
            if (_timerId == 0)
                throw new TimerStartException("Unable to start the multimedia timer");

            IsRunning = true;
        }

        public void Stop()
        {
            if (!IsRunning)
                return;

            TimerpPInvokes.timeKillEvent(_timerId);
            IsRunning = false;
        }

        public void Dispose()
        {
            Stop();
        }

        private void OnTimerEvent(int id, int msg, int user, int param1, int param2)
        {
            Tick?.Invoke(this, EventArgs.Empty);

            if (Mode == TimerMode.OneShot)
                IsRunning = false;
        }
    }
}
