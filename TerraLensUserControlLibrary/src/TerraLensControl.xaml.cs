/*
 * Shows a TerraLensBlackboard's output in a WPF Image and drives it from
 * CompositionTarget.Rendering. Each frame that the frame divisor does not skip calls the
 * blackboard's Update and then Snapshot, and swaps the Image source only when Snapshot returns an
 * image. Size changes go to the blackboard's viewport under _locker. While the lock is busy, a
 * DispatcherTimer retries every 100 ms. The divisor and the snapshot statistics follow the
 * blackboard's render mode through OnRenderModeChanged.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace TerraLensUserControlLibrary {
    /// <summary>
    /// Interaction logic for TerraLensControl.xaml
    /// </summary>
    public partial class TerraLensControl : UserControl {
        public delegate void LogMessage(string msg);

        public event LogMessage LogMessageEvent;

        public string ThreadName { get; set; } = "TerraLens";

        public TerraLensControl() {
            InitializeComponent();
            _dispatcher = TerralensImage.Dispatcher;
            _initPosition = Border.TranslatePoint(new Point(0, 0), TerralensImage);
            _onChangeRetryTimer.Tick += OnSizeChangedRetry;
        }

        readonly object _locker = new object();
        /// <summary>
        /// 1 means no size is known yet, and TryChangeSize does nothing while _width is 1.
        /// </summary>
        int _width = 1;
        int _height = 1;
        readonly DispatcherTimer _onChangeRetryTimer = new DispatcherTimer();

        double _snapshotSum;
        long _snapshotCount;
        long _frameCount;
        /// <summary>
        /// A frame is skipped when _frameCount % _frameDivisor == 1. The divisor is 3 in DirectX
        /// mode and 2 in OpenGL mode.
        /// </summary>
        int _frameDivisor;

        Point _initPosition;
        readonly Dispatcher _dispatcher;
        TerraLensBlackboard _blackboard;
        bool _isRenderingActive;
        TerraLensBlackboard.RenderType _renderMode;
        bool _showDebugText = false;

        #region stuff for fps
        private int _updateCount;
        private int _updateFps;
        private int _updateFCount;
        private int _updateSecond;
        #endregion

        /// <summary>
        /// Re-initialising detaches the handler from the previous blackboard so that its mode
        /// changes no longer reach this control. The handler is then called directly, so the
        /// divisor matches the current mode before the first frame.
        /// </summary>
        public void Initialize(TerraLensBlackboard blackboard, string name) {
            if(_blackboard != null) {
                _blackboard.OnRenderModeChanged -= OnRenderModeChanged;
            }
            _blackboard = blackboard;
            _blackboard.OnRenderModeChanged += OnRenderModeChanged;
            OnRenderModeChanged(_blackboard.RenderMode);
            // The DirectX image stays shown until a non-null snapshot replaces it.
            TerralensImage.Source = blackboard.DirectXSource;
            ThreadName = name;
            TryChangeSize();
        }

        private void OnRenderModeChanged(TerraLensBlackboard.RenderType renderMode) {
            _renderMode = renderMode;
            if(_renderMode == TerraLensBlackboard.RenderType.DirectX) {
                _frameDivisor = 3;
            } else {
                _frameDivisor = 2;
            }
            // Restarts the snapshot-time average so it covers only the new mode.
            _snapshotSum = 0;
            _snapshotCount = 0;
        }

        public void Start() {
            if(_blackboard != null) {
                TryChangeSize();
                StartRenderingMonitor();
                Log("Start");
            } else {
                Log("Start without blackboard");
            }
        }

        public void Stop() {
            StopRenderingMonitor();
            Log("Stop");
        }


        /// <summary>
        /// Runs on the UI thread from OnRendering. A null snapshot keeps the previous image. The
        /// debug text is rebuilt on every call, even while it is hidden.
        /// </summary>
        private void Update() {
            DateTime updateStart = DateTime.Now;

            DateTime updateEnd = updateStart;
            DateTime snapshotEnd = updateStart;
            string dxString = "";

            if(_blackboard != null) {
                _blackboard?.Update();
                updateEnd = DateTime.Now;
                var source = _blackboard?.Snapshot();
                snapshotEnd = DateTime.Now;

                if(source != null) {
                    TerralensImage.Source = source;
                }

            }


            #region Debug text

            _updateCount++;
            _updateFCount++;

            // UPS is the number of updates counted up to the first call of a new wall-clock
            // second. For example, 40 calls in second 12 followed by one call in second 13 give
            // UPS 41, because the count includes that first call.
            if(updateStart.Second != _updateSecond) {
                _updateFps = _updateFCount;
                _updateSecond = updateStart.Second;
                _updateFCount = 0;
            }
            var updateTime = updateEnd - updateStart;
            var snapshotTime = snapshotEnd - updateEnd;

            var changeCount = 0L;
            if(_blackboard != null) {
                // Negative when the blackboard recorded more updates than changes, which shows OK;
                // zero or more shows '-'.
                changeCount = _blackboard.NoOfChanges - _blackboard.NoOfUpdates;
            }

            // Running average of snapshot time in ms since the last mode change.
            _snapshotCount++;
            _snapshotSum += snapshotTime.TotalMilliseconds;
            var average = _snapshotSum / _snapshotCount;

            string change = changeCount >= 0 ? "-" : "OK";

            DebugText.Text = "Upd:" + _updateCount +
                             " Ch=" + change +
                             " UPS:" + _updateFps +
                             " FD:" + _frameDivisor +
                             " U=" + updateTime.TotalMilliseconds.ToString("F2") +
                             "ms S=" + snapshotTime.TotalMilliseconds.ToString("F2") +
                             " (" + average.ToString("F1") + ")" +
                             "ms " + dxString + "";

            #endregion
        }

        /// <summary>
        /// With AllowFillStretch, a control narrower than 0.7 × its height renders at width 0.7 ×
        /// height and switches to Uniform. For example, 500×1000 renders at 700×1000. Otherwise the
        /// image is stretched to Fill.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e) {
            _width = (int)e.NewSize.Width;
            _height = (int)e.NewSize.Height;

            if(AllowFillStretch) {
                if(_width < _height * 0.7) {
                    _width = (int)(_height * 0.7);
                    TerralensImage.Stretch = Stretch.Uniform;
                } else {
                    TerralensImage.Stretch = Stretch.Fill;
                }
            }

            // Zoom scaling is centred on the render size.
            MapScaleTransform.CenterX = (double)_width / 2;
            MapScaleTransform.CenterY = (double)_height / 2;

            // If this thread already holds _locker, TryChangeSize re-enters it and applies the
            // size, instead of a second Enter.
            if(Monitor.IsEntered(_locker) == true) {
                TryChangeSize();
                return;
            }
            Monitor.Enter(_locker);
            _blackboard?.Viewport?.onSize(_width, _height);
            Monitor.Exit(_locker);
        }

        private void OnSizeChangedRetry(object sender, EventArgs e) {
            TryChangeSize();
        }

        /// <summary>
        /// If called ~asynchonous try is not blocking while always blocking
        /// </summary>
        private void TryChangeSize() {
            if(_width == 1) {
                return;
            }
            // On success the retry timer stops. On failure a 100 ms timer, ticking on the
            // dispatcher thread, retries. A timer that is already running is not restarted.
            if(Monitor.TryEnter(_locker)) {  // we enter and set
                _onChangeRetryTimer.Stop();
                _blackboard?.Viewport?.onSize(_width, _height);
                Monitor.Exit(_locker);
            } else {   //  we didn't get the lock, try again later
                if(_onChangeRetryTimer.IsEnabled == false) {
                    _onChangeRetryTimer.Interval = TimeSpan.FromMilliseconds(100.0);
                    _onChangeRetryTimer.Start();
                }
            }
        }

        private void Log(string msg) { LogMessageEvent?.Invoke(ThreadName + ": " + msg); }

        /// <summary>
        /// Starts the rendering monitor
        /// </summary>
        public void StartRenderingMonitor() {
            // This guard keeps OnRendering from being subscribed twice, which would update twice
            // per frame.
            if(_isRenderingActive)
                return;

            _isRenderingActive = true;
            CompositionTarget.Rendering += OnRendering;
        }

        /// <summary>
        /// UI Frame rate based on hardware refresh rate- 60Hz typical.
        /// </summary>
        private void OnRendering(object sender, EventArgs e) {
            _frameCount++;

            // At 60 Hz, divisor 3 skips frames 1, 4, 7 and so on, leaving 40 updates a second.
            // Divisor 2 skips the odd frames, leaving 30.
            if(_frameDivisor >= 2) {
                if((_frameCount % _frameDivisor) == 1) {
                    return;
                }
            }
            Update();
        }

        /// <summary>
        /// Stop the rendering monitor
        /// </summary>
        public void StopRenderingMonitor() {
            // Removing a handler that is not attached does nothing, so Stop can be called
            // repeatedly.
            CompositionTarget.Rendering -= OnRendering;
            _isRenderingActive = false;
        }

        /// <summary>
        /// Zoom-scale transform
        /// </summary>
        public ScaleTransform MapScaleTransform =>
            (ScaleTransform)((TransformGroup)TerralensImage.RenderTransform).Children
                .First(tr => tr is ScaleTransform);

        public Border MapBorder => Border;
        public Image Map => TerralensImage;

        /// <summary>
        /// Only toggles visibility. Update keeps rewriting the text either way.
        /// </summary>
        public bool ShowDebugText {
            get => _showDebugText;
            set {
                _showDebugText = value;
                if(value) {
                    DebugText.Visibility = Visibility.Visible;
                } else {
                    DebugText.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Default false, so OnSizeChanged leaves Stretch and the width untouched unless this is
        /// enabled.
        /// </summary>
        public static readonly DependencyProperty AllowFillStretchProperty =
            DependencyProperty.Register("AllowFillStretch",
                typeof(bool),
                typeof(TerraLensControl),
                new PropertyMetadata(false));

        public bool AllowFillStretch {
            get => (bool)GetValue(AllowFillStretchProperty);
            set => SetValue(AllowFillStretchProperty, value);
        }

    }
}
