/*
 * Wraps the map library's blackboard and 2D viewport with monitor-based locking so that drawing
 * and scene changes from different threads can be serialized. IXBlackBoard keeps camera center,
 * range and pixel offsets under its own property lock and copies them onto the live camera in
 * UpdateElements. CreateIXViewport sets the render mode, clears the viewport and wraps the result
 * in an IXViewport. IXViewport forwards properties to the wrapped Viewport2D and brackets each
 * scene change (add, remove, reorder, update, clear) with its own Acquire and Release. The two
 * presentation subclasses add null-tolerant BringToFront and Remove, and IXViewPortLock holds one
 * process-wide lock for the lifetime of a using block.
 */
using SolviZa;
using System;

namespace iXFlight.FlightManagement.Viewports.Common.TerralensExtended
{
    /// <summary>
    /// Extended Blackboard with camera properties and locking helpers
    /// </summary>
    internal class IXBlackBoard : TerraLensUserControlLibrary.TerraLensBlackboard
    {
        /// <summary>
        /// Forwards the base blackboard's log messages to the debug log.
        /// </summary>
        public IXBlackBoard(string name) : base(name)
        {
            LogMessageEvent += (msg) =>
            {
                P1Infrastructure.Logging.Logger.LogDebug(msg);
            };
        }


        /// <summary>
        /// Switches rendering first, then wraps the viewport returned by ClearViewport and stores
        /// it in _ixViewport, so later SetRenderMode calls lock this viewport. Each call replaces
        /// the stored wrapper with a new one whose Id comes from the shared counter.
        /// </summary>
        public IXViewport CreateIXViewport(RenderType rendering)
        {
            SetRenderMode(rendering);
            var tlViewPort = ClearViewport();
            _ixViewport = new IXViewport(tlViewPort);
            return _ixViewport;
        }

        /// <summary>
        /// Copies the stored camera values onto the live camera under _propertyLock, so a render
        /// pass never pairs a center written by one thread with a range written by another. With no
        /// camera assigned nothing happens.
        /// </summary>
        protected override void UpdateElements()
        {
            lock (_propertyLock)
            {
                if (_camera != null)
                {
                    _camera.Range = _cameraRange;
                    _camera.Center = _cameraCenter;
                    // Enables Camera repositioning relative to horizontal offsetX or vertical offset Y
                    _camera.panViewCenter(_cameraOffsetX, _cameraOffsetY);
                }
            }
        }

        /// <summary>
        /// Holds the current viewport's lock while the base class changes rendering, so no add,
        /// remove or update on that viewport runs in the middle of the switch. Before
        /// CreateIXViewport has stored a viewport the base call runs unlocked.
        /// </summary>
        public override void SetRenderMode(RenderType renderMode)
        {
            _ixViewport?.Acquire();
            base.SetRenderMode(renderMode);
            _ixViewport?.Release();
        }

        /// <summary>
        /// Enters the blackboard monitor, blocking until it is free, and counts each acquisition in
        /// _noOfChanges. Every call must be matched by Release on the same thread.
        /// </summary>
        public void Acquire()
        {
            System.Threading.Monitor.Enter(_lock);
            _noOfChanges++;
        }

        /// <summary>
        /// Returns at once: true means the monitor is now held and Release must follow, false means
        /// nothing was taken. Unlike Acquire, this does not count a change.
        /// </summary>
        public bool TryAcquire()
        {
            return System.Threading.Monitor.TryEnter(_lock);
        }

        /// <summary>
        /// Exiting from a thread that does not hold the monitor throws
        /// SynchronizationLockException.
        /// </summary>
        public void Release()
        {
            System.Threading.Monitor.Exit(_lock);
        }

        /// <summary>
        /// Setting a camera also seeds the stored center and range from it, so the next
        /// UpdateElements does not move the camera back to stale values.
        /// </summary>
        public Camera2D Camera
        {
            get
            {
                return _camera;
            }
            set
            {
                _camera = value;
                _cameraCenter = _camera.Center;
                _cameraRange = _camera.Range;
            }
        }

        /// <summary>
        /// This setter and the three after it only record values under _propertyLock; the values
        /// reach the camera on the next UpdateElements.
        /// </summary>
        public GeoPoint CameraCenter
        {
            get
            {
                return _cameraCenter;
            }
            set
            {
                lock (_propertyLock)
                {
                    _cameraCenter = value;
                }
            }
        }

        public WorldDistance CameraRange
        {
            get
            {
                return _cameraRange;
            }
            set
            {
                lock (_propertyLock)
                {
                    _cameraRange = value;
                }
            }
        }

        /// <summary>
        /// Horizontal pixel shift passed to panViewCenter together with the vertical offset; both
        /// start at zero.
        /// </summary>
        public ScreenDistance CameraOffsetX
        {
            get
            {
                return _cameraOffsetX;
            }
            set
            {
                lock (_propertyLock)
                {
                    _cameraOffsetX = value;
                }
            }
        }

        public ScreenDistance CameraOffsetY
        {
            get
            {
                return _cameraOffsetY;
            }
            set
            {
                lock (_propertyLock)
                {
                    _cameraOffsetY = value;
                }
            }
        }

        private SolviZa.Camera2D _camera;

        private IXViewport _ixViewport;

        private SolviZa.GeoPoint _cameraCenter;

        private SolviZa.WorldDistance _cameraRange;

        /// <summary>
        /// Guards the four camera values against concurrent writes and against the copy in
        /// UpdateElements. It is separate from the monitor used by Acquire.
        /// </summary>
        private object _propertyLock = new object();

        // default to no offset
        private SolviZa.ScreenDistance _cameraOffsetX = new SolviZa.ScreenDistance(0);

        // default to no offset
        private SolviZa.ScreenDistance _cameraOffsetY = new SolviZa.ScreenDistance(0);
    }

    /// <summary>
    /// Adds null checks in front of the layer's own bringToFront and remove, so a missing object is
    /// ignored.
    /// </summary>
    internal class IXPresentationLayer2D : PresentationLayer2D
    {
        public IXPresentationLayer2D() { }

        public void BringToFront(DisplayObject displayObject)
        {
            if (displayObject != null)
                bringToFront(displayObject);
        }

        public void Remove(DisplayObject displayObject)
        {
            if (displayObject != null)
                @remove(displayObject);
        }
    }

    /// <summary>
    /// The same null-tolerant wrappers, for a basic presentation.
    /// </summary>
    internal class IXBasicPresentation : BasicPresentation
    {
        public IXBasicPresentation() { }

        public void BringToFront(DisplayObject displayObject)
        {
            if (displayObject != null)
                bringToFront(displayObject);
        }

        public void Remove(DisplayObject displayObject)
        {
            if (displayObject != null)
                @remove(displayObject);
        }
    }

    /// <summary>
    /// Each wrapper owns one Viewport2D and its own monitor, so locking one viewport does not block
    /// another.
    /// </summary>
    internal class IXViewport : IDisposable
    {
        /// <summary>
        /// Starts at 1, so the first wrapper gets Id 1 and the next gets 2. _idLock keeps two
        /// wrappers built at the same moment from sharing an Id.
        /// </summary>
        private static int _instanceCounter = 1;

        private static readonly object _idLock = new object();

        private bool _disposed = false;

        public int Id { get; }

        public IXViewport(Viewport2D viewPort)
        {
            lock (_idLock)
            {
                Id = _instanceCounter++;
            }

            ViewPort = viewPort;
        }

        #region IDisposable

        public void Dispose()
        {
            try
            {
                Dispose(true);
            }
            finally
            {
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Only records disposal; the wrapped viewport is not released here. Update checks the flag
        /// and returns early, while the other methods still reach the viewport.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
        }
        #endregion

        #region Viewport methods

        public bool Visibility
        {
            get
            {
                return ViewPort.Visibility;
            }
            set
            {
                ViewPort.Visibility = value;
            }
        }

        public Camera2D Camera
        {
            get
            {
                return ViewPort.Camera;
            }
            set
            {
                ViewPort.Camera = value;
            }
        }

        public GeoPoint WorldOrigin
        {
            get
            {
                return ViewPort.WorldOrigin;
            }
            set
            {
                ViewPort.WorldOrigin = value;
            }
        }

        public Color BackgroundColor
        {
            get
            {
                return ViewPort.BackgroundColor;
            }
            set
            {
                ViewPort.BackgroundColor = value;
            }
        }

        public Viewport2D ViewPort { get; }

        /// <summary>
        /// Each scene change below holds this viewport's monitor around the library call, so it
        /// cannot interleave with Update, Clear or a render mode switch. A null argument does
        /// nothing and takes no lock.
        /// </summary>
        public void BringToFront(DisplayObject displayObject)
        {
            if (displayObject != null)
            {
                Acquire();
                ViewPort.bringToFront(displayObject);
                Release();
            }
        }

        public void SendToBack(DisplayObject displayObject)
        {
            if (displayObject != null)
            {
                Acquire();
                ViewPort.sendToBack(displayObject);
                Release();
            }
        }

        public void Remove(DisplayObject displayObject)
        {
            if (displayObject != null)
            {
                Acquire();
                ViewPort.remove(displayObject);
                Release();
            }
        }

        public void Add(MapLayer layer)
        {
            if (layer != null)
            {
                Acquire();
                ViewPort.add(layer);
                Release();
            }
        }

        public void Add(PresentationLayer2D layer)
        {
            if (layer != null)
            {
                Acquire();
                ViewPort.add(layer);
                Release();
            }
        }

        /// <summary>
        /// After Dispose this returns without locking or redrawing.
        /// </summary>
        public void Update()
        {
            if (_disposed) return;

            Acquire();
                ViewPort?.update();
            Release();
        }

        /// <summary>
        /// Converts a screen point to a map point without taking the lock.
        /// </summary>
        public GeoPoint GetGeoPoint(ScreenPoint point)
        {
            return ViewPort.getGeoPoint(point);
        }

        public void Clear()
        {
            Acquire();
            ViewPort.clear();
            Release();
        }
        #endregion

        #region Locks

        /// <summary>
        /// Monitor.Enter is re-entrant, so a thread that already holds the lock can call another
        /// locked method here. Each Enter needs its own Release.
        /// </summary>
        public void Acquire()
        {
            System.Threading.Monitor.Enter(_lock);
        }

        public bool TryAcquire()
        {
            return System.Threading.Monitor.TryEnter(_lock);
        }

        public void Release()
        {
            System.Threading.Monitor.Exit(_lock);
        }

        private object _lock = new object();

        #endregion
    }

    /// <summary>
    /// Every instance shares one static monitor, so across the whole process at most one thread is
    /// between a Lock and its Unlock. The constructor locks and Dispose unlocks, so a using block
    /// holds the lock for its body.
    /// </summary>
    internal class IXViewPortLock : IDisposable
    {
        private static readonly object _lock = new object();

        private bool _hasLock;

        public IXViewPortLock()
        {
            Lock();
        }

        #region IDisposable

        public void Dispose()
        {
            Unlock();
        }

        #endregion

        /// <summary>
        /// Tries without waiting first, only so that contention from another thread can be logged,
        /// then blocks until the lock is free.
        /// </summary>
        public void Lock()
        {
            if (!System.Threading.Monitor.TryEnter(_lock))
            {
                P1Infrastructure.Logging.Logger.LogDebug("Concurrent access to viewport has been prevented");
                System.Threading.Monitor.Enter(_lock);
            }

            _hasLock = true;
        }

        /// <summary>
        /// _hasLock makes a second Unlock or Dispose do nothing instead of exiting the monitor
        /// twice.
        /// </summary>
        public void Unlock()
        {
            if (_hasLock)
            {
                _hasLock = false;
                System.Threading.Monitor.Exit(_lock);
            }
        }
    }

}
