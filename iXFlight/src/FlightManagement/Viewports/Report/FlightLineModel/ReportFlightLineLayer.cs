/*
 * Builds a map layer with one flight-line presentation per report line and tears those
 * presentations down on disposal. The constructor adds each presentation to the layer and also
 * keeps it in a list, so Dispose can later remove and dispose the same objects. Both steps run
 * under a lock on the layer instance, and removal also holds the viewport lock.
 */
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using iXFlight.FlightManagement.Viewports.Common.PositionedModels.FlightLineModel;
using iXFlight.FlightManagement.Viewports.Common.TerralensExtended;
using SolviZa;
using System.Collections.Generic;

namespace iXFlight.FlightManagement.Viewports.Report.FlightLineModel
{
    internal class ReportFlightLineLayer : BasicFlightLineLayer
    {
        private bool _disposed;
        /// <summary>
        /// Presentations owned by this layer, kept in step with what add() put into the layer.
        /// </summary>
        private List<BasicFlightLinePresentation> _presentations;
        public ReportFlightLineLayer(List<FlightLine> lines, ViewportSpecificEventGroup viewportSpecificEventGroup)
        {

            _presentations = new List<BasicFlightLinePresentation>();
            lock (this)
            {
                foreach (var line in lines)
                {
                    var lineDic = new BasicFlightLinePresentation(line, viewportSpecificEventGroup);
                    add(lineDic);
                    _presentations.Add(lineDic);
                }
            }
        }
        protected override void Dispose(bool disposing)
        {
            // This guard stops a second Dispose call from removing or disposing the presentations
            // again.
            if (_disposed)
                return;
            if (disposing)
            {
                lock (this)
                {
                    using (new IXViewPortLock())
                    {
                        foreach (var presentation in _presentations)
                        {
                            Remove(presentation);
                            presentation.Dispose();
                        }
                        _presentations.Clear();
                    }
                }
            }
            // Set before the base call, so a call with disposing false also marks the layer as
            // done without touching the presentations.
            _disposed = true;
            base.Dispose(disposing);
        }
    }
}
