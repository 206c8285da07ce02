/*
 * Wraps an OpenGLWPFRenderer and the Viewport2D it draws into, and renders on request in one of
 * two modes. SetRenderMode only stores a mode, which the next Update applies before rendering. In
 * DirectX mode Update renders on the caller's thread. In OpenGL mode it produces a frozen
 * BitmapSource on a background task, which Snapshot hands out once. _lock serialises rendering,
 * _taskLock allows at most one background task at a time, and _sourceLock guards the pending
 * image.
 */
using SolviZa;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TerraLensUserControlLibrary {
    public partial class TerraLensBlackboard {
        /// <summary>
        /// RenderMode is set before CreateViewport, so the mode that CreateViewport queues is
        /// DirectX, and the first Update applies it.
        /// </summary>
        public TerraLensBlackboard(string name) {
            _name = $"Name {Id}";
            RenderMode = RenderType.DirectX;
            _viewport = CreateViewport();
        }

        public event LogMessage LogMessageEvent;
        readonly D3DImage _dxImage = new();


        public int Id => _id;
        public string Name => _name;
        public Viewport2D Viewport => _viewport;
        public RenderType RenderMode
        {
            get => _renderMode;
            private set {
                _renderMode = value;
                OnRenderModeChanged?.Invoke(value);
            }
        }
        public ImageSource DirectXSource => _dxImage;
        public OpenGLWPFRenderer Renderer { get; private set; }
        public long NoOfUpdates => _noOfUpdates;
        public long NoOfChanges => _noOfChanges;

        protected readonly object _lock = new object();
        Viewport2D _viewport;
        readonly int _id = _instanceCount++;
        readonly string _name;
        protected long _noOfUpdates = 0;
        protected long _noOfChanges = 0;
        static int _instanceCount;
        bool _isUpdated;
        bool _updateDirectXSource = true;

        RenderType _renderMode;

        /// <summary>
        /// Holds a mode from SetRenderMode until UpdateRenderMode applies it.
        /// </summary>
        RenderType _pendingRenderMode;
        bool _isPendingRenderMode;

        private readonly object _taskLock = new object();
        Task _updateTask;

        readonly object _sourceLock = new object();
        /// <summary>
        /// Latest OpenGL-mode image. UpdateOpenGL writes it and Snapshot takes and clears it, both
        /// under _sourceLock.
        /// </summary>
        ImageSource _imageSource;

        private Viewport2D CreateViewport() {
            Renderer = new OpenGLWPFRenderer();
            Renderer.setAntiAliasing(OpenGLRenderer.AntiAliasing.SCENE_9x9_MSAA);
            Renderer.setFiltering(OpenGLRenderer.Filtering.FILTERING_16x);
            SetRenderMode(RenderMode);

            _viewport = new Viewport2D(Renderer);

            return _viewport;
        }

        /// <summary>
        /// Remember to lock _lock before modifying anything and call update afterwards
        /// </summary>
        public Viewport2D ClearViewport() {
            // Sizing to 0×0 after clearing leaves the viewport empty until OnSize gives it a real
            // size.
            _viewport?.clear();
            _viewport?.onSize(0, 0);
            return _viewport;
        }

        public delegate void LogMessage(string msg);

        public enum RenderType {
            DirectX,
            OpenGL,
            // The names the program uses for the two modes.
            Directx11 = DirectX,
            Win2D = OpenGL
        }

        /// <summary>
        /// Only records the request. If it is called several times between two Updates, only the
        /// last mode takes effect.
        /// </summary>
        public virtual void SetRenderMode(RenderType renderMode) {
            _pendingRenderMode = renderMode;
            _isPendingRenderMode = true;
        }

        public event Action<RenderType> OnRenderModeChanged;

        /// <summary>
        /// Returns true only when a pending mode was applied, which lets Update render OpenGL
        /// synchronously once after a switch. While Renderer is null the request stays pending.
        /// RenderMode changes and OnRenderModeChanged fires even if enabling interop fails.
        /// </summary>
        private bool UpdateRenderMode() {
            bool updateFlag = false;
            if(_isPendingRenderMode && Renderer != null) {
                _isPendingRenderMode = false;
                RenderMode = _pendingRenderMode;
                if(RenderMode == RenderType.DirectX) {
                    if(Renderer.tryEnableInterop() == false) {
                        Log("Unable to enable DirectX");
                    } else {
                        Renderer.setOrigin(OpenGLWPFRenderer.Origin.UPPER_LEFT);
                        _updateDirectXSource = true;
                    }
                } else {
                    Renderer.disableInterop();
                    Renderer.setOrigin(OpenGLWPFRenderer.Origin.LOWER_LEFT);
                }
                updateFlag = true;
                // After every mode switch, assigns two zoom values in turn, the second being
                // 1/0.99.
                if(_viewport.Camera != null) {
                    _viewport.Camera.Zoom = 0.99;
                    _viewport.Camera.Zoom = 1.0101010101010102;
                }
            }
            return updateFlag;
        }

        protected virtual void UpdateElements() { }

        /// <summary>
        /// In DirectX mode, renders on the caller's thread. In OpenGL mode, renders synchronously
        /// right after a switch and otherwise on a background task, so the caller does not wait.
        /// </summary>
        public void Update() {
            bool updateFlag = UpdateRenderMode();
            if(RenderMode == RenderType.DirectX) {
                RunUpdate();
            } else {
                if(updateFlag) {
                    UpdateOpenGL();
                } else {
                    StartUpdateTaskIfNotRunning();
                }
            }
        }

        private void RunUpdate() {
            // TryEnter skips the update rather than blocking when another render holds _lock.
            // Monitor is re-entrant, so the call from UpdateOpenGL, which already holds _lock,
            // still succeeds.
            if(Monitor.TryEnter(_lock)) {
                UpdateElements();
                _viewport?.update();

                _isUpdated = true;
                _noOfUpdates++;
                Monitor.Exit(_lock);
            }
        }

        /// <summary>
        /// Returns null until a render has finished. In OpenGL mode the image is removed as it is
        /// returned, so later calls get null until UpdateOpenGL stores a new one.
        /// </summary>
        public ImageSource Snapshot() {
            if(!_isUpdated) {
                return null;
            }

            ImageSource returnSource = null;
            if(RenderMode == RenderType.DirectX) {
                returnSource = SnapshotDirectX();
            } else {
                lock(_sourceLock) {
                    returnSource = _imageSource;
                    if(returnSource != null) {
                        _imageSource = null;
                    }
                }
            }

            return returnSource;
        }

        public void OnSize(int w, int h) {
            _viewport?.onSize(w, h);
        }

        public void StartUpdateTaskIfNotRunning() {
            lock(_taskLock) {
                // A new task starts only when there is none or the last one has completed.
                if(_updateTask == null || _updateTask.IsCompleted) {
                    _updateTask = Task.Run(UpdateOpenGL);
                }
            }
        }
        private void UpdateOpenGL() {
            if(Monitor.TryEnter(_lock)) {
                RunUpdate();
                Bitmap bm = null;

                try {
                    bm = _viewport?.snapShot();
                }
                catch(Exception e) {
                    Log("No bitmap from snapshot. Exception: " + e.Message);
                }
                // If snapshotting threw, bm is still null, so this path also exits _lock before
                // returning.
                if(bm == null) {
                    Log("No bitmap from snapshot");
                    Monitor.Exit(_lock);
                    return;
                }


                // GetHbitmap creates an unmanaged GDI bitmap, which is deleted once the
                // BitmapSource has been built from it. Freeze lets the task-made image be used on
                // the UI thread.
                IntPtr ip = bm.GetHbitmap();
                BitmapSource bs = Imaging.CreateBitmapSourceFromHBitmap(
                    ip,
                    IntPtr.Zero,
                    Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());
                bs.Freeze();

                PlatformInvokeGDI32.DeleteObject(ip);
                bm.Dispose();

                lock(_sourceLock) {
                    _imageSource = bs;
                }

                Monitor.Exit(_lock);
            }
        }

        private void Log(string msg) { LogMessageEvent?.Invoke(Name + ": " + msg); }

    }
}
