/*
 * Draws a flight line's number twice, one group turned to the line's ground track and one turned
 * the opposite way. It keeps the font size of both labels following the viewport's font-size
 * setting. Events come through a render-priority dispatcher, and Dispose unsubscribes before the
 * base cleanup.
 */
using System;
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using SolviZa;
using System.Windows.Controls;
using iXFlight.FlightManagement.Common.PositionedModels.AircraftModel;
using P1Infrastructure.DataEvents;
using System.Windows.Threading;
using iXFlight.EventGroups;
using P1Infrastructure.Logging;

namespace iXFlight.FlightManagement.Viewports.EventDriven.Common.FlightLineModel
{
    internal sealed class EventsLineNumberPresentation : BasicLineNumberPresentation, IDataEventHandler
    {
        private DataEventDispatcher _dataEventDispatcher;
        
        // for changes in config Settings
        private const int kFontSize = 1;

        public EventsLineNumberPresentation(FlightLine line, ViewportSpecificEventGroup viewportSpecificEventGroup) : base(line, viewportSpecificEventGroup)
        {
            SubscribeToDataEvents();

            // The down group follows the ground track and the up group adds 180, so a track of 45
            // gives orientations of 45 and 225 degrees.
            _groupDown.Orientation = new DegreeAngle(line.GetGroundTrack());
            _groupUp.Orientation = new DegreeAngle(line.GetGroundTrack() + 180);
        }

        private void SubscribeToDataEvents()
        {
            // Dispatcher.CurrentDispatcher ties the dispatcher to the thread running the
            // constructor. The same dispatcher and id are kept so that UnsubscribeToDataEvents can
            // remove this exact subscription.
            _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Render);
            _viewportSpecificEventGroup.TerralensFontSize.Subscribe(_dataEventDispatcher, kFontSize);
        }
        
        private void UnsubscribeToDataEvents()
        {
            _viewportSpecificEventGroup.TerralensFontSize.Unsubscribe(_dataEventDispatcher, kFontSize);
            _dataEventDispatcher = null;
        }
        
        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            // Both labels must exist before a font size is applied; if either is missing, the
            // event is ignored.
            if (clientId == kFontSize && _labelDown != null && _labelUp != null)
            {
                _labelDown.FontSize = _viewportSpecificEventGroup.TerralensFontSize.Data;
                _labelUp.FontSize = _viewportSpecificEventGroup.TerralensFontSize.Data;
            }
        }
        
        protected override void Dispose(bool disposing)
        {
            UnsubscribeToDataEvents();

            base.Dispose(disposing);
        }
    }
}
