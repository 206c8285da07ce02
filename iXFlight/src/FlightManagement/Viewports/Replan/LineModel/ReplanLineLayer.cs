/*
 * Draws every given replan line by adding one ReplanLinePresentation per line to this layer, in
 * list order; an empty list gives an empty layer.
 */
using System.Collections.Generic;
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using iXFlight.FlightManagement.Viewports.Common.TerralensExtended;
using iXFlight.Replan;
using SolviZa;

namespace iXFlight.FlightManagement.Viewports.Replan.LineModel
{
    /// <summary>
    /// drawing class, holds the presentations of all replan lines
    /// </summary>
    internal class ReplanLineLayer : IXPresentationLayer2D
    {   
        public ReplanLineLayer(List<ReplanLine> lines)
        {
            foreach (var line in lines)
            {
                var presentation = new ReplanLinePresentation(line);
                add(presentation);
            }
        }
    }
}
