/*
 * Builds a flight plan from a GeoJSON export: FlightLines.geojson and ImagePosition.geojson in the
 * project directory, plus .tif and .geojson map candidates. CreateFlightPlan loads the ROI and map
 * sources, lists refly files, and then runs the base initialization. That initialization is
 * followed by camera-system resolution and a target-altitude reset. The
 * InitIXFlightPlanAndCollection override parses lines first and captures second. It fills the
 * FlightLinesAndCapturesCollection and the IXFlightPlan's PlanLines side by side. Each capture is
 * then attached to its parsed line in both structures.
 */
using SolviZa;
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Common.PositionedModels.CaptureModel;
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using iXFlight.JsonConverters;
using iXFlight.UiProgressScreen;
using VelvaTo.FlightManagement.Helpers;
using P1Infrastructure.Logging;
using SharpProj;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Position = VelvaTo.FlightManagement.Helpers.Position;

namespace iXFlight.FlightManagement.Plan.Factory
{
    /// <summary>
    /// Flight plan factory for the GeoJSON plan format; lines, captures and the AOI all come from
    /// GeoJSON files.
    /// </summary>
    class IxPlanGeoJsonFactory : BaseFlightPlanFactory
    {
        public IxPlanGeoJsonFactory(FlightControlEventGroup flightControlEventGroup, FlightViewEventGroup flightViewEventGroup, ApplicationLog flightPlanLog)
            : base(flightControlEventGroup, flightViewEventGroup, flightPlanLog)
        {
        }

        public override FlightPlan CreateFlightPlan(string flightPlanFolder, FlightPlanDataEventGroup flightPlanDataEventGroup)
        {
            FlightPlan newGeoJsonFlightPlan = new FlightPlan(flightPlanFolder, FlightPlanType.iXPlan_GeoJson, _flightControlEventGroup, _flightViewEventGroup, flightPlanDataEventGroup, _flightPlanLog);

            UpdateFlightPlanMaps(newGeoJsonFlightPlan);
            newGeoJsonFlightPlan.ListOfReflyPlanFiles = GetReflyPlanFiles(flightPlanFolder);
            InitFlightPlan("IX-Plan GeoJson", newGeoJsonFlightPlan, flightPlanDataEventGroup);
            UpdateCameraSystem(newGeoJsonFlightPlan, flightPlanDataEventGroup);
            newGeoJsonFlightPlan.ResetTargetAltitude();

            return newGeoJsonFlightPlan;
        }

        public override void UpdateFlightPlanMaps(FlightPlan flightPlan)
        {
            UpdateRoiFromTxtFile(flightPlan);
            UpdateMapSource(flightPlan);
        }

        private void UpdateMapSource(FlightPlan flightPlan)
        {
            List<string> searchExtensionList = new List<string> { ".tif", ".geojson" };
            var nameFilPathMap = SearchCandidateFileList(flightPlan, searchExtensionList);
            // With no candidate files, the ROI loaded from the text file is left as it is.
            if (nameFilPathMap.Count == 0) return;

            foreach (KeyValuePair<string, string> pair in nameFilPathMap)
            {
                // This is a substring match. If the ROI title were "ROI", a file keyed "ROI_old"
                // would also be parsed as the AOI. AOI files are consumed here and never reach
                // SortMapSource.
                if (pair.Key.Contains(flightPlan.ROIShapeFileTitle))
                {
                    ParseAoiGeoJson(ref flightPlan, pair.Value);
                    UpdateROITxtFileIfNeeded(flightPlan);
                    continue;
                }

                var map = new MapSource(pair.Value);
                if (map == null)
                {
                    Logger.LogWarning("Unable to open a map that we have previously seen working");
                    continue;
                }

                // The base class decides which plan slot, if any, this map fills.
                SortMapSource(flightPlan, map);
            }
        }

        protected override void InitIXFlightPlanAndCollection(ref FlightPlan flightPlan, ref IXFlightPlan ixFlightPlan, ref FlightLinesAndCapturesCollection flightLineCollection)
        {
            // Lines must be parsed first, because capture parsing looks up its line in
            // collection.Lines and ixFlightPlan.PlanLines.
            ParseFlightLinesGeoJson(ref flightLineCollection, flightPlan, ref ixFlightPlan);
            ParseImagePositionGeoJson(ref flightLineCollection, flightPlan, ref ixFlightPlan);
        }

        private void ParseFlightLinesGeoJson(ref FlightLinesAndCapturesCollection collection, FlightPlan flightPlan, ref IXFlightPlan ixFlightPlan)
        {
            // The file name is fixed, and File.ReadAllText throws if the file is missing from the
            // project directory.
            string filePath = Path.Combine(flightPlan.ProjectDirectory, "FlightLines.geojson");

            var opt = new JsonSerializerOptions
            {
                Converters = { new IXPlanLinesJsonConverter() }
            };
            var linesInFile = JsonSerializer.Deserialize<IXPlanLines>(File.ReadAllText(filePath), opt);
            foreach (IXPlanLine line in linesInFile.Lines)
            {
                // The sub-index is always 0, and the altitude is converted from feet, so AltFt
                // 1000 becomes 304.8 m. UniqueID comes from int.Parse of the feature id, which
                // throws on a non-integer id. MaxSpeed is fixed at 100 for every line.
                FlightLine flightLine = new FlightLine
                {
                    ID = new FlightLineId(line.properties.parentGUID, 0),
                    Height = new Foot(line.properties.AltFt).MeterValue,
                    UniqueID = int.Parse(line.id),
                    MaxSpeed = 100
                };

                // The first line's sensor becomes the expected camera system. Once it is "Error",
                // every later line mismatches again and logs again. Sensors A, A, B, A give A, A,
                // Error, Error, with two log entries.
                if (flightPlan.ExpectedCameraSystem == "")
                {
                    flightPlan.ExpectedCameraSystem = line.properties.Sensor;
                }
                else if (flightPlan.ExpectedCameraSystem != line.properties.Sensor)
                {
                    Logger.LogError("IXPlanParser: Only supports all flight lines to use the same kind of camera system");
                    flightPlan.ExpectedCameraSystem = "Error";
                }

                // The sensor result is copied for every line, including lines rejected just below.
                ixFlightPlan.ExpectedCameraSystem = flightPlan.ExpectedCameraSystem;
                // Only valid lines enter both the collection and PlanLines, so the two lists hold
                // the same lines in the same order.
                if (IsLineValid(flightLine))
                {
                    collection.Lines.Add(flightLine);
                    ixFlightPlan.PlanLines.Add(new PlanLine { Id = flightLine.ID.Id, AltitudeMeters = flightLine.Height, MaxSpeedKnots = flightLine.MaxSpeed });
                }
            }
        }

        private void ParseImagePositionGeoJson(ref FlightLinesAndCapturesCollection collection, FlightPlan flightPlan, ref IXFlightPlan ixFlightPlan)
        {
            string filePath = Path.Combine(flightPlan.ProjectDirectory, "ImagePosition.geojson");

            var opt = new JsonSerializerOptions
            {
                Converters = { new IXPlanImagePositionJsonConverter() }
            };
            var capturesInFile = JsonSerializer.Deserialize<IXPlanCaptures>(File.ReadAllText(filePath), opt);

            FlightLine lastFlightLine = null;
            PlanLine planLine = null;
            // The source CRS is read from the file itself, and both CRS and transform are disposed
            // when the method returns.
            using var flightPlanCrs = GetCoordinateReferenceSystem(capturesInFile.Crs);
            using var transform = CoordinateTransform.Create(flightPlanCrs, kWGS84);
            foreach (var capture in capturesInFile.Captures)
            {
                // Captures with fewer than three coordinates are logged and dropped before any
                // conversion.
                if (capture.geometry.coordinates.Count < 3)
                {
                    Logger.LogError("IxPlanGeoJsonFactory: bad capture points coordinates format");
                    continue;
                }

                Position position = ConvertByCrs(transform, capture.geometry.coordinates);

                Capture planCapture = new Capture(flightPlan, position)
                {
                    OriginalIndex = capture.properties.ImageID
                };

                //here the assumption is that "parent line id" is an integer followed by an optional "-A" or "-B" stereo indicator
                string index = capture.properties.ParentLineID.Split("-")[0];
                planCapture.FlightLineId = new FlightLineId( int.Parse(index), 0);
                // Invalid captures are skipped before being added anywhere, so no line or PlanLine
                // ever holds them.
                if (!IsCaptureValid(planCapture))
                {
                    Logger.LogError("IxPlanGeoJsonFactory: parsed capture is not valid");
                    continue;
                }

                collection.Captures.Add(planCapture);

                PlanCapture planCaptureToAdd = new PlanCapture
                {
                    Position = planCapture.PlannedPosition, NumberInLine = planCapture.OriginalIndex,
                    MinGSDCm = planCapture.GSDMin, MaxGSDCm = planCapture.GSDMax, TargetGSDCm = planCapture.GSD,
                    DistanceToNextMeters = planCapture.DistanceToNext
                };

                if (lastFlightLine == null || lastFlightLine.ID.Id != planCapture.LineNumber)
                {
                    lastFlightLine = collection.Lines.FirstOrDefault(line => line.ID.Id == planCapture.LineNumber);
                }

                // A capture whose line was not parsed stays in collection.Captures but is attached
                // to no FlightLine or PlanLine, and its PlanCapture is discarded.
                if (lastFlightLine != null)
                {
                    lastFlightLine.Captures.Add(planCapture);
                    // The capture takes the line's own FlightLineId object in place of the one
                    // built from the parent line id.
                    planCapture.FlightLineId = lastFlightLine.ID;
                    planCaptureToAdd.LineNumber = lastFlightLine.ID.Id;
                    
                    // PlanLine gets the same caching as the flight line, keyed on the same line
                    // number.
                    if(planLine == null || planLine.Id != planCapture.LineNumber)
                    {
                        planLine = ixFlightPlan.PlanLines.FirstOrDefault(line => line.Id == lastFlightLine.ID.Id);
                    }

                    planLine?.Captures.Add(planCaptureToAdd);
                }
            }
        }
    }
}
