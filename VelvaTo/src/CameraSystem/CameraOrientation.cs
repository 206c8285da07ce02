/*
 * Enumerations for camera rotation, spectral band, mounting position and orientation kind, each
 * serialized to JSON through its own converter; None and Undefined are the zero values, so
 * default(...) yields them.
 */
using System.Text.Json.Serialization;
using VelvaTo.JsonConverters;

namespace VelvaTo.CameraSystem;

[JsonConverter(typeof(CameraOrientationJsonConverter))]
public enum CameraOrientation
{
    None,
    Rotate0,
    Rotate90,
    Rotate180,
    Rotate270
}

[JsonConverter(typeof(CameraColorJsonConverter))]
public enum CameraColor
{
    RGB,
    NIR
}

[JsonConverter(typeof(CameraPositionJsonConverter))]
public enum CameraPosition
{
    Front,
    Left,
    Center,
    Right,
    Back
}

[JsonConverter(typeof(CameraOrientationTypeJsonConverter))]
public enum CameraOrientationType
{
    Undefined,
    Center,
    Front,
    Left,
    Right,
    Back,
    NIR
}
