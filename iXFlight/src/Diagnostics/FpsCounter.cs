/*
 * Measures the WPF rendering rate by counting CompositionTarget.Rendering callbacks between Start
 * and Stop. At the end of each window of at least one second it publishes the count, along with
 * the highest and lowest counts seen.
 */
using System;
using System.Diagnostics;
using System.Windows.Media;

namespace iXFlight.Diagnostics
{
    public class FpsCounter
    {
        private readonly Stopwatch _stopwatch = new Stopwatch();
        private int _frameCount;

        public int Fps { get; private set; }
        public int MaxFps { get; private set; }
        public int MinFps { get; private set; }

        public void Start()
        {
            _stopwatch.Start();
            CompositionTarget.Rendering += OnRendering;
        }

        private void OnRendering(object sender, EventArgs e)
        {
            _frameCount++;

            if (_stopwatch.ElapsedMilliseconds >= 1000)
            {
                Fps = _frameCount;
                MaxFps = Math.Max(MaxFps, Fps);
                // Zero marks MinFps as unset, so the first window sets it; a real window never
                // counts zero, because the frame that closes it is counted.
                MinFps = MinFps == 0 ? Fps : Math.Min(MinFps, Fps);
                _frameCount = 0;
                _stopwatch.Restart();
            }
        }

        public void Stop()
        {
            CompositionTarget.Rendering -= OnRendering;
            _stopwatch.Stop();
        }
    }
}
