/*
 * Wraps a native text primitive: every property reads or writes the native object through a
 * Module1 function, passing the typed pointer from getNativeObject. Each call is followed by
 * GC.KeepAlive(this), so the wrapper stays reachable until the native call has returned. The
 * managed Axis, HorizontalAlignment and VerticalAlignment enums are translated to and from their
 * NorraRia counterparts case by case rather than by casting. Font is the only member that keeps
 * managed state, caching a FontStyle wrapper in m_FontStyle, while BackgroundColor prefers an
 * inherited _dynamicColor over the native color.
 */
using System;

namespace SolviZa
{
    unsafe public class GeoString : GeoPrimitive
    {
        /// <summary>
        /// Holds the FontStyle wrapper last set through Font; every read of Font overwrites it from
        /// the native side.
        /// </summary>
        private SolviZa.FontStyle m_FontStyle;
        
        unsafe public string Text
        {
            get
            {
                // Module1.frr yields a pointer to a null-terminated char buffer, and the String
                // constructor copies characters up to the terminator, so the returned string is
                // independent of that buffer.
                char* textBuffer = Module1.frr(getNativeObject());
                // No native buffer gives a null Text, not an empty string.
                if( textBuffer != null)
                {
                    string text = new String(textBuffer);
                    GC.KeepAlive(this);
                    return text;
                }else
                {
                    return null;
                }
            }
        }

        unsafe public uint Length
        {
            get
            {
                uint length = Module1.frt(getNativeObject());
                GC.KeepAlive(this);
                return length;
            }
            set
            {
                Module1.frs(getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        //! the axis that will be used for the text direction
        public enum Axis
        {
            XAxis,
            YAxis
        }

        unsafe public GeoString.Axis BearingAxis
        {
            get
            {
                // The native axis is cast to int: 0 maps to XAxis, and every other value, not only
                // 1, maps to YAxis.
                int res = (int)Module1.frz(getNativeObject());
                GC.KeepAlive(this);
                if (res == 0)
                {
                    return GeoString.Axis.XAxis;
                }else
                {
                    return GeoString.Axis.YAxis;
                }
                
            }
            set
            {
                // Any value other than XAxis, including an undefined enum value, is sent as YAxis.
                if( value == GeoString.Axis.XAxis)
                    Module1.fry(getNativeObject(),NorraRia.GeoString.Axis.XAxis);
                else
                    Module1.fry(getNativeObject(),NorraRia.GeoString.Axis.YAxis);
                GC.KeepAlive(this);
            }
        }

        unsafe public SolviZa.FontStyle Font
        {
            set
            {
                // A null font is ignored: neither the cache nor the native style changes.
                if (value != null)
                {
                    m_FontStyle = value;
                    Module1.fsa(getNativeObject(), value.getNativeObject());
                }
                GC.KeepAlive(this);
            }
            get
            {
                // The getter re-reads the native style each time and rebuilds the wrapper through
                // FontStyle.getFontStyle, so a style changed on the native side is seen here; a
                // null native style gives null.
                NorraRia.FontStyle* nativeStyle = Module1.fsb(getNativeObject());
                if (nativeStyle != null)
                {
                    m_FontStyle = SolviZa.FontStyle.getFontStyle(nativeStyle);
                }
                else
                {
                    m_FontStyle = null;
                }


                return m_FontStyle;
            }
        }

        unsafe public uint FontSize
        {
            get
            {
                uint fontSize = Module1.fsd(getNativeObject());
                GC.KeepAlive(this);
                return fontSize;
            }
            set
            {
                Module1.fsc(getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        public enum HorizontalAlignment
        {
            Left,
            Center,
            Right
        }

        unsafe public GeoString.HorizontalAlignment HAlignment
        {
            get
            {
                // Left is the fallback when the native value matches none of the three cases.
                GeoString.HorizontalAlignment rtn = HorizontalAlignment.Left;
                NorraRia.GeoString.HorizontalAlignment algn = Module1.fsf(getNativeObject());
                switch(algn)
                {
                    case NorraRia.GeoString.HorizontalAlignment.Left:
                        rtn = GeoString.HorizontalAlignment.Left;
                        break;
                    case NorraRia.GeoString.HorizontalAlignment.Center:
                        rtn = GeoString.HorizontalAlignment.Center;
                        break;
                    case NorraRia.GeoString.HorizontalAlignment.Right:
                        rtn = GeoString.HorizontalAlignment.Right;
                        break;
                }
                GC.KeepAlive(this);
                return rtn;
            }
            set
            {

                // An undefined enum value matches no case, so nothing is sent and the native
                // alignment is left as it was.
                switch (value)
                {
                    case GeoString.HorizontalAlignment.Left:
                        Module1.fse(getNativeObject(), NorraRia.GeoString.HorizontalAlignment.Left);
                        break;
                    case GeoString.HorizontalAlignment.Center:
                        Module1.fse(getNativeObject(), NorraRia.GeoString.HorizontalAlignment.Center);
                        break;
                    case GeoString.HorizontalAlignment.Right:
                        Module1.fse(getNativeObject(), NorraRia.GeoString.HorizontalAlignment.Right);
                        break;
                }
                GC.KeepAlive(this);
            }
        }

        //! position the text's top, middle or bottom to the location
        public enum VerticalAlignment
        {
            Top,
            Middle,
            Bottom
        }

        unsafe public GeoString.VerticalAlignment VAlignment
        {
            get
            {
                // Top is the fallback for an unmatched native value, as Left is for HAlignment.
                GeoString.VerticalAlignment rtn = VerticalAlignment.Top;
                NorraRia.GeoString.VerticalAlignment algn = Module1.fsh(getNativeObject());
                switch (algn)
                {
                    case NorraRia.GeoString.VerticalAlignment.Top:
                        rtn = GeoString.VerticalAlignment.Top;
                        break;
                    case NorraRia.GeoString.VerticalAlignment.Middle:
                        rtn = GeoString.VerticalAlignment.Middle;
                        break;
                    case NorraRia.GeoString.VerticalAlignment.Bottom:
                        rtn = GeoString.VerticalAlignment.Bottom;
                        break;
                }
                GC.KeepAlive(this);
                return rtn;
            }
            set
            {
                // As in HAlignment, an undefined value sends nothing.
                switch (value)
                {
                    case GeoString.VerticalAlignment.Top:
                        Module1.fsg(getNativeObject(), NorraRia.GeoString.VerticalAlignment.Top);
                        break;
                    case GeoString.VerticalAlignment.Middle:
                        Module1.fsg(getNativeObject(), NorraRia.GeoString.VerticalAlignment.Middle);
                        break;
                    case GeoString.VerticalAlignment.Bottom:
                        Module1.fsg(getNativeObject(), NorraRia.GeoString.VerticalAlignment.Bottom);
                        break;
                }
                GC.KeepAlive(this);
            }
        }
         unsafe public bool isUnicodeString()
        {
            bool rtn = Module1.fsi(getNativeObject());
            GC.KeepAlive(this);
            return rtn;
        }
        unsafe public Color BackgroundColor
        {
            get
            {
                // When an inherited _dynamicColor is present, it is returned without consulting
                // the native object.
                if (this._dynamicColor != null)
                {
                    GC.KeepAlive(this);
                    return this._dynamicColor;
                }
                Color tempColor;
                NorraRia.Color* clr = (Module1.fsk(getNativeObject()));
                if (clr != null)
                {
                    // Module1.dpv packs the native color as a uint in RGBA order, which the Color
                    // constructor takes; a null native color yields null.
                    uint intColor = Module1.dpv(clr, NorraRia.Color.ColorFormat.RGBA);
                    tempColor = new Color(intColor);
                    GC.KeepAlive(this);
                    return tempColor;
                }


                return null;
            }
        }

        /// <summary>
        /// The cast to DisplayObject calls the base method, because calling getNativeObject here
        /// would resolve to this method and recurse; the base pointer is then reinterpreted as
        /// NorraRia.GeoString*.
        /// </summary>
        unsafe public NorraRia.GeoString* getNativeObject()
        {
            return (NorraRia.GeoString*)((DisplayObject)this).getNativeObject();
        }
    }

}
