/*
 * Keeps the progress value, maximum and text on the caller's side and pushes every change to a
 * ProgressBarThread window, which copies them in through its dispatcher. Subclasses choose the
 * window thread by overriding CreateProgressBarThread, and after Close all updates are ignored.
 */
using System;

namespace iXFlight.UiProgressScreen
{
   internal class ProgressScreenController : IProgress
   {
      protected ProgressBarThread _thread = null;
      private int _progress = 0;
      private int _maxProgress = 100;
      private string _progressText = "";

      public ProgressScreenController(string title,string message)
      {
         // A virtual call from the constructor runs any override before the subclass constructor
         // body has set its own fields.
         this.CreateProgressBarThread(title,message);
      }

      protected virtual void CreateProgressBarThread(string title, string message)
      {
         _thread = new ProgressBarThread(title, message);
      }

      public void Close()
      {
         _thread?.Close();
         _thread = null;
      }

      public void UpdateContent()
      {
         _thread?.Update(_progress, _maxProgress, _progressText + "...");
      }

      public string ProgressText
      {
         set
         {
            this._progressText = value;
            this.UpdateContent();
         }
      }

      public int IncrementProgress
      {
         set
         {
            if (value < 0)
            {
               return;
            }

            // Example: with maximum 100 and progress 95, an increment of 10 gives 100, not 105.
            this._progress = Math.Min(_maxProgress, this._progress + value);
            this.UpdateContent();
         }
      }

      public int Progress
      {
         get
         {
            return this._progress;
         }

         set
         {
            if (value < 0)
            {
               return;
            }

            this._progress = Math.Min(_maxProgress, value);
            this.UpdateContent();
         }
      }

      public int MaxProgress
      {
         get
         {
            return this._maxProgress;
         }

         set
         {
            this._maxProgress = value;
            // Lowering the maximum pulls progress down with it; for example, progress 80 with a
            // new maximum of 50 gives 50.
            this._progress = Math.Min(_maxProgress, this._progress);
            this.UpdateContent();
         }
      }
   }
}
