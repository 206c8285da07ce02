/*
 * View model for one message-box dialog. It holds the title, either a text message or a content
 * view, the button set and the chosen result. Each button command records its result, runs the
 * matching callback and then deactivates the screen, which is the event MessageBoxService waits on
 * to complete the caller's task. CanCloseAsync refuses while the result is still None, so the
 * window cannot be closed without choosing a button. A static Owner, when set, becomes the owning
 * window of every dialog as its view attaches.
 */
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Caliburn.Micro;
using P1Infrastructure.Logging;
using P1WindowsFoundation;
using P1WindowsFoundation.Utils;
using Action = System.Action;

namespace iXFlight.UiMessageBox
{
    class MessageBoxViewModel : Screen
    {
        string _message;
        string _title;

        MessageBoxResult _messageBoxResult;
        MessageBoxButton _buttons;
        SizeToContent _windowSizeToContent;

        ICommand _okCommand;
        ICommand _cancelCommand;
        ICommand _yesCommand;
        ICommand _noCommand;

        readonly Action _okAction;
        readonly Action _cancelAction;
        readonly Action _yesAction;
        readonly Action _noAction;
        /// <summary>
        /// Chains to the text constructor with an empty message and OK, then overwrites Buttons.
        /// Its parameter order (yes, no, ok) differs from the other constructor's (ok, cancel, yes,
        /// no), and _cancelAction stays null.
        /// </summary>
        public MessageBoxViewModel(
            string title,
            INotifyPropertyChanged contentView,
            MessageBoxButton button,
            Action yesAction = null,
            Action noAction = null,
            Action okAction = null
            ) : this( title, "", MessageBoxButton.OK)
        {
            ContentView = contentView;
            Buttons = button;
            _yesAction = yesAction;
            _noAction = noAction;
            _okAction = okAction;
        }
        public MessageBoxViewModel(
            string title,
            string message,
            MessageBoxButton button,
            Action okAction = null,
            Action cancelAction = null,
            Action yesAction = null,
            Action noAction = null)
        {
            Title = title;
            Message = message;
            Buttons = button;
            // None is the state CanCloseAsync treats as unanswered.
            MessageBoxResult = MessageBoxResult.None;
            _okAction = okAction;
            _cancelAction = cancelAction;
            _yesAction = yesAction;
            _noAction = noAction;
        }

        protected override void OnViewAttached(object view, object context)
        {
            // Lets the dialog window size itself to its content.
            WindowSizeToContent = SizeToContent.WidthAndHeight;
            if(Owner!=null)
                (view as Window).Owner = Owner;
            base.OnViewAttached(view, context);
        }

        /// <summary>
        /// For example, closing the window from its title bar while the result is still None yields
        /// false and logs the attempt; once a command has set a result, the base check applies.
        /// </summary>
        public override Task<bool> CanCloseAsync(CancellationToken cancellationToken)
        {
            if (MessageBoxResult == MessageBoxResult.None)
            {
                Logger.LogDebug("MessageBoxViewModel: Attempted to close dialog without pressing a button");

                return Task.FromResult(false);
            }

            return base.CanCloseAsync(cancellationToken);
        }

        public string Message
        {
            get { return _message; }
            set { Set(ref _message, value); }
        }

        public string Title
        {
            get { return _title; }
            set { Set(ref _title, value); }
        }

        public MessageBoxResult MessageBoxResult
        {
            get { return _messageBoxResult; }
            set
            {
                // Equal values return early, so no change notification is raised.
                if (_messageBoxResult == value)
                {
                    return;
                }

                _messageBoxResult = value;
                NotifyOfPropertyChange(nameof(MessageBoxResult));
            }
        }

        public MessageBoxButton Buttons
        {
            get { return _buttons; }
            set
            {
                if (_buttons == value)
                {
                    return;
                }

                _buttons = value;
                NotifyOfPropertyChange(nameof(Buttons));
            }
        }

        public INotifyPropertyChanged ContentView { get; }
        public bool HasContentView => ContentView != null;

        public SizeToContent WindowSizeToContent
        {
            get { return _windowSizeToContent; }
            set { Set(ref _windowSizeToContent, value); }
        }

        /// <summary>
        /// Static, so one owner is shared by every message box created afterwards.
        /// </summary>
        public static Window Owner{ get; set;}

        public ICommand OkCommand
        {
            get
            {
                // Created once per instance and cached. The result is set before the callback runs
                // and before deactivation, so the service's Deactivated handler reads the final
                // value. TryDeactivateAsync is not awaited.
                return _okCommand ?? (_okCommand = new RelayCommand((_) =>
                {
                    MessageBoxResult = MessageBoxResult.OK;
                    _okAction?.Invoke();
                    ScreenExtensions.TryDeactivateAsync(this, true);
                }));
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                // Same order as OkCommand, recording Cancel.
                return _cancelCommand ?? (_cancelCommand = new RelayCommand((_) =>
                {
                    MessageBoxResult = MessageBoxResult.Cancel;
                    _cancelAction?.Invoke();
                    ScreenExtensions.TryDeactivateAsync(this, true);
                }));
            }
        }

        public ICommand YesCommand
        {
            get
            {
                // Same order as OkCommand, recording Yes.
                return _yesCommand ?? (_yesCommand = new RelayCommand((_) =>
                {
                    MessageBoxResult = MessageBoxResult.Yes;
                    _yesAction?.Invoke();
                    ScreenExtensions.TryDeactivateAsync(this, true);
                }));
            }
        }
        public ICommand NoCommand
        {
            get
            {
                // Same order as OkCommand, recording No.
                return _noCommand ?? (_noCommand = new RelayCommand((_) =>
                {
                    MessageBoxResult = MessageBoxResult.No;
                    _noAction?.Invoke();
                    ScreenExtensions.TryDeactivateAsync(this, true);
                }));
            }
        }
    }
}
