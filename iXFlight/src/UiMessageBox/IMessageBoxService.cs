/*
 * Shows message boxes one at a time through a dataflow queue. Show builds a MessageBoxViewModel,
 * subscribes to its Deactivated event so that a TaskCompletionSource is completed with the chosen
 * result, and posts the pair to an ActionBlock. The block opens the dialog on the UI dispatcher
 * and then awaits that task, so the next box waits until the current one is dismissed. Until
 * AppIsReady is set, every call returns None without showing anything. An OK box without a content
 * view whose title and message match a box still pending is dropped instead of queued.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using P1WindowsFoundation;
using P1Infrastructure.DataEvents;
using System.ComponentModel;
using System.Windows.Threading;
using P1Infrastructure.Logging;
using Caliburn.Micro;
using System.Threading.Tasks.Dataflow;
using System.Collections.Generic;
using Action = System.Action;

namespace iXFlight.UiMessageBox
{
    interface IMessageBoxService
    {
        Task<MessageBoxResult> Show(string title, string message, MessageBoxButton buttons, Action okAction = null, Action cancelAction = null, Action yesAction = null, Action noAction = null, INotifyPropertyChanged contentView = null);
        Task<MessageBoxResult> Show(string title, string message);
        Task<MessageBoxResult> ShowOK (string title, string message, Action okAction);
        Task<MessageBoxResult> ShowOKCancel (string title, string message, Action okAction, Action cancelAction);
        Task<MessageBoxResult> ShowYesNo (string title, string message, Action yesAction, Action noAction);
        Task<MessageBoxResult> ShowYesNoCancel (string title, string message, Action yesAction, Action noAction, Action cancelAction);
        Task<MessageBoxResult> ShowOkWithContent(string title, INotifyPropertyChanged ContentView, Action okAction);
        Task<MessageBoxResult> ShowYesNoWithContent(string title, INotifyPropertyChanged ContentView, Action yesAction, Action noAction);


        /// <summary>
        /// Static on the interface, so a single flag gates every MessageBoxService instance; it
        /// starts false and is not set anywhere in the code shown here.
        /// </summary>
        public static bool AppIsReady
        {
            get; set;
        } = false;
    }

    class MessageBoxService : IMessageBoxService
    {
        /// <summary>
        /// Each item pairs a dialog's view model with the completion source that its Deactivated
        /// handler fills in.
        /// </summary>
        readonly ActionBlock<Tuple<MessageBoxViewModel, TaskCompletionSource<MessageBoxResult>>> _messageQueue;
        readonly IWindowManager _windowManager;

        /// <summary>
        /// Keys (title plus message) of OK boxes without a content view that are queued or showing;
        /// every read and write locks on the set itself.
        /// </summary>
        HashSet<string> _messageIdSet = new HashSet<string>();

        readonly DataEvent<Rect> _mainWindowPosition;

        public MessageBoxService(IWindowManager windowManager, DataEvent<Rect> MainWindowPosition)
        {
            _windowManager = windowManager;

            _mainWindowPosition = MainWindowPosition;

            // The options allow one item at a time. Dispatcher.Invoke only starts ShowDialogAsync
            // without awaiting it, so awaiting tcs.Task is what keeps the block busy until the
            // dialog deactivates. When Application.Current is null no dialog is opened, but the
            // await still happens.
            _messageQueue = new ActionBlock<Tuple<MessageBoxViewModel, TaskCompletionSource<MessageBoxResult>>>(async tuple =>
            {
                var (viewModel, tcs) = tuple;

                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        _windowManager.ShowDialogAsync(viewModel);
                    });
                }

                await tcs.Task;
            }, new ExecutionDataflowBlockOptions
            {
                MaxDegreeOfParallelism = 1,
                MaxMessagesPerTask = 1,
                SingleProducerConstrained = false
            });
        }

        public Task<MessageBoxResult> Show(string title, string message, MessageBoxButton buttons, Action okAction = null, Action cancelAction = null, Action yesAction = null, Action noAction = null, INotifyPropertyChanged contentView = null)
        {
            // don't display any msg until all modules initialized
            if (!IMessageBoxService.AppIsReady)
                return Task.FromResult(MessageBoxResult.None);

            // The key is a plain concatenation, so title "Ab" with message "c" and title "A" with
            // message "bc" share the key "Abc".
            var messageId = title + message;
            // Only OK boxes without a content view are suppressed, because for them the answer is
            // known without asking; boxes that ask a question or carry content are always queued.
            if (buttons == MessageBoxButton.OK && contentView == null)
            {
                lock (_messageIdSet)
                {
                    // Add returns false when the key is already present, meaning an identical box
                    // is pending. The caller still gets its okAction, run on a thread-pool task,
                    // but the returned result is Cancel rather than OK.
                    if (!_messageIdSet.Add(messageId))
                    {
                        Task.Factory.StartNew(() => okAction?.Invoke());
                        Logger.LogDebug($"MessageBoxService: message been compressed (not shown). {title}: {message}");
                        return Task.FromResult(MessageBoxResult.Cancel);
                    }
                }
            }

            MessageBoxViewModel viewModel;
            // With a content view the message text is ignored and cancelAction is not passed on,
            // because that constructor has no cancel parameter.
            if (contentView != null)
                viewModel = new MessageBoxViewModel(title, contentView, buttons, yesAction, noAction, okAction);
            else
                viewModel = new MessageBoxViewModel(title, message, buttons, okAction, cancelAction, yesAction, noAction);


            var taskCompletionSource = new TaskCompletionSource<MessageBoxResult>();

            // The handler reaches the view model through this weak reference; if TryGetTarget
            // fails, neither the task nor the dedupe set is touched.
            var vmWeakRef = new WeakReference<MessageBoxViewModel>(viewModel);

            // Unsubscribes itself first so it runs once per dialog, then copies the view model's
            // result into the task; TrySetResult ignores any later attempt. The key is released
            // for every box without a content view, and removing a key that was never added has no
            // effect.
            Task OnDeactivated(object sender, DeactivationEventArgs args)
            {
                if (vmWeakRef.TryGetTarget(out var vm))
                {
                    var result = MessageBoxResult.None;
                    vm.Deactivated -= OnDeactivated;

                    result = vm.MessageBoxResult;
                    taskCompletionSource.TrySetResult(result);

                    if (contentView == null) lock (_messageIdSet) { _messageIdSet.Remove(messageId); }
                }

                return Task.FromResult(true);
            }

            viewModel.Deactivated += OnDeactivated;

            // Post returns immediately; the caller's task completes only when the dialog is
            // deactivated.
            _messageQueue.Post(new Tuple<MessageBoxViewModel, TaskCompletionSource<MessageBoxResult>>(viewModel, taskCompletionSource));

            return taskCompletionSource.Task;
        }

        public Task<MessageBoxResult> Show(string title, string message) => Show(title, message, MessageBoxButton.OK);

        public Task<MessageBoxResult> ShowOK(string title, string message, Action okAction) => Show(title, message, MessageBoxButton.OK, okAction);

        public Task<MessageBoxResult> ShowOKCancel(string title, string message, Action okAction, Action cancelAction) =>
            Show(title, message, MessageBoxButton.OKCancel, okAction, cancelAction);

        public Task<MessageBoxResult> ShowYesNo(string title, string message, Action yesAction, Action noAction) =>
                           Show(title, message, MessageBoxButton.YesNo, yesAction: yesAction, noAction: noAction);

        /// <summary>
        /// No OK action applies to a Yes/No/Cancel box, so null fills that slot.
        /// </summary>
        public Task<MessageBoxResult> ShowYesNoCancel(string title, string message, Action yesAction, Action noAction, Action cancelAction) =>
           Show(title, message, MessageBoxButton.YesNoCancel, null, cancelAction, yesAction,noAction);

        /// <summary>
        /// The empty message does not matter here: with a content view the box skips deduplication
        /// and displays the content instead of text.
        /// </summary>
        public Task<MessageBoxResult> ShowOkWithContent(string title, INotifyPropertyChanged contentView, Action okAction)=>
            Show(title, "", MessageBoxButton.OK, okAction, null,null,null, contentView);

        public Task<MessageBoxResult> ShowYesNoWithContent(string title, INotifyPropertyChanged contentView, Action yesAction, Action noAction) =>
            Show(title, "", MessageBoxButton.YesNo, null,null, yesAction, noAction, contentView);
    }
}
