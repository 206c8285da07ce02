/*
 * Converts a list of camera systems to and from a JSON array, delegating each element to the
 * serializer with the caller's options.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using VelvaTo.CameraSystem;

namespace VelvaTo.JsonConverters;

public class
  CameraSystemConfigurationListJsonConverter : JsonConverter<List<CameraSystemConfiguration>>
{
  public override List<CameraSystemConfiguration> Read(ref Utf8JsonReader reader,
    Type typeToConvert, JsonSerializerOptions options)
  {
    if (reader.TokenType != JsonTokenType.StartArray)
    {
      throw new JsonException("bad CameraSystemConfiguration list json format");
    }

    // Steps onto the first element, or onto EndArray for an empty array, which yields an empty
    // list; after each element the Read below moves past its closing token.
    reader.Read();
    var out_list = new List<CameraSystemConfiguration>();
    while (reader.TokenType != JsonTokenType.EndArray)
    {
      out_list.Add(JsonSerializer.Deserialize<CameraSystemConfiguration>(ref reader, options));
      reader.Read();
    }

    return out_list;
  }

  public override void Write(Utf8JsonWriter writer,
    List<CameraSystemConfiguration> value, JsonSerializerOptions options)
  {
    writer.WriteStartArray();
    foreach (var it in value)
    {
      JsonSerializer.Serialize(writer, it, options);
    }

    writer.WriteEndArray();
  }
}
