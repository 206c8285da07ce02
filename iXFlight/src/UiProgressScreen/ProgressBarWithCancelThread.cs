/*
 * Progress thread variant whose window carries a cancel button; pressing it calls the action given
 * to the constructor, on the window's own thread rather than the caller's.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace iXFlight.UiProgressScreen
{
   internal class ProgressBarWithCancelThread : ProgressBarThread
   {
      private readonly Action _onCancelAction = null;

      public ProgressBarWithCancelThread(string title, string message,Action onCancelAction) : base(title, message)
      {
         _onCancelAction = onCancelAction;
      }

      /// <summary>
      /// Overridden because the base method's cast to ProgressScreen fails for this window type.
      /// </summary>
      protected override void UpdateScreen(int progress, int maxProgress, string text)
      {
         ProgressScreenWithCancel screen = _progressScreen as ProgressScreenWithCancel;

         if (screen == null)
         {
            return;
         }

         screen.ProgressText.Text = text;
         screen.ProgressBar.Value = progress;
         screen.ProgressBar.Maximum = maxProgress;
      }

      protected override void CreateProgressScreen()
      {
         ProgressScreenWithCancel screen = new ProgressScreenWithCancel();
         _progressScreen = screen;
         screen.MessageText.Text = _message;
         screen.TitleText.Text = _title;
         screen.ProgressText.Text = "";
         // The handler is attached on the window thread inside ThreadMain, before the window is
         // shown.
         screen.OnCancel.Click += OnCancelClicked;
      }

      private void OnCancelClicked(object sender, RoutedEventArgs e)
      {
         _onCancelAction?.Invoke();
      }
   }
}
