/*
 * Shows a progress window on its own STA background thread with its own dispatcher loop, so the
 * window keeps repainting while the calling thread works. The constructor starts ThreadMain, which
 * builds and shows the window and then pumps messages until Close shuts the dispatcher down.
 * Update and Close reach the window through that dispatcher with synchronous Invoke. _closeLock
 * makes Close and the thread's startup agree on whether the window must be closed right after it
 * appears.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using P1Infrastructure.Logging;

namespace iXFlight.UiProgressScreen
{
   internal class ProgressBarThread
   {
      private readonly AutoResetEvent _isStarted = new AutoResetEvent(false);
      private readonly object _closeLock = new object();

      protected Window _progressScreen = null;
      private Thread _progressWindowThread = null;
      private bool _shouldClose = false;
      private Dispatcher _dispatcher = null;
      protected string _message;
      protected string _title;

      public ProgressBarThread(string title,string message)
      {
         _title = title;
         _message = message;

         this._progressWindowThread = new Thread(new ThreadStart(this.ThreadMain));
         this._progressWindowThread.SetApartmentState(ApartmentState.STA);
         this._progressWindowThread.Priority = ThreadPriority.Normal;
         this._progressWindowThread.IsBackground = true;
         this._progressWindowThread.Start();

      }

      public void Close()
      {
         // Close may run before ThreadMain has captured its dispatcher. The lock ensures that
         // either this branch sees the dispatcher or ThreadMain sees _shouldClose, so the window
         // is not left open.
         lock (_closeLock)
         {
         if (_dispatcher == null)
         {
            this._shouldClose = true;
         }
         else
         {
            this._dispatcher?.Invoke(() =>
            {
               try
               {
                  this._progressScreen.Close();
               }
               catch (Exception e)
               {
                  Logger.LogWarning("Exception in progress thread: " + e.Message);
               }
            });
            // Ending the dispatcher makes Dispatcher.Run in ThreadMain return, so the window
            // thread finishes.
            this._dispatcher?.BeginInvokeShutdown(DispatcherPriority.Normal);
            this._shouldClose = true;
            this._progressScreen = null;
            this._progressWindowThread = null;
         }
         }
      }

      public void Update(int progress, int maxProgress, string progressText)
      {
         // _progressScreen is assigned on the window thread, so updates sent before the window
         // exists are dropped.
         if (this._progressScreen == null)
         {
            return;
         }
         this._dispatcher?.Invoke(() =>
         {
            this.UpdateScreen(progress, maxProgress, progressText + "...");
         });
      }

      protected virtual void UpdateScreen(int progress, int maxProgress, string text)
      {
         // The cast yields null for other window types, which leaves subclasses to override this
         // method.
         ProgressScreen screen = _progressScreen as ProgressScreen;

         if(screen == null)
         {
            return;
         }

         screen.ProgressText.Text = text;
         screen.ProgressBar.Value = progress;
         screen.ProgressBar.Maximum = maxProgress;
      }

      private void ThreadMain()
      {
         // Close already ran before the thread began, so no window is created.
         if (this._shouldClose)
         {
            return;
         }
         this.CreateProgressScreen();
         this._progressScreen.Show();
         bool shouldClose;
         lock (_closeLock)
         {
            this._dispatcher = Dispatcher.CurrentDispatcher;
            shouldClose = this._shouldClose;
         }
         this._isStarted.Set();
         if (shouldClose)
         {
            this._progressScreen.Close();
         }
         else
         {
            Dispatcher.Run();
         }
      }

      protected virtual void CreateProgressScreen()
      {
         ProgressScreen screen = new ProgressScreen();
         _progressScreen = screen;
         screen.MessageText.Text = _message;
         screen.TitleText.Text = _title;
         screen.ProgressText.Text = "";
      }
   }
}
