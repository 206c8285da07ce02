/*
 * Builds a flight plan object from plan files in a project folder, as a base class for concrete
 * factories. `InitFlightPlan` is the main sequence. It asks the subclass hook
 * `InitIXFlightPlanAndCollection` to fill a lines-and-captures collection and a serializable plan,
 * checks capture order, writes `FlightPlan.json`, then sorts the lines and copies them onto the
 * `FlightPlan`. It finishes by deriving the plan's range, center and orientation. Other helpers
 * are shared by subclasses: they read refly files, region-of-interest (ROI) polygons from maps,
 * `ROI.txt` or AOI GeoJSON, sort map sources into elevation or background maps, and validate
 * parsed lines and captures. The ROI and elevation helpers also update the shared
 * `FootPrintCalculator` singleton, so they change state beyond the plan passed in.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Common.PositionedModels.CaptureModel;
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using iXFlight.JsonConverters;
using VelvaTo.FlightManagement.Helpers;
using VelvaTo.FlightManagement.TerralensExtension;
using VelvaTo.Utils;
using P1Infrastructure.Logging;
using SharpProj;

namespace iXFlight.FlightManagement.Plan.Factory;

/// <summary>
/// Subclasses implement plan creation and map updates and override the init hook. This base
/// supplies the fixed load sequence and the parsing and validation helpers.
/// </summary>
internal abstract class BaseFlightPlanFactory
{
    /// <summary>
    /// EPSG code of WGS 84, the target system for every coordinate transform in this class.
    /// </summary>
    private const int kWgs84 = 4326;
    protected readonly FlightControlEventGroup _flightControlEventGroup;
    protected readonly FlightViewEventGroup _flightViewEventGroup;
    /// <summary>
    /// Fixed en-US culture, held for subclasses so parsing does not depend on the machine's locale
    /// settings.
    /// </summary>
    protected readonly CultureInfo _culture;
    protected readonly ApplicationLog _flightPlanLog;
    protected const string kFlightLinesJsonFilename = "FlightPlan.json";
    /// <summary>
    /// Backing field for the lazily created WGS 84 system. It is created on first use of `kWGS84`
    /// and then reused by this factory instance.
    /// </summary>
    private CoordinateReferenceSystem _wgs84;
    protected CoordinateReferenceSystem kWGS84 =>
        _wgs84 ?? (_wgs84 = CoordinateReferenceSystem.CreateFromEpsg(kWgs84));
    
    protected BaseFlightPlanFactory(FlightControlEventGroup flightControlEventGroup, FlightViewEventGroup flightViewEventGroup, ApplicationLog flightPlanLog)
    {
        _flightControlEventGroup = flightControlEventGroup;
        _flightViewEventGroup = flightViewEventGroup;
        _flightPlanLog = flightPlanLog;
        _culture = new CultureInfo("en-US");
    }

    public abstract FlightPlan CreateFlightPlan(string flightPlanFolder, FlightPlanDataEventGroup flightPlanDataEventGroup);
    public abstract void UpdateFlightPlanMaps(FlightPlan flightPlan);


    /// <summary>
    /// The default only logs a warning and leaves the empty collection and plan as given, so a
    /// subclass must override it to load anything. The `ref` parameters let an override replace the
    /// instances passed in.
    /// </summary>
    protected virtual void InitIXFlightPlanAndCollection(ref FlightPlan flightPlan, ref IXFlightPlan ixFlightPlan, ref FlightLinesAndCapturesCollection flightLineCollection)
    {
        Logger.LogWarning($"BaseFlightPlanFactory: empty impl. of {nameof(InitIXFlightPlanAndCollection)}");
    }

    /// <summary>
    /// The order matters. The collection must be filled before validation and saving. Range and
    /// center read `flightPlan.Captures`, so that list is assigned before they are computed.
    /// </summary>
    protected void InitFlightPlan(string factoryName, FlightPlan flightPlan, FlightPlanDataEventGroup flightPlanEventGroup)
    {
        _flightPlanLog.LogInformation("==============================================");
        _flightPlanLog.LogInformation($"Read {factoryName} Files: {flightPlan.IXPlanName}");
        _flightPlanLog.LogInformation("==============================================");
        
        FlightLinesAndCapturesCollection flightLineCollection = new FlightLinesAndCapturesCollection();
        IXFlightPlan ixFlightPlan = new IXFlightPlan();
        // Fills the collection and the serializable plan from the subclass's source files.
        InitIXFlightPlanAndCollection(ref flightPlan, ref ixFlightPlan, ref flightLineCollection);

        ValidateCaptureOrderWithinLines(flightLineCollection.Lines);
        // The saved JSON comes from `ixFlightPlan`, not from the sorted and filtered lines built
        // below.
        SavePlanLinesAndCaptures(flightPlan.ProjectDirectory, ixFlightPlan);

        var flightLines = flightLineCollection.Lines;

        // Sorts the lines by ID in place, so `FindPlanOrientation` below takes the line with the
        // lowest ID as the first line.
        flightLines.Sort(delegate(FlightLine l1, FlightLine l2)
        {
            return l1.ID.CompareTo(l2.ID);
        });
        
        flightPlan.Captures = flightLineCollection.Captures;
        
        // Lines without any capture are left out of the plan's line lists.
        flightPlan.FlightLinesAll = flightLines.Where(line => line.Captures.Count > 0).ToList();
        // `FlightLines` is a separate list holding the same line objects, so removing entries from
        // it does not shrink `FlightLinesAll`.
        flightPlan.FlightLines = new List<FlightLine>(flightPlan.FlightLinesAll);
        
        // Without a flight-lines map this needs at least one capture, because it calls `First()`
        // on the capture list.
        SetFlightPlanRangeAndCenter(flightPlan);
        FindPlanOrientation(flightLines, flightPlan, flightPlanEventGroup);
        
        // Tells the view that a non-empty plan is now loaded.
        _flightViewEventGroup.IsEmptyFlightPlan.Data = false;
        _flightPlanLog.LogInformation("==============================================");
        _flightPlanLog.LogInformation($"Finished Reading {factoryName} Files: {flightPlan.IXPlanName}");
        _flightPlanLog.LogInformation("==============================================");
    }

    /// <summary>
    /// Maps the camera system name to an expected camera count by substring tests. The first
    /// matching test wins. An empty name or "Error" leaves the previous count untouched, and any
    /// other unmatched name gives 1.
    /// </summary>
    protected void UpdateCameraSystem(FlightPlan flightPlan, FlightPlanDataEventGroup flightPlanDataEventGroup)
    {
        if (flightPlan.ExpectedCameraSystem == null)
            flightPlan.ExpectedCameraSystem = "";
        
        if (flightPlan.ExpectedCameraSystem == "" || flightPlan.ExpectedCameraSystem == "Error") return;

        // "880i" also contains "880", so it is excluded here. Example: "X880" gives 5 and "X880i"
        // falls through to the next test, which gives 6.
        if (flightPlan.ExpectedCameraSystem.Contains("880") && !flightPlan.ExpectedCameraSystem.Contains("880i"))
        {
            flightPlanDataEventGroup.ExpectedCamerasCount.Data = 5;
            return;
        }
        
        if (flightPlan.ExpectedCameraSystem.Contains("880i"))
        {
            flightPlanDataEventGroup.ExpectedCamerasCount.Data = 6; 
            return;
        }
        
        if (flightPlan.ExpectedCameraSystem.Contains("280i"))
        {
            flightPlanDataEventGroup.ExpectedCamerasCount.Data = 2;
            return;
        }
        
        if(flightPlan.ExpectedCameraSystem.Contains("TRIG"))
        {
            flightPlanDataEventGroup.ExpectedCamerasCount.Data = 5;
            return;
        }
        
        // A name containing "WFC" or "Pana" gives 7 cameras.
        if (flightPlan.ExpectedCameraSystem.Contains("WFC") || flightPlan.ExpectedCameraSystem.Contains("Pana"))
        {
            flightPlanDataEventGroup.ExpectedCamerasCount.Data = 7;
            return;
        }
        
        flightPlanDataEventGroup.ExpectedCamerasCount.Data = 1;
    }

    /// <summary>
    /// This function checks captures order in lines.
    /// </summary>
    /// <param name="flightLines">list</param>
    protected void ValidateCaptureOrderWithinLines(List<FlightLine> flightLines)
    {
        // Each line checks its own capture order. This loop only visits every line.
        foreach (var line in flightLines)
        {
            line.ValidateCapturesOrder();
        }
    }

    /// <summary>
    /// Overwrites `FlightPlan.json` in the project folder on each load. Failures are only logged at
    /// debug level, so loading continues.
    /// </summary>
    protected void SavePlanLinesAndCaptures(string projectDirectory, IXFlightPlan ixFlightPlan)
    {
        try
        {
            string path = Path.Combine(projectDirectory, kFlightLinesJsonFilename);
            string jsonString = ixFlightPlan.Serialize();
            File.WriteAllText(path, jsonString);
        }
        catch (Exception ex)
        {
            Logger.LogDebug($"IXPlanFlightPlanFactory: failed writing FlightLines.json. {ex.Message}");
        }
    }

    /// <summary>
    /// Returns the `.json` files whose names start with "refly" in any letter case, newest first,
    /// judged by the date in the file name.
    /// </summary>
    protected List<string> GetReflyPlanFiles(string flightPlanPath)
    {
        var reflyPlanFiles = new List<string>();
        // The search pattern already limits the files to `.json`. The loop then also matches the
        // extension and the "refly" prefix case-insensitively by lowering both.
        var planFiles = Directory.GetFiles(flightPlanPath, "*.json");
        foreach (var path in planFiles)
        {
            var fileName = Path.GetFileNameWithoutExtension(path).ToLower();
            if (Path.GetExtension(path).ToLower() == ".json" && fileName.StartsWith("refly"))
                reflyPlanFiles.Add(path);
        }

        var sortedReflyPlanFiles = reflyPlanFiles.OrderByDescending(path =>
        {
            // Drops the first six characters, the five letters of "refly" plus one separator.
            // Example: "refly_05-03_14-20-00" yields "05-03_14-20-00", which parses to 5 March,
            // 14:20:00 in the current year.
            var fileDate = Path.GetFileNameWithoutExtension(path).Remove(0, 6);
            DateTime.TryParseExact(fileDate, "dd-MM_HH-mm-ss", null,
                DateTimeStyles.None, out DateTime fileDateParsed);
            // A name that fails to parse yields `DateTime.MinValue`, so such files sort after all
            // dated ones.
            return fileDateParsed;
        });

        return sortedReflyPlanFiles.ToList();
    }
    
    /// <summary>
    /// This function looking for candidates for map file
    /// </summary>
    /// <param name="flightPlan">flight plan</param>
    /// <param name="preferredExtensions">file extensions to look at</param>
    /// <returns>dictionary with candidates for map file, key = file name without extension, value = filepath</returns>
    protected Dictionary<string,string> SearchCandidateFileList(FlightPlan flightPlan, List<string> preferredExtensions)
    {
        // Keys are file names without extension. When two candidate files share a name, such as
        // "Map.tif" and "Map.ecw" with both extensions preferred, the one enumerated last is kept.
        var mapFilesDictionary = new Dictionary<string, string>();
        
        var mapFilesFolderPath = flightPlan.ProjectDirectory;
        // A missing folder gives an empty dictionary instead of an exception.
        if (!Directory.Exists(mapFilesFolderPath))
        {
            Logger.LogWarning($"Trying to read map files from {mapFilesFolderPath}, but it does not exist");
            return mapFilesDictionary;
        }
        
        try
        {
            foreach (var path in Directory.GetFiles(mapFilesFolderPath))
            {
                string fileName = Path.GetFileNameWithoutExtension(path);
                string extension = Path.GetExtension(path);
                // The extension matches if the list holds it exactly as written or in lower case.
                // For example, ".TIF" matches a list containing ".tif".
                if (preferredExtensions.Contains(extension) || preferredExtensions.Contains(extension.ToLower()))
                {
                    if (mapFilesDictionary.ContainsKey(fileName))
                    {
                        mapFilesDictionary[fileName] = path;
                    }
                    else
                    {
                        mapFilesDictionary.Add(fileName, path);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Errors while enumerating are logged. Any entries already collected are still
            // returned.
            Logger.LogWarning($"Failed to read map files from {mapFilesFolderPath}, check access rights. Error: {ex.Message}");
        }
        return mapFilesDictionary;
    }
    
    /// <summary>
    /// Surface, DSM and DTM sources become the single elevation map, both on the plan and on the
    /// shared footprint calculator, so a later elevation source replaces an earlier one. Image
    /// sources are appended to the background maps. Any other data type is ignored.
    /// </summary>
    protected virtual void SortMapSource(FlightPlan flightPlan, SolviZa.MapSource map)
    {
        // The enum values are compared as integers.
        if ((int)map.SourceInformation.DataType == (int)SolviZa.eDataType._eSurfaceData ||
            (int)map.SourceInformation.DataType == (int)SolviZa.eDataType._eDSMData ||
            (int)map.SourceInformation.DataType == (int)SolviZa.eDataType._eDTMData)
        {
            FootPrintCalculator.Instance.ElevationMapSource = map;
            flightPlan.ElevationMap = map;
            flightPlan.HasElevationData = true;
        }
        else if ((int)map.SourceInformation.DataType == (int)SolviZa.eDataType._eImageData)
        {
            flightPlan.BackgroundMaps.Add(map);
        }
    }
        
    /// <summary>
    /// Update ROI.txt if File not exists
    /// </summary>
    /// <param name="flightPlan"></param>
    protected void UpdateROITxtFileIfNeeded(FlightPlan flightPlan)
    {
        // Writes the current ROI title only when `ROI.txt` is absent, so an existing selection on
        // disk is never overwritten here.
        string roiFilePath = Path.Combine(flightPlan.ProjectDirectory, "ROI.txt");
        
        if (!File.Exists(roiFilePath))
        {
            try
            {
                File.WriteAllText(roiFilePath, flightPlan.ROIShapeFileTitle);
            }
            catch (Exception ex)
            {
                Logger.LogWarning($"BaseFlightPlanFactory: failed updating ROI.txt. {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Read ROI file title from the ROI.txt file
    /// </summary>
    /// <param name="flightPlan"></param>
    protected void UpdateRoiFromTxtFile(FlightPlan flightPlan)
    {
        // If `ROI.txt` exists, its whole text becomes the ROI title. A read failure is logged and
        // leaves the title as it was.
        if (File.Exists(Path.Combine(flightPlan.ProjectDirectory, "ROI.txt")))
        {
            try
            {
                flightPlan.ROIShapeFileTitle = File.ReadAllText(Path.Combine(flightPlan.ProjectDirectory, "ROI.txt"));
            }
            catch (Exception e)
            {
                _flightPlanLog.LogWarning($"failed reading AOI ShapeFile file name. {e.Message}");
            }
        }
        else
        {
            // With no `ROI.txt`, the title falls back to "ProjectArea" and the ROI is marked
            // invalid. Polygons and extent are cleared.
            flightPlan.ROIShapeFileTitle = "ProjectArea";
            flightPlan.FlightPlanEventGroup.IsROIValid.Data = false;
            flightPlan.RoiPolygons.Clear();
            flightPlan.RoiExtent = null;
        }
    }
        
    protected void UpdateRoiPolygonsFromMap(FlightPlan flightPlan, SolviZa.MapSource map)
    {
        // The ROI extent is taken from the map's first extent only.
        flightPlan.RoiExtent = map.SourceInformation.Extents.First();
        UpdateROITxtFileIfNeeded(flightPlan);
        
        // The calculator's polygons are cleared first, but `flightPlan.RoiPolygons` is not, so
        // polygons from this map are appended to any already on the plan.
        FootPrintCalculator.Instance.ClearRoiPolygons();
        var mapView = new SolviZa.VectorMap { Source = map };
        var dataRecords = map.queryDataRecords(new SolviZa.ExtractionParams());
        foreach (var record in dataRecords)
        {
            foreach (var primitive in record.getPrimitives())
            {
                // Only polygon primitives are kept. Every other primitive type in the records is
                // skipped.
                if (primitive is SolviZa.GeoPolygon poly)
                {
                    flightPlan.RoiPolygons.Add(poly);
                    FootPrintCalculator.Instance.AddRoiPolygon(poly);
                }
            }
        }
    }

    /// <summary>
    /// Read and deserialize errors are not caught here and pass to the caller. A CRS name that
    /// cannot be parsed throws from `GetCoordinateReferenceSystem`.
    /// </summary>
    protected void ParseAoiGeoJson(ref FlightPlan flightPlan, string aoiFilePath)
    {
        FootPrintCalculator.Instance.ClearRoiPolygons();
        string jsonString = File.ReadAllText(aoiFilePath);
        JsonSerializerOptions options = new JsonSerializerOptions
        {
            Converters =
            {
                new IXPlanAOIJsonConverter()
            }
        };
        var parsedAois = JsonSerializer.Deserialize<iXPlanAOIs>(jsonString, options);

        // Builds one transform from the file's declared CRS to WGS 84 and applies it to every
        // point. Both the CRS and the transform are disposed after the loop.
        using (var sourceCrs = GetCoordinateReferenceSystem(parsedAois.crs))
        using (var transform = CoordinateTransform.Create(sourceCrs, kWGS84))
        foreach (var aoi in parsedAois.Aois)
        {
            // Each coordinate list becomes its own polygon, so an AOI with two rings adds two
            // polygons.
            foreach (var coordList in aoi.geometry.coordinates)
            {
                var geoPointList = new List<SolviZa.GeoPoint>();
                foreach (var point in coordList)
                {
                    var position = ConvertByCrs(transform, point);
                    geoPointList.Add(position.PositionToGeoPoint());
                }

                var polygon = new SolviZa.GeoPolygon(geoPointList);
                flightPlan.RoiPolygons.Add(polygon);
                FootPrintCalculator.Instance.AddRoiPolygon(polygon);
                // Only the first polygon sets the extent, and only if no extent was already set.
                if (flightPlan.RoiExtent == null)
                {
                    flightPlan.RoiExtent = polygon.Extent;
                }
            }
        }
    }
    
    protected CoordinateReferenceSystem GetCoordinateReferenceSystem(IXPlanCapture.Crs crs)
    {
        int epsg;

        try
        {
            // Takes the text after the last colon as the EPSG code. Example: "EPSG:32633" gives
            // 32633.
            epsg = int.Parse(crs.properties.name.Split(":").Last());
        }
        catch (Exception ex)
        {
            string errorMsg = "failed parsing CRS from ImagePosition.geojson";
            Logger.LogError($"IxPlanGeoJsonFactory: {errorMsg}, {ex.Message}");
            // The parse error is logged, then rethrown as a plain `Exception` carrying a fixed
            // message.
            throw new Exception(errorMsg);
        }

        return CoordinateReferenceSystem.CreateFromEpsg(epsg);
    }

    /// <summary>
    /// Accepts 2 or 3 values: first coordinate, second coordinate and an optional altitude, which
    /// defaults to 0. Any other count is logged and returns a new `Position` without transforming.
    /// </summary>
    protected Position ConvertByCrs(CoordinateTransform transform, List<double> coordinates)
    {
        var pos = new Position();
        double altitude = 0;
        int size = coordinates.Count;
        if (size >= 2 && size <= 3)
        {
            if (size == 3)
                altitude = coordinates[2];
                
        }
        else
        {
            Logger.LogError("BaseFlightPlanFactory: coordinates list with faulty format");
            return pos;
        }
            
        // The transformed X is stored as `Latitude` and Y as `Longitude`, with the altitude passed
        // through untransformed.
        var point = transform.Apply(new PPoint(coordinates[0], coordinates[1]));
        pos.Latitude = point.X;
        pos.Longitude = point.Y;
        pos.Altitude = altitude;
        return pos;
    }
    
    protected void SetFlightPlanRangeAndCenter(FlightPlan flightPlan)
    {
        // Without a flight-lines map, range and center come from the first and last captures. With
        // a map, they come from the union of the map's extents.
        var map = flightPlan.FlightLinesMap;
        if (map == null)
        {
            var firstCaptureGeoPoint = flightPlan.Captures.First().PlannedPosition.PositionToGeoPoint();
            var lastCaptureGeoPoint = flightPlan.Captures.Last().PlannedPosition.PositionToGeoPoint();
            var polar = new SolviZa.PolarPoint(firstCaptureGeoPoint.getRangeAndBearing(lastCaptureGeoPoint));
            // Example: first and last captures 1000 m apart give a plan range of 1750 m and a
            // center 500 m from the first capture, toward the last.
            flightPlan.PlanRange = polar.Range.MeterValue * 1.75;
            flightPlan.PlanCenter = firstCaptureGeoPoint.move(new SolviZa.PolarPoint(polar.Azimuth, polar.Range / 2));
            return;
        }

        var union = map.SourceInformation.Extents.First();
        map.SourceInformation.Extents.ForEach(ext =>
        {
            union = union.getUnion(ext);
        });

        // With a map, the range is the diagonal distance between the two corners of the united
        // extent.
        flightPlan.PlanRange = new SolviZa.PolarPoint(
            union.FirstCorner.getRangeAndBearing(union.SecondCorner)).Range.MeterValue;
        flightPlan.PlanCenter = union.Center;
    }

    protected void FindPlanOrientation(List<FlightLine> flightLines, FlightPlan flightPlan,
        FlightPlanDataEventGroup flightPlanEventGroup)
    {
        // Uses the first line of the given list and that line's first capture, so the line must
        // hold at least one capture.
        var firstLine = flightLines.First();
        var firstCapture = firstLine.Captures.First();
        flightPlan.FirstCapturePosition = firstCapture.PlannedPosition;

        // The ground track needs two captures, so with only one capture the orientation is left
        // unchanged. The value is the negated ground track and is set on both the plan and the
        // event group.
        if (firstLine.Captures.Count > 1)
        {
            flightPlanEventGroup.PlanOrientation.Data = flightPlan.PlanOrientation = -firstLine.GetGroundTrack();
        }
    }

    /// <summary>
    /// All three checks always run, so every problem is logged, not just the first one. A planned
    /// altitude of exactly 0 is treated as missing.
    /// </summary>
    protected bool IsCaptureValid(Capture capture)
    {
        bool captureIsValid = true;
        string errorMsg;
        if (capture.OriginalIndex == -1)
        {
            errorMsg = $"Could not find or parse capture index";
            Logger.LogError($"IXPlanParser: {errorMsg}");
            captureIsValid = false;
        }
        
        if (capture.FlightLineId == FlightLineId.Unknown || capture.FlightLineId == FlightLineId.Default)
        {
            errorMsg = $"Could not find or parse capture's line id";
            Logger.LogError($"IXPlanParser: {errorMsg}");
            captureIsValid = false;
        }
        
        if (capture.PlannedPosition.Altitude == 0)
        {
            errorMsg = $"Could not find or parse capture planned altitude";
            Logger.LogError($"IXPlanParser: {errorMsg}");
            captureIsValid = false;
        }
        
        return captureIsValid;
    }
    
    /// <summary>
    /// A missing ID, height or unique ID invalidates the line. A missing speed (-1) is only logged
    /// as a warning and keeps the line valid.
    /// </summary>
    protected bool IsLineValid(FlightLine mLine)
    {
        bool lineIsValid = true;
        string errorMsg;
        if (mLine.ID == FlightLineId.Default || mLine.ID == FlightLineId.Unknown)
        {
            errorMsg = $"Could not find or parse line ID";
            Logger.LogError($"IXPlanParser: {errorMsg}");
            lineIsValid = false;
        }
        
        if (mLine.Height == -1.0f)
        {
            errorMsg = $"Could not find or parse line height";
            Logger.LogError($"IXPlanParser: {errorMsg}");
            lineIsValid = false;
        }
        
        if (mLine.UniqueID == -1)
        {
            errorMsg = $"Could not find or parse line unique ID";
            Logger.LogError($"IXPlanParser: {errorMsg}");
            lineIsValid = false;
        }
        
        if (mLine.MaxSpeed == -1.0f)
        {
            errorMsg = $"Could not find or parse line speed";
            Logger.LogWarning($"IXPlanParser: {errorMsg}");
        }

        return lineIsValid;
    }
}

/// <summary>
/// Holder that the init hook fills with parsed lines and their captures before `InitFlightPlan`
/// copies them onto the plan.
/// </summary>
internal class FlightLinesAndCapturesCollection
{
    public FlightLinesAndCapturesCollection()
    {
        Lines = new List<FlightLine>();
        Captures = new List<Capture>();
    }
    
    public List<FlightLine> Lines { get; set; }
    public List<Capture> Captures { get; set; }
}
