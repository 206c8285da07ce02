/*
 * Converts a hardware camera configuration to and from a JSON object. Read fills a new
 * HwCameraConfiguration from camera id and model strings, a nested field of view and sensor, and
 * three numbers; Write emits the same seven properties in a fixed order.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using VelvaTo.CameraSystem;

namespace VelvaTo.JsonConverters;

internal class HwCameraConfigurationJsonConverter : JsonConverter<HwCameraConfiguration>
{
  public override HwCameraConfiguration Read(ref Utf8JsonReader reader,
    Type typeToConvert, JsonSerializerOptions options)
  {
    if (reader.TokenType != JsonTokenType.StartObject)
    {
      throw new JsonException("bad HwCameraConfiguration json format");
    }

    var cam = new HwCameraConfiguration();

    while (reader.Read())
    {
      if (reader.TokenType == JsonTokenType.PropertyName)
      {
        var propertyName = reader.GetString();
        // Moves onto the property's value before the switch reads it.
        reader.Read();

        switch (propertyName)
        {
          case "CameraId":
            cam.CameraId = reader.GetString();
            break;
          case "CameraModel":
            cam.CameraModel = reader.GetString();
            break;
          case "Fov":
            // Fov and Sensor are nested objects handed to the serializer with the caller's
            // options, so they are converted by whatever converters those options hold for
            // FieldOfView and Sensor.
            cam.Fov = JsonSerializer.Deserialize<FieldOfView>(ref reader, options);
            break;
          case "Sensor":
            cam.Sensor = JsonSerializer.Deserialize<Sensor>(ref reader, options);
            break;
          case "Orientation":
            // Here Orientation is a plain number, unlike the nested Orientation object of a camera
            // configuration.
            cam.Orientation = reader.GetDouble();
            break;
          case "FocalLength":
            cam.FocalLength = reader.GetDouble();
            break;
          case "ShutterSpeedBias":
            // GetInt32 throws for a fractional value such as 1.5, or for one beyond the Int32
            // range.
            cam.ShutterSpeedBias = reader.GetInt32();
            break;
        }
      }
    }

    return cam;
  }

  public override void Write(Utf8JsonWriter writer,
    HwCameraConfiguration value, JsonSerializerOptions options)
  {
    writer.WriteStartObject();

    writer.WriteString("CameraId", value.CameraId);
    writer.WriteString("CameraModel", value.CameraModel);
    writer.WritePropertyName("Fov");
    JsonSerializer.Serialize(writer, value.Fov, options);
    writer.WritePropertyName("Sensor");
    JsonSerializer.Serialize(writer, value.Sensor, options);
    writer.WriteNumber("Orientation", value.Orientation);
    writer.WriteNumber("FocalLength", value.FocalLength);
    writer.WriteNumber("ShutterSpeedBias", value.ShutterSpeedBias);

    writer.WriteEndObject();
  }
}
