/*
 * Converts a camera system to and from a JSON object with a Name and a Cameras array. Read builds
 * the system, deserializes each camera through the caller's options, links it both ways to the
 * system, and refreshes the camera id count once all properties are read. Write emits the name and
 * then each camera in list order.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using VelvaTo.CameraSystem;

namespace VelvaTo.JsonConverters;

internal class CameraSystemConfigurationJsonConverter : JsonConverter<CameraSystemConfiguration>
{
  public override CameraSystemConfiguration Read(ref Utf8JsonReader reader,
    Type typeToConvert, JsonSerializerOptions options)
  {
    if (reader.TokenType != JsonTokenType.StartObject)
    {
      throw new JsonException("bad HwCameraConfiguration json format");
    }

    var cameraSystemConfig = new CameraSystemConfiguration();
    while (reader.Read())
    {
      // Stops at this object's own EndObject, so a system inside a larger document (such as the
      // stored list of systems) does not read on into the values after it.
      if (reader.TokenType == JsonTokenType.EndObject)
      {
        break;
      }

      if (reader.TokenType == JsonTokenType.PropertyName)
      {
        var propertyName = reader.GetString();
        reader.Read();

        switch (propertyName)
        {
          case "Name":
            cameraSystemConfig.Name = reader.GetString();
            break;
          case "Cameras":
            //reading the array
            reader.Read();
            while (reader.TokenType != JsonTokenType.EndArray)
            {
              var camera = JsonSerializer.Deserialize<CameraConfiguration>(ref reader, options);
              cameraSystemConfig.AddAndSubscribeToCamera(camera);
              // Each camera is both added to the system and given the system as its parent, so the
              // link holds in both directions.
              camera.SetParentCameraSystem(cameraSystemConfig);
              // Deserialize leaves the reader on the camera's EndObject; this step moves on to the
              // next camera or to EndArray.
              reader.Read();
            }

            break;
        }
      }
    }

    // Runs after every property has been read, so it sees all cameras from the array.
    cameraSystemConfig.UpdateCamerasIdCount();
    return cameraSystemConfig;
  }

  public override void Write(Utf8JsonWriter writer,
    CameraSystemConfiguration value, JsonSerializerOptions options)
  {
    writer.WriteStartObject();

    writer.WriteString("Name", value.Name);
    writer.WritePropertyName("Cameras");
    writer.WriteStartArray();
    foreach (var camera in value.Cameras)
    {
      JsonSerializer.Serialize(writer, camera, options);
    }

    writer.WriteEndArray();

    writer.WriteEndObject();
  }
}
