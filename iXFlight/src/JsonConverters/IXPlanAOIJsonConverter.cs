/*
 * Reads a feature collection of areas of interest into an iXPlanAOIs holding the collection's crs
 * and its list of features. Only the crs and features properties are read; every other property is
 * skipped whole. The result is returned at the collection's closing brace and is null if no
 * features property appeared. Input that ends before that brace raises a JsonException. Writing is
 * not supported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using VelvaTo.FlightManagement.Helpers;
using SharpProj;
using Crs = iXFlight.JsonConverters.IXPlanCapture.Crs;


namespace iXFlight.JsonConverters;

internal class IXPlanAOIJsonConverter : JsonConverter<iXPlanAOIs>
{
    public override iXPlanAOIs? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType != JsonTokenType.StartObject)
        {
            throw new JsonException("Invalid JSON. Expected start of an object.");
        }

        iXPlanAOIs? iXPlanAOIs = null;
        Crs? crs = null;
        
        while (reader.Read())
        {
            if (reader.TokenType == JsonTokenType.EndObject)
            {
                return iXPlanAOIs;
            }

            if (reader.TokenType == JsonTokenType.PropertyName)
            {
                switch (reader.GetString())
                {
                    case "crs":
                        // The reader is still on the property name. Deserialize advances to the
                        // value itself and stops on the value's last token.
                        crs = JsonSerializer.Deserialize<Crs>(ref reader, options);
                        break;
                    case "features":
                        // The crs known when features is reached is the one stored. A crs that
                        // appears after features is read but never stored.
                        iXPlanAOIs = new iXPlanAOIs(crs, JsonSerializer.Deserialize<List<IXPlanAOI>>(ref reader, options));
                        break;
                    default:
                        // Skip consumes the whole value, including nested objects and arrays, so
                        // their closing tokens cannot end this loop early.
                        reader.Skip();
                        break;
                }
            }
        }

        throw new JsonException("Invalid JSON. Unexpected end of input.");
    }

    public override void Write(Utf8JsonWriter writer, iXPlanAOIs value, JsonSerializerOptions options)
    {
        throw new System.NotImplementedException();
    }
}


/// <summary>
/// Holder for a read result. Its crs is null when the collection gives no crs before its features.
/// </summary>
public class iXPlanAOIs
{
    public iXPlanAOIs(Crs? crs, List<IXPlanAOI> aois)
    {
        this.crs = crs;
        Aois = aois;
    }
    
    public Crs? crs { get; }
    public List<IXPlanAOI> Aois { get; }
}

public class IXPlanAOI
{
    public Geometry geometry { get; set; }
    public string id { get; set; }
    public Properties properties { get; set; }
    public string type { get; set; }
    
    public class Geometry
    {
        /// <summary>
        /// Three levels of nested lists, read as given, with no check on shape or count.
        /// </summary>
        public List<List<List<double>>> coordinates { get; set; }
        public string type { get; set; }
    }

    public class Properties
    {
        /// <summary>
        /// Because this property is private, the serializer's default settings neither fill nor
        /// write it.
        /// </summary>
        private string name { get; set; }
    }
}
