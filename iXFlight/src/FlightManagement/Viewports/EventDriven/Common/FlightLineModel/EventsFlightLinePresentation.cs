/*
 * Keeps a flight line's drawn width in step with the viewport's line-width setting. The
 * constructor subscribes through a render-priority dispatcher, HandleDataEvent copies the current
 * width onto the inherited line, and Dispose unsubscribes before the base cleanup runs.
 */
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using iXFlight.FlightManagement.Viewports.Common.PositionedModels.FlightLineModel;
using P1Infrastructure.DataEvents;
using System.Windows.Threading;
using iXFlight.EventGroups;

namespace iXFlight.FlightManagement.Viewports.EventDriven.Common.FlightLineModel
{
    internal class EventsFlightLinePresentation : BasicFlightLinePresentation, IDataEventHandler
    {
        private readonly DataEventDispatcher _dataEventDispatcher;
        /// <summary>
        /// This client id is sent with the subscription, and HandleDataEvent uses it to recognise
        /// width changes.
        /// </summary>
        private const int _lineWidthEvent = 1;

        public EventsFlightLinePresentation(Dispatcher dispatcher, FlightLine line, ViewportSpecificEventGroup viewportSpecificEventGroup) : base(line, viewportSpecificEventGroup)
        {
            _dataEventDispatcher = new DataEventDispatcher(this, dispatcher, DispatcherPriority.Render);
            _viewportSpecificEventGroup.FlightLineWidth.Subscribe(_dataEventDispatcher, _lineWidthEvent);
        }

        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {            
            switch (clientId)
            {
                case _lineWidthEvent:
                    _flightLine.LineWidth = _viewportSpecificEventGroup.FlightLineWidth.Data;
                    break;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Unsubscribes with the same dispatcher and id used at subscription, so no further
            // width events reach this instance once it is disposed.
            _viewportSpecificEventGroup.FlightLineWidth.Unsubscribe(_dataEventDispatcher, _lineWidthEvent);
            base.Dispose(disposing);
        }
    }
}
