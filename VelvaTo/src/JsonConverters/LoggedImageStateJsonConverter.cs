/*
 * Maps the logged image state to and from one of three name strings.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using LoggedImageState = VelvaTo.FlightManagement.PostFlight.LogLineParsers.BasicLogLineParser.LoggedImageState;

namespace VelvaTo.JsonConverters;

internal class LoggedImageStateJsonConverter : JsonConverter<LoggedImageState>
{
  public override LoggedImageState Read(ref Utf8JsonReader reader,
    Type typeToConvert, JsonSerializerOptions options)
  {
    if (reader.TokenType != JsonTokenType.String)
    {
      throw new JsonException("bad LoggedImageState json format");
    }

    var val = reader.GetString();
    // Matching is exact and case-sensitive; any other string, or a non-string token, throws a
    // JsonException.
    return val switch
    {
      "Good" => LoggedImageState.Good,
      "Missed" => LoggedImageState.Missed,
      "Bad" => LoggedImageState.Bad,
      _ => throw new JsonException("bad LoggedImageState json format")
    };
  }

  public override void Write(Utf8JsonWriter writer,
    LoggedImageState value, JsonSerializerOptions options)
  {
    // Each named state is written as its own name, the text Read expects.
    switch (value)
    {
      case LoggedImageState.Good:
        writer.WriteStringValue("Good");
        break;
      case LoggedImageState.Missed:
        writer.WriteStringValue("Missed");
        break;
      case LoggedImageState.Bad:
        writer.WriteStringValue("Bad");
        break;
      // A value outside the three named states is written as "Bad", so it reads back as Bad rather
      // than failing.
      default:
        writer.WriteStringValue("Bad");
        break;
    }
  }
}
