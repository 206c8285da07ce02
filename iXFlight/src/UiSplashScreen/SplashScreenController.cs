/*
 * Shows the splash window on its own STA thread with its own dispatcher loop, so the startup
 * thread stays free to load. Progress values and text are kept in fields and pushed to the window
 * through Dispatcher.Invoke, which waits for the update. Calls made before the thread has created
 * the window, or after CloseSplashScreen, only update the fields.
 */
using System.Threading;
using System.Windows.Threading;

namespace iXFlight.UiSplashScreen
{
    /// <summary>
    /// The Splash Screen Animation to be shown until the application is fully loaded
    /// </summary>
    internal class SplashScreenController : IProgress
    {
        private SplashScreen _splashScreen = null;
        private Thread _splashWindowThread;

        private int _maxProgress = 100;
        private int _progress = 0;
        private string _progressText = "Starting iXFlight";

        int _major;
        int _minor;
        int _build;
        string _buildTypeText;
        string _copyrightText;

        public SplashScreenController(int major, int minor, int build, string buildTypeText, string copyrightText)
        {
            _major = major;
            _minor = minor;
            _build = build;
            _buildTypeText = buildTypeText;
            _copyrightText = copyrightText;

            // The thread is a background thread, so it does not keep the process alive; STA is
            // required for WPF windows.
            _splashWindowThread = new Thread(new ThreadStart(ThreadMain));
            _splashWindowThread.SetApartmentState(ApartmentState.STA);
            _splashWindowThread.Priority = ThreadPriority.Normal;
            _splashWindowThread.IsBackground = true;
            _splashWindowThread.Start();
        }

        public void CloseSplashScreen()
        {
            if (_splashScreen == null)
            {
                return;
            }

            // Close must run on the window's thread, and Invoke blocks until it has.
            _splashScreen.Dispatcher.Invoke(new Action(() => 
            {
                _splashScreen.Close();
            }));

            _splashScreen = null;
            _splashWindowThread = null;
        }

        public void UpdateContent()
        {
            if (_splashScreen == null)
                return;

            _splashScreen.Dispatcher.Invoke(new Action(() =>
            {
                // The stored text is shown with "..." appended.
                UpdateScreen(_progress, _maxProgress, _progressText + "...");
            }));
        }

        private void UpdateScreen(int progress, int maxProgress, string text)
        {
            _splashScreen.ProgressText.Text = text;
            _splashScreen.ProgressBar.Value = progress;
            _splashScreen.ProgressBar.Maximum = maxProgress;
        }

        #region Progress

        public string ProgressText
        {
            set
            {
                _progressText = value;
                this.UpdateContent();
            }
        }

        public int IncrementProgress
        {
            set
            {
                // Negative steps are ignored and the sum is capped at the maximum: progress 95
                // with a maximum of 100 and an increment of 10 gives 100.
                if (value < 0)
                {
                    return;
                }

                _progress = Math.Min(_maxProgress, _progress + value);
                this.UpdateContent();
            }
        }

        public int Progress
        {
            get
            {
                return _progress;
            }
            set
            {
                if (value < 0)
                {
                    return;
                }

                _progress = Math.Min(_maxProgress, value);
                this.UpdateContent();
            }
        }

        public int MaxProgress 
        {
            get
            {
                return _maxProgress;
            }
            set
            {
                _maxProgress = value;
                // Lowering the maximum pulls progress down with it, e.g. progress 80 and a new
                // maximum of 50 give 50.
                _progress = Math.Min(_maxProgress, _progress);
                this.UpdateContent();
            }
        }
        #endregion Progress


        /// <summary>
        /// Runs on the splash thread: builds and fills the window, shows it, then blocks in
        /// Dispatcher.Run to process its messages.
        /// </summary>
        private void ThreadMain()
        {
            _splashScreen = new SplashScreen();

            _splashScreen.Copyright.Text = _copyrightText;

            // The version text is major.minor followed by the build type, e.g. 3 and 2 give "3.2 "
            // followed by the build type text; the build number is shown separately.
            _splashScreen.AppVersion.Text = $"{_major}.{_minor} {_buildTypeText}";
            _splashScreen.BuildNumber.Text = $"{_build}";

            _splashScreen.Show();

            Dispatcher.Run();
        }
    }
}
