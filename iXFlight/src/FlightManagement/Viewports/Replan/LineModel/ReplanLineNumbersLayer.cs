/*
 * Holds the id labels of all replan lines by adding one ReplanLineNumberPresentation per line, so
 * each listed line gets its number at both ends.
 */
using System.Collections.Generic;
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using iXFlight.FlightManagement.Viewports.Common.TerralensExtended;
using iXFlight.Replan;
using SolviZa;

namespace iXFlight.FlightManagement.Viewports.Replan.LineModel
{
    /// <summary>
    /// drawing class, holds the line number presentations of all replan lines
    /// </summary>
    internal class ReplanLineNumbersLayer : IXPresentationLayer2D
    {   
        public ReplanLineNumbersLayer(List<ReplanLine> lines)
        {
            foreach (var line in lines)
            {
                var presentation = new ReplanLineNumberPresentation(line);
                add(presentation);
            }
        }
    }
}
