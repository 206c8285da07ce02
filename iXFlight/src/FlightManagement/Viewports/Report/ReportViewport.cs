/*
 * Wraps a 2D viewport that renders report maps and saves them as PNG snapshots. LoadProject runs
 * first: it centres the camera on the plan, records the default zoom and creates the
 * ReportLayersManager that the other methods rely on. PrepareForMapGenerations then sets the
 * background and builds the image layer, after which GenerateMap is called once for each map.
 * Cleanup removes the image layer and disposes the manager.
 */
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Plan;
using iXFlight.FlightManagement.Viewports.Common.TerralensExtended;
using iXFlight.FlightManagement.Viewports.Report.Managers;
using SolviZa;
using VelvaTo.FlightManagement.Models.ImageModel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.Windows;

namespace iXFlight.FlightManagement.Viewports.Report
{
    internal sealed class ReportViewport : IXViewport
    {
        public enum MapType
        {
            Captured,
            MissedAndBad,
            Overlap
        }
        private ReportLayersManager _layersManager;
        private FlightPlan _flightPlan;

        public ReportViewport(Viewport2D viewPort) : base(viewPort)
        {
            ViewPort.onSize(2000, 2000);
            ViewPort.BackgroundColor = new SolviZa.Color(220, 220, 220);
            Visibility = true;
        }

        public void LoadProject(FlightPlan flightPlan, ViewportSpecificEventGroup eventGroup, CancellationToken? cancelCreationToken)
        {
            ViewPort.WorldOrigin = flightPlan.PlanCenter;

            // The camera opens at 1.75 times the plan range, wider than the 1.1 default zoom used
            // for snapshots. For example, a 1000 m plan range opens at 1750 m and snapshots use
            // 1100 m.
            Camera = new Camera2D
            {
                Range = new Meter(flightPlan.PlanRange * 1.75),
                Center = flightPlan.PlanCenter
            };
            Camera.update();

            DefaultZoom = new Tuple<GeoPoint, WorldDistance>(Camera.Center, new Meter(flightPlan.PlanRange * 1.1));

            _layersManager = new ReportLayersManager(this, flightPlan, eventGroup);

            _layersManager.LoadMaps(flightPlan);
            _layersManager.SetMapsVisibility(true);
            // The token is stored on the manager and checked by every image-layer loop that runs
            // later.
            _layersManager.CancelCreationToken = cancelCreationToken;

            _flightPlan = flightPlan;
            Update();
        }

        public Tuple<GeoPoint, WorldDistance> DefaultZoom { get; private set; }
        public Action<string> UpdateProgress { get; set; }

        public void ZoomToProject()
        {
            // There is nothing to zoom before a camera exists.
            if (Camera == null)
                return;

            Zoom(DefaultZoom.Item1, DefaultZoom.Item2);
        }
        private void Zoom(GeoPoint center, WorldDistance range)
        {
            Camera.Center = center;
            Camera.Range = range;
        }

        public void PrepareForMapGenerations(List<FlightImage> flightImages, EventGroups.MapsBackground background, string mapName)
        {
            // A ProjectArea background hides every map except the project area; any other choice
            // activates the background titled mapName.
            if (background == EventGroups.MapsBackground.ProjectArea)
            {
                _layersManager.RemoveGeotifBackground();
            }
            else
            {
                _layersManager.AddGeoTiff(mapName);
            }
            // This first image-layer build after LoadMaps is the one that sets BadImages.
            _layersManager.AddLoggedCapturePresentation(flightImages);
        }
        public string GenerateMap(MapType type, int camConfigId, EventGroups.MapsBackground background, List<FlightImage> flightImages = null)
        {
            ZoomToProject();
            switch (type)
            {
                case MapType.Captured:
                    _layersManager.ShowImagePoints(camConfigId);
                    break;
                case MapType.MissedAndBad:
                    // Replaces the image layer with the images passed in and shows all their
                    // points through -1. flightImages must be non-null here, since
                    // CreateImagePresentations loops over it.
                    _layersManager.AddLoggedCapturePresentation(flightImages);
                    _layersManager.ShowImagePoints(-1);
                    break;
                case MapType.Overlap:
                    _layersManager.ShowImagesPolygons(camConfigId);
                    break;
            }
            // Fifteen update passes, 100 ms apart (about 1.5 s in total), run before the snapshot
            // is taken.
            for (int i = 0; i < 15; i++)
            {
                Update();
                System.Threading.Thread.Sleep(100);
            }
            Bitmap bitmap = ViewPort.snapShot();
            // The file name joins the map type and the camera id; for example, type Overlap with
            // id 2 gives Overlap2.png. A later map with the same type and id overwrites it.
            var fileName = ((App)Application.Current).ImagesFolder + "\\" + type.ToString() + $"{camConfigId}.png";
            bitmap.Save(fileName, ImageFormat.Png);
            bitmap.Dispose();
            // After the overlap map, the image layer and the ROI are hidden, and a ProjectArea
            // background is applied again.
            if (type == MapType.Overlap)
            {
                _layersManager.HideLoggedCapturePresentation();
                _layersManager.HideROI();
                if (background == EventGroups.MapsBackground.ProjectArea)
                {
                    _layersManager.RemoveGeotifBackground();
                }
            }
            return fileName;
        }
        public List<FlightImage> BadImages
        {
            get
            {
                // Reading this before LoadProject throws, because the manager is created there.
                return _layersManager.BadImages;
            }
        }

        public void Cleanup()
        {
            // Both calls are skipped before LoadProject. Removal expects an image layer built by
            // PrepareForMapGenerations or GenerateMap.
            _layersManager?.RemoveLoggedCapturePresentation();
            _layersManager?.Dispose();
        }
    }
}
