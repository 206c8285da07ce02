/*
 * Draws one capture as a map marker with the capture's original index centered on it, sized from
 * the viewport's capture point size. The constructor builds everything. It places a geo marker at
 * the planned position and a geo group at the same point holding a screen-space label, then orders
 * them so the label draws over the marker. Dispose only drops the references before the base
 * cleanup.
 */
using System.Windows.Media;
using SolviZa;
using iXFlight.FlightManagement.Viewports.Common.TerralensExtended;
using VelvaTo;
using VelvaTo.FlightManagement.Helpers;
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;

namespace iXFlight.FlightManagement.Common.PositionedModels.CaptureModel
{
    /// <summary>
    /// Base class for presenting a capture point on the map as a numbered marker.
    /// </summary>
    abstract class BasicCapturePresentation : IXBasicPresentation
    {
        protected Capture _capture;

        protected GeoMarker _marker;

        protected readonly ViewportSpecificEventGroup _viewportSpecificEventGroup;

        protected BasicCapturePresentation(Capture capture, ViewportSpecificEventGroup viewportSpecificEventGroup)
        {
            _viewportSpecificEventGroup = viewportSpecificEventGroup;

            _capture = capture;

            Position position = capture.PlannedPosition;

            var capPoint = new LatLongPoint(new DegreeAngle(position.Latitude),
                                            new DegreeAngle(position.Longitude));

            _marker = new GeoMarker(capPoint);
            // The marker symbol is 1.5 times the configured point size and the label font is 0.7
            // times, both truncated by the uint cast; a size of 20 gives a 30 symbol and a 14
            // font, so the number fits inside the marker.
            _marker.SymbolSize = (uint)(viewportSpecificEventGroup.CapturePointSize.Data * 1.5);
            _marker.PrimitiveColor = new SolviZa.Color(0, 0, 0);

            add(_marker);

            var capGroup = new GeoGroup();
            capGroup.Position = capPoint;

            _capNumLabel = new ScreenString(capture.OriginalIndex.ToString())
            {
                Font = new BasicFont("Calibri"),
                Position = new ScreenPoint(0, 0),
                PrimitiveColor = new SolviZa.Color(255, 255, 255),
                FontSize = (uint)(viewportSpecificEventGroup.CapturePointSize.Data * 0.7),
                HAlignment = ScreenString.HorizontalAlignment.HALIGN_MID,
                VAlignment = ScreenString.VerticalAlignment.VALIGN_MID
            };

            // Captures marked bad swap the default white-on-black colours to black-on-white so
            // they stand out from the rest.
            if (_capture.MarkedBad)
            {
                _capNumLabel.PrimitiveColor = new SolviZa.Color(0, 0, 0);
                _marker.PrimitiveColor = new SolviZa.Color(255, 255, 255);
            }

            

            capGroup.add(_capNumLabel);

            Visibility = true;
            _capNumLabel.Visibility = true;
            _marker.Visibility = true;
            

            add(capGroup);
            // The marker goes to the back and the label group to the front, so the number is never
            // hidden under the symbol.
            sendToBack(_marker);
            BringToFront(capGroup);
        }

        protected ScreenString _capNumLabel;
        protected override void Dispose(bool disposing)
        {
            _capture = null;
            _marker = null;
            _capNumLabel = null;

            base.Dispose(disposing);
        }
    }
}
