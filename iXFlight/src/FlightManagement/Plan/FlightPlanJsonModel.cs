/*
 * Data models for the plan JSON written to `FlightPlan.json` and for refly sub-plan files.
 * `IXFlightPlan`, `PlanLine` and `PlanCapture` are read and written through the custom converters
 * named in their attributes. `PlanCapture` and `PlanLine` use -1 as the "not set" marker, and
 * their `IsValid` methods report the first field still holding it. `SubPlanFile` loads a refly
 * file with the default `System.Text.Json` rules and returns null when loading fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using iXFlight.JsonConverters;
using VelvaTo.FlightManagement.Helpers;
using P1Infrastructure.Logging;

namespace iXFlight.FlightManagement.Plan;

[JsonConverter(typeof(IXFlightPlanJsonConverter))]
class IXFlightPlan
{
    /// <summary>
    /// A new plan starts with an empty line list and version "1.0".
    /// </summary>
    public IXFlightPlan()
    {
        PlanLines = new List<PlanLine>();
        Version = "1.0";
    }

    public string Version { get; set; }
    public string ExpectedCameraSystem { get; set; }
    public List<PlanLine> PlanLines { get; set; }
    
    public static IXFlightPlan Deserialize(string data)
    {
        // No options are passed, but the converter in the class attribute still governs the parse.
        var deserializedClass = JsonSerializer.Deserialize<IXFlightPlan>(data);
        return deserializedClass;
    }

    public string Serialize()
    {
        // Indented output, with the converter from the class attribute applied.
        var serializeOptions = new JsonSerializerOptions { WriteIndented = true };
        string jsonString = JsonSerializer.Serialize(this, serializeOptions);
        return jsonString;
    }
}

[JsonConverter(typeof(PlanCaptureJsonConverter))]
class PlanCapture
{
    /// <summary>
    /// -1 (or -1.0) in any field means the converter found no value for it.
    /// </summary>
    public int NumberInLine { get; set; } = -1;
    public Position Position { get; set; }
    public int LineNumber { get; set; } = -1;
    public double MinGSDCm { get; set; } = -1.0;
    public double MaxGSDCm { get; set; } = -1.0;
    public double TargetGSDCm { get; set; } = -1.0;
    public double DistanceToNextMeters { get; set; } = -1.0;

    /// <summary>
    /// Checks the fields in a fixed order and reports only the first failure. Position is tested
    /// first, then the -1 markers. A value of 0 passes.
    /// </summary>
    public bool IsValid(out string message)
    {
        message = "";

        if (Position == null)
        {
            message = "Position is null";
            return false;
        }

        if (NumberInLine == -1)
        {
            message = "NumberInLine is not valid";
            return false;
        }

        if (LineNumber == -1)
        {
            message = "LineNumber is not valid";
            return false;
        }

        if (MinGSDCm == -1.0)
        {
            message = "MinGSD is not valid";
            return false;
        }

        if (MaxGSDCm == -1.0)
        {
            message = "GSDMax is not valid";
            return false;
        }

        if (TargetGSDCm == -1.0)
        {
            message = "TargetGSD is not valid";
            return false;
        }

        if (DistanceToNextMeters == -1.0)
        {
            message = "DistanceToNext is not valid";
            return false;
        }

        return true;
    }
}

[JsonConverter(typeof(PlanLineJsonConverter))]
class PlanLine
{
    public PlanLine()
    {
        Captures = new List<PlanCapture>();
    }

    public int Id { get; set; }
    public double AltitudeMeters { get; set; }
    public double MaxSpeedKnots { get; set; }
    public List<PlanCapture> Captures { get; set; }

    /// <summary>
    /// Treats -1 in `Id`, `AltitudeMeters` or `MaxSpeedKnots` as unset. These properties start at 0
    /// unless something assigns them.
    /// </summary>
    public bool IsValid(out string message)
    {
        message = "";

        if (Id == -1)
        {
            message = "Id is not valid";
            return false;
        }

        if (AltitudeMeters == -1.0)
        {
            message = "AltitudeMeters is not valid";
            return false;
        }

        if (MaxSpeedKnots == -1.0)
        {
            message = "MaxSpeedKnots is not valid";
            return false;
        }

        return true;
    }
}

class SubPlanFileLine
{
    public int Line { get; set; }
    public int[] Points { get; set; }
}

class SubPlanFile
{
    public string FlightPlan { get; set; }
    /// <summary>
    /// The JSON key "ReflyItems" maps to `Lines`. Each item pairs a line number with point numbers.
    /// </summary>
    [JsonPropertyName("ReflyItems")]
    public SubPlanFileLine[] Lines { get; set; }

    /// <summary>
    /// Any read or parse error is logged and null is returned, so callers must check for null.
    /// </summary>
    public static SubPlanFile Load(string filename)
    {
        SubPlanFile jsonFile = null;

        try
        {
            string jsonString = File.ReadAllText(filename);
            JsonSerializerOptions options = new JsonSerializerOptions();
            jsonFile = JsonSerializer.Deserialize<SubPlanFile>(jsonString, options);
        }
        catch (Exception ex)
        {
            Logger.LogError($"SubPlanFile failed loading {filename}. {ex.Message}");
        }
        
        return jsonFile;
    }
}
