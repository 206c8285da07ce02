using iXFlight.EventGroups;
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using SolviZa;

namespace iXFlight.FlightManagement.Viewports.Report.FlightLineModel
{
    internal class ReportLineNumberPresentation : BasicLineNumberPresentation
    {
        public ReportLineNumberPresentation(FlightLine line, ViewportSpecificEventGroup viewportSpecificEventGroup) : base(line, viewportSpecificEventGroup)
        {
            //workaround for TerraLens issue of upside down text when north is up
            _groupDown.Orientation = new DegreeAngle(0);
            // Both label groups are forced to 0 degrees so the labels read upright on a north-up
            // map.
            _groupUp.Orientation = new DegreeAngle(0);
        }
    }

}
