/*
 * Builds the layer for the currently selected flight line. It holds two presentations, the
 * selected-line drawing and a time-to-start display, which share one dedicated thread created per
 * layer. Both are brought to the front, and the time-to-start display is raised last so it ends up
 * on top.
 */
using System.Threading;
using System.Windows.Threading;
using SolviZa;
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Common.PositionedModels.CaptureModel;
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using iXFlight.FlightManagement.Viewports.Common.TerralensExtended;
using P1Infrastructure.DataEvents;

namespace iXFlight.FlightManagement.Viewports.EventDriven.Common.FlightLineModel
{
    sealed class SelectedLineLayer : IXPresentationLayer2D
    {
        public SelectedLineLayer(string name, FlightLine line, 
            FlightControlEventGroup flightControlGroup, TerralensViewsEventGroup terralensViewsGroup, 
            UserDisplayEventGroup userDisplayGroup, ViewportSpecificEventGroup viewportSpecificEventGroup)
        {
            // A null line leaves the layer empty, with no thread and no presentations.
            if (line == null)
            {
                return;
            }

            // The thread name is the given name plus a suffix; for example, "Main" gives
            // "MainSelectedLineLayer".
            var presentationDispatcher = ThreadFactory.CreateThread(name + "SelectedLineLayer", ThreadPriority.AboveNormal, true);

            SelectedLinePresentation op = new SelectedLinePresentation(presentationDispatcher, 
                line, terralensViewsGroup, flightControlGroup, userDisplayGroup, viewportSpecificEventGroup);
            add(op);
            BringToFront(op);

            TimeToStartPresentation tp = new TimeToStartPresentation(presentationDispatcher, 
                line, terralensViewsGroup, flightControlGroup, viewportSpecificEventGroup);
            add(tp);
            // Raised after op, so this presentation is drawn above the selected line.
            BringToFront(tp);
        }
    }
}
