/*
 * Progress controller whose window has a cancel button that calls the given action.
 */
using System;

namespace iXFlight.UiProgressScreen
{
   internal class ProgressScreenWithCancelController : ProgressScreenController
   {
      private readonly Action _onCancelAction = null;

      public ProgressScreenWithCancelController(string title, string message,Action onCancelAction) : base(title, message)
      {
         _onCancelAction = onCancelAction;
      }

      protected override void CreateProgressBarThread(string title, string message)
      {
         // The lambda reads _onCancelAction only when clicked, because the field is still null
         // while the base constructor runs this method.
         _thread = new ProgressBarWithCancelThread(title, message,() => { this._onCancelAction?.Invoke(); });
      }
   }
}
