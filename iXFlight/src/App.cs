/*
 * Does the startup work for the WPF application before any window opens. It stops early if another
 * process with the same name is running or the Windows drive is low on space. It fixes the culture
 * to en-US and builds the data and document folder paths. It creates any missing folders, grants
 * them extra permissions, and then sets up window-placement storage and the main log. At run time
 * it keeps two window lists: one for hiding and re-showing top windows as the app loses and
 * regains focus, and one for resetting saved window positions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using P1Infrastructure.Utils;
using RestoreWindowPlace;
using P1Infrastructure.Logging;
using System.Globalization;
using System.Threading;
using IO = System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Resources;
using System.Windows.Resources;

namespace iXFlight
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Windows registered through RegisterWindowPlace; RestoreWindowsPositions walks this list.
        /// </summary>
        private System.Collections.Generic.List<Window> _windows = new System.Collections.Generic.List<Window>();
        public List<Window> TopWindowList = new List<Window>(8);
        /// <summary>
        /// Holds only the windows that OnDeactivated hid itself, so OnActivated shows exactly those
        /// again.
        /// </summary>
        private List<Window> _hiddenWindowList = new List<Window>(8);

        public App()
        {
            // Check if an instance of iX Flight is already running - must be first in start up


            // show warning and shut down if another process is running
            var proc = Process.GetCurrentProcess();
            proc.PriorityClass = ProcessPriorityClass.High;

            // The count includes this process, so it is 1 when alone; a second running copy makes
            // it 2 and triggers the warning.
            var instances = Process.GetProcesses().Where(p => p.ProcessName == proc.ProcessName).Count();
            if (instances > 1)
            {
                MessageBox.Show("Another instance of iX Flight Pro is already running...\n\nIf it cannot be terminated, a restart of the computer should help");
                Current.Shutdown();
            }



            // The threshold is in MB and is compared with the figure from FileUtil; for example,
            // 8500 free is below 10000, so the app shows the message and shuts down.
            int minFreeSpace = 10000;
            int currentFreeSpace = FileUtil.WindowsDriveFreeSpaceMB();
            if (currentFreeSpace < minFreeSpace)
            {
                MessageBox.Show($"Minimum free space: {minFreeSpace} MB\n" + $"Current free space: {currentFreeSpace} MB", "Not enough free space on drive C:");
                Current.Shutdown();
                return;
            }


            CultureInfo ci = CultureInfo.CreateSpecificCulture("en-US");

            // The default cultures cover threads created later, and the current thread is set
            // directly because it already exists; number and date formatting then use en-US rules
            // everywhere, for example a '.' as the decimal separator.
            CultureInfo.DefaultThreadCurrentCulture = ci;
            CultureInfo.DefaultThreadCurrentUICulture = ci;
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;


            this.ExecutionFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\iXFlight";
            // This check must run before the folders are created below; otherwise FirstTimeRun
            // would always be false.
            if (IO.Directory.Exists(this.ExecutionFolder))
            {
                this.FirstTimeRun = false;
            }
            else
            {
                this.FirstTimeRun = true;
            }

            this.ConfigFolder = ExecutionFolder + "\\Config";
            this.ConfigBackupFolder = ExecutionFolder + "\\Config\\Backup";
            DebugLogFolder = ExecutionFolder + "\\Logs";
            ImagesFolder = ExecutionFolder + "\\Images";
            MissionFolder = ExecutionFolder + "\\Mission";
            GpsFolder = ExecutionFolder + "\\Gps";

            this.DocumentsFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "\\iXFlight Pro";
            this.ProjectsFolder = DocumentsFolder + "\\Projects";
            Diagnostics = DocumentsFolder + "\\Diagnostics";

            try
            {
                // The order is parents before children, for example ConfigFolder before
                // ConfigBackupFolder. If a child came first, CreateDirectory would make the parent
                // implicitly, the parent's own call would find it existing, and its permission
                // rule would be skipped.
                CreateDirectoryIfItDoesNotExist(ExecutionFolder);
                CreateDirectoryIfItDoesNotExist(DocumentsFolder);
                CreateDirectoryIfItDoesNotExist(ConfigFolder);
                CreateDirectoryIfItDoesNotExist(ConfigBackupFolder);
                CreateDirectoryIfItDoesNotExist(DebugLogFolder);
                CreateDirectoryIfItDoesNotExist(ImagesFolder);
                CreateDirectoryIfItDoesNotExist(MissionFolder);
                CreateDirectoryIfItDoesNotExist(GpsFolder);
                CreateDirectoryIfItDoesNotExist(Diagnostics);
                CreateDirectoryIfItDoesNotExist(ProjectsFolder);
                this.HandleLogFilesOnStartup();
            }
            catch (Exception)
            {
                // The exception is rethrown after the message, so startup does not go on without
                // its folders.
                MessageBox.Show("Fatal error: application cannot create files in\n" + this.ExecutionFolder + "\n\nCheck access rights or run as administrator");
                throw;
            }

            // Placement data lives in ConfigFolder, which the block above has just made sure
            // exists.
            this.WindowPlace = new RestoreWindowPlace.WindowPlace(ConfigFolder + "\\ui.config");

            // Logging is set up last, because it needs the mission and log folders to exist.
            Logger.MainLogSetup(this.MissionFolder, this.DebugLogFolder, "MainLog.txt");
        }

        /// <summary>
        /// Returns true only when this call created the folder; permissions are applied only to
        /// folders created here, never to existing ones.
        /// </summary>
        public bool CreateDirectoryIfItDoesNotExist(string folder)
        {
            if (!IO.Directory.Exists(folder))
            {
                IO.Directory.CreateDirectory(folder);
                SetDirectoryPermission(folder);

                return true;
            }

            return false;
        }

        private void SetDirectoryPermission(string folder)
        {

            // Grants the well-known World SID, translated to its account name, full control with
            // ObjectInherit and InheritOnly, so the rule applies to files created inside the
            // folder and not to the folder itself.
            FileSystemAccessRule faRule = new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null).Translate(typeof(NTAccount)), FileSystemRights.FullControl, InheritanceFlags.ObjectInherit, PropagationFlags.InheritOnly, AccessControlType.Allow); ;
            IO.DirectoryInfo dInfo = new IO.DirectoryInfo(folder);
            DirectorySecurity dSecurity = IO.FileSystemAclExtensions.GetAccessControl(dInfo);
            dSecurity.AddAccessRule(faRule);
            IO.FileSystemAclExtensions.SetAccessControl(dInfo, dSecurity);

        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            this.WindowPlace.Save();
        }

        /// <summary>
        /// Hides every registered top window that is not already hidden and records it, so windows
        /// the user had hidden stay hidden when the app is activated again.
        /// </summary>
        protected override void OnDeactivated(EventArgs e)
        {

            foreach (var window in TopWindowList)
            {
                if (window.Visibility != Visibility.Hidden)
                {
                    window.Visibility = Visibility.Hidden;
                    _hiddenWindowList.Add(window);
                }
            }
            base.OnDeactivated(e);
        }

        protected override void OnActivated(EventArgs e)
        {
            // A failure while showing one window is ignored, so the remaining windows are still
            // shown and the list is still cleared.
            foreach (var w in _hiddenWindowList)
            {
                try
                {
                    w.Visibility = Visibility.Visible;
                }
                catch (Exception) { }
            }
            _hiddenWindowList.Clear();
            base.OnActivated(e);
        }

        /// <summary>
        /// Null and duplicate windows are ignored, so each window is hidden and restored at most
        /// once per cycle.
        /// </summary>
        public void AddTopWindow(Window window)
        {
            if (window != null)
            {
                if (!TopWindowList.Contains(window))
                {
                    TopWindowList.Add(window);
                }
            }
        }

        /// <summary>
        /// The window is also recorded locally, because RestoreWindowsPositions needs the list of
        /// windows to reset.
        /// </summary>
        public void RegisterWindowPlace(Window window, string windowId)
        {
            this.WindowPlace.Register(window, windowId);
            _windows.Add(window);
        }

        /// <summary>
        /// Puts every registered window into the normal state at the top-left corner of the primary
        /// work area, then saves, so the stored positions are replaced by the reset ones.
        /// </summary>
        public void RestoreWindowsPositions()
        {
            Rect workArea = SystemParameters.WorkArea;
            foreach (var window in _windows)
            {
                window.WindowState = WindowState.Normal;
                window.Left =workArea.Left;
                window.Top = workArea.Top;
            }
            this.WindowPlace.Save();
        }
        private WindowPlace WindowPlace { get; }

        public bool FirstTimeRun { get; }

        public string ExecutionFolder { get; }

        public string ProjectsFolder { get; set; }

        public string ConfigFolder { get; }

        public string ConfigBackupFolder { get; }

        public string DebugLogFolder { get; }

        public string ImagesFolder { get; }

        public string MissionFolder { get; }

        public string GpsFolder { get; }

        public string Diagnostics { get; }

        public string DocumentsFolder { get; set; }

        public ProgramArguments CommandLineArguments { get; set; }

        private void HandleLogFilesOnStartup()
        {
        }
    }
}
