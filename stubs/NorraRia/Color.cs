// Stands in for the native renderer NorraRia: its colour object and the packing of colours into formats.
namespace NorraRia;

public unsafe partial struct Color
{
    /// <summary>A native colour from a value packed as 0xRRGGBBAA.</summary>
    public static Color* Create(uint rgba)
    {
        var c = Native.Create<Color>();
        Native.Set(c, "rgba", rgba);
        return c;
    }

    /// <summary>The colour packed in the asked format; a null colour packs to 0.</summary>
    public static uint Pack(Color* c, ColorFormat format)
    {
        if (c == null) return 0;
        uint v = Native.Get<uint>(c, "rgba");
        uint r = v >> 24, g = (v >> 16) & 0xFF, b = (v >> 8) & 0xFF, a = v & 0xFF;
        return format switch
        {
            ColorFormat.ARGB or ColorFormat.ColorARGB => a << 24 | r << 16 | g << 8 | b,
            ColorFormat.RGB => r << 16 | g << 8 | b,
            ColorFormat.BGR => b << 16 | g << 8 | r,
            ColorFormat.BGRA => b << 24 | g << 16 | r << 8 | a,
            _ => v,
        };
    }

    /// <summary>The inverse of Pack: a value in the given format back to 0xRRGGBBAA.</summary>
    public static uint Unpack(uint v, ColorFormat format)
    {
        uint rgba = format switch
        {
            ColorFormat.ARGB or ColorFormat.ColorARGB => v << 8 | v >> 24,
            ColorFormat.RGB => v << 8 | 0xFF,
            ColorFormat.BGR => (v & 0xFF) << 24 | (v & 0xFF00) << 8 | (v >> 8 & 0xFF00) | 0xFF,
            ColorFormat.BGRA => (v >> 8 & 0xFF) << 24 | (v & 0xFF0000) | (v >> 16 & 0xFF00) | (v & 0xFF),
            _ => v,
        };
        return rgba;
    }
}

public unsafe partial struct Object
{
    /// <summary>The GCHandle of the managed peer kept in the native object, or null if it has none.</summary>
    public static void* getPeer(Object* o, PeerReference reference) => (void*)Native.Get<nint>(o, "peer");
    public static void setPeer(Object* o, void* handle, PeerReference reference) => Native.Set(o, "peer", (nint)handle);
}
