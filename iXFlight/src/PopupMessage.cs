/*
 * Static front for an IMessageBoxService that holds back dialogs until the service has been set by
 * Init and the app is flagged ready. Each Show method wraps its call in a delegate and hands it to
 * Execute. Execute either runs the delegate at once or queues it and returns an already completed
 * None result. Setting AppIsReady to true after Init replays the queued delegates in call order
 * and empties the queue, so both steps are needed before deferred messages appear.
 */
using iXFlight.UiMessageBox;

using System.Windows;
using System.Threading.Tasks;
using System.Collections.Generic;
using System;

namespace iXFlight
{

    internal sealed class PopupMessage
    {
        /// <summary>
        /// This stays null until Init is called, and while it is null every message is queued.
        /// </summary>
        private static IMessageBoxService _service;

        /// <summary>
        /// This holds dialog factories in the order callers requested them.
        /// </summary>
        static List<Func<Task<MessageBoxResult>>> _queue = new List<Func<Task<MessageBoxResult>>>();

        public static void Init(IMessageBoxService service)
        {
            _service = service;
        }

        public static Task<MessageBoxResult> Show(string title, string message)
        {
            return Execute(() => _service.Show(title, message));
        }

        public static Task<MessageBoxResult> ShowOK(string title, string message, Action okAction)
        {
            return Execute(() => _service.ShowOK(title, message, okAction));
        }

        public static Task<MessageBoxResult> ShowOKCancel(string title, string message, Action okAction, Action cancelAction)
        {
            return Execute(() => _service.ShowOKCancel(title, message, okAction, cancelAction));
        }

        public static Task<MessageBoxResult> ShowYesNo(string title, string message, Action yesAction = null, Action noAction = null)
        {
            return Execute(() => _service.ShowYesNo(title, message, yesAction, noAction));
        }

        public static Task<MessageBoxResult> ShowYesNoCancel(string title, string message, Action yesAction, Action noAction, Action cancelAction)
        {
            return Execute(() => _service.ShowYesNoCancel(title, message, yesAction, noAction, cancelAction));
        }

        public static Task<MessageBoxResult> ShowOkWithContent(string title, System.ComponentModel.INotifyPropertyChanged contentView, Action okAction = null)
        {
            return Execute(() => _service.ShowOkWithContent(title, contentView, okAction));
        }
        public static Task<MessageBoxResult> ShowYesNoWithContent(string title, System.ComponentModel.INotifyPropertyChanged contentView, Action yesAction, Action noAction)
        {
            return Execute(() => _service.ShowYesNoWithContent(title, contentView, yesAction, noAction));
        }

        public static Task<MessageBoxResult> ShowFileError(string message)
        {
            return Execute(() => {

                // The log folder is read when the delegate runs, which for a queued message is at
                // replay time rather than at the call.
                var folder = ((App)Application.Current).DebugLogFolder;
                return _service.Show("File Error", $"{message}.\nThis is typically due to problems with the file system. More information can be found in the log files in \"{folder}\"");
            });

        }

        private static Task<MessageBoxResult> Execute(Func<Task<MessageBoxResult>> action)
        {
            Task<MessageBoxResult> execution;

            if (_service != null && AppIsReady)
            {
                execution = action();
            }
            else
            {
                // A deferred caller never sees the dialog's real answer; it gets None at once, and
                // the result produced at replay is discarded.
                execution = Task.FromResult(MessageBoxResult.None);
                _queue.Add(action);
            }

            return execution;
        }

        public static bool AppIsReady
        {
            get => IMessageBoxService.AppIsReady;
            set
            {
                IMessageBoxService.AppIsReady = value;

                // Setting the flag to false, or setting it to true before Init, leaves the queue
                // untouched for a later replay.
                if (value && _service != null)
                {
                    // Each replayed dialog's task is started but not awaited, so the loop does not
                    // wait for one dialog to close before starting the next.
                    foreach (var item in _queue)
                        item();

                    // By this point the flag is already true and the service is set, so a replayed
                    // delegate that calls Execute runs directly and does not add to the list
                    // during enumeration.
                    _queue.Clear();
                }
            }
        }
    }
}
