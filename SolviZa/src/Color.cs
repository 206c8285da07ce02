/*
 * Holds a colour as four bytes and converts it to and from 32-bit packed values in several
 * component orders. GetColor(format) packs the bytes, and the static GetColor(value, format)
 * unpacks them; any format neither names is handled as RGBA. Every setter calls onChanged, which
 * DynamicColor overrides to copy the new RGBA value into its engine colour. Equality and hashing
 * both go through the RGBA value.
 */
using System;

namespace SolviZa
{
    /// <summary>
    /// A colour with red, green, blue and alpha components. A packed value is 0xRRGGBBAA (RGBA);
    /// the other formats order the same components differently.
    /// </summary>
    public class Color
    {
        public enum ColorFormat
        {
            RGBA,
            ARGB,
            /// <summary>
            /// Has no case of its own in either GetColor, so it packs and unpacks exactly as RGBA.
            /// </summary>
            RGBAHex,
            RGB,
            BGR,
            BGRA
        }

        private byte _red, _green, _blue, _alpha;

        public Color() : this(0, 0, 0, 255) { }
        public Color(int red, int green, int blue) : this(red, green, blue, 255) { }
        public Color(byte red, byte green, byte blue) : this(red, green, blue, (byte)255) { }
        public Color(byte red, byte green, byte blue, byte alpha) : this((int)red, green, blue, alpha) { }
        public Color(int red, int green, int blue, int alpha)
        {
            // Each int is cast to a byte, keeping only its low 8 bits: 256 becomes 0 and -1
            // becomes 255.
            _red = (byte)red; _green = (byte)green; _blue = (byte)blue; _alpha = (byte)alpha;
        }
        public Color(uint rgba) { RGBA = rgba; }

        public byte Red { get { return _red; } set { _red = value; onChanged(); } }
        public byte Green { get { return _green; } set { _green = value; onChanged(); } }
        public byte Blue { get { return _blue; } set { _blue = value; onChanged(); } }
        public byte Alpha { get { return _alpha; } set { _alpha = value; onChanged(); } }

        public uint RGBA
        {
            get { return GetColor(ColorFormat.RGBA); }
            set
            {
                // With 0x11223344 this gives red 0x11, green 0x22, blue 0x33 and alpha 0x44; each
                // byte cast drops the bits above the shifted component.
                _red = (byte)(value >> 24); _green = (byte)(value >> 16); _blue = (byte)(value >> 8); _alpha = (byte)value;
                onChanged();
            }
        }
        public uint ARGB { get { return GetColor(ColorFormat.ARGB); } }
        public uint RGB { get { return GetColor(ColorFormat.RGB); } }
        public uint BGR { get { return GetColor(ColorFormat.BGR); } }
        public uint BGRA { get { return GetColor(ColorFormat.BGRA); } }

        /// <summary>The colour packed in the given format.</summary>
        public uint GetColor(ColorFormat format)
        {
            uint r = _red, g = _green, b = _blue, a = _alpha;
            switch (format)
            {
                // With red 0x11, green 0x22, blue 0x33 and alpha 0x44 this gives 0x44112233. RGB
                // gives 0x112233 with alpha dropped, BGR gives 0x332211 and BGRA gives 0x33221144.
                case ColorFormat.ARGB: return a << 24 | r << 16 | g << 8 | b;
                case ColorFormat.RGB: return r << 16 | g << 8 | b;
                case ColorFormat.BGR: return b << 16 | g << 8 | r;
                case ColorFormat.BGRA: return b << 24 | g << 16 | r << 8 | a;
                default: return r << 24 | g << 16 | b << 8 | a;
            }
        }

        /// <summary>The components of a value packed in the given format.</summary>
        public static Color GetColor(uint value, ColorFormat format)
        {
            switch (format)
            {
                case ColorFormat.ARGB: return new Color((int)(value >> 16 & 0xFF), (int)(value >> 8 & 0xFF), (int)(value & 0xFF), (int)(value >> 24));
                // The 24-bit formats carry no alpha, so the three-component constructor sets it to
                // 255.
                case ColorFormat.RGB: return new Color((int)(value >> 16 & 0xFF), (int)(value >> 8 & 0xFF), (int)(value & 0xFF));
                case ColorFormat.BGR: return new Color((int)(value & 0xFF), (int)(value >> 8 & 0xFF), (int)(value >> 16 & 0xFF));
                case ColorFormat.BGRA: return new Color((int)(value >> 8 & 0xFF), (int)(value >> 16 & 0xFF), (int)(value >> 24), (int)(value & 0xFF));
                default: return new Color(value);
            }
        }

        protected virtual void onChanged() { }

        public static bool operator ==(Color first, Color second)
        {
            if ((object)first == null) return (object)second == null;
            // Two nulls are equal and a null never equals a non-null. Otherwise all four
            // components must match, so a DynamicColor equals a plain Color with the same values.
            return (object)second != null && first.RGBA == second.RGBA;
        }
        public static bool operator !=(Color first, Color second) { return !(first == second); }
        public override bool Equals(object obj) { return obj is Color c && this == c; }
        /// <summary>
        /// Equal colours share an RGBA value and so a hash code; changing any component changes the
        /// hash.
        /// </summary>
        public override int GetHashCode() { return (int)RGBA; }
    }

    /// <summary>
    /// A colour shared with the engine: primitives given a DynamicColor follow its later changes,
    /// because they hold its native colour rather than a copy.
    /// </summary>
    public class DynamicColor : Color
    {
        internal sealed class Peer : BaseObject
        {
            /// <summary>
            /// Creates the engine colour from the packed RGBA value current at construction.
            /// </summary>
            internal unsafe Peer(uint rgba) { setNativeObject((NorraRia.Object*)NorraRia.Color.Create(rgba)); }
            internal unsafe new NorraRia.Color* getNativeObject() { return (NorraRia.Color*)base.getNativeObject(); }
        }

        internal Peer internalPeer;

        /// <summary>
        /// The peer is made only after the base constructor has set the components, so it starts
        /// with the right value.
        /// </summary>
        public DynamicColor(int red, int green, int blue, int alpha) : base(red, green, blue, alpha) { internalPeer = new Peer(RGBA); }
        public DynamicColor(int red, int green, int blue) : this(red, green, blue, 255) { }

        protected override unsafe void onChanged()
        {
            // Skips any change notification that arrives before the peer exists.
            if (internalPeer != null)
                NorraRia.Native.Set(internalPeer.getNativeObject(), "rgba", RGBA);
        }
    }
}
