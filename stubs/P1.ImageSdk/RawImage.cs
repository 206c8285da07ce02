// Stand-in for the vendor raw-image SDK (a codec that is not here). A real raw file cannot be
// decoded here; this RawImage reads and writes the plain-text raw files of the simulated camera
// (see the CaptureEngine stand-in): size, GPS event id, GPS and IMU blocks and tags. No pixels.
using System.Globalization;

namespace P1.ImageSdk;

public sealed class RawImage
{
    private const string Header = "P1-SIM-RAW 1";
    private static readonly CultureInfo C = CultureInfo.InvariantCulture;
    private readonly Dictionary<TagId, ImageTag> _tags = new Dictionary<TagId, ImageTag>();

    /// <summary>A new image to fill and Save (what the simulated camera does).</summary>
    public RawImage(int width, int height)
    {
        Width = width;
        Height = height;
    }

    /// <summary>Reads a file; throws FormatException when it is not a simulated raw file.</summary>
    public RawImage(string path)
    {
        using var reader = new StreamReader(path);
        if (reader.ReadLine() != Header)
            throw new FormatException($"{path} is not a raw image file this SDK can read.");
        string line;
        while ((line = reader.ReadLine()) != null)
        {
            var f = line.Split(' ', 5);
            switch (f[0])
            {
                case "size":
                    Width = int.Parse(f[1], C);
                    Height = int.Parse(f[2], C);
                    break;
                case "gpsevent":
                    GpsEventId = int.Parse(f[1], C);
                    break;
                case "gps":
                    var g = line.Split(' ');
                    var time = DateTime.Parse(g[5], C, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
                    Gps = new GpsData(D(g[1]), D(g[2]), D(g[3]), new GpsDateTimeComponents(time, g[4] == "gps"));
                    break;
                case "imu":
                    var i = line.Split(' ');
                    Imu = new ImuData(D(i[1]), D(i[2]), D(i[3]), Enum.Parse<YawReference>(i[4]));
                    break;
                case "tag":
                    var id = new TagId(Enum.Parse<TagType>(f[1]), int.Parse(f[2], C), default);
                    _tags[id] = f[3] == "b" ? new ImageTag(Convert.FromBase64String(f[4])) : new ImageTag(f[4]);
                    break;
            }
        }
    }

    public int Width { get; }

    public int Height { get; }

    public int? GpsEventId { get; set; }

    public GpsData Gps { get; set; }

    public ImuData Imu { get; set; }

    public int? GetGpsEventId() => GpsEventId;

    public GpsData GetGpsData() => Gps;

    public ImuData GetImuData() => Imu;

    public bool TagExists(TagId id) => _tags.ContainsKey(id);

    /// <summary>Throws KeyNotFoundException for a tag the image does not carry.</summary>
    public ImageTag GetTag(TagId id) => _tags.TryGetValue(id, out var tag)
        ? tag
        : throw new KeyNotFoundException($"Tag {id.Type}:{id.Id} is not in the image.");

    public void SetTag(TagId id, string text) => _tags[id] = new ImageTag(text);

    public void SetTag(TagId id, byte[] data) => _tags[id] = new ImageTag(data);

    public void Save(string path)
    {
        using var w = new StreamWriter(path);
        w.WriteLine(Header);
        w.WriteLine($"size {Width} {Height}");
        if (GpsEventId.HasValue)
            w.WriteLine($"gpsevent {GpsEventId.Value}");
        if (Gps != null)
        {
            var s = Gps.GpsDateTimeStamp;
            var time = new DateTime((int)s.Year, (int)s.Month, (int)s.Day, s.Hours, s.Minutes, 0, DateTimeKind.Utc).AddSeconds(s.Seconds);
            w.WriteLine(string.Format(C, "gps {0:R} {1:R} {2:R} {3} {4:O}", Gps.LatitudeAsDecimal, Gps.LongitudeAsDecimal,
                Gps.AltitudeMeters.DecimalValue, s.IsGpsTime ? "gps" : "utc", time));
        }
        if (Imu != null)
            w.WriteLine(string.Format(C, "imu {0:R} {1:R} {2:R} {3}", Imu.Roll.DecimalValue, Imu.Pitch.DecimalValue, Imu.Yaw.DecimalValue, Imu.YawRef));
        foreach (var (id, tag) in _tags)
            w.WriteLine(string.Format(C, "tag {0} {1} b {2}", id.Type, id.Id, Convert.ToBase64String(tag.Data)));
    }

    private static double D(string s) => double.Parse(s, C);
}
