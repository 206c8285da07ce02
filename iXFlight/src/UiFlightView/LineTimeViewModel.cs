/*
 * Exposes one line countdown that shows the time to line end while the capture sequence runs and
 * the time to line start otherwise, plus a flag saying which of the two is shown. Each of the four
 * subscribed events re-raises both properties, since both read the capture state and one of the
 * two times on every get.
 */
using iXFlight.EventGroups;
using P1Infrastructure.DataEvents;

using Caliburn.Micro;

using System.Windows.Threading;

namespace iXFlight.UiFlightView
{
    class LineTimeViewModel : PropertyChangedBase, IDataEventHandler
    {
        FlightViewEventGroup _flightViewEventGroup;
        P1Infrastructure.DataEvents.DataEventDispatcher? _dataEventDispatcher;

        private enum EventId
        {
            kTimeToLineEndEvent,
            kTimeToLineStartEvent,
            kIsInCaptureSequenceEvent,
            kIsProjectLoadedEvent
        }

        public LineTimeViewModel(FlightViewEventGroup flightViewEventGroup)
        {
            _flightViewEventGroup = flightViewEventGroup;

            // Captures the constructing thread's WPF dispatcher at Send priority for routing the
            // four events below to HandleDataEvent.
            _dataEventDispatcher = new DataEventDispatcher(this, System.Windows.Threading.Dispatcher.CurrentDispatcher, DispatcherPriority.Send);

            _flightViewEventGroup.IsProjectLoaded.Subscribe(_dataEventDispatcher, (int)EventId.kIsProjectLoadedEvent);
            _flightViewEventGroup.TimeToLineEndDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kTimeToLineEndEvent);
            _flightViewEventGroup.TimeToLineStartDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kTimeToLineStartEvent);
            _flightViewEventGroup.IsInCaptureSequence.Subscribe(_dataEventDispatcher, (int)EventId.kIsInCaptureSequenceEvent);
        }

        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            switch (clientId)
            {
                // Any change to either time, the capture state or the project state can change
                // what LineTime returns, so the four IDs share one refresh.
                case (int)EventId.kTimeToLineEndEvent:
                case (int)EventId.kTimeToLineStartEvent:
                case (int)EventId.kIsInCaptureSequenceEvent:
                case (int)EventId.kIsProjectLoadedEvent:
                {
                    NotifyOfPropertyChange(() => LineTime);
                    NotifyOfPropertyChange(() => LineTimeUp);
                    break;
                }

                // Every subscribed ID is handled above, so this only logs an ID with no case.
                default:
                    P1Infrastructure.Logging.Logger.LogWarning("Unhandled event in LineTimeViewModel");
                    break;
            }
        }

        /// <summary>
        /// While on the line the countdown is to line end; otherwise it is to line start, with the
        /// raw value passed straight through unformatted.
        /// </summary>
        public double LineTime 
        { 
            get { 
                bool onLine = IsOnLine();
                if (onLine)
                {
                    return (_flightViewEventGroup.TimeToLineEndDataEvent.Data);
                }
                else
                {
                    return (_flightViewEventGroup.TimeToLineStartDataEvent.Data);
                }
            } 
        }

        /// <summary>
        /// Mirrors the capture state, so the view can tell which countdown LineTime currently
        /// holds.
        /// </summary>
        public bool LineTimeUp
        {
            get
            {
                bool onLine = IsOnLine();

                return onLine;
            }
        }

        private bool IsOnLine()
        {
            return _flightViewEventGroup.IsInCaptureSequence.Data;
        }
    }
}
