using System.Collections.Generic;
using iXFlight.FlightManagement.Viewports.Common.TerralensExtended;
using iXFlight.Replan;
using SolviZa;

namespace iXFlight.FlightManagement.Viewports.Replan.CaptureModel
{
    /// <summary>
    /// provides the drawing for all replan capture markers
    /// </summary>
    internal class ReplanCaptureLayer : IXPresentationLayer2D
    {
        /// <summary>
        /// Adds one marker presentation per capture; an empty list yields an empty layer.
        /// </summary>
        public ReplanCaptureLayer(List<ReplanCapture> captures)
        {
            foreach (var capture in captures)
            {
                var presentation = new ReplanCapturePresentation(capture);
                add(presentation); // transfers ownership of the presentation to this layer
            }
        }
    }
}
