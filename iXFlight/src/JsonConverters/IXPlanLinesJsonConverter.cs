/*
 * Reads a feature collection of planned flight lines into an IXPlanLines that wraps the list of
 * line features. Only the features property is used; every other property, including any
 * coordinate system, is skipped. Each line's geometry is a list of coordinate lists, and its
 * properties carry a line id, a part number, an altitude in feet and a sensor. Writing is not
 * supported.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace iXFlight.JsonConverters;

public class IXPlanLinesJsonConverter : JsonConverter<IXPlanLines>
{
    public override IXPlanLines? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType != JsonTokenType.StartObject)
        {
            throw new JsonException("Invalid JSON. Expected start of an object.");
        }

        IXPlanLines? iXPlanLines = null;
        
        while (reader.Read())
        {
            if (reader.TokenType == JsonTokenType.EndObject)
            {
                // Returns null when no features property came before the closing brace.
                return iXPlanLines;
            }

            if (reader.TokenType == JsonTokenType.PropertyName)
            {
                switch (reader.GetString())
                {
                    case "features":
                        // If features appears twice, the later list replaces the earlier one.
                        iXPlanLines = new IXPlanLines(JsonSerializer.Deserialize<List<IXPlanLine>>(ref reader, options));
                        break;
                    default:
                        // Skips the whole value, so a nested object's closing brace is never
                        // mistaken for the end of the collection.
                        reader.Skip();
                        break;
                }
            }
        }

        throw new JsonException("Invalid JSON. Unexpected end of input.");
    }

    public override void Write(Utf8JsonWriter writer, IXPlanLines value, JsonSerializerOptions options)
    {
        throw new System.NotImplementedException();
    }
}

public class IXPlanLines
{
    public IXPlanLines(List<IXPlanLine> lines)
    {
        Lines = lines;
    }

    public List<IXPlanLine> Lines { get; }
}

public class IXPlanLine
{
    public string type { get; set; }
    public string id { get; set; }
    public Geometry geometry { get; set; }
    public Properties properties { get; set; }

    public class Properties
    {
        public string name { get; set; }
        public string LineID { get; set; }
        /// <summary>
        /// LinePart, parentGUID and AltFt are ints, so a fractional or out-of-range JSON number
        /// makes the read throw.
        /// </summary>
        public int LinePart { get; set; }
        public int parentGUID { get; set; }
        public int AltFt { get; set; }
        public string Sensor { get; set; }
        public string SensorLabel { get; set; }
    }

    public class Geometry
    {
        public string type { get; set; }
        /// <summary>
        /// One inner list of numbers per vertex of the line.
        /// </summary>
        public List<List<double>> coordinates { get; set; }
    }
}
