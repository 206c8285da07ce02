/*
 * Drives a Viewport2D from a dedicated background thread and shows the result in a WPF Image. The
 * thread loop runs OnUpdate while holding a static semaphore. OnUpdate updates the viewport and,
 * unless Renderer is an OpenGLWPFRenderer, copies it into a frozen BitmapSource, which it parks in
 * _source. The UI thread's CompositionTarget.Rendering handler shows that image, or calls
 * UpdateImageOnUiThread on the OpenGLWPFRenderer path, and signals _requestUpdate to wake the
 * loop. Passes use a 100 ms interval for 800 passes and then slow to 200 ms, until
 * StartUpdatingViewport or RequestUpdate resets the countdown.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using SolviZa;
using System.Windows.Interop;

namespace TerraLensUserControlLibrary {
    /// <summary>
    /// Interaction logic for TerraLensUserControl.xaml
    /// </summary>
    public partial class TerraLensUserControl : System.Windows.Controls.UserControl {
        public delegate void LogMessage(string msg);

        public event LogMessage LogMessageEvent;

        public string ThreadName { get; set; } = "TerraLens";

        /// <summary>
        /// The rendering monitor starts here, but OnRendering does nothing until
        /// StartUpdatingViewport sets _keepUpdating.
        /// </summary>
        public TerraLensUserControl() {
            InitializeComponent();
            _dispatcher = TerralensImage.Dispatcher;
            _initPosition = Border.TranslatePoint(new Point(0, 0), TerralensImage);
            _onChangeRetryTimer.Tick += OnSizeChangedRetry;

            // The D3DImage stays shown until UpdateImageSourceOnUiThread installs a BitmapSource.
            TerralensImage.Source = _dxImage;

            StartRenderingMonitor();
        }

        int _width = 1;
        int _height = 1;
        readonly object _locker = new object();
        readonly DispatcherTimer _onChangeRetryTimer = new DispatcherTimer();

        int _updateIntervalMs = KUpdateIntervalFastMs;

        /// <summary>
        /// Static, so all instances share it. Only one update thread runs OnUpdate at a time, and
        /// code holding the semaphore through Acquire blocks every instance's update thread.
        /// </summary>
        private static SemaphoreSlim _updateLock = new SemaphoreSlim(1);

        /// <summary>
        /// Counts update-loop passes left before switching to the slow interval.
        /// </summary>
        uint _noOfUpdates = 200;

        readonly object _lockData = new object();
        /// <summary>
        /// Wakes the update thread before its interval ends. It is set on each UI frame and after a
        /// resize.
        /// </summary>
        readonly AutoResetEvent _requestUpdate = new AutoResetEvent(false);

        Point _initPosition;
        readonly Dispatcher _dispatcher;
        Viewport2D _viewport;
        const int KUpdateIntervalFastMs = 100;
        const int KUpdateIntervalSlowMs = 200;
        /// <summary>
        /// If every pass waits its full 100 ms, 800 passes last about 80 s before the loop drops to
        /// 200 ms.
        /// </summary>
        const int KNoOfFastUpdates = 800;

        /// <summary>
        /// Set when OnUpdate completes and cleared by the update thread on each pass. When a
        /// UI-thread OnUpdate ran in between, the thread skips one update of its own.
        /// </summary>
        bool _wasUpdated;
        Thread _updateThread;
        bool _keepUpdating;
        /// <summary>
        /// Bitmap handed from the update thread to OnRendering on the UI thread.
        /// </summary>
        ImageSource _source;

        /// <summary>
        /// Set by OnUpdate on the OpenGLWPFRenderer path. It makes the next UI frame call
        /// UpdateImageOnUiThread and stops UpdateImageSourceOnUiThread from replacing the Image
        /// source. It is cleared after that frame.
        /// </summary>
        bool _useDirectX;
        bool _showDebugText = false;

        #region stuff for fps
        private double _longestUpdateTime;
        private double _longestSnapshotTime;
        private long _count;
        private int _noOfRequests;
        private long _frameCount;
        private long _updateRequestCount;
        private int _updateCount;

        private int _maxNoOfRequest;
        private int _updateFps;
        private int _updateFCount;
        private int _updateSecond;
        #endregion


        D3DImage _dxImage = new();

        private void OnSizeChanged(object sender, SizeChangedEventArgs e) {
            _width = (int)e.NewSize.Width;
            _height = (int)e.NewSize.Height;

            // A control narrower than 0.7 × its height renders at width 0.7 × height with Uniform
            // stretch. For example, 500×1000 renders at 700×1000.
            if(AllowFillStretch) {
                if(_width < _height * 0.7) {
                    _width = (int)(_height * 0.7);
                    TerralensImage.Stretch = Stretch.Uniform;
                } else {
                    TerralensImage.Stretch = Stretch.Fill;
                }
            }

            MapScaleTransform.CenterX = (double)_width / 2;
            MapScaleTransform.CenterY = (double)_height / 2;

            if(Monitor.IsEntered(_locker) == true) {
                TryChangeSize();
                return;
            }
            Monitor.Enter(_locker);
            _viewport?.onSize(_width, _height);
            Monitor.Exit(_locker);
            // Renders at once on the UI thread, so the new size shows without waiting for the
            // update thread.
            OnUpdate(true);
        }

        private void OnSizeChangedRetry(object sender, EventArgs e) {
            TryChangeSize();
        }

        /// <summary>
        /// If called ~asynchonous try is not blocking while always blocking
        /// </summary>
        private void TryChangeSize() {
            // Success also wakes the update thread to redraw at the new size. Failure retries
            // every 100 ms until the lock is free.
            if(Monitor.TryEnter(_locker)) {  // we enter and set
                _onChangeRetryTimer.Stop();
                _viewport?.onSize(_width, _height);
                Monitor.Exit(_locker);
                _requestUpdate.Set();
            } else {   //  we didn't get the lock, try again later
                if(_onChangeRetryTimer.IsEnabled == false) {
                    _onChangeRetryTimer.Interval = TimeSpan.FromMilliseconds(100.0);
                    _onChangeRetryTimer.Start();
                }
            }
        }

        /// <summary>
        /// Skipped without blocking while _locker is held, such as during a resize. An exception
        /// from update or snapshot ends the call with the lock released, no image and _wasUpdated
        /// left unchanged.
        /// </summary>
        private void OnUpdate(bool calledFromUiThread = false) {
            if(Viewport == null) {
                return;
            }

            // The longest-time maxima reset every 100 calls, so the debug text covers roughly the
            // last 100 updates.
            if(_showDebugText) {
                _count++;
                if(_count % 100 == 0) {
                    _longestSnapshotTime = 0.0;
                    _longestUpdateTime = 0.0;
                }
            }

            if(Monitor.TryEnter(_locker)) {
                DateTime updateTime = DateTime.Now;

                try {
                    _viewport?.update();
                }
                catch(Exception) {
                    Monitor.Exit(_locker);
                    return;
                }

                DateTime snapshotTime = DateTime.Now;
                DateTime sourceTime = DateTime.Now;

                bool useD3D11 = false;
                // This path takes no bitmap. _useDirectX tells the next UI frame to refresh
                // through UpdateImageOnUiThread instead.
                if(Renderer != null && Renderer is OpenGLWPFRenderer) {
                    useD3D11 = true;
                    _useDirectX = true;
                }

                BitmapSource bs = null;

                if(useD3D11 == false) {
                    System.Drawing.Bitmap bitmap;
                    try {
                        bitmap = _viewport?.snapShot();
                    }
                    catch(Exception) {
                        Monitor.Exit(_locker);
                        return;
                    }

                    sourceTime = DateTime.Now;
                    if(bitmap == null) {
                        Monitor.Exit(_locker);
                        return;
                    }

                    IntPtr ip = bitmap.GetHbitmap();

                    bs = Imaging.CreateBitmapSourceFromHBitmap(
                    ip,
                    IntPtr.Zero,
                    Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());
                    // Freeze lets this image, built on the update thread, be shown on the UI
                    // thread.
                    bs.Freeze();
                    PlatformInvokeGDI32.DeleteObject(ip);//GetHbitmap() an unmanaged GDI resource and must be released to avoid memory leak
                    bitmap.Dispose();
                }
                Monitor.Exit(_locker);

                // From the UI thread the result is shown directly. From the update thread it is
                // parked in _source for the next rendering frame.
                if(calledFromUiThread) {
                    if(bs != null) { UpdateImageSourceOnUiThread(bs); } else { UpdateImageOnUiThread(); }
                    _wasUpdated = true;
                } else {
                    // Done with the lock. Now synchronize GUI texture changes to the UI thread.
                    try {
                        if(bs != null) {
                            _source = bs;
                        }
                        _wasUpdated = true;
                    }
                    catch(TaskCanceledException) {
                        StopUpdatingViewport();
                    }
                    catch(Exception e) {
                        Log("OnUpdate: " + e.Message);
                    }

                    if(_showDebugText) {
                        // Timed only for background calls. On the OpenGLWPFRenderer path
                        // sourceTime is taken right after snapshotTime, so the snapshot time is
                        // near 0.
                        var updateTook = (snapshotTime - updateTime).TotalMilliseconds;
                        var snapshotTook = (sourceTime - snapshotTime).TotalMilliseconds;

                        if(updateTook > _longestUpdateTime) { _longestUpdateTime = updateTook; }
                        if(snapshotTook > _longestSnapshotTime) { _longestSnapshotTime = snapshotTook; }
                    }
                }
            }
        }

        /// <summary>
        /// Blocks until the shared semaphore is free. Each call must be matched by Release, or
        /// every update thread stops at its next Wait. Each call is counted for the debug text.
        /// </summary>
        public bool Acquire(int positionNo, int missedPositions) {
            _updateLock.Wait();
            _noOfRequests++;
            return true;
        }

        public void Release() {
            _updateLock.Release();
        }

        /// <summary>
        /// Sets update flag, screen update may not be immediate
        /// </summary>
        public void RequestUpdate() {
            StartUpdatingViewport(KUpdateIntervalFastMs, 0);
        }

        /// <summary>
        /// Creates the update thread once and restarts it only after StopUpdatingViewport has
        /// cleared it. It is a background thread, so it does not keep the process alive. Every call
        /// restores the fast interval and resets the countdown to 800 passes.
        /// </summary>
        public void StartUpdatingViewport(int intervalMs = KUpdateIntervalFastMs, uint count = 0) {
            lock(_lockData) {
                _keepUpdating = true;

                if(_updateThread == null) {
                    _updateThread = new Thread(UpdateThreadMain);
                    _updateThread.Name = ThreadName;
                    _updateThread.IsBackground = true;
                    _updateThread.Priority = ThreadPriority.Highest;
                    _updateThread.Start();
                }

                // Change quality setting back to default.
                if(_updateIntervalMs == KUpdateIntervalSlowMs) {
                    _updateIntervalMs = KUpdateIntervalFastMs;
                    Log($"SIL: Fast updating {_updateIntervalMs}ms");
                }

                _noOfUpdates = KNoOfFastUpdates;
            }
        }

        /// <summary>
        /// The loop sees the cleared flag only after its current pass and wait, which can take up
        /// to 500 ms. Clearing _updateThread lets a later start create a new thread.
        /// </summary>
        public void StopUpdatingViewport() {
            lock(_lockData) {
                _keepUpdating = false;
                _updateThread = null;
            }
        }

        /// <summary>
        /// In the debug line, the bracketed number is frames that signalled an update minus images
        /// shown. UPS counts shown images per wall-clock second, and Update and Snapshot are the
        /// recent maxima.
        /// </summary>
        private void UpdateImageSourceOnUiThread(ImageSource source) {
            DateTime start = DateTime.Now;
            try {
                if(_useDirectX == false) {
                    TerralensImage.Source = source;
                }
                if(_showDebugText) {
                    int requests = _noOfRequests;
                    _noOfRequests = 0;
                    _maxNoOfRequest = Math.Max(_maxNoOfRequest, requests);

                    _updateCount++;
                    _updateFCount++;

                    if(start.Second != _updateSecond) {
                        _updateFps = _updateFCount;
                        _updateSecond = start.Second;
                        _updateFCount = 0;
                    }

                    DebugText.Text = "Upd:" + _updateCount +
                                 " (" + (_updateRequestCount - _updateCount) + ")" +
                                 " UPS:" + _updateFps +
                                  " Update:" + _longestUpdateTime.ToString("F0") + "ms" +
                                 " Snapshot:" + _longestSnapshotTime.ToString("F0") + "ms";
                }
            }
            catch(Exception ex) { Log("UpdateImageSourceOnUiThread: " + ex.Message); }
        }

        /// <summary>
        /// Each pass updates under the semaphore unless a UI-thread update already ran, counts down
        /// the fast passes, and then waits for the rest of the interval or a signal.
        /// </summary>
        private void UpdateThreadMain() {
            bool wasRequested = false;
            while(_keepUpdating) {
                DateTime start = DateTime.Now;
                double waitMs;

                if(_wasUpdated == false) {
                    _updateLock.Wait();
                    OnUpdate();
                    _updateLock.Release();
                }
                _wasUpdated = false;

                lock(_lockData) {
                    if(_noOfUpdates > 0) {
                        _noOfUpdates--;
                        if(_noOfUpdates == 0) {
                            _updateIntervalMs = KUpdateIntervalSlowMs;
                            Log("SIL: TerrLensUserControl: Slow updating");
                        }
                    }

                    var diff = ((DateTime.Now - start).TotalMilliseconds);
                    // For example, with a 100 ms interval and a 30 ms pass, the wait is up to 70
                    // ms. After a signalled wait the next wait is up to 500 ms, and since
                    // OnRendering signals every frame, waits usually end at the next UI frame.
                    waitMs = _updateIntervalMs - diff;
                }

                if(wasRequested) {
                    waitMs = 500.0;
                }

                // A remaining wait of 5 ms or less becomes 1 ms. That branch leaves wasRequested
                // false, because a true value would have set the wait to 500 ms.
                if(waitMs > 5.0) {
                    wasRequested = _requestUpdate.WaitOne((int)waitMs);
                } else {
                    _requestUpdate.WaitOne(1);
                }
            }
        }


        /// <summary>
        /// Start the rendering monitor
        /// </summary>
        public void StartRenderingMonitor() {
            CompositionTarget.Rendering += OnRendering;
        }

        private void OnRendering(object sender, EventArgs e) {
            _frameCount++;

            if(_keepUpdating == false) {
                return;
            }

            // Shows the parked bitmap, then clears it so each bitmap is shown once.
            if(_source != null) {
                UpdateImageSourceOnUiThread(_source);
            }
            _source = null;

            if(_useDirectX) {
                UpdateImageOnUiThread();
                _useDirectX = false;
            }

            // Wakes the update thread, so updates follow the UI frame rate.
            _requestUpdate.Set();
            _updateRequestCount++;
        }

        /// <summary>
        /// Stop the rendering monitor
        /// </summary>
        public void StopRenderingMonitor() {
            CompositionTarget.Rendering -= OnRendering;
        }

        public Border MapBorder => Border;
        public Image MapImage => TerralensImage;
        /// <summary>
        /// First throws if the transform group holds no TranslateTransform, and the cast throws if
        /// RenderTransform is not a TransformGroup.
        /// </summary>
        public TranslateTransform MapTranslateTransform => (TranslateTransform)((TransformGroup)TerralensImage.RenderTransform).Children.First(tr => tr is TranslateTransform);
        public ScaleTransform MapScaleTransform => (ScaleTransform)((TransformGroup)TerralensImage.RenderTransform).Children.First(tr => tr is ScaleTransform);
        public Image Map => TerralensImage;

        public Viewport2D Viewport {
            get { return _viewport; }
            // A new viewport gets the current size at once. Before the first SizeChanged, that
            // size is 1×1.
            set {
                _viewport = value;
                _viewport?.onSize(_width, _height);
            }
        }

        public Renderer Renderer { get; set; }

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

        public static readonly DependencyProperty AllowFillStretchProperty =
            DependencyProperty.Register("AllowFillStretch",
                typeof(bool),
                typeof(TerraLensUserControl),
                new PropertyMetadata(false));

        public bool AllowFillStretch {
            get => (bool)GetValue(AllowFillStretchProperty);
            set => SetValue(AllowFillStretchProperty, value);
        }

        private void Log(string msg) { LogMessageEvent?.Invoke(ThreadName + ": " + msg); }
    }
}
