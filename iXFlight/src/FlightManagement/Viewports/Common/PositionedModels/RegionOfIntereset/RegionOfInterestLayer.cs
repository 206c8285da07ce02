using iXFlight.FlightManagement.Viewports.Common.TerralensExtended;
using SolviZa;

namespace iXFlight.FlightManagement.Viewports.Common.PositionedModels.RegionOfIntereset;

// A presentation layer to draw the Region of Interest (ROI)
internal class RegionOfInterestLayer : IXPresentationLayer2D
{
    /// <summary>
    /// Each polygon becomes its own presentation, so every region of interest is added as a
    /// separate visible object under this layer.
    /// </summary>
    public void AddRoi(GeoPolygon roiPolygon)
    {
        var presentation = new RegionOfInterestPresentation(roiPolygon)
        {
            Visibility = true
        };
        add(presentation);
    }
}

/// <summary>
/// A presentation object that represents a region of interest (ROI).
/// </summary>
internal class RegionOfInterestPresentation : IXBasicPresentation
{
    public RegionOfInterestPresentation(GeoPolygon polygon)
    {
        // Copies only the points into a new polygon, so the styling set here does not change the
        // caller's polygon.
        var newPolygon = new GeoPolygon(polygon.getPoints())
        {
            EdgeWidth = 5,
            FillColor = new Color(60, 225, 235),
            Fill = new BasicFill(BasicFill.BasicFillType.kDiagCross),
            Visibility = true
        };
        add(newPolygon);
    }
}
