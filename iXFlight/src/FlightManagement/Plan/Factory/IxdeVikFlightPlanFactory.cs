/*
 * Builds a FlightPlan from a project folder whose lines and captures come from a JSON plan file.
 * CreateFlightPlan makes the plan, attaches map sources and region polygons found in the folder,
 * lists refly plan files, fills lines and captures from the JSON, then updates the camera system
 * and resets the target altitude. UpdateFlightPlanMaps reads the ROI from a text file and sorts
 * each shapefile or GeoTIFF into the plan. It also loads ROI polygons from a .shx or .geojson file
 * whose path contains the plan's ROI title. Parsing fills a lines-and-captures collection, which
 * is then sorted by line ID and copied into the plan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using iXFlight.EventGroups;
using iXFlight.FlightManagement.Common.PositionedModels.CaptureModel;
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using SolviZa;
using VelvaTo.FlightManagement.Helpers;
using P1Infrastructure.Logging;

namespace iXFlight.FlightManagement.Plan.Factory
{
    internal class IxdeVikFlightPlanFactory : BaseFlightPlanFactory
    {
        public IxdeVikFlightPlanFactory(FlightControlEventGroup flightControlEventGroup,
                                         FlightViewEventGroup flightViewEventGroup,
            ApplicationLog flightPlanLog) :
            base(flightControlEventGroup, flightViewEventGroup, flightPlanLog)
        {
        }

        /// <summary>
        /// UpdateCameraSystem runs after the JSON has set ExpectedCameraSystem. A parse failure
        /// logs a warning and skips filling lines, but creation still continues and returns the
        /// plan.
        /// </summary>
        public override FlightPlan CreateFlightPlan(string flightPlanFolder,
                                                    FlightPlanDataEventGroup flightPlanDataEventGroup)
        {
            FlightPlan flightPlan = new FlightPlan(flightPlanFolder,
                                                   FlightPlanType.IxdeVikJson,
                                                   _flightControlEventGroup,
                                                   _flightViewEventGroup,
                                                   flightPlanDataEventGroup,
                                                   _flightPlanLog);
            UpdateFlightPlanMaps(flightPlan);
            flightPlan.ListOfReflyPlanFiles = GetReflyPlanFiles(flightPlanFolder);
            InitFlightPlanFromJsonFile(flightPlan, flightPlanDataEventGroup);
            UpdateCameraSystem(flightPlan, flightPlanDataEventGroup);
            flightPlan.ResetTargetAltitude();

            return flightPlan;
        }

        public override void UpdateFlightPlanMaps(FlightPlan flightPlan)
        {
            UpdateRoiFromTxtFile(flightPlan);
            UpdateMapSource(flightPlan);
            UpdateRoiPolygons(flightPlan);
        }

        /// <summary>
        /// Runs only when RequireDtmAndRoi is set. Any exception is logged at debug level and
        /// swallowed, leaving the plan's polygons as they were.
        /// </summary>
        private void UpdateRoiPolygons(FlightPlan flightPlan)
        {
            if (!_flightControlEventGroup.RequireDtmAndRoi.Data)
            {
                Logger.LogDebug("IxdeVikFlightPlanFactory: Don't require Aoi, skipping..");
                return;
            }

            try
            {
                var regionShapeFiles = SearchCandidateFileList(flightPlan, new List<string> { ".shx", ".geojson" });
                // When no candidate path contains the title, this is null; the extension is then
                // null too, and no case matches.
                var regionShapeFile = regionShapeFiles.Values.FirstOrDefault(f => f.Contains(flightPlan.ROIShapeFileTitle));
                var ext = Path.GetExtension(regionShapeFile);
                switch (ext)
                {
                    case ".shx":
                        var regionMap = new MapSource(regionShapeFile);
                        UpdateRoiPolygonsFromMap(flightPlan, regionMap);
                        break;
                    case ".geojson":
                        ParseAoiGeoJson(ref flightPlan, regionShapeFile);
                        break;
                }
            }
            catch (Exception e)
            {
                Logger.LogDebug($"IxdeVikFlightPlanFactory: failed updating Aois.{e.Message}");
            }
        }

        /// <summary>
        /// Every .shx or .tif candidate is opened and passed to SortMapSource in turn.
        /// </summary>
        private void UpdateMapSource(FlightPlan flightPlan)
        {
            var mapFiles = SearchCandidateFileList(flightPlan, new List<string> { ".shx", ".tif" });
            if (mapFiles.Count == 0)
            {
                return;
            }

            foreach (var keyFileNamePair in mapFiles)
            {
                var map = new MapSource(keyFileNamePair.Value);
                if (map == null)
                {
                    Logger.LogWarning($"Unable to open a map that we have previously seen working");
                    continue;
                }

                SortMapSource(flightPlan, map);
            }
        }

        protected override void SortMapSource(FlightPlan flightPlan, MapSource map)
        {
            // Maps whose data type is still the default are ignored. A map titled "FlightLines"
            // becomes the flight-lines map, and all others use the base sorting.
            if (map.SourceInformation.DataType != default(MapSourceInfo.MapDataType))
            {
                if (map.SourceInformation.Title == "FlightLines")
                {
                    flightPlan.FlightLinesMap = map;
                }
                else
                {
                    base.SortMapSource(flightPlan, map);
                }
            }
        }

        private void InitFlightPlanFromJsonFile(FlightPlan flightPlan, FlightPlanDataEventGroup flightPlanDataEventGroup)
        {
            _flightPlanLog.LogInformation("==============================================");
            _flightPlanLog.LogInformation("Read FlightPlan.json: {0}", flightPlan.IXPlanName);
            _flightPlanLog.LogInformation("==============================================");

            var flightLineCollection = new FlightLinesAndCapturesCollection();

            var success = TryParsePlanFromJson(flightPlan, flightLineCollection);

            if (!success)
            {
                Logger.LogWarning("IxdeVikFlightPlanFactory: failed reading FlightPlan.json. fallback to Shape files");
                flightPlan = null;
                return;
            }

            var flightLines = flightLineCollection.Lines;
            // Sorting happens before filtering, so both line lists are in ID order, while Captures
            // keeps file order.
            flightLines.Sort(delegate (FlightLine l1, FlightLine l2) { return l1.ID.CompareTo(l2.ID); });
            flightPlan.Captures = flightLineCollection.Captures;
            // Lines without captures are dropped. FlightLines is a separate list holding the same
            // line objects, so changing its membership leaves FlightLinesAll intact.
            flightPlan.FlightLinesAll = flightLines.Where(line => line.Captures.Count > 0).ToList();
            flightPlan.FlightLines = new List<FlightLine>(flightPlan.FlightLinesAll);

            SetFlightPlanRangeAndCenter(flightPlan);
            // Orientation is found from the full sorted list, including lines without captures.
            FindPlanOrientation(flightLines, flightPlan, flightPlanDataEventGroup);
            _flightViewEventGroup.IsEmptyFlightPlan.Data = false;
            _flightPlanLog.LogInformation("==============================================");
            _flightPlanLog.LogInformation("Finished FlightPlan.json: {0}", flightPlan.IXPlanName);
            _flightPlanLog.LogInformation("==============================================");
        }

        /// <summary>
        /// Returns false when the file is missing, deserializes to null, or throws. On an exception
        /// the collection may hold lines and captures added before it, and ExpectedCameraSystem is
        /// not set.
        /// </summary>
        private bool TryParsePlanFromJson(FlightPlan flightPlan, FlightLinesAndCapturesCollection flightLineCollection)
        {
            string jsonFilePath = Path.Combine(flightPlan.ProjectDirectory, kFlightLinesJsonFilename);
            try
            {
                if (!File.Exists(jsonFilePath))
                {
                    return false;
                }

                string jsonFile = File.ReadAllText(jsonFilePath);
                IXFlightPlan ixFlightPlan = IXFlightPlan.Deserialize(jsonFile);

                if (ixFlightPlan == null)
                {
                    return false;
                }

                foreach (var planLine in ixFlightPlan.PlanLines)
                {
                    FlightLine line = new FlightLine()
                    {
                        ID = new FlightLineId(planLine.Id, 0),
                        Height = planLine.AltitudeMeters,
                        MaxSpeed = planLine.MaxSpeedKnots,
                    };

                    foreach (var planCapture in planLine.Captures)
                    {
                        Capture capture = new Capture(flightPlan, planCapture.Position)
                        {
                            OriginalIndex = planCapture.NumberInLine,
                            FlightLineId = new FlightLineId(planCapture.LineNumber, 0),
                            GSDMin = planCapture.MinGSDCm,
                            GSDMax = planCapture.MaxGSDCm,
                            GSD = planCapture.TargetGSDCm,
                            DistanceToNext = planCapture.DistanceToNextMeters
                        };
                        // Each capture goes both into its line and into the flat list shared by
                        // the plan.
                        line.Captures.Add(capture);
                        flightLineCollection.Captures.Add(capture);
                    }

                    flightLineCollection.Lines.Add(line);
                }

                flightPlan.ExpectedCameraSystem = ixFlightPlan.ExpectedCameraSystem;
            }
            catch (Exception e)
            {
                Logger.LogDebug("IXPlanFlightPlanFactory: failed reading FlightLines.json. " + e.Message);
                return false;
            }

            return true;
        }
    }
}
