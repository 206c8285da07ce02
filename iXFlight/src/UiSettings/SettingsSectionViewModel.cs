/*
 * Holds the groups of one settings section and turns a press held for 500 ms into the section's
 * popup menu. OnMouseDown records the pressed element and starts a background wait on a
 * cancellation token, and OnMouseUpOrLeave cancels that wait. If the wait runs out, the long press
 * is handed to the UI thread, which opens the PopupMenu resource under the pressed element.
 */
using Caliburn.Micro;
using P1Infrastructure.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace iXFlight.UiSettings
{
    //
    // SettingsSectionViewModel: ViewModel
    //
    // dTag: KBC-GUI-FR-SETTINGS-003
    //
    // This class defines the setting section in the Simple setup tab.
    //
    internal class SettingsSectionViewModel : SettingsItemBase<SettingsSectionView>
    {
        public BindableCollection<SettingsGroupViewModel> GroupList { get; private set; } = new BindableCollection<SettingsGroupViewModel>();

        /// <summary>
        /// Exists only between a mouse down and the next mouse up or leave, which cancels, disposes
        /// and clears it.
        /// </summary>
        private CancellationTokenSource _cancelLongpressToken;
        private object _longPressTarget;

        public SettingsSectionViewModel(string sectionName)
        {
            Title = sectionName;
        }

        public void AddGroup(SettingsGroupViewModel group)
        {
            GroupList.Add(group);
            NotifyOfPropertyChange(() => GroupList);
        }

        public void OnMouseDown(object sender, EventArgs e)
        {
            Logger.LogInformation("MouseDown: " + e.ToString());

            // Mouse down, does not happen over a button in the side menu
            MouseButtonEventArgs args = e as MouseButtonEventArgs;
            if (args == null)
            {
                return;
            }
            // Left unhandled so the press keeps routing to other handlers.
            args.Handled = false;

            // Start monitoring for longpress
            int longPressTimeout = 500;
            _longPressTarget = sender;
            _cancelLongpressToken = new CancellationTokenSource();
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            Task.Factory.StartNew(() => 
            {
                // WaitOne returns false when the 500 ms pass without cancellation, so the popup is
                // raised through the dispatcher captured on the thread that handled the mouse
                // down.
                if(_cancelLongpressToken.Token.WaitHandle.WaitOne(longPressTimeout) == false)
                {
                    dispatcher.Invoke(OnLongPress);
                }
            }, _cancelLongpressToken.Token);
        }

        public void OnMouseUpOrLeave(object sender, EventArgs e)
        {
            // No long press
            _cancelLongpressToken?.Cancel();
            _cancelLongpressToken?.Dispose();
            _cancelLongpressToken = null;
        }

        public void OnLongPress()
        {
            if(_longPressTarget != null)
            {
                EnterPopup(_longPressTarget);
                // Cleared after use so one press opens the popup at most once.
                _longPressTarget = null;
            }

        }

        public void EnterPopup(object sender)
        {
            Logger.LogInformation("Popup");

            // Does nothing until a view has been attached.
            if (_view != null)
            {
                ContextMenu contextMenu = _view.FindResource("PopupMenu") as ContextMenu;

                contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                contextMenu.PlacementTarget = sender as UIElement;
                contextMenu.IsOpen = true;
            }
        }
    }
}
