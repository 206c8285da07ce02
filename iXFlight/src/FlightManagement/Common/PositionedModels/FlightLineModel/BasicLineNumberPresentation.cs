/*
 * Places the flight line's ID as two red world-space labels, one past each end of the line, so the
 * line can be identified from either end. Each label sits in its own geo group, positioned at an
 * end capture moved 100 m outward along the ground track. Both groups are added to this
 * presentation, and Dispose only drops the references.
 */
using SolviZa;
using iXFlight.FlightManagement.Common.PositionedModels;
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using VelvaTo;
using VelvaTo.FlightManagement.Helpers;
using iXFlight.EventGroups;
using VelvaTo.Utils;

namespace iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel
{
    /// <summary>
    /// Base class for line ID presentation on viewport.
    /// </summary>
    abstract class BasicLineNumberPresentation : BasicPresentation
    {
        protected WorldString _labelUp;
        protected WorldString _labelDown;
        protected GeoGroup _groupDown;
        protected GeoGroup _groupUp;
        protected ViewportSpecificEventGroup _viewportSpecificEventGroup;

        public BasicLineNumberPresentation(FlightLine line, ViewportSpecificEventGroup viewportSpecificEventGroup)
        {
            _viewportSpecificEventGroup = viewportSpecificEventGroup;
            _groupDown = new GeoGroup();
            _groupUp = new GeoGroup();

            // The down label starts from the first capture's planned position and moves 100 m
            // along the ground track plus 180, that is, backwards from the first capture; with a
            // ground track of 90 it lands 100 m toward bearing 270. GetFirstCapturePosition uses
            // First, which throws if the line has no captures.
            var line_down_position = new LatLongPoint(new DegreeAngle(line.GetFirstCapturePosition().Latitude),
                        new DegreeAngle(line.GetFirstCapturePosition().Longitude)).move(new PolarPoint(new DegreeAngle(line.GetGroundTrack() + 180),
                        new Meter(100)));

            _groupDown.Position = line_down_position;

            add(_groupDown);

            _labelDown = new WorldString(line.ID.ToString())
            {
                FontSize = _viewportSpecificEventGroup.TerralensFontSize.Data,
                Font = new BasicFont("Calibri"),
                Visibility = true,
                PrimitiveColor = new SolviZa.Color(255, 0, 0),
                VAlignment = WorldString.VerticalAlignment.VALIGN_MID,
                HAlignment = WorldString.HorizontalAlignment.HALIGN_MID
                
            };

            _groupDown.add(_labelDown);

            // The up label moves 100 m from the last capture along the ground track itself, so it
            // sits beyond the line's end, opposite the down label.
            var line_up_position = new LatLongPoint(new DegreeAngle(line.GetLastCapturePosition().Latitude),
                        new DegreeAngle(line.GetLastCapturePosition().Longitude)).move(new PolarPoint(new DegreeAngle(line.GetGroundTrack()),
                        new Meter(100)));

            _groupUp.Position = line_up_position;

            add(_groupUp);

            _labelUp = new WorldString(line.ID.ToString())
            {
                FontSize = _viewportSpecificEventGroup.TerralensFontSize.Data,
                Font = new BasicFont("Calibri"),
                Visibility = true,
                PrimitiveColor = new SolviZa.Color(255, 0, 0),
                VAlignment = WorldString.VerticalAlignment.VALIGN_MID,
                HAlignment = WorldString.HorizontalAlignment.HALIGN_MID
            };

            _groupUp.add(_labelUp);
        }

        protected override void Dispose(bool disposing)
        {
            _labelDown = null;
            _labelUp = null;
            _groupDown = null;
            _groupUp = null;

            base.Dispose(disposing);
        }
    }

}
