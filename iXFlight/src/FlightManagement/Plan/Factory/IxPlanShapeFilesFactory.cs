/*
 * Builds a flight plan from a shapefile export. The map search looks for .shx, .dtm and .tif
 * candidates, clears previous map state, and reloads the maps. Maps titled "FlightLines" and
 * "ImageCenters" become the line and capture sources, and the ROI map supplies the ROI polygons.
 * InitIXFlightPlanAndCollection then reads line records from FlightLinesMap and capture records
 * from CapturesMap. Each capture is matched to its line through the line's UniqueID and then
 * relabelled with the line's NR-based ID. Results go into both the
 * FlightLinesAndCapturesCollection and the IXFlightPlan.
 */
using SolviZa;
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Common.PositionedModels;
using iXFlight.FlightManagement.Common.PositionedModels.CaptureModel;
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using iXFlight.UiProgressScreen;
using P1Infrastructure.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VelvaTo.FlightManagement.Helpers;

namespace iXFlight.FlightManagement.Plan.Factory
{
    /// <summary>
    /// Flight plan factory for the shapefile plan format; line and capture attributes are read from
    /// map data records.
    /// </summary>
    class IxPlanShapeFilesFactory : BaseFlightPlanFactory
    {
        public IxPlanShapeFilesFactory(FlightControlEventGroup flightControlEventGroup, FlightViewEventGroup flightViewEventGroup, ApplicationLog flightPlanLog) 
            : base(flightControlEventGroup, flightViewEventGroup, flightPlanLog)
        {
        }

        public override FlightPlan CreateFlightPlan(string flightPlanFolder, FlightPlanDataEventGroup flightPlanDataEventGroup)
        {
            FlightPlan newShpFlightPlan = new FlightPlan(flightPlanFolder, FlightPlanType.iXPlan_Shpefile, _flightControlEventGroup, _flightViewEventGroup, flightPlanDataEventGroup, _flightPlanLog);

            UpdateFlightPlanMaps(newShpFlightPlan);
            newShpFlightPlan.ListOfReflyPlanFiles = GetReflyPlanFiles(flightPlanFolder);
            InitFlightPlan("IX-Plan Shape", newShpFlightPlan, flightPlanDataEventGroup);
            UpdateCameraSystem(newShpFlightPlan, flightPlanDataEventGroup);
            newShpFlightPlan.ResetTargetAltitude();

            return newShpFlightPlan;
        }

        public override void UpdateFlightPlanMaps(FlightPlan flightPlan)
        {
            UpdateRoiFromTxtFile(flightPlan);
            SearchForMapSources(flightPlan);
        }

        private void SearchForMapSources(FlightPlan flightPlan)
        {
            List<string> searchExtensionList = new List<string> { ".shx", ".dtm", ".tif" };
            var nameFilPathMap = SearchCandidateFileList(flightPlan, searchExtensionList);

            // With no candidates found, ClearMaps is not reached and all previously loaded maps
            // and ROI data stay in place.
            if (nameFilPathMap.Count == 0) return;

            // ClearMaps also resets RoiPolygons and RoiExtent, so the ROI must come from a map in
            // this loop or the check after it invalidates it.
            ClearMaps(flightPlan);

            foreach (KeyValuePair<string, string> pair in nameFilPathMap)
            {
                var map = new MapSource(pair.Value);

                // A map whose title cannot be read is skipped and never sorted.
                if (map.SourceInformation.Title == null)
                {
                    Logger.LogWarning("Unable to open a map that we have previously seen working");
                    continue;
                }

                // Here the title must match exactly. The ROI map still goes on to SortMapSource
                // afterwards, like any other map.
                if (map.SourceInformation.Title == flightPlan.ROIShapeFileTitle)
                    UpdateRoiPolygonsFromMap(flightPlan, map);

                SortMapSource(flightPlan, map);
            }

            // A named ROI that produced no polygons is dropped completely. The title is emptied,
            // IsROIValid is set to false, and the extent is cleared.
            if (!flightPlan.RoiPolygons.Any() && flightPlan.ROIShapeFileTitle != "")
            {
                flightPlan.ROIShapeFileTitle = "";
                flightPlan.FlightPlanEventGroup.IsROIValid.Data = false;
                flightPlan.RoiExtent = null;
            }
        }

        private void ClearMaps(FlightPlan flightPlan)
        {
            flightPlan.FlightLinesMap = null;
            flightPlan.CapturesMap = null;
            flightPlan.ElevationMap = null;
            flightPlan.HasElevationData = false;
            flightPlan.BackgroundMaps.Clear();
            flightPlan.FlightPlanEventGroup.IsROIValid.Data = false;
            flightPlan.RoiPolygons.Clear();
            flightPlan.RoiExtent = null;
        }

        protected override void SortMapSource(FlightPlan flightPlan, MapSource map)
        {
            // Maps of unknown data type are ignored entirely, even if their title is one of the
            // recognized names.
            if (map.SourceInformation.DataType == MapSourceInfo.MapDataType.Unknown)
                return;

            // The two plan layers are matched by exact title and never reach the base sorting.
            // Every other map is handed to the base class.
            if (map.SourceInformation.Title == "FlightLines")
            {
                flightPlan.FlightLinesMap = map;
                return;
            }

            if (map.SourceInformation.Title == "ImageCenters")
            {
                flightPlan.CapturesMap = map;
                return;
            }

            base.SortMapSource(flightPlan, map);
        }

        protected override void InitIXFlightPlanAndCollection(ref FlightPlan flightPlan, ref IXFlightPlan ixFlightPlan,
            ref FlightLinesAndCapturesCollection flightLineCollection)
        {
            // Lines are parsed before captures because captures are matched against
            // collection.Lines by UniqueID.
            ParseFlightLinesShapeFile(ref flightLineCollection, flightPlan, ref ixFlightPlan);
            ParseImageCentersShapeFile(ref flightLineCollection, flightPlan, ref ixFlightPlan);
        }

        private void ParseFlightLinesShapeFile(ref FlightLinesAndCapturesCollection collection, FlightPlan flightPlan, ref IXFlightPlan ixFlightPlan)
        {
            var dataRecords = flightPlan.FlightLinesMap.queryDataRecords();
            foreach (MapDataRecord record in dataRecords)
            {
                var primitives = record.getPrimitives();
                var attributes = record.getAttributes();
                var line = new FlightLine();

                // A record with more than one primitive is only logged; its attributes are still
                // read.
                if (primitives.Count != 1)
                {
                    Logger.LogError("IXPlanParser: Cannot read a plan where there is not only one display object");
                }

                foreach (Field attribute in attributes)
                {
                    // An NR that does not parse as an integer gives FlightLineId.Unknown. A record
                    // with no NR attribute keeps the FlightLine's default ID.
                    if (attribute.Name == "NR")
                    {
                        if (int.TryParse(attribute.AsString(), NumberStyles.Any, _culture, out var number))
                        {
                            line.ID = new FlightLineId(number, 0);
                        }
                        else
                        {
                            line.ID = FlightLineId.Unknown;
                        }
                     
                    }

                    // HEIGHT is taken as-is, with no unit conversion.
                    if (attribute.Name == "HEIGHT") line.Height = attribute.AsDouble();

                    // UniqueID is the key that captures reference through their LINEUID attribute.
                    if (attribute.Name == "ID") line.UniqueID = attribute.AsInt();

                    // The value is parsed as an int first and then as a double truncated toward
                    // zero. "120.7" fails as an int and becomes 120 through the double parse. If
                    // neither parse succeeds, MaxSpeed keeps its default.
                    if (attribute.Name == "SPEED")
                    {
                        if (int.TryParse(attribute.AsString(), NumberStyles.Any, _culture, out var speedValue))
                        {
                            line.MaxSpeed = speedValue;
                        }
                        else if (double.TryParse(attribute.AsString(), NumberStyles.Any, _culture, out var speedDoubleValue))
                        {
                            line.MaxSpeed = (int)speedDoubleValue;
                        }
                    }

                    // The sensor check is the same as in the GeoJSON path: the first value is
                    // kept, and a mismatch sets and keeps "Error".
                    if (attribute.Name == "SENSNAME")
                    {
                        if (flightPlan.ExpectedCameraSystem == "")
                        {
                            flightPlan.ExpectedCameraSystem = attribute.AsString();
                        }
                        else if (flightPlan.ExpectedCameraSystem != attribute.AsString())
                        {
                            Logger.LogError("IXPlanParser: Only supports all flight lines to use the same kind of camera system");
                            flightPlan.ExpectedCameraSystem = "Error";
                        }

                        ixFlightPlan.ExpectedCameraSystem = flightPlan.ExpectedCameraSystem;
                    }
                }

                // Only valid lines are added, keeping collection.Lines and PlanLines aligned.
                if (IsLineValid(line))
                {
                    collection.Lines.Add(line);
                    ixFlightPlan.PlanLines.Add(new PlanLine { Id = line.ID.Id, AltitudeMeters = line.Height, MaxSpeedKnots = line.MaxSpeed});
                }
            }
        }

        private void ParseImageCentersShapeFile(ref FlightLinesAndCapturesCollection collection, FlightPlan flightPlan,ref IXFlightPlan ixFlightPlan)
        {
            // Without a captures map, the lines stay without captures and the plan still loads.
            if (flightPlan.CapturesMap == null)
            {
                _flightPlanLog.LogWarning("Warning: Cannot read a plan without capture points");
                return;
            }

            var dataRecords = flightPlan.CapturesMap.queryDataRecords();

            // The maximum is the full record count, but progress advances only for valid captures,
            // so the bar may stop short of the maximum.
            var progressScreen = new ProgressScreenController("Reading Flight Plan", "Reading capture points") { MaxProgress = dataRecords.Count };
            PlanLine planLine = null;
            FlightLine lastFlightLine = null;
            foreach (MapDataRecord record in dataRecords)
            {
                var primitives = record.getPrimitives();
                var attributes = record.getAttributes();
                Capture capture = null;

                // Extra primitives are only logged. Each primitive overwrites capture, so the last
                // marker in the record wins.
                if (primitives.Count != 1)
                {
                    _flightPlanLog.LogWarning("Warning: Cannot read a plan where there is not only one display object");
                }

                // Both values are reset for each record, so zone consistency is only checked
                // between the primitives of one record.
                var utmZone = "";
                var fixUtmZoneIssue = false;
                foreach (DisplayObject prim in primitives)
                {
                    // Only the first point of each marker is used. Additional points are just
                    // logged.
                    var markerPoints = (prim as GeoMarker).getPoints();

                    if (markerPoints.Count > 1)
                    {
                        _flightPlanLog.LogInformation("Dont know how to handle this");
                    }

                    var newPoint = new UTMPoint(markerPoints[0]);
                    if (utmZone != "" && utmZone != newPoint.UTMZone)
                    {
                        _flightPlanLog.LogWarning("This is a problem : The UTM Zone is not constant!");
                        fixUtmZoneIssue = true;
                    }
                    utmZone = newPoint.UTMZone;

                    // Only latitude and longitude come from the marker; the altitude is set later
                    // from the HEIGHT attribute.
                    var capturePos = new Position();
                    capturePos.Latitude = markerPoints[0].Latitude.Degrees;
                    capturePos.Longitude = markerPoints[0].Longitude.Degrees;
                    capture = new Capture(flightPlan, capturePos);
                }

                // A record without a marker has no capture and is skipped.
                if (capture == null)
                    continue;

                // Every record with a consistent zone overwrites the plan's UtmZone, so the last
                // such record decides it.
                if (!fixUtmZoneIssue)
                    flightPlan.UtmZone = utmZone;

                foreach (Field attribute in attributes)
                {
                    // Records without a marker were skipped above, so capture is set here. NR is
                    // parsed with Convert, so a non-numeric value throws.
                    if (attribute.Name == "NR")
                        capture.OriginalIndex = Convert.ToInt32(attribute.AsString(), _culture);

                    // LINEUID holds the owning line's UniqueID. The line lookup below matches it
                    // against UniqueID, then replaces FlightLineId with the line's NR-based ID.
                    if (attribute.Name == "LINEUID")
                        capture.FlightLineId = new FlightLineId(attribute.AsInt(), 0);

                    if (attribute.Name == "HEIGHT")
                        capture.PlannedPosition.Altitude = attribute.AsDouble();

                    if (attribute.Name == "MINPIXSIZE")
                        capture.GSDMin = attribute.AsDouble();

                    if (attribute.Name == "MAXPIXSIZE")
                        capture.GSDMax = attribute.AsDouble();

                    if (attribute.Name == "MEANPIXSIZEF")
                        capture.GSD = attribute.AsDouble();

                    if (attribute.Name == "DISTTONEXT")
                        capture.DistanceToNext = attribute.AsDouble();
                }

                // An invalid capture is dropped without a log entry and without advancing the
                // progress bar.
                if (IsCaptureValid(capture))
                {
                    collection.Captures.Add(capture);

                    PlanCapture planCapture = new PlanCapture { Position = capture.PlannedPosition, NumberInLine = capture.OriginalIndex,
                    MinGSDCm = capture.GSDMin, MaxGSDCm = capture.GSDMax, TargetGSDCm = capture.GSD, DistanceToNextMeters = capture.DistanceToNext };
                    
                    if (lastFlightLine == null || lastFlightLine.UniqueID != capture.LineNumber)
                    {
                        lastFlightLine = collection.Lines.FirstOrDefault(line => line.UniqueID == capture.LineNumber);
                    }

                    if (lastFlightLine != null)
                    {
                        lastFlightLine.Captures.Add(capture);
                        // After this, the capture and its PlanCapture carry the line's NR-based ID
                        // rather than the LINEUID value.
                        capture.FlightLineId = lastFlightLine.ID;
                        planCapture.LineNumber = lastFlightLine.ID.Id;

                        // A null planLine compares unequal to any line number, so the first
                        // capture always triggers the lookup.
                        if (planLine?.Id != capture.LineNumber)
                        {
                            planLine = ixFlightPlan.PlanLines.FirstOrDefault(line => line.Id == lastFlightLine.ID.Id);
                        }

                        planLine?.Captures.Add(planCapture);
                    }
                    progressScreen.IncrementProgress = 1;
                    progressScreen.ProgressText = $"Line {capture?.LineNumber:D3} Capture {capture?.OriginalIndex:D3}";
                }
            }

            // The progress screen is closed only on normal completion. An exception during parsing
            // leaves it open.
            progressScreen.Close();
        }
    }
}
