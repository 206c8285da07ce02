// Stand-in for the vendor raw-image SDK (a codec that is not here): tag ids and tag values.
using System.Globalization;
using System.Text;

namespace P1.ImageSdk;

public enum TagType
{
    Exif,
    RawCapture,
}

public enum ImageTagCategory
{
    Default,
}

public readonly record struct TagId(TagType Type, int Id, ImageTagCategory Category)
{
    public static readonly TagId IsoSpeedRatings = new TagId(TagType.Exif, 0x8827, default);
    public static readonly TagId ApertureValue = new TagId(TagType.Exif, 0x9202, default);
    public static readonly TagId ShutterSpeedValue = new TagId(TagType.Exif, 0x9201, default);
    public static readonly TagId ExposureBias = new TagId(TagType.Exif, 0x9204, default);
    public static readonly TagId Model = new TagId(TagType.Exif, 0x0110, default);
    public static readonly TagId ImageUniqueId = new TagId(TagType.Exif, 0xA420, default);
    public static readonly TagId SerialNumber = new TagId(TagType.Exif, 0xA431, default);
    public static readonly TagId FocalLength = new TagId(TagType.Exif, 0x920A, default);
    public static readonly TagId Orientation = new TagId(TagType.Exif, 0x0112, default);
    public static readonly TagId LensName = new TagId(TagType.Exif, 0xA434, default);
    public static readonly TagId XmpPacket = new TagId(TagType.Exif, 0x02BC, default);
}

/// <summary>A tag value; numbers are kept as invariant text, raw bytes as they are.</summary>
public readonly struct ImageTag
{
    public ImageTag(string text)
    {
        StringValue = text;
        Data = Encoding.UTF8.GetBytes(text);
    }

    public ImageTag(byte[] data)
    {
        Data = data;
        StringValue = Encoding.UTF8.GetString(data);
    }

    public string StringValue { get; }

    public byte[] Data { get; }

    public int IntValue => int.Parse(StringValue, CultureInfo.InvariantCulture);

    public uint UIntValue => uint.Parse(StringValue, CultureInfo.InvariantCulture);

    public double DoubleValue => double.Parse(StringValue, CultureInfo.InvariantCulture);
}
