/*
 * Builds the on-map drawing for one captured image: a center marker with a line:number label, and
 * a footprint polygon. The footprint comes from the logged image when it has one. Otherwise it is
 * computed from the trigger position and camera configuration and then written back into the
 * logged image. Each part is skipped if its geometry was not found, so a presentation can have a
 * marker without a polygon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelvaTo.FlightManagement.Models.ImageModel;
using VelvaTo.FlightManagement.TerralensExtension;
using VelvaTo.Utils;
using P1Infrastructure.Logging;
using SolviZa;
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Viewports.Common.TerralensExtended;

namespace iXFlight.FlightManagement.Viewports.Common.PositionedModels.ImageModel;

internal abstract class BasicImageLayer : IXPresentationLayer2D
{
}

/// <summary>
/// A presentation object that represents a captured image on the viewport.
/// </summary>
internal class BasicImagePresentation : IXBasicPresentation
{
    protected ScreenString _capNumLabel = null!;
    protected CaptureGeoPolygon _capturePolygon = null!;
    protected BaseGeoThumbnailPresentation _geoThumbnail = null!;
    protected List<GeoPoint>? _footPrintCorners;
    protected FlightImage _flightImage;
    protected GeoMarker _marker = null!;
    protected ViewportSpecificEventGroup _viewportSpecificEventGroup;

    public BasicImagePresentation(FlightImage flightImage, ViewportSpecificEventGroup viewportSpecificEventGroup)
    {
        _flightImage = flightImage;
        _viewportSpecificEventGroup = viewportSpecificEventGroup;

        // When the logged path fails, CalculateFootprint overwrites center, so the marker falls
        // back to the trigger position.
        if (!GetFootprintPointsFromFlightImage(out GeoPoint? center))
        {
            CalculateFootprint(out center);
        }

        if (center != null)
        {
            CreateCenterMarker(center);
        }

        if (_footPrintCorners != null)
        {
            CreateGeoPolygon(_footPrintCorners);
        }
    }

    private bool GetFootprintPointsFromFlightImage(out GeoPoint? center)
    {
        center = null;

        // A missing logged image, a missing center or an empty corner list sends the caller on to
        // CalculateFootprint.
        if (_flightImage.LoggedImage?.FootprintCenter == null || _flightImage.LoggedImage.FootprintCorners.Count == 0)
        {
            return false;
        }

        try
        {
            center = _flightImage.LoggedImage.FootprintCenter.PositionToGeoPoint();
            _footPrintCorners = _flightImage.LoggedImage.FootprintCorners.Select(p => p.PositionToGeoPoint()).ToList();

            // check if image captured in ROI
            FootPrintCalculator.Instance.CheckIfIsInRoi(_footPrintCorners, out var isInRoi);
            _flightImage.IsInROI = isInRoi;
            return true;
        }
        catch (Exception e)
        {
            // Conversion or ROI-check failures are logged at debug level and also fall back to
            // calculation.
            Logger.LogDebug($"BasicImagePresentation: failed GetFootprintPointsFromFlightImage. {e.Message}");
        }

        // if can not calculate then return false
        return false;
    }

    private void CalculateFootprint(out GeoPoint? center)
    {
        center = _flightImage.TriggerPosition.PositionToGeoPoint();

        // IsInROI is overwritten in CalcFootprint() so no need to try to resolve it
        bool isInROI = false;

        if (_flightImage.Configuration != null)
        {
            // center is passed by ref and may be replaced by the calculator; without a
            // configuration it stays the trigger position and no corners are made, so only the
            // marker is drawn.
            _footPrintCorners = FootPrintCalculator.Instance.CalcFootprintCorners(_flightImage.TriggerPosition,
                _flightImage.Configuration!, ref center, out isInROI);
            if (_flightImage.LoggedImage != null && _footPrintCorners != null)
            {
                // Storing the result means a later presentation of the same image takes the logged
                // path.
                _flightImage.LoggedImage.FootprintCenter = center.GeoPointToPosition();
                _flightImage.LoggedImage.FootprintCorners =
                    _footPrintCorners.Select(p => p.GeoPointToPosition()).ToList();
            }

            _flightImage.IsInROI = isInROI;
        }
    }

    private void CreateCenterMarker(GeoPoint center)
    {
        // Sizes scale with CapturePointSize: a setting of 20 gives a marker of 30 and a label font
        // of 14.
        _marker = new GeoMarker(center)
        {
            SymbolSize = (uint)(_viewportSpecificEventGroup.CapturePointSize.Data * 1.5), PrimitiveColor = new Color(0, 0, 0)
        };
        add(_marker);

        var cap = new GeoGroup();
        add(cap);

        cap.Position = center;

        // The label shows the line number and the number in the line, for example 3:12, centered
        // on the marker position.
        _capNumLabel = new ScreenString($"{_flightImage.LineNumber}:{_flightImage.NumberInLine}");
        _capNumLabel.Font = new BasicFont("Calibri");
        _capNumLabel.Position = new ScreenPoint(0, 0);
        _capNumLabel.PrimitiveColor = new Color(255, 255, 255);
        _capNumLabel.FontSize = (uint)(_viewportSpecificEventGroup.CapturePointSize.Data * 0.7);
        _capNumLabel.HAlignment = ScreenString.HorizontalAlignment.kCenter;
        _capNumLabel.VAlignment = ScreenString.VerticalAlignment.kMiddle;
        cap.add(_capNumLabel);

        Visibility = true;
        // The presentation itself is shown, but the marker and label start hidden until
        // MarkerVisibilty is set.
        MarkerVisibilty = false;

        // move marker in point before area so it will no be in front of it
        sendToBack(_marker);

        BringToFront(cap);
    }

    private void CreateGeoPolygon(List<GeoPoint> points)
    {
        // Fill alpha 180 keeps the footprint partly transparent; the polygon starts hidden and
        // carries the ROI flag set while the footprint was resolved.
        _capturePolygon = new CaptureGeoPolygon(points, _flightImage.ImageID)
        {
            PrimitiveColor = new Color(0, 0, 255),
            FillColor = new Color(0, 0, 255, 180),
            Fill = new BasicFill(BasicFill.BasicFillType.kSolid),
            MarkedBad = false,
            CameraConfiguration = _flightImage.Configuration,
            IsInROI = _flightImage.IsInROI,
            Visibility = false
        };

        add(_capturePolygon);

        BringToFront(_capturePolygon);
    }

    protected override void Dispose(bool disposing)
    {
        _capturePolygon = null!;
        _marker = null!;
        _capNumLabel = null!;

        base.Dispose(disposing);
    }

    /// <summary>
    /// Requires the image to have a configuration.
    /// </summary>
    public int CameraConfigurationId => _flightImage.Configuration.Id;

    public bool IsInROI => _flightImage.IsInROI;

    public bool MarkerVisibilty
    {
        // Usable only after CreateCenterMarker has run, because both targets are created there.
        set
        {
            _marker.Visibility = value;
            _capNumLabel.Visibility = value;
        }
    }
}
