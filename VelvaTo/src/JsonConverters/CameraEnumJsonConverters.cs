using System.Text.Json.Serialization;
using VelvaTo.CameraSystem;

namespace VelvaTo.JsonConverters;

/// <summary>
/// The camera enums named by their [JsonConverter] attributes, stored by member name as
/// CameraOrientationTypeJsonConverter stores its enum; numbers and unknown names throw.
/// </summary>
public class CameraOrientationJsonConverter : JsonStringEnumConverter<CameraOrientation>
{
  public CameraOrientationJsonConverter() : base(null, false) { }
}

public class CameraColorJsonConverter : JsonStringEnumConverter<CameraColor>
{
  public CameraColorJsonConverter() : base(null, false) { }
}

public class CameraPositionJsonConverter : JsonStringEnumConverter<CameraPosition>
{
  public CameraPositionJsonConverter() : base(null, false) { }
}
