/*
 * Draws a flight line on the viewport as one blue straight segment from the planned position of
 * the line's first capture to that of its last, using the viewport's flight-line width setting.
 */
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using iXFlight.FlightManagement.Viewports.Common.TerralensExtended;
using SolviZa;
using iXFlight.EventGroups;
using VelvaTo.Utils;

namespace iXFlight.FlightManagement.Viewports.Common.PositionedModels.FlightLineModel;

internal abstract class BasicFlightLineLayer : IXPresentationLayer2D
{
}

internal class BasicFlightLinePresentation : IXBasicPresentation
{
    #region Protected and Private Fields

    protected GeoPolyline? _flightLine;
    protected readonly ViewportSpecificEventGroup _viewportSpecificEventGroup;
    #endregion

    public BasicFlightLinePresentation(FlightLine line, ViewportSpecificEventGroup viewportSpecificEventGroup)
    {
        _viewportSpecificEventGroup = viewportSpecificEventGroup;

        _flightLine = new GeoPolyline();
        // Requires at least one capture; with exactly one, both points coincide.
        var point = line.Captures[0].PlannedPosition.PositionToGeoPoint();
        _flightLine.append(point);
        point = line.Captures[^1].PlannedPosition.PositionToGeoPoint();
        _flightLine.append(point);
        _flightLine.PrimitiveColor = new Color(0, 80, 255);
        // The width is read once here, so later changes to FlightLineWidth do not reach an
        // existing line.
        _flightLine.LineWidth = _viewportSpecificEventGroup.FlightLineWidth.Data;
        _flightLine.Style = new BasicLine();

        add(_flightLine);
    }

    // Protected implementation of Dispose pattern.
    protected override void Dispose(bool disposing)
    {
        _flightLine = null;

        base.Dispose(disposing);
    }
}
