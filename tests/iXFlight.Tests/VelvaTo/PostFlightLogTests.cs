/*
 * Each test builds a mission folder under its own temporary root, removed in Dispose, containing
 * CameraSystem.json, MissionExecutionLog.txt and ImageLog.txt. It then checks what
 * MissionExecution reads from them: logged lines and their images with states, missed captures,
 * heading readings and the execution start, including when a folder is taken out of the list. The
 * last test reads the execution log backwards with BackwardsLineReading and parses a line with
 * MissionExecutionLogLineParser.
 */
using System.Text;
using System.Text.Json;
using VelvaTo.CameraSystem;
using VelvaTo.FlightManagement.Helpers;
using VelvaTo.FlightManagement.PostFlight;
using VelvaTo.FlightManagement.PostFlight.LogLineParsers;
using Xunit;
using static VelvaTo.FlightManagement.PostFlight.LogLineParsers.BasicLogLineParser;

namespace iXFlight.Tests.VelvaTo;

public class PostFlightLogTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for every test, so each test gets its own root from a new GUID.
    /// </summary>
    private readonly string _root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    private readonly string _folder;

    /// <summary>
    /// Each line holds a time prefix, an event name and its fields separated by semicolons;
    /// 2400:36000 is GPS week and seconds, and 36000 s is 10:00:00.
    /// </summary>
    private static readonly string[] ExecutionLog =
    {
        "10:00:00.000 ;Start Mission;Plan;2400:36000;\"10:00:00\"",
        "10:00:01.000 ;Start Line;3;2400:36001;\"10:00:01\"",
        "10:00:01.100 ;Target Heading;90",
        "10:00:01.200 ;GroundTrack;-2",
        "10:00:04.000 ;Missed;3;2;47.0;8.0;10:00:04",
        "10:00:09.000 ;End Line;3;2400:36009;\"10:00:09\"",
        "10:00:10.000 ;End Mission;Plan;2400:36010;\"10:00:10\"",
    };

    public PostFlightLogTests()
    {
        _folder = Path.Combine(_root, "Mission 2026-12-14 10.00.00");
        Directory.CreateDirectory(_folder);
    }

    public void Dispose() => Directory.Delete(_root, true);

    // The image log as the program writes it: a 13-character prefix, then the image as JSON.
    private static string ImageLine(CameraConfiguration camera, int numInLine, int second, LoggedImageState state) =>
        "10:00:00.000 " + JsonSerializer.Serialize(new LoggedImage
        {
            NumInLine = numInLine, LineNum = 3, ImageID = numInLine, EventId = 7, ImageCollectionIndex = 1,
            Position = new Position { Latitude = 47, Longitude = 8 }, State = state, CameraConfiguration = camera,
            Time = Time.FromDateTime(new DateTime(2026, 12, 14, 10, 0, second)), RawFilePath = "raw", CameraModel = "m",
            CameraSerialNo = "S", GroundSpeed = 60, GroundTrack = 90, VerticalSpeed = 0, ShutterSpeed = 0.001, ISO = 100, Aperture = 5.6,
        });

    [Fact]
    public void MissionLogsParseIntoLinesAndImagesWithStates()
    {
        var system = new CameraSystemConfiguration { Name = "Rig" };
        var camera = system.AddNewCamera();
        camera.Name = "C";
        File.WriteAllText(Path.Combine(_folder, "CameraSystem.json"), JsonSerializer.Serialize(system));
        File.WriteAllLines(Path.Combine(_folder, "MissionExecutionLog.txt"), ExecutionLog);
        // Image 3 is logged twice. Only two states come back, the second of them Bad, so a later
        // line for the same image takes the place of the earlier one.
        File.WriteAllLines(Path.Combine(_folder, "ImageLog.txt"), new[]
        {
            ImageLine(camera, 1, 20, LoggedImageState.Good),
            ImageLine(camera, 3, 22, LoggedImageState.Good),
            ImageLine(camera, 3, 22, LoggedImageState.Bad),
        });

        var execution = new MissionExecution("Plan", new List<string> { _folder });

        var line = Assert.Single(execution.LoggedLines);
        Assert.Equal((3, 1), (line.LineNumber, line.LinePass));
        Assert.Equal(new[] { LoggedImageState.Good, LoggedImageState.Bad }, line.Images.Values.Select(i => i.State));
        // A ground track of -2 against a target heading of 90 is stored as 358, that is -2 + 360.
        Assert.Equal(new[] { 358.0 }, line.Info.GroundTrack);
        // 20 matches the first image's time (second 20), not the Start Line second.
        Assert.Equal(20, line.Info.Start.GPSSeconds);
        // The image's camera is the same object as the camera in the loaded camera system, not a
        // separate copy.
        Assert.Same(execution.CameraSystemConfiguration.Cameras[0], line.Images["S_1"].CameraConfiguration);
        // The preview file is named line.pass.image followed by the camera name, 3.1.1 C.
        Assert.Equal(Path.Combine(_folder, "Previews", "3.1.1 C.jpeg"), line.Images["S_1"].PreviewPath);
        var missed = Assert.Single(execution.MissedCaptures.Values);
        Assert.Equal((3, 2, LoggedImageState.Missed), (missed.LineNum, missed.NumInLine, missed.State));
        Assert.Equal((10, 0, 18.0), (execution.ExecutionStart.GPSHours, execution.ExecutionStart.GPSMinutes, execution.ExecutionStart.GPSSeconds));
    }

    [Fact]
    public void AFolderTakenOutOfTheExecutionTakesItsStartWithIt()
    {
        var later = Path.Combine(_root, "Mission 2026-12-14 11.00.00");
        Directory.CreateDirectory(later);
        File.WriteAllLines(Path.Combine(_folder, "MissionExecutionLog.txt"), ExecutionLog);
        File.WriteAllLines(Path.Combine(later, "MissionExecutionLog.txt"), new[]
        {
            "11:00:00.000 ;Start Mission;Plan;2400:39600;\"11:00:00\"",
            "11:00:10.000 ;End Mission;Plan;2400:39610;\"11:00:10\"",
        });

        var execution = new MissionExecution("Plan", new List<string> { _folder, later });
        // Only the later folder stays in the list, so the start comes from its log: 39600 s is
        // 11:00.
        execution.UpdateExecutionsList(new List<string> { later });

        Assert.Equal((11, 0, 18.0), (execution.ExecutionStart.GPSHours, execution.ExecutionStart.GPSMinutes, execution.ExecutionStart.GPSSeconds));
    }

    [Fact]
    public void ReadingsJustWestOfANorthTargetAreStoredBelowZero()
    {
        var system = new CameraSystemConfiguration { Name = "Rig" };
        var camera = system.AddNewCamera();
        File.WriteAllText(Path.Combine(_folder, "CameraSystem.json"), JsonSerializer.Serialize(system));
        File.WriteAllLines(Path.Combine(_folder, "MissionExecutionLog.txt"), new[]
        {
            ExecutionLog[0], ExecutionLog[1],
            "10:00:01.100 ;Target Heading;5",
            "10:00:01.200 ;GroundTrack;-5",
            "10:00:01.300 ;Yaw;355",
            ExecutionLog[5], ExecutionLog[6],
        });
        File.WriteAllLines(Path.Combine(_folder, "ImageLog.txt"), new[] { ImageLine(camera, 1, 20, LoggedImageState.Good) });

        var line = Assert.Single(new MissionExecution("Plan", new List<string> { _folder }).LoggedLines);
        // With a target of 5, a ground track of -5 stays -5 and a yaw of 355 is stored as 355 -
        // 360 = -5.
        Assert.Equal(new[] { -5.0 }, line.Info.GroundTrack);
        Assert.Equal(new[] { -5.0 }, line.Info.Yaw);
    }

    [Fact]
    public void ExecutionLogIsReadBackwardsFromItsEnd()
    {
        var path = Path.Combine(_folder, "MissionExecutionLog.txt");
        // Lines are joined with CRLF and a trailing CRLF is added, which SkipTrailingCRLF steps
        // over before the first backward seek.
        File.WriteAllText(path, string.Join("\r\n", ExecutionLog) + "\r\n");

        var lines = new List<string>();
        using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read))
        {
            BackwardsLineReading.SkipTrailingCRLF(fs);
            // Each seek leaves the stream at the start of the line before the current position;
            // the loop stops after two lines.
            while (BackwardsLineReading.SeekBackwardsUntilCRLF(fs) && lines.Count < 2)
            {
                var lineStart = fs.Position;
                // leaveOpen keeps fs open when the reader is disposed. Because the reader buffers
                // ahead, the position is then set back to lineStart - 1, just before that line's
                // break, so that the next seek finds the line before it.
                using var reader = new StreamReader(fs, Encoding.Default, true, -1, true);
                lines.Add(reader.ReadLine());
                fs.Position = lineStart - 1;
            }
        }

        // The last line comes first.
        Assert.Equal(new[] { ExecutionLog[6], ExecutionLog[5] }, lines);
        // The log lines carry only a time of day, so the date is supplied through
        // ManualDateSetting.
        var parser = new MissionExecutionLogLineParser(_folder) { ManualDateSetting = new DateTime(2026, 12, 14) };
        Assert.True(parser.Parse(lines[0]));
        Assert.Equal(MissionExecutionLogLineParser.LineType.EndMission, parser.Type);
        Assert.Equal(new DateTime(2026, 12, 14, 10, 0, 10), parser.LogLineTime);
    }
}
