/*
 * Collects subscriptions to data events so they can be released one event at a time or all
 * together. Each subscription is wrapped in a private Handler whose constructor registers with the
 * event and keeps the key it gets back, and disposing the handler unsubscribes with that key. The
 * HandlerType given to Subscribe or the chainable ForEvent picks one of three handler classes.
 * Sync runs the callback on the publishing call, Async moves it onto a pool task, and Dispatch
 * registers for the dispatch thread kind. Disposing the steward disposes every remaining handler
 * and drops the set.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using EngineUtils;

namespace iXFlight.Utils
{
    /// <summary>
    /// Steward of data event subscriptions for the owner.
    /// </summary>
    internal class DataEventSteward : Disposable
    {
        public enum HandlerType
        {
            /// <summary>
            /// Runs synchronously as soon as event published.
            /// </summary>
            Sync,
            /// <summary>
            /// Runs synchronously as soon as event published but offloads handler execution to new Task.
            /// </summary>
            Async,
            /// <summary>
            /// Waits for dispatch queue frame to execute handler.
            /// </summary>
            Dispatch
        };

        /// <summary>
        /// Create instance of DataEventSteward.
        /// </summary>
        /// <param name="ownerName">Optional name for this instance. Will use owner type name otherwise.</param>
        public DataEventSteward(string ownerName = nameof(DataEventSteward))
        {
            // Stored as given; when the argument is omitted the value is the literal
            // "DataEventSteward".
            OwnerName = ownerName;
        }

        /// <summary>
        /// Add event to the steward subscriptions.
        /// </summary>
        /// <typeparam name="TEvent">Event type.</typeparam>
        /// <param name="dataEvent">Event to subscribe to.</param>
        /// <param name="type">Handler type.</param>
        /// <param name="onEvent">Handler callback.</param>
        public DataEventSteward ForEvent<TEvent>(TEvent dataEvent, HandlerType type, Action<TEvent> onEvent)
            where TEvent : DataEventBase
        {
            // Delegates to Subscribe and returns the same instance so several subscriptions can be
            // chained in one expression.
            Subscribe(dataEvent, type, onEvent);
            return this;
        }

        /// <summary>
        /// Owner display name.
        /// </summary>
        public string OwnerName { get; }

        /// <summary>
        /// Add event to the steward subscriptions.
        /// </summary>
        /// <typeparam name="TEvent">Event type.</typeparam>
        /// <param name="dataEvent">Event to subscribe to.</param>
        /// <param name="type">Handler type.</param>
        /// <param name="onEvent">Handler callback.</param>
        public void Subscribe<TEvent>(TEvent dataEvent, HandlerType type, Action<TEvent> onEvent) where TEvent : DataEventBase
        {
            // Handler.ForEvent subscribes to the event inside the handler's constructor, so the
            // subscription is already live when it is added to the set.
            _eventHandlers.Add(Handler.ForEvent(dataEvent, type, onEvent));
        }

        /// <summary>
        /// Unsubscribe from event.
        /// </summary>
        public void Unsubscribe(DataEventBase dataEvent)
        {
            // RemoveWhere visits each handler. The predicate disposes a matching handler before
            // returning true, so every removed handler has also released its event subscription.
            // Several handlers for the same event are all removed, and an event with no handler
            // changes nothing.
            _eventHandlers.RemoveWhere(handler =>
            {
                var result = handler.IsMyEvent(dataEvent);
                if (result)
                {
                    handler.Dispose();
                }

                return result;
            });
        }

        /// <summary>
        /// Unsubscribe from all events and dispose itself.
        /// </summary>
        protected override void DisposeManagedResources()
        {
            // The set is nulled at the end of this method, so a repeated call returns here.
            if (_eventHandlers == null)
            {
                return;
            }

            // Each handler unsubscribes from its own event with its own stored key.
            foreach (var handler in _eventHandlers)
            {
                handler.Dispose();
            }

            _eventHandlers.Clear();
            _eventHandlers = null;
        }

        protected override void DisposeUnmanagedResources()
        {
        }

        /// <summary>
        /// Handlers owned by this steward: filled by Subscribe, pruned by Unsubscribe and emptied
        /// on disposal.
        /// </summary>
        private HashSet<Handler> _eventHandlers = new HashSet<Handler>();

        /// <summary>
        /// The constructor is private, so only the nested classes can derive from it.
        /// </summary>
        private abstract class Handler : Disposable
        {
            private DataEventBase _dataEvent;

            private Handler(DataEventBase dataEvent)
            {
                _dataEvent = dataEvent;
            }

            /// <summary>
            /// Used by Unsubscribe to pick out the handlers registered for a given event.
            /// </summary>
            public bool IsMyEvent(DataEventBase dataEvent)
            {
                return _dataEvent == dataEvent;
            }
            protected abstract int SubscriptionKey { get; }

            protected override void DisposeManagedResources()
            {
                // SubscriptionKey is supplied by the concrete class from its own Subscribe call.
                // Nulling the field makes a later disposal skip the call.
                _dataEvent?.Unsubscribe(SubscriptionKey);
                _dataEvent = null;
            }

            protected override void DisposeUnmanagedResources()
            {
            }

            public static Handler ForEvent<TEvent>(TEvent dataEvent, HandlerType handlerType, Action<TEvent> onEvent)
                where TEvent : DataEventBase
            {
                // A value outside the three enum members throws before anything is subscribed.
                return handlerType switch
                {
                    HandlerType.Sync => new SyncHandler<TEvent>(dataEvent, onEvent),
                    HandlerType.Async => new AsyncHandler<TEvent>(dataEvent, onEvent),
                    HandlerType.Dispatch => new DispatchHandler<TEvent>(dataEvent, onEvent),
                    _ => throw new ArgumentOutOfRangeException(nameof(handlerType), handlerType, null)
                };
            }

            private abstract class TypedHandler<TEvent> : Handler
                where TEvent : DataEventBase
            {
                private readonly Action _onEvent;

                protected TypedHandler(TEvent dataEvent, Action<TEvent> onEvent) : base(dataEvent)
                {
                    // The callback closes over the event passed at construction. OnEvent therefore
                    // ignores its argument and always hands the user callback the original typed
                    // event.
                    _onEvent = () => onEvent(dataEvent);
                }

                protected void OnEvent(DataEventBase dataEvent)
                {
                    _onEvent();
                }
            }

            private class SyncHandler<TEvent> : TypedHandler<TEvent>
                where TEvent : DataEventBase
            {
                public SyncHandler(TEvent dataEvent, Action<TEvent> onEvent) : base(dataEvent, onEvent)
                {
                    // The key returned by Subscribe is kept so disposal can unsubscribe this exact
                    // registration.
                    SubscriptionKey = dataEvent.Subscribe(HandleDataEvent, 0);
                }

                protected override int SubscriptionKey { get; }

                /// <summary>
                /// Runs the callback on the publishing thread, then the action carried with the
                /// publication, if there is one.
                /// </summary>
                private void HandleDataEvent(int key, int clientId, DataEventBase dataEvent, Action<DataEventBase> action)
                {
                    OnEvent(dataEvent);
                    action?.Invoke(dataEvent);
                }
            }

            private class AsyncHandler<TEvent> : TypedHandler<TEvent>
                where TEvent : DataEventBase
            {
                public AsyncHandler(TEvent dataEvent, Action<TEvent> onEvent) : base(dataEvent, onEvent)
                {
                    SubscriptionKey = dataEvent.Subscribe(HandleDataEvent, 0);
                }

                protected override int SubscriptionKey { get; }

                private void HandleDataEvent(int key, int clientId, DataEventBase dataEvent, Action<DataEventBase> action)
                {
                    // The link for this key is switched off before the task is queued and switched
                    // back on when the task starts, so it stays disabled while the task is
                    // pending.
                    dataEvent.SetEnableLink(key, false);

                    // This will avoid the possible log error about modification of non-reentrant object
                    var eventName = dataEvent.Name;

                    // The publisher does not wait for the task. A fault from the callback or the
                    // action reaches only the continuation, which logs the inner exception with
                    // the event name read beforehand.
                    Task.Run(() =>
                    {
                        dataEvent.SetEnableLink(key, true);
                        OnEvent(dataEvent);
                        action?.Invoke(dataEvent);
                    }).ContinueWith(t => Logger.LogError(t.Exception?.InnerException, $"Async handler of data event {eventName} failed."),
                        TaskContinuationOptions.OnlyOnFaulted);
                }
            }

            private class DispatchHandler<TEvent> : TypedHandler<TEvent>
                where TEvent : DataEventBase
            {
                public DispatchHandler(TEvent dataEvent, Action<TEvent> onEvent) : base(dataEvent, onEvent)
                {
                    // Registers the base OnEvent directly, tagged ThreadKind.Dispatch, and keeps
                    // the returned key.
                    SubscriptionKey = dataEvent.Subscribe(OnEvent, ThreadKind.Dispatch);
                }

                protected override int SubscriptionKey { get; }
            }
        }
    }
}
