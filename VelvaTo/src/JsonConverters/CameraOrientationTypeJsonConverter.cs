/*
 * Maps CameraOrientationType to and from a JSON string holding the member's name.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using VelvaTo.CameraSystem;

namespace VelvaTo.JsonConverters;

public class CameraOrientationTypeJsonConverter : JsonConverter<CameraOrientationType>
{
  public override CameraOrientationType Read(ref Utf8JsonReader reader, Type typeToConvert,
    JsonSerializerOptions options)
  {
    if (reader.TokenType != JsonTokenType.String)
    {
      throw new JsonException("bad CameraOrientationType json format");
    }

    var val = reader.GetString();
    // Only these seven exact, case-sensitive names are accepted; any other string, such as
    // "center", throws a JsonException, as does a non-string token above.
    return val switch
    {
      "Center" => CameraOrientationType.Center,
      "Front" => CameraOrientationType.Front,
      "Left" => CameraOrientationType.Left,
      "Right" => CameraOrientationType.Right,
      "Back" => CameraOrientationType.Back,
      "NIR" => CameraOrientationType.NIR,
      "Undefined" => CameraOrientationType.Undefined,
      _ => throw new JsonException("bad CameraOrientationType json format")
    };
  }

  public override void Write(Utf8JsonWriter writer, CameraOrientationType value, JsonSerializerOptions options)
  {
    // ToString yields the member name, the same text Read matches for each of the seven members.
    writer.WriteStringValue(value.ToString());
  }
}
