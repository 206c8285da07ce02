/*
 * Checks the system's committed-memory percentage at start and then every 30 seconds on the
 * dispatcher thread. It shows one popup when usage passes 90 percent, and re-arms the warning only
 * after usage falls below 81 percent.
 */
using System;
using System.Diagnostics;
using System.Windows.Threading;
using P1Infrastructure.Logging;

namespace iXFlight.Diagnostics
{
    internal class ResourceMonitor
    {
        public ResourceMonitor()
        { }

        private bool _pageFileWarningDisplayed;

        public void Start()
        {
            DispatcherTimer timer = new DispatcherTimer();
            timer.Tick += OnTimeout;
            timer.Interval = new TimeSpan(0, 0, 30);
            timer.Start();
            Measure();
        }

        private void OnTimeout(object sender, EventArgs e)
        {
            Measure();
        }

        private void Measure()
        {
            try
            {
                using var process = Process.GetCurrentProcess();
                using var pageFileCounter = new PerformanceCounter("Memory", "% Committed Bytes In Use");
                var percent = pageFileCounter.NextValue();
                // Hysteresis: a reading of 92 shows the popup, 85 stays silent, 80 re-arms, and a
                // later 91 shows it again.
                if (!_pageFileWarningDisplayed)
                {
                    if (percent > 90)
                    {
                        PopupMessage.Show("Memory Usage", $"System running low on virtual memory ({percent:F}% used)." +
                                                          Environment.NewLine + "Please end the mission to save everything." +
                                                          Environment.NewLine + "Then continue fly the rest of the lines.");
                        _pageFileWarningDisplayed = true;
                    }
                }
                else if (percent < 81)
                {
                    _pageFileWarningDisplayed = false;
                }
            }
            catch (Exception e)
            {
                // Any failure only reaches the debug log; the timer keeps firing.
                Logger.LogDebug("Exception in resource monitor: " + e.Message);
            }
        }

    }
}
