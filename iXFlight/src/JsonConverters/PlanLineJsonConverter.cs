/*
 * Reads and writes a PlanLine as a JSON object with Id, AltitudeMeters, MaxSpeedKnots and a
 * Captures array. Each capture is passed to the serializer with the caller's options, so capture
 * handling depends on the converters registered there, such as PlanCaptureJsonConverter. The read
 * object is checked with PlanLine.IsValid and rejected with a JsonException that carries its
 * message.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using iXFlight.FlightManagement.Plan;

namespace iXFlight.JsonConverters;

internal class PlanLineJsonConverter : JsonConverter<PlanLine>
{
    public override PlanLine? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType != JsonTokenType.StartObject)
        {
            throw new JsonException("bad PlanLine json format");
        }

        PlanLine planLine = new PlanLine();
        
        // loop until end of object
        while (reader.Read())
        {
            if (reader.TokenType == JsonTokenType.EndObject) break;

            if (reader.TokenType == JsonTokenType.PropertyName)
            {
                string propertyName = reader.GetString()!;
                reader.Read();
                
                switch (propertyName)
                {
                    case nameof(PlanLine.Id):
                        planLine.Id = reader.GetInt32();
                        break;
                    case nameof(PlanLine.AltitudeMeters):
                        planLine.AltitudeMeters = reader.GetDouble();
                        break;
                    case nameof(PlanLine.MaxSpeedKnots):
                        planLine.MaxSpeedKnots = reader.GetDouble();
                        break;
                    case nameof(PlanLine.Captures):
                        // The earlier Read left the reader on StartArray. This Read moves to the
                        // first element, or straight to EndArray when the array is empty.
                        reader.Read();
                        while (reader.TokenType != JsonTokenType.EndArray)
                        {
                            // Deserialize stops on the element's closing token, and the Read below
                            // steps to the next element or to EndArray. For an array of two
                            // capture objects, the loop runs twice. Captures are appended to the
                            // existing list, not assigned.
                            planLine.Captures.Add(JsonSerializer.Deserialize<PlanCapture>(ref reader, options));
                            reader.Read();
                        }
                        break;
                }
            }
        }

        // Properties absent from the JSON keep PlanLine's defaults, and IsValid judges the result.
        if (!planLine.IsValid(out string errorMessage))
        {
            throw new JsonException("Bad PlanLine json format: " + errorMessage);
        }

        return planLine;
    }

    public override void Write(Utf8JsonWriter writer, PlanLine value, JsonSerializerOptions options)
    {
        writer.WriteStartObject();

        writer.WriteNumber(nameof(PlanLine.Id), value.Id);
        writer.WriteNumber(nameof(PlanLine.AltitudeMeters), value.AltitudeMeters);
        writer.WriteNumber(nameof(PlanLine.MaxSpeedKnots), value.MaxSpeedKnots);
        
        writer.WritePropertyName(nameof(PlanLine.Captures));
        writer.WriteStartArray();
        foreach (var item in value.Captures)
        {
            // Each capture is written with the caller's options, matching the read path.
            JsonSerializer.Serialize(writer, item, options);
        }

        writer.WriteEndArray();
        
        writer.WriteEndObject();
    }
}
