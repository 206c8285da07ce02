/*
 * Recomputes a grayed-out state through UpdateGrayout, holding the data event, Group and the bool
 * update action for it. The state is computed once at construction and again on each event, which
 * arrives through a current-thread dispatcher; OnChanged is raised after each event.
 */
using iXFlight.EventGroups;
using P1Infrastructure.DataEvents;
using System.Windows.Threading;

namespace iXFlight.EventHandlers.Settings
{
    using System;

    internal partial class GrayoutEventHandler<T> : IDataEventHandler
    {
        private DataEvent<T> _dataEvent;
        private Action<bool> _updateAction;
        private T _group;

        public event System.Action OnChanged;

        public GrayoutEventHandler(DataEvent<T> DataEvent, T Group, Action<bool> UpdateAction)
        {
            _dataEvent = DataEvent;
            _updateAction = UpdateAction;
            _group = Group;
            DataEventDispatcher dat = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
            _dataEvent.Subscribe(dat);
            UpdateGrayout();
        }

        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            UpdateGrayout();
            OnChanged?.Invoke();
        }
    }
}
