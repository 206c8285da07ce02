/*
 * Converts a Sensor to and from a JSON object, with PixelSizeUm, WidthMm and HeightMm as doubles
 * and PixelsWidth and PixelsHeight as integers.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using VelvaTo.CameraSystem;

namespace VelvaTo.JsonConverters;

internal class SensorJsonConverter : JsonConverter<Sensor>
{
  public override Sensor Read(
    ref Utf8JsonReader reader,
    Type typeToConvert, JsonSerializerOptions options)
  {
    if (reader.TokenType != JsonTokenType.StartObject)
    {
      throw new JsonException("bad Sensor json format");
    }

    // Fields missing from the JSON keep the values the parameterless constructor gives.
    var state = new Sensor();
    while (reader.Read())
    {
      if (reader.TokenType == JsonTokenType.PropertyName)
      {
        var propertyName = reader.GetString();
        reader.Read();

        switch (propertyName)
        {
          case "PixelSizeUm":
            state.PixelSizeUm = reader.GetDouble();
            break;
          case "WidthMm":
            state.WidthMm = reader.GetDouble();
            break;
          case "HeightMm":
            state.HeightMm = reader.GetDouble();
            break;
          case "PixelsWidth":
            // The two pixel counts go through GetInt32, so a fractional or out-of-range count
            // throws rather than being rounded.
            state.PixelsWidth = reader.GetInt32();
            break;
          case "PixelsHeight":
            state.PixelsHeight = reader.GetInt32();
            break;
        }
      }
    }

    return state;
  }

  public override void Write(
    Utf8JsonWriter writer,
    Sensor value, JsonSerializerOptions options)
  {
    writer.WriteStartObject();

    // Written in the order and under the names that Read matches, so Read can take back what Write
    // produces.
    writer.WriteNumber("PixelSizeUm", value.PixelSizeUm);
    writer.WriteNumber("WidthMm", value.WidthMm);
    writer.WriteNumber("HeightMm", value.HeightMm);
    writer.WriteNumber("PixelsWidth", value.PixelsWidth);
    writer.WriteNumber("PixelsHeight", value.PixelsHeight);

    writer.WriteEndObject();
  }
}
