/*
 * Base view-model for settings rows shown in a WPF user control. It subscribes to a data event
 * when constructed and passes notifications from client 0 on to derived classes through
 * DataEventSignalled. A mouse press starts a 500 ms background wait, and a mouse up or leave
 * cancels that wait. If the wait is not cancelled, OnLongPress runs on the dispatcher captured at
 * the press and opens the view's "PopupMenu" context menu at the mouse position. The Shift key
 * state at that moment switches the shift and debug menu flags. Setting Description or Unit also
 * updates its matching visibility flag.
 */
using Caliburn.Micro;

using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;

using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace iXFlight.UiSettings.DataObjectSettings
{
    internal abstract class SettingsDataObjectBase<T> : SettingsItemBase<T>, IDataEventHandler
        where T : UserControl
    {
        private System.Threading.CancellationTokenSource? _cancelLongpressToken;
        private object? _longPressTarget;
        private bool _itemIsEnabled = true;
        private bool _isUndoMenuItemEnabled;
        private bool _descriptionRowIsVisible;
        private bool _unitIsVisible;
        private string? _unit;
        private string? _description;
        private bool _hasChanged;
        private bool _isShiftMenuEnabled;

        public SettingsDataObjectBase(DataEventBase dataEvent)
        {
            // The dispatcher belongs to the thread that constructs the object. The dispatcher
            // instance is kept in DataEventHandler so derived classes can reach the same handler
            // that was subscribed.
            DataEventHandler = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher);
            dataEvent.Subscribe(DataEventHandler);
        }

        public virtual void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            // Only client id 0 is handled. Any other id is logged as a warning and dropped without
            // calling DataEventSignalled.
            if (clientId != 0)
            {
                Logger.LogWarning("Unexpected event received: " + dataEvent.Name);
                return;
            }
            DataEventSignalled();
        }

        protected abstract void DataEventSignalled();

        /// <summary>
        /// On Enter, this pushes the TextBox's current Text into its bound source and then clears
        /// keyboard focus. Other keys leave the binding to its own update trigger, and a TextBox
        /// without a Text binding is left unchanged.
        /// </summary>
        public void TextBoxEnterUpdate(ActionExecutionContext context)
        {
            var args = context.EventArgs as KeyEventArgs;
            var e = context.Source as TextBox;

            if (e == null)
            {
                return;
            }

            if (args.Key == Key.Enter)
            {
                DependencyProperty property = TextBox.TextProperty;
                BindingExpression binding = BindingOperations.GetBindingExpression(e, property);

                if (binding != null)
                {
                    binding.UpdateSource();
                    Keyboard.ClearFocus();
                }
            }
        }

        public void OnMouseDown(object sender, EventArgs e)
        {
            Logger.LogInformation("MouseDown: " + e);

            var args = e as MouseButtonEventArgs;

            if (args == null)
            {
                return;
            }

            // Handled stays false so the press keeps routing to other handlers, such as focus or
            // selection in the control.
            args.Handled = false;

            const int longPressTimeout = 500;
            _longPressTarget = sender;
            // Each press gets a new token source, which OnMouseUpOrLeave later cancels and
            // disposes.
            _cancelLongpressToken = new System.Threading.CancellationTokenSource();
            // https://stackoverflow.com/questions/3744956/creating-a-cancellation-token
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            Task.Factory.StartNew(() =>
                                      {
                                          // WaitOne returns true as soon as the token is
                                          // cancelled. A false result means 500 ms passed with no
                                          // release, so the long press fires. For example, a
                                          // release after 300 ms cancels the token, WaitOne
                                          // returns true and no popup opens. OnLongPress is
                                          // invoked through the captured UI dispatcher because it
                                          // touches WPF elements.
                                          if (!_cancelLongpressToken.Token.WaitHandle.WaitOne(longPressTimeout))
                                          {
                                              dispatcher.Invoke(OnLongPress);
                                          }
                                      },
                                  _cancelLongpressToken.Token);
            return;
        }

        public void OnMouseUpOrLeave(object sender, EventArgs e)
        {
            // The null-conditional calls make a release or leave without a preceding press a
            // no-op. Setting the field to null lets the next press start cleanly.
            _cancelLongpressToken?.Cancel();
            _cancelLongpressToken?.Dispose();
            _cancelLongpressToken = null;
        }

        public void OnLongPress()
        {
            // The target is cleared after the popup opens, so one press opens the popup only once.
            if (_longPressTarget != null)
            {
                EnterPopup(_longPressTarget);
                _longPressTarget = null;
            }
        }

        public void EnterPopup(object sender)
        {
            Logger.LogInformation("Popup");
            if (_view == null)
            {
                return;
            }

            // If the view's resources hold no ContextMenu under this key, nothing opens.
            var popupMenu = _view.FindResource("PopupMenu") as ContextMenu;
            if (popupMenu != null)
            {
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    IsShiftMenuEnabled = true;
                }
                else
                {
                    IsShiftMenuEnabled = false;
                }
                // The menu is placed at the mouse and anchored to the element that received the
                // press.
                popupMenu.Placement = PlacementMode.MousePoint;
                popupMenu.PlacementTarget = sender as UIElement;
                popupMenu.IsOpen = true;
            }
        }

        public bool IsShiftMenuEnabled
        {
            get { return _isShiftMenuEnabled; }
            set
            {
                // IsDebugMenuEnabled has no backing field. Its change notification is raised here,
                // and only when Set reports an actual change.
                if (Set(ref _isShiftMenuEnabled, value))
                {
                    NotifyOfPropertyChange(nameof(IsDebugMenuEnabled));
                }
            }
        }
        /// <summary>
        /// Mirrors IsShiftMenuEnabled; notified whenever IsShiftMenuEnabled changes.
        /// </summary>
        public bool IsDebugMenuEnabled
        {
            get { return IsShiftMenuEnabled; }
        }

        /// <summary>
        /// These overridable menu hooks only log in this class.
        /// </summary>
        public virtual void OnSetToDefault()
        {
            Logger.LogInformation("Set to Default");
        }

        public virtual void OnUndo()
        {
            Logger.LogInformation("Undo");
        }

        public virtual void OnBrowse()
        {
            Logger.LogInformation("Browse");
            Logger.LogInformation("View height is: " + _view.ActualHeight);
        }

        public virtual void OnChangeSettingLevel(int level)
        {
            Logger.LogInformation($"Change Setting Level to {level}");
        }

        public bool IsUndoMenuItemEnabled
        {
            get { return _isUndoMenuItemEnabled; }
            set { Set(ref _isUndoMenuItemEnabled, value); }
        }

        public bool HasChanged
        {
            get { return _hasChanged; }
            set { Set(ref _hasChanged, value); }
        }

        protected DataEventDispatcher DataEventHandler { get; }

        public string? Description
        {
            get => _description;
            set
            {
                Set(ref _description, value);
                // Row visibility depends only on whether the description is null.
                DescriptionRowIsVisible = _description != null;
            }
        }

        public virtual string? Unit
        {
            get => _unit;
            set
            {
                Set(ref _unit, value);
                // The unit is shown exactly when it is not null.
                UnitIsVisible = _unit != null;
            }
        }

        public bool DescriptionRowIsVisible
        {
            get { return _descriptionRowIsVisible; }
            set { Set(ref _descriptionRowIsVisible, value); }
        }

        public bool UnitIsVisible
        {
            get { return _unitIsVisible; }
            set { Set(ref _unitIsVisible, value); }
        }

        public virtual bool GroupIsEnabled
        {
            // The backing field starts true, so groups are enabled until set otherwise.
            get { return _itemIsEnabled; }
            set { Set(ref _itemIsEnabled, value); }
        }
    }
}
