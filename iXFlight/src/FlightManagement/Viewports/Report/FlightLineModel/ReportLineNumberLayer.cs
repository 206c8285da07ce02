/*
 * Map layer of line-number labels, one ReportLineNumberPresentation per flight line, made visible
 * as soon as it is built. The labels are tracked in a list so that disposal can take each one out
 * of the layer and dispose it while holding the viewport lock. Unlike the flight-line layer, it
 * takes no lock on itself.
 */
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using iXFlight.FlightManagement.Viewports.Common.TerralensExtended;
using System.Collections.Generic;

namespace iXFlight.FlightManagement.Viewports.Report.FlightLineModel
{
    internal sealed class ReportLineNumberLayer : IXPresentationLayer2D
    {
        private bool _disposed;
        private List<ReportLineNumberPresentation> _presentations;
        public ReportLineNumberLayer(List<FlightLine> flightLines, ViewportSpecificEventGroup viewportSpecificEventGroup)
        {
            _presentations = new List<ReportLineNumberPresentation>();
            foreach (var line in flightLines)
            {
                ReportLineNumberPresentation pLine = new ReportLineNumberPresentation(line, viewportSpecificEventGroup);
                add(pLine);
                _presentations.Add(pLine);
            }
            // Visibility is switched on in the constructor, so the layer needs no separate show
            // call.
            Visibility = true;
        }
        protected override void Dispose(bool disposing)
        {
            if (_disposed)
                return;
            if (disposing)
            {
                using (new IXViewPortLock())
                {
                    foreach (var presentation in _presentations)
                    {
                        Remove(presentation);
                        presentation.Dispose();
                    }

                    // Clearing the list after disposal leaves no references to labels that have
                    // been disposed.
                    _presentations.Clear();
                }
            }
            _disposed = true;
            base.Dispose(disposing);
        }
    }
}
