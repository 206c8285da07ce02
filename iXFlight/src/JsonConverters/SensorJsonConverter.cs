/*
 * Reads and writes a camera Sensor as a JSON object with PixelSizeUm, WidthMm and HeightMm as
 * doubles, and PixelsWidth and PixelsHeight as ints, each under its C# property name. A fractional
 * or out-of-range pixel count throws during the read. Properties the switch does not name are not
 * assigned. Nothing checks that the sizes agree with pixel count times pixel size.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using VelvaTo.CameraSystem;

namespace iXFlight.JsonConverters;

internal class SensorJsonConverter : JsonConverter<Sensor>
{
    public override Sensor? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType != JsonTokenType.StartObject)
        {
            throw new JsonException("bad Sensor json format");
        }

        Sensor sensor = new Sensor();
        
        // The loop stops at the sensor's EndObject, so tokens after the sensor object are left
        // for the caller and cannot overwrite its values.
        while (reader.Read())
        {
            if (reader.TokenType == JsonTokenType.EndObject)
            {
                return sensor;
            }

            if (reader.TokenType == JsonTokenType.PropertyName)
            {
                string propertyName = reader.GetString()!;
                // Advances to the value token that the matching case reads.
                reader.Read();
                
                switch (propertyName)
                {
                    case nameof(Sensor.PixelSizeUm):
                        sensor.PixelSizeUm = reader.GetDouble();
                        break;
                    case nameof(Sensor.WidthMm):
                        sensor.WidthMm = reader.GetDouble();
                        break;
                    case nameof(Sensor.HeightMm):
                        sensor.HeightMm = reader.GetDouble();
                        break;
                    case nameof(Sensor.PixelsWidth):
                        sensor.PixelsWidth = reader.GetInt32();
                        break;
                    case nameof(Sensor.PixelsHeight):
                        sensor.PixelsHeight = reader.GetInt32();
                        break;
                }
            }
        }

        // Reached only if the input ends before the sensor's closing brace, in which case the
        // partly filled sensor is returned.
        return sensor;
    }

    public override void Write(Utf8JsonWriter writer, Sensor value, JsonSerializerOptions options)
    {
        writer.WriteStartObject();

        // All five values are written in a fixed order. The reader accepts them in any order.
        writer.WriteNumber(nameof(Sensor.PixelSizeUm), value.PixelSizeUm);
        writer.WriteNumber(nameof(Sensor.WidthMm), value.WidthMm);
        writer.WriteNumber(nameof(Sensor.HeightMm), value.HeightMm);
        writer.WriteNumber(nameof(Sensor.PixelsWidth), value.PixelsWidth);
        writer.WriteNumber(nameof(Sensor.PixelsHeight), value.PixelsHeight);
        
        writer.WriteEndObject();
    }
}
