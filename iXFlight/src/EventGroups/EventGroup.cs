/*
 * Base for event groups whose subclass names itself as TGroup, so Instance can return the subclass
 * type.
 */
using System.Collections.Generic;
using P1Infrastructure.DataEvents;
using P1Infrastructure.DataEventStorage;

namespace iXFlight.EventGroups
{
    internal class EventGroup<TGroup> where TGroup : EventGroup<TGroup>
    {
        private bool _isRegistered;

        public TGroup Instance(DataEventStorage storage, string settingsGroup)
        {
            // Registration happens once per object. While EventsToPersist is null, nothing is
            // registered or marked, so a later call can still register.
            if (_isRegistered || EventsToPersist == null) return (TGroup) this;

            foreach (var dataEvent in EventsToPersist)
                storage.RegisterDataEvent(dataEvent,dataEvent.Name, settingsGroup, true, true);
            
            _isRegistered = true;
            return (TGroup) this;
        }

        protected EventGroup()
        {
        }

        protected IEnumerable<DataEventBase> EventsToPersist { get; set; }
    }
}
