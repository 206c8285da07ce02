/*
 * Converts a camera configuration to and from a flat JSON object holding an id, a name, a
 * position, a color type, a hardware configuration, an orientation and three angles. Read walks
 * the object's property names and fills a fresh CameraConfiguration, handing nested values to the
 * serializer, while Write emits the same names in a fixed order. Position goes through this
 * converter's own options in both directions, while the other nested values use the options the
 * caller passed in.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using VelvaTo.CameraSystem;

namespace VelvaTo.JsonConverters;

internal class CameraConfigurationJsonConverter : JsonConverter<CameraConfiguration>
{
  /// <summary>
  /// Options used only for Position, in both Read and Write; they carry the orientation-type
  /// converter instead of whatever converters the caller registered.
  /// </summary>
  private readonly JsonSerializerOptions _options;

  public CameraConfigurationJsonConverter()
  {
    _options = new JsonSerializerOptions
    {
      WriteIndented = true,
      Converters =
      {
        new CameraOrientationTypeJsonConverter()
      }
    };
  }

  public override CameraConfiguration Read(
    ref Utf8JsonReader reader,
    Type typeToConvert, JsonSerializerOptions options)
  {
    if (reader.TokenType != JsonTokenType.StartObject)
    {
      throw new JsonException("bad HwCameraConfiguration json format");
    }

    // Properties absent from the JSON keep the values this new object starts with; names are
    // matched case-sensitively, so "id" would not set Id.
    var state = new CameraConfiguration(null);
    while (reader.Read())
    {
      if (reader.TokenType == JsonTokenType.EndObject)
      {
        break;
      }

      if (reader.TokenType == JsonTokenType.PropertyName)
      {
        var propertyName = reader.GetString();
        // Moves from the property name onto its value, which the matching case below then reads.
        reader.Read();

        switch (propertyName)
        {
          case "Id":
            // GetInt32 and GetDouble throw if the value is not a number or does not fit the target
            // type.
            state.Id = reader.GetInt32();
            break;
          case "Name":
            state.Name = reader.GetString();
            break;
          case "Position":
            state.Position = JsonSerializer.Deserialize<CameraPosition>(ref reader, _options);
            break;
          case "ColorType":
            state.ColorType = JsonSerializer.Deserialize<CameraColor>(ref reader, options);
            break;
          case "HwCameraConfiguration":
            state.HwCameraConfiguration = JsonSerializer.Deserialize<HwCameraConfiguration>(ref reader, options);
            break;
          case "Orientation":
            state.Orientation = JsonSerializer.Deserialize<CameraOrientation>(ref reader, options);
            break;
          case "Yaw":
            state.Yaw = reader.GetDouble();
            break;
          case "Pitch":
            state.Pitch = reader.GetDouble();
            break;
          case "Roll":
            state.Roll = reader.GetDouble();
            break;
        }
      }
    }

    return state;
  }

  public override void Write(
    Utf8JsonWriter writer,
    CameraConfiguration value, JsonSerializerOptions options)
  {
    writer.WriteStartObject();

    writer.WriteNumber("Id", value.Id);
    // A null Name is written as JSON null, and Read's GetString turns it back into null.
    writer.WriteString("Name", value.Name);
    writer.WritePropertyName("Position");
    JsonSerializer.Serialize(writer, value.Position, _options);
    writer.WritePropertyName("ColorType");
    JsonSerializer.Serialize(writer, value.ColorType, options);
    writer.WritePropertyName("HwCameraConfiguration");
    JsonSerializer.Serialize(writer, value.HwCameraConfiguration, options);
    writer.WritePropertyName("Orientation");
    JsonSerializer.Serialize(writer, value.Orientation, options);
    writer.WriteNumber("Yaw", value.Yaw);
    writer.WriteNumber("Pitch", value.Pitch);
    writer.WriteNumber("Roll", value.Roll);

    writer.WriteEndObject();
  }
}
