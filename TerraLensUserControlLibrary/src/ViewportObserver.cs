namespace TerraLensUserControlLibrary {
    using System.Threading;
    using SolviZa;

    /// <summary>
    /// Viewport observer called from a seperate thread when new snapshot is arrived
    /// </summary>
    internal class ViewportObserver {
        /// <summary>
        /// A dedicated thread
        /// </summary>
        Thread _thread;
        /// <summary>
        /// The viewport to observe
        /// </summary>
        Viewport2D _theViewport;
        /// <summary>
        /// The delegate used to initiate callback
        /// </summary>
        protected DelegateViewObserver _observers;
        /// <summary>
        /// Construct and initialize thread, start waiting for new snapshot
        /// </summary>
        /// <param name="theViewport">The viewport</param>
        /// <param name="theDelegate">The delegate initiated when snapshot arrived</param>
        public ViewportObserver(Viewport2D theViewport, DelegateViewObserver theDelegate) {
            // Adds the delegate to an empty invocation list, so the observer calls exactly this
            // one callback.
            _observers += theDelegate;
            _theViewport = theViewport;
            ThreadStart threadDelegate = new ThreadStart(waitForNotification);
            _thread = new Thread(threadDelegate);
            // Highest priority and background: the loop wakes promptly on each render, and never
            // keeps the process alive at exit.
            _thread.Priority = ThreadPriority.Highest;
            _thread.IsBackground = true;
            // The thread starts inside the constructor, so the callback can fire before the caller
            // has finished its own setup.
            start();
        }
        /// <summary>
        /// The entry loop for the observing thread 
        /// </summary>
        public void waitForNotification() {
            // Never exits; the thread ends only when the process ends, because it is a background
            // thread.
            while(true) {
                // Wait to receive a notification.
                int notified = _theViewport.waitForRender();
                bool okSnapshot = true;
                // A return value of 1 from waitForRender is reported as a failed snapshot; any
                // other value counts as good.
                if(notified == 1) {
                    okSnapshot = false;
                }
                // Invoke the callback
                _observers(_theViewport, okSnapshot);
            }
        }
        /// <summary>
        /// Start waiting for new snapshot
        /// </summary>
        public void start() {
            // Thread.Start throws if the thread was already started, so it is called only while
            // the thread is still unstarted.
            if((_thread.ThreadState & System.Threading.ThreadState.Unstarted) != 0) {
                _thread.Start();
            }
        }
        /// <summary>
        /// Stop waiting for new snapshot
        /// </summary>
        public void stop() {
            System.Threading.ThreadState state = _thread.ThreadState;
        }
    };
}
