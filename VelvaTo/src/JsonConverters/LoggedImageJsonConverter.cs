/*
 * Converts a logged image record to and from a JSON object, and upgrades older records while
 * reading. Read fills a new LoggedImage property by property, sending orientation, state and
 * camera configuration through this converter's own options, and positions, time and footprint
 * points through the caller's options. Records that lack a camera configuration but carry an
 * installed orientation get one built from that orientation and the camera model by
 * GetCameraConfigurationBasedOnOldOrientationType. Write emits every field except the installed
 * orientation, so reading back a record it wrote never builds a fallback configuration.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using VelvaTo.CameraSystem;
using VelvaTo.FlightManagement.Helpers;
using BasicLogLineParser = VelvaTo.FlightManagement.PostFlight.LogLineParsers.BasicLogLineParser;

namespace VelvaTo.JsonConverters;

internal class
  LoggedImageJsonConverter : JsonConverter<BasicLogLineParser.LoggedImage>
{
  /// <summary>
  /// Own options used for InstalledOrientation, State and CameraConfiguration; they carry the
  /// orientation-type and image-state converters rather than the caller's converters.
  /// </summary>
  private JsonSerializerOptions _options;

  public LoggedImageJsonConverter()
  {
    _options = new JsonSerializerOptions
    {
      WriteIndented = true,
      Converters =
      {
        new CameraOrientationTypeJsonConverter(),
        new LoggedImageStateJsonConverter()
      }
    };
  }

  public override BasicLogLineParser.LoggedImage Read(ref Utf8JsonReader reader, Type typeToConvert,
    JsonSerializerOptions options)
  {
    if (reader.TokenType != JsonTokenType.StartObject)
    {
      throw new JsonException("bad LoggedImage json format");
    }

    var loggedImage = new BasicLogLineParser.LoggedImage();

    //json mainly has a history of storing the orientation of image
    //this is used only camera configuration is not present
    var orientation = CameraOrientationType.Undefined;

    while (reader.Read())
    {
      if (reader.TokenType == JsonTokenType.PropertyName)
      {
        var propertyName = reader.GetString();
        // Advances from the property name to its value.
        reader.Read();

        switch (propertyName)
        {
          case "InstalledOrientation":
            orientation = JsonSerializer.Deserialize<CameraOrientationType>(ref reader, _options);
            break;
          case "NumInLine":
            loggedImage.NumInLine = reader.GetInt32();
            break;
          case "LineNum":
            loggedImage.LineNum = reader.GetInt32();
            break;
          case "Position":
            loggedImage.Position = JsonSerializer.Deserialize<Position>(ref reader, options);
            break;
          case "ImageID":
            loggedImage.ImageID = reader.GetInt32();
            break;
          case "State":
            loggedImage.State =
              JsonSerializer.Deserialize<BasicLogLineParser.LoggedImageState>(ref reader, _options);
            break;
          case "Time":
            loggedImage.Time = JsonSerializer.Deserialize<BasicLogLineParser.Time>(ref reader, options);
            break;
          case "EventId":
            // EventId is unsigned, so GetUInt32 throws on a negative number.
            loggedImage.EventId = reader.GetUInt32();
            break;
          case "RawFilePath":
            loggedImage.RawFilePath = reader.GetString();
            break;
          case "PreviewPath":
            loggedImage.PreviewPath = reader.GetString();
            break;
          case "CameraConfiguration":
            // Read with this converter's options, not the caller's; a JSON null here leaves
            // CameraConfiguration null, so the fallback below may still fill it.
            loggedImage.CameraConfiguration = JsonSerializer.Deserialize<CameraConfiguration>(ref reader, _options);
            break;
          case "CameraModel":
            loggedImage.CameraModel = reader.GetString();
            break;
          case "CameraSerialNo":
            loggedImage.CameraSerialNo = reader.GetString();
            break;
          case "ImageCollectionIndex":
            loggedImage.ImageCollectionIndex = reader.GetInt32();
            break;
          case "MissionFolder":
            loggedImage.MissionFolder = reader.GetString();
            break;
          case "GroundSpeed":
            loggedImage.GroundSpeed = reader.GetDouble();
            break;
          case "GroundTrack":
            loggedImage.GroundTrack = reader.GetDouble();
            break;
          case "VerticalSpeed":
            loggedImage.VerticalSpeed = reader.GetDouble();
            break;
          case "FootprintCorners":
            //reading the array
            reader.Read();
            while (reader.TokenType != JsonTokenType.EndArray)
            {
              var position = JsonSerializer.Deserialize<Position>(ref reader, options);
              // Points are appended to the list the new LoggedImage already holds, so the JSON
              // order of the corners is kept.
              loggedImage.FootprintCorners.Add(position);
              // Deserialize stops on the point's closing token; this moves on to the next point or
              // to EndArray.
              reader.Read();
            }

            break;
          case "FootprintCenter":
            loggedImage.FootprintCenter = JsonSerializer.Deserialize<Position>(ref reader, options);
            break;
          case "ShutterSpeed":
            loggedImage.ShutterSpeed = reader.GetDouble();
            break;
          case "ISO":
            loggedImage.ISO = reader.GetInt32();
            break;
          case "Aperture":
            loggedImage.Aperture = reader.GetDouble();
            break;
        }
      }
    }

    //This is here for backward compatibility, in case the 
    //camera configuration isn't stored in the missionlog
    //and we were storing only logical CameraOrientation type
    if (loggedImage.CameraConfiguration == null)
    {
      // The result is used only when the helper returns true; on false the configuration stays
      // null.
      if (GetCameraConfigurationBasedOnOldOrientationType(orientation, loggedImage.CameraModel,
            out var dummyCamConfig))
      {
        loggedImage.CameraConfiguration = dummyCamConfig;
      }
    }

    return loggedImage;
  }

  /// <summary>
  /// Returns false and a null configuration when the orientation is Undefined or the model is an
  /// empty string; otherwise returns true with a configuration whose id, name, position, color type
  /// and angles are fixed by the orientation. Only the Center case looks at the camera model to
  /// pick hardware; every other orientation gets fixed hardware.
  /// </summary>
  private bool GetCameraConfigurationBasedOnOldOrientationType(CameraOrientationType orientation,
    string cameraModel, out CameraConfiguration cameraConfiguration)
  {
    cameraConfiguration = null;
    // A null model gets past this test, and is then read as a model that matches none of the Center cases.
    if (orientation == CameraOrientationType.Undefined || cameraModel == "")
    {
      return false;
    }

    // From here the model is non-null, so the Contains checks below cannot throw.
    cameraModel ??= "";

    // Three sensor descriptions and the fields of view built from them, used by the cases below;
    // which pair a case takes decides the hardware it gets.
    var sens = new Sensor(3.76, 53.4, 40, 14204, 10652);
    var sensGeneric = new Sensor(3.76, 75.764, 53.084, 20150, 14118);
    var nir = new Sensor(3.45, 44.05, 32.877, 12768, 9528);
    var fovNir = new FieldOfView(nir, 50);
    var fov50 = new FieldOfView(sens, 50);
    var fov90 = new FieldOfView(sens, 90);
    var fov150 = new FieldOfView(sens, 150);
    var fovGeneric = new FieldOfView(sensGeneric, 90);
    switch (orientation)
    {
      case CameraOrientationType.Center:
        cameraConfiguration = new CameraConfiguration(null)
        {
          Id = 1,
          Name = "Center",
          Position = CameraPosition.Center,
          ColorType = CameraColor.RGB,
          Yaw = 0,
          Pitch = 90,
          Roll = 0,
        };

        // Substring tests run in this order, case-sensitively, and the first match wins: a model
        // such as "iXM-280 - 90mm" contains both "280" and "90mm" and takes the 280 branch. A
        // model matching none of the four leaves HwCameraConfiguration unassigned here, yet the
        // method still returns true.
        if (cameraModel.Contains("280"))
        {
          cameraConfiguration.HwCameraConfiguration =
            new HwCameraConfiguration("iXM-280 - 90mm", fovGeneric, sensGeneric, 0,
              90);
        }
        else if (cameraModel.Contains("150mm"))
        {
          cameraConfiguration.HwCameraConfiguration =
            new HwCameraConfiguration("iXM-RS150F - 150mm - MKII", fov150, sens, 0, 150);
        }
        else if (cameraModel.Contains("GS"))
        {
          // Any model containing "GS" that reaches this test gets the nir sensor with fovNir,
          // unlike the other Center models.
          cameraConfiguration.HwCameraConfiguration = new HwCameraConfiguration("iXM-GS120 - 50mm", fovNir, nir, 0, 50);
        }
        else if (cameraModel.Contains("90mm"))
        {
          cameraConfiguration.HwCameraConfiguration =
            new HwCameraConfiguration("iXM-RS150F - 90mm", fov90, sens, 0, 90);
        }

        break;
      // Front, Left, Right and Back all get the same 150mm hardware as the Center 150mm branch;
      // they differ only in id, name, position and angles.
      case CameraOrientationType.Front:
        cameraConfiguration = new CameraConfiguration(null)
        {
          Id = 2,
          Name = "Front",
          Position = CameraPosition.Front,
          ColorType = CameraColor.RGB,
          Yaw = 0,
          Pitch = 45,
          Roll = 0,
          HwCameraConfiguration = new HwCameraConfiguration("iXM-RS150F - 150mm - MKII", fov150, sens, 0, 150)
        };
        break;
      case CameraOrientationType.Left:
        // Left and Right mirror each other: yaw -90 and 90, with the same pitch 48 and roll 90.
        cameraConfiguration = new CameraConfiguration(null)
        {
          Id = 3,
          Name = "Left",
          Position = CameraPosition.Left,
          ColorType = CameraColor.RGB,
          Yaw = -90,
          Pitch = 48,
          Roll = 90,
          HwCameraConfiguration = new HwCameraConfiguration("iXM-RS150F - 150mm - MKII", fov150, sens, 0, 150)
        };
        break;
      case CameraOrientationType.Right:
        cameraConfiguration = new CameraConfiguration(null)
        {
          Id = 4,
          Name = "Right",
          Position = CameraPosition.Right,
          ColorType = CameraColor.RGB,
          Yaw = 90,
          Pitch = 48,
          Roll = 90,
          HwCameraConfiguration = new HwCameraConfiguration("iXM-RS150F - 150mm - MKII", fov150, sens, 0, 150)
        };
        break;
      case CameraOrientationType.Back:
        cameraConfiguration = new CameraConfiguration(null)
        {
          Id = 5,
          Name = "Back",
          Position = CameraPosition.Back,
          ColorType = CameraColor.RGB,
          Yaw = 180,
          Pitch = 45,
          Roll = 0,
          HwCameraConfiguration =
            new HwCameraConfiguration("iXM-RS150F - 150mm - MKII", fov150, sens, 0, 150)
        };
        break;
      case CameraOrientationType.NIR:
        // NIR shares the Center position and the Center angles (yaw 0, pitch 90, roll 0) but uses
        // the NIR color type and its own hardware.
        cameraConfiguration = new CameraConfiguration(null)
        {
          Id = 6,
          Name = "NIR",
          Position = CameraPosition.Center,
          ColorType = CameraColor.NIR,
          Yaw = 0,
          Pitch = 90,
          Roll = 0,
          HwCameraConfiguration =
            new HwCameraConfiguration("iXM-50 RS - 50mm", fov50, sens, 0, 50)
        };
        break;
    }

    // Reached for every orientation other than Undefined, whether or not a hardware configuration
    // was set.
    return true;
  }

  public override void Write(Utf8JsonWriter writer,
    BasicLogLineParser.LoggedImage value, JsonSerializerOptions options)
  {
    writer.WriteStartObject();

    writer.WriteNumber("NumInLine", value.NumInLine);
    writer.WriteNumber("LineNum", value.LineNum);
    writer.WritePropertyName("Position");
    // Position, Time and footprint points use the caller's options, as in Read.
    JsonSerializer.Serialize(writer, value.Position, options);
    writer.WriteNumber("ImageID", value.ImageID);
    writer.WritePropertyName("State");
    // State goes through this converter's options, so the image-state converter writes it as a
    // name string.
    JsonSerializer.Serialize(writer, value.State, _options);
    writer.WritePropertyName("Time");
    JsonSerializer.Serialize(writer, value.Time, options);
    writer.WriteNumber("EventId", value.EventId);
    writer.WriteString("RawFilePath", value.RawFilePath);
    writer.WriteString("PreviewPath", value.PreviewPath);
    writer.WritePropertyName("CameraConfiguration");
    // A null configuration is written as JSON null; since no InstalledOrientation is written,
    // reading it back leaves the configuration null.
    JsonSerializer.Serialize(writer, value.CameraConfiguration, _options);
    writer.WriteString("CameraModel", value.CameraModel);
    writer.WriteString("CameraSerialNo", value.CameraSerialNo);
    writer.WriteNumber("ImageCollectionIndex", value.ImageCollectionIndex);
    writer.WriteString("MissionFolder", value.MissionFolder);
    writer.WriteNumber("GroundSpeed", value.GroundSpeed);
    writer.WriteNumber("GroundTrack", value.GroundTrack);
    writer.WriteNumber("VerticalSpeed", value.VerticalSpeed);
    writer.WritePropertyName("FootprintCorners");
    // Corners are written as an array in list order, which Read rebuilds by appending.
    writer.WriteStartArray();
    foreach (var it in value.FootprintCorners)
    {
      JsonSerializer.Serialize(writer, it, options);
    }

    writer.WriteEndArray();
    writer.WritePropertyName("FootprintCenter");
    JsonSerializer.Serialize(writer, value.FootprintCenter, options);
    writer.WriteNumber("ShutterSpeed", value.ShutterSpeed);
    writer.WriteNumber("ISO", value.ISO);
    writer.WriteNumber("Aperture", value.Aperture);

    writer.WriteEndObject();
  }
}
