/*
 * Reads and writes a PlanCapture as a flat JSON object keyed by its C# property names. The
 * position goes through a private options instance that registers PlanPositionJsonConverter,
 * instead of through the caller's options. Numbers are read with GetInt32 or GetDouble, so a value
 * of the wrong kind throws. After reading, PlanCapture.IsValid decides whether the object is
 * accepted, and its message is wrapped in a JsonException.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using VelvaTo.FlightManagement.Helpers;
using iXFlight.FlightManagement.Plan;

namespace iXFlight.JsonConverters;

internal class PlanCaptureJsonConverter : JsonConverter<PlanCapture>
{
    /// <summary>
    /// Built once per converter instance and used only for Position. Converters the caller
    /// registered therefore do not apply to the position.
    /// </summary>
    private readonly JsonSerializerOptions _options;
    
    public PlanCaptureJsonConverter()
    {
        // When serializing into an existing Utf8JsonWriter, the writer's own settings control
        // indentation, so WriteIndented here has no effect on output.
        _options = new JsonSerializerOptions { WriteIndented = true, Converters = { new PlanPositionJsonConverter() } };
    }
    
    public override PlanCapture? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType != JsonTokenType.StartObject)
        {
            throw new JsonException("bad PlanCapture json format");
        }

        PlanCapture planCapture = new PlanCapture();

        // loop until end of object
        while (reader.Read())
        {
            if (reader.TokenType == JsonTokenType.EndObject) break;

            if (reader.TokenType == JsonTokenType.PropertyName)
            {
                string propertyName = reader.GetString()!;
                // Moves onto the value. The switch then reads one token for a number, or the whole
                // object for Position.
                reader.Read();
                
                switch (propertyName)
                {
                    case nameof(PlanCapture.Position):
                        planCapture.Position = JsonSerializer.Deserialize<Position>(ref reader, _options);
                        break;
                    case nameof(PlanCapture.NumberInLine):
                        // GetInt32 throws when the number has a fraction or is outside int range,
                        // for example 3.5 or 3000000000.
                        planCapture.NumberInLine = reader.GetInt32();
                        break;
                    case nameof(PlanCapture.LineNumber):
                        planCapture.LineNumber = reader.GetInt32();
                        break;
                    case nameof(PlanCapture.MinGSDCm):
                        planCapture.MinGSDCm = reader.GetDouble();
                        break;
                    case nameof(PlanCapture.MaxGSDCm):
                        planCapture.MaxGSDCm = reader.GetDouble();
                        break;
                    case nameof(PlanCapture.TargetGSDCm):
                        planCapture.TargetGSDCm = reader.GetDouble();
                        break;
                    case nameof(PlanCapture.DistanceToNextMeters):
                        planCapture.DistanceToNextMeters = reader.GetDouble();
                        break;
                }
            }
        }

        // Properties absent from the JSON keep the defaults from new PlanCapture(), and IsValid
        // decides whether those defaults are acceptable.
        if (!planCapture.IsValid(out string errorMessage))
        {
            throw new JsonException("Bad PlanCapture json format: " + errorMessage);
        }
        
        return planCapture;
    }

    public override void Write(Utf8JsonWriter writer, PlanCapture value, JsonSerializerOptions options)
    {
        writer.WriteStartObject();

        writer.WritePropertyName(nameof(PlanCapture.Position));
        // Written with _options, so PlanPositionJsonConverter emits Latitude, Longitude and
        // Altitude.
        JsonSerializer.Serialize(writer, value.Position, _options);
        // Output order is Position and then the numbers. Reading accepts the properties in any
        // order.
        writer.WriteNumber(nameof(PlanCapture.NumberInLine), value.NumberInLine);
        writer.WriteNumber(nameof(PlanCapture.LineNumber), value.LineNumber);
        writer.WriteNumber(nameof(PlanCapture.MinGSDCm), value.MinGSDCm);
        writer.WriteNumber(nameof(PlanCapture.MaxGSDCm), value.MaxGSDCm);
        writer.WriteNumber(nameof(PlanCapture.TargetGSDCm), value.TargetGSDCm);
        writer.WriteNumber(nameof(PlanCapture.DistanceToNextMeters), value.DistanceToNextMeters);
        
        writer.WriteEndObject();
    }
}
