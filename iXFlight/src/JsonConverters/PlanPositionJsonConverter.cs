/*
 * Reads and writes a Position as a JSON object of three numbers named Latitude, Longitude and
 * Altitude. Names are matched exactly. A missing property keeps the value from new Position(), and
 * the numbers get no range check. PlanCaptureJsonConverter uses this converter through its own
 * options when handling a capture's position.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using VelvaTo.FlightManagement.Helpers;

namespace iXFlight.JsonConverters;

internal class PlanPositionJsonConverter : JsonConverter<Position>
{
    public override Position? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType != JsonTokenType.StartObject)
        {
            throw new JsonException("bad Position json format");
        }

        Position result = new Position();
        
        // loop until end of object
        while (reader.Read())
        {
            if (reader.TokenType == JsonTokenType.EndObject) break;

            if (reader.TokenType == JsonTokenType.PropertyName)
            {
                string propertyName = reader.GetString()!;
                // Moves to the value. GetDouble throws if the value is not a JSON number, for
                // example a quoted string.
                reader.Read();
                
                switch (propertyName)
                {
                    case nameof(Position.Latitude):
                        result.Latitude = reader.GetDouble();
                        break;
                    case nameof(Position.Longitude):
                        result.Longitude = reader.GetDouble();
                        break;
                    case nameof(Position.Altitude):
                        result.Altitude = reader.GetDouble();
                        break;
                }
            }
        }

        return result;
    }

    public override void Write(Utf8JsonWriter writer, Position value, JsonSerializerOptions options)
    {
        writer.WriteStartObject();

        // Written in a fixed order, which the reader does not require.
        writer.WriteNumber(nameof(Position.Latitude), value.Latitude);
        writer.WriteNumber(nameof(Position.Longitude), value.Longitude);
        writer.WriteNumber(nameof(Position.Altitude), value.Altitude);
        
        writer.WriteEndObject();
    }
}
