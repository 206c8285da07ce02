/*
 * Loads a flight plan's background maps, and any region-of-interest polygons, into a viewport as
 * hidden layers, then publishes the map titles and the chosen map to the viewport's event group.
 * LoadMaps must run before SetMapsVisibility, SetMapOpacity or Dispose, because those methods
 * dereference the lists it creates. LoadMaps marks only the first background map active.
 * SetMapsVisibility can therefore show only that map, while SetMapOpacity changes the alpha of Map
 * children in every background layer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Common.TerralensExtended;
using iXFlight.FlightManagement.Plan;
using iXFlight.FlightManagement.Viewports.Common.PositionedModels.ImageModel;
using iXFlight.FlightManagement.Common.PositionedModels.CaptureModel;
using iXFlight.FlightManagement.Viewports.Common.TerralensExtended;
using iXFlight.FlightManagement.Viewports.Common.PositionedModels.RegionOfIntereset;
using iXFlight.FlightManagement.Viewports.EventDriven.Common.FlightLineModel;
using SolviZa;

namespace iXFlight.FlightManagement.Viewports.Common.BaseManagers;

internal abstract class BaseLayerManager : IDisposable
{
    protected IXViewport _viewport = null!;
    protected FlightPlan? _flightPlan;
    protected List<IXMapLayer>? _mapLayers;
    protected List<IXMapLayer>? _mapBackgroundLayers;
    protected BasicCaptureLayer? _capturePresentationLayer;
    protected EventsFlightLineLayer? _flightLinesPresentationLayer;
    protected BasicImageLayer? _imagePresentationLayer;
    protected RegionOfInterestLayer? _regionOfInterestLayer;
    /// <summary>
    /// Stays empty unless the plan has ROI polygons; then it holds the plan's ROI shapefile title.
    /// </summary>
    protected string _roiMapTitle = "";
    protected ViewportSpecificEventGroup _viewSpecificGroup;

    public BaseLayerManager(IXViewport viewport, FlightPlan flightPlan, ViewportSpecificEventGroup viewportSpecificEventGroup)
    {
        _viewport = viewport;
        _flightPlan = flightPlan;
        _viewSpecificGroup = viewportSpecificEventGroup;
    }

    public virtual void LoadMaps(FlightPlan flightPlan)
    {
        // Background Maps
        _mapLayers = new List<IXMapLayer>();
        _mapBackgroundLayers = new List<IXMapLayer>();

        foreach (MapSource entry in flightPlan.BackgroundMaps)
        {
            // Each layer starts hidden and inactive, so nothing draws until a map is active and
            // SetMapsVisibility is called.
            var ms = new IXMapLayer(entry) { Visibility = false, IsActive = false };
            _viewport.Add(ms);
            _mapBackgroundLayers.Add(ms);
        }

        // The ROI layer is created, and HasROI raised, only when the plan has at least one
        // polygon; otherwise _regionOfInterestLayer stays null.
        if (flightPlan.RoiPolygons.Any()) CreateRoiMapLayer(flightPlan);

        if (_mapBackgroundLayers.Count > 0)
        {
            // The first map in plan order becomes the default: with maps A and B, A is made active
            // and published as selected, and the list published is [A, B].
            var ms = _mapBackgroundLayers[0];
            ms.IsActive = true;

            _viewSpecificGroup.SelectedBackgroundMap.Data = ms.SourceInformation.Title;
            _viewSpecificGroup.BackgroundMapList.Data =
                _mapBackgroundLayers.Select(item => item.SourceInformation.Title).ToList();
        }
        else
        {
            // With no background maps, the selector still receives a one-entry list to display.
            _viewSpecificGroup.SelectedBackgroundMap.Data = "No Map Found";
            _viewSpecificGroup.BackgroundMapList.Data = new List<string> { "No Map Found" };
        }
    }

    private void CreateRoiMapLayer(FlightPlan flightPlan)
    {
        // The layer is added hidden while each ROI presentation inside it is visible, so the
        // layer's own visibility decides whether ROIs show.
        _regionOfInterestLayer = new RegionOfInterestLayer { Visibility = false };
        _viewport.Add(_regionOfInterestLayer);
        _roiMapTitle = flightPlan.ROIShapeFileTitle;

        foreach (var roi in flightPlan.RoiPolygons)
        {
            _regionOfInterestLayer.AddRoi(roi);
        }

        _viewSpecificGroup.HasROI.Data = true;
    }

    public void SetMapsVisibility(bool visibility)
    {
        foreach (IXMapLayer mapLayer in _mapBackgroundLayers!)
        {
            if (mapLayer.IsActive)
            {
                // Only the active background map follows the requested visibility
                mapLayer.Visibility = visibility;
            }
            else
            {
                mapLayer.Visibility = false;
            }
        }
    }

    /// <summary>
    /// Opacity is the setting's percentage (0-100), applied as the alpha of every background map.
    /// Requires LoadMaps to have run first.
    /// </summary>
    public void SetMapOpacity(uint opacity)
    {
        // Integer arithmetic truncates: 50 gives 12750 / 100 = 127, and 100 gives 255.
        byte alpha = (byte)(opacity * 255 / 100);
        foreach (IXMapLayer mapLayer in _mapBackgroundLayers!)
        {
            var children = mapLayer.enumerator();
            while (children.MoveNext())
            {
                // Only children that are Map instances get the alpha; other child types are left
                // unchanged.
                if (children.Current is Map map)
                {
                    map.Alpha = alpha;
                }
            }
        }
    }
    protected virtual void Dispose(bool disposing)
    {
        // Empties the lists but does not remove the layers from the viewport; both lists must
        // exist, so LoadMaps has to have run first.
        _mapLayers!.Clear();
        _mapBackgroundLayers!.Clear();

        _viewport = null!;
        _flightPlan = null;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
