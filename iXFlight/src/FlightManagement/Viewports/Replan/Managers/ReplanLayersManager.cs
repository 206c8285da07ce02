/*
 * Prepares the replan viewport. LoadProject centers a 2D camera on the plan, swaps in the plan's
 * first background map, and blocks until the map finishes loading. CreatePresentations then builds
 * the line, line-number and capture layers on background tasks. Capture visibility may be set
 * before the capture layer exists: the requested value is remembered and applied when the layer is
 * built, with _capturesLock guarding the layer field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using iXFlight.FlightManagement.Common.PositionedModels;
using iXFlight.FlightManagement.Common.TerralensExtended;
using iXFlight.FlightManagement.Plan;
using iXFlight.FlightManagement.Viewports.Common.TerralensExtended;
using iXFlight.FlightManagement.Viewports.Replan.CaptureModel;
using iXFlight.FlightManagement.Viewports.Replan.LineModel;
using iXFlight.Replan;
using SolviZa;

namespace iXFlight.FlightManagement.Viewports.Replan.Managers
{
    internal class ReplanLayersManager
    {
        private IXMapLayer? _backgroundMap = null;

        /// <summary>
        /// Guards _replanCaptureLayer between the task that creates it and
        /// SetCapturePointsVisibility.
        /// </summary>
        private readonly object _capturesLock = new();
        private ReplanCaptureLayer? _replanCaptureLayer = null;
        /// <summary>
        /// The last requested capture visibility, kept so that a layer created later starts with
        /// it.
        /// </summary>
        private bool _replanCaptureVisibility = false;

        public void LoadProject(IXViewport viewport, FlightPlan flightPlan)
        {
            lock (this)
            {
                var geoPoint = flightPlan.PlanCenter;
                // The camera range is 1.4 times PlanRange, which leaves a margin around the plan;
                // for example, PlanRange 1000 gives a Meter of 1400.
                var radius = new Meter(flightPlan.PlanRange * 1.4);

                viewport.WorldOrigin = geoPoint;
                viewport.Camera = new Camera2D()
                {
                    Range = radius,
                    Center = geoPoint,
                };
                viewport.Camera.update();

                // remove previous map
                var backgroundMap = flightPlan.BackgroundMaps.FirstOrDefault();
                // If the plan has no background map, the previous map layer stays in place.
                if (backgroundMap != null) // remove existing background map and create a new one
                {
                    var newLayer = new IXMapLayer(backgroundMap) {Visibility = true,};

                    // The old layer is removed only once its replacement has been built.
                    if (_backgroundMap != null)
                        viewport.Remove(_backgroundMap);

                    _backgroundMap = newLayer;
                    viewport.Add(_backgroundMap);
                }

                // load background maps, must perform specific steps to ensure complete load
                viewport.ViewPort.setMapLoadingTracked(true);
                viewport.ViewPort.update();
                // Calls update repeatedly until the viewport reports map loading complete, so
                // LoadProject does not return before then.
                while (viewport.ViewPort.isMapLoadingComplete() == false)
                {
                    viewport.ViewPort.update();
                }

                viewport.Update();
            }
        }

        public void CreatePresentations(IXViewport viewport, List<ReplanLine> lines,
            List<ReplanCapture> captures)
        {
            // Each layer is built and added on its own task. CreatePresentations returns before
            // any of them exist, and the order in which they are added is not fixed.
            Task.Run(() =>
            {
                viewport.Add(new ReplanLineLayer(lines));
            });
            
            Task.Run(() =>
            {
                viewport.Add(new ReplanLineNumbersLayer(lines));
            });
            
            Task.Run(() =>
            {
                lock (_capturesLock)
                {
                    // Created under the lock, so SetCapturePointsVisibility either sees no layer
                    // yet, in which case its stored value is applied here, or sees this layer.
                    _replanCaptureLayer = new ReplanCaptureLayer(captures)
                    {
                        Visibility = false,
                    };
                    _replanCaptureLayer.Visibility = _replanCaptureVisibility;
                }

                viewport.Add(_replanCaptureLayer);
            });
        }

        public void SetBackgroundMapVisibility(bool visibility)
        {
            // Does nothing until LoadProject has found a background map.
            if (_backgroundMap != null)
            {
                _backgroundMap.Visibility = visibility;
            }
        }

        public void SetCapturePointsVisibility(bool visibility)
        {
            _replanCaptureVisibility = visibility;
            lock (_capturesLock)
            {
                    if (_replanCaptureLayer != null)
                    {
                        _replanCaptureLayer.Visibility = _replanCaptureVisibility;
                    }
            }
        }

        /// <summary>
        /// Becomes true once any LoadProject has found a background map, and stays true for later
        /// plans that have none.
        /// </summary>
        public bool HasBackgroundMap => _backgroundMap != null;
    }
}
