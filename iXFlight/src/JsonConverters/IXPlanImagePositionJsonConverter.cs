/*
 * Reads a feature collection of planned image captures into an IXPlanCaptures holding the
 * collection's coordinate reference system and its list of point features. Each feature carries
 * one flat coordinate list plus properties naming the capture, its parent line, an image number
 * and a sensor. The reader keeps only crs and features, skips other properties, and returns at the
 * closing brace. Writing is not supported. The nested Crs type is also used by the AOI reader.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace iXFlight.JsonConverters;

internal class IXPlanImagePositionJsonConverter : JsonConverter<IXPlanCaptures>
{
    public override IXPlanCaptures? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType != JsonTokenType.StartObject)
        {
            throw new JsonException("Invalid JSON. Expected start of an object.");
        }

        // Stays null when the object has no features property, so a caller can receive null
        // without an exception.
        IXPlanCaptures? iXPlanCaptures = null;
        IXPlanCapture.Crs? crs = null;
        
        while (reader.Read())
        {
            if (reader.TokenType == JsonTokenType.EndObject)
            {
                return iXPlanCaptures;
            }

            if (reader.TokenType == JsonTokenType.PropertyName)
            {
                switch (reader.GetString())
                {
                    case "crs":
                        crs = JsonSerializer.Deserialize<IXPlanCapture.Crs>(ref reader, options);
                        break;
                    case "features":
                        // The captures object is built as soon as features is read. A crs placed
                        // after features is therefore not stored, and a second features property
                        // replaces the first.
                        iXPlanCaptures = new IXPlanCaptures(crs, JsonSerializer.Deserialize<List<IXPlanCapture>>(ref reader, options));
                        break;
                    default:
                        // Skip steps over the whole value, including nested objects and arrays, so
                        // their EndObject tokens cannot end the loop early.
                        reader.Skip();
                        break;
                }
            }
        }

        // Reached only when the input runs out before the collection's closing brace.
        throw new JsonException("Invalid JSON. Unexpected end of input.");
    }

    public override void Write(Utf8JsonWriter writer, IXPlanCaptures value, JsonSerializerOptions options)
    {
        throw new System.NotImplementedException();
    }
}

public class IXPlanCaptures
{
    public IXPlanCaptures(IXPlanCapture.Crs? crs, List<IXPlanCapture> captures)
    {
        Captures = captures;
        Crs = crs;
    }

    public List<IXPlanCapture> Captures { get; }
    public IXPlanCapture.Crs? Crs { get; }
}

public class IXPlanCapture
{
    public string type { get; set; }
    public string id { get; set; }
    public Geometry geometry { get; set; }
    public CaptureProperties properties { get; set; }

    public class Geometry
    {
        public string type { get; set; }
        /// <summary>
        /// A flat list of numbers for one point. Its length and axis order are not checked.
        /// </summary>
        public List<double> coordinates { get; set; }
    }

    public class Crs
    {
        public string type { get; set; }
        public CrsProperties properties { get; set; }
    }
    
    public class CrsProperties
    {
        public string name { get; set; }
    }
    
    public class CaptureProperties
    {
        public string name { get; set; }
        public string ParentLineID { get; set; }
        /// <summary>
        /// Read as an int, so a fractional JSON number makes deserialization throw.
        /// </summary>
        public int ImageID { get; set; }
        public string Sensor { get; set; }
        public string SensorLabel { get; set; }
    }
}
