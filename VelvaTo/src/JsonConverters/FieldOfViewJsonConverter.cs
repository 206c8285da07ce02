/*
 * Converts a FieldOfView to and from a JSON object with three numeric angle fields, WidthDegree,
 * HeightDegree and DiagonalDegree, all read as doubles.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using VelvaTo.CameraSystem;

namespace VelvaTo.JsonConverters;

internal class FieldOfViewJsonConverter : JsonConverter<FieldOfView>
{
  public override FieldOfView Read(
    ref Utf8JsonReader reader,
    Type typeToConvert, JsonSerializerOptions options)
  {
    if (reader.TokenType != JsonTokenType.StartObject)
    {
      throw new JsonException("bad FieldOfView json format");
    }

    // Any of the three names missing from the JSON leaves that field as the parameterless
    // constructor set it.
    var state = new FieldOfView();
    while (reader.Read())
    {
      if (reader.TokenType == JsonTokenType.PropertyName)
      {
        var propertyName = reader.GetString();
        reader.Read();

        switch (propertyName)
        {
          case "WidthDegree":
            state.WidthDegree = reader.GetDouble();
            break;
          case "HeightDegree":
            state.HeightDegree = reader.GetDouble();
            break;
          case "DiagonalDegree":
            state.DiagonalDegree = reader.GetDouble();
            break;
        }
      }
    }

    return state;
  }

  public override void Write(
    Utf8JsonWriter writer,
    FieldOfView value, JsonSerializerOptions options)
  {
    writer.WriteStartObject();

    // The three fields are written in the same order and under the same names that Read matches.
    writer.WriteNumber("WidthDegree", value.WidthDegree);
    writer.WriteNumber("HeightDegree", value.HeightDegree);
    writer.WriteNumber("DiagonalDegree", value.DiagonalDegree);

    writer.WriteEndObject();
  }
}
