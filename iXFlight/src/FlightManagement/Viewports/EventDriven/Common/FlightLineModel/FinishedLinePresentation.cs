/*
 * Draws one finished flight line as a green polyline through the planned positions of its
 * captures. It also keeps the line's width in step with the viewport's shared FlightLineWidth
 * value. The constructor builds the polyline, adds it and subscribes through a data event
 * dispatcher. HandleDataEvent copies each new width onto the polyline. Dispose unsubscribes before
 * releasing the polyline.
 */
using System.Windows.Threading;
using SolviZa;
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using iXFlight.FlightManagement.Viewports.Common.TerralensExtended;
using P1Infrastructure.DataEvents;
using VelvaTo;

namespace iXFlight.FlightManagement.Viewports.EventDriven.Common.FlightLineModel
{
    sealed class FinishedLinePresentation : IXBasicPresentation, IDataEventHandler
    {
        private DataEventDispatcher _dataEventDispatcher;
        private ViewportSpecificEventGroup _viewportSpecificEventGroup;
        private GeoPolyline _polyline;
        /// <summary>
        /// Client ID used both when subscribing and when filtering HandleDataEvent; it is not a
        /// width in pixels.
        /// </summary>
        const int kLineWidth = 1;

        public FinishedLinePresentation(FlightLine line, ViewportSpecificEventGroup viewportSpecificEventGroup)
        {
            _viewportSpecificEventGroup = viewportSpecificEventGroup;

            _polyline = new GeoPolyline();
            // The current width is read now so the line is correct before any change event
            // arrives.
            _polyline.LineWidth = _viewportSpecificEventGroup.FlightLineWidth.Data;
            _polyline.PrimitiveColor = new Color(0, 255, 0);
            // Points follow capture order; a line with no captures gives an empty polyline.
            line.Captures.ForEach(cap =>
            {
                _polyline.append(new LatLongPoint(new DegreeAngle(cap.PlannedPosition.Latitude), new DegreeAngle(cap.PlannedPosition.Longitude)));
            }
            );
            
            add(_polyline);
            SubscribeToDataEvents();
        }

        private void SubscribeToDataEvents()
        {
            // Passes the Dispatcher of the thread running the constructor, at Normal priority.
            _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal); 
            _viewportSpecificEventGroup.FlightLineWidth.Subscribe(_dataEventDispatcher, kLineWidth);
        }

        private void UnsubscribeToDataEvents()
        {
            _viewportSpecificEventGroup.FlightLineWidth.Unsubscribe(_dataEventDispatcher, kLineWidth);
            _dataEventDispatcher = null;
        }

        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            // The new width is read again from the shared value rather than taken from dataEvent.
            if (clientId == kLineWidth)
            {
                _polyline.LineWidth = _viewportSpecificEventGroup.FlightLineWidth.Data;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Unsubscribing first stops further width events from reaching the polyline after it
            // is nulled.
            UnsubscribeToDataEvents();
            _polyline = null;
            base.Dispose(disposing);
        }
    }
}
