/*
 * Holds one line-number presentation per flight line on a 2D layer and rebuilds them all when the
 * plan is replanned. DrawPresentations creates a presentation for each line, adds it to the layer
 * and records it. ClearPresentations removes and disposes the recorded ones, and ApplyReplan runs
 * the clear and then the draw. The shared list is touched only under _lock, and the layer is made
 * visible once its first set of presentations is built.
 */
using System;
using System.Collections.Generic;
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using iXFlight.FlightManagement.Viewports.Common.TerralensExtended;
using iXFlight.EventGroups;
using P1Infrastructure.Logging;

namespace iXFlight.FlightManagement.Viewports.EventDriven.Common.FlightLineModel
{

    internal sealed class EventsLineNumberLayer : IXPresentationLayer2D
    {
        private readonly ViewportSpecificEventGroup _viewportSpecificEventGroup;
        private readonly List<EventsLineNumberPresentation> _presentations;
        /// <summary>
        /// Guards _presentations so that building and clearing cannot interleave on the list.
        /// </summary>
        private readonly object _lock = new object();

        public EventsLineNumberLayer(List<FlightLine> flightLines, ViewportSpecificEventGroup viewportSpecificEventGroup)
        {
            _viewportSpecificEventGroup = viewportSpecificEventGroup;
            _presentations = new List<EventsLineNumberPresentation>();

            DrawPresentations(flightLines);
            
            Visibility = true;
        }
        
        public void ApplyReplan(List<FlightLine> flightLines)
        {
            // Clearing first removes and disposes the old presentations, so lines dropped by the
            // replan lose their numbers and lines that are kept are not drawn twice.
            ClearPresentations();
            DrawPresentations(flightLines);
        }

        private void DrawPresentations(List<FlightLine> flightLines)
        {
            foreach (FlightLine line in flightLines)
            {
                // A failure on one line is logged and skipped, so the remaining lines still get
                // their numbers, and the failing line gets no recorded presentation.
                try
                {
                    lock (_lock)
                    {
                        EventsLineNumberPresentation presentation = 
                            new EventsLineNumberPresentation(line, _viewportSpecificEventGroup);
                        add(presentation);
                        _presentations.Add(presentation);
                    }
                }
                catch (Exception e)
                {
                    Logger.LogWarning($"EventsLineNumberLayer: failed creating presentation for {line?.ID}. {e.Message}");
                }
            }
        }

        private void ClearPresentations()
        {
            lock (_lock)
            {
                foreach (var presentation in _presentations)
                {
                    Remove(presentation);
                    presentation.Dispose();
                }
                _presentations.Clear();
            }
        }
        
        protected override void Dispose(bool disposing)
        {
            lock (_lock)
            {
                _presentations.Clear();
            }
            base.Dispose(disposing);
        }
    }
}
