/*
 * Works like the 2D grid label, but inside a GeoGroup3D and reading a GeoPoint3D. It wraps a
 * single WorldString whose font, size, alignment and colour the properties forward to.
 * generateLabelText writes a degrees:minutes:seconds reading plus hemisphere letter into that
 * string, without zero padding. The copy constructor builds a new string and copies styling and
 * visibility from the source.
 */
using System;
using System.Runtime.InteropServices;

namespace SolviZa
{
    public class GridLabelString3D : GeoGroup3D
    {
        /// <summary>
        /// Created and added as a child in both constructors before the forwarding properties touch
        /// it.
        /// </summary>
        protected WorldString @string;

        public GridLabelString3D(GridLabelString3D rhs)
            : base()
        {
           // If a step throws, the finally block calls Dispose(true) on the partly built group
           // before the exception propagates.
           bool constructionSucceeded = false;
            
            try
            {
                @string = new WorldString();
                add(@string);
                
                @string.Position = new CartesianPoint();
                FontStyle? rhsFont = rhs.Font;
                if (rhsFont != null)
                {
                    Font = rhsFont;
                }
                else
                {
                    // A null source font becomes plain Courier, and a null colour becomes white
                    // (255, 255, 255).
                    Font = new BasicFont("Courier", BasicFont.BasicFontStyle.Plain);
                }
                FontSize = rhs.FontSize;
                Color? rhsColor = rhs.LabelColor;
                if (rhsColor != null)
                {
                    LabelColor = rhsColor;
                }
                else
                {
                    Color aColor = new Color(255, 255, 255);
                    LabelColor = aColor;
                }
                @string.FontSize = rhs.FontSize;
                @string.HAlignment = rhs.HAlignment;
                @string.VAlignment = rhs.VAlignment;
                // Visibility is copied to the group and separately to the string.
                Visibility = rhs.Visibility;
                @string.Visibility = rhs.Visibility;
                
                GC.KeepAlive(this);
                constructionSucceeded = true;
            }
            finally
            {
                if (!constructionSucceeded)
                    Dispose(true);
            }
        }


        public GridLabelString3D() : base()
        {
           bool constructionSucceeded = false;
            
            try
            {
                @string = new WorldString();
                add(@string);
                constructionSucceeded = true;
            }
            finally
            {
                if (!constructionSucceeded)
                    Dispose(true);
            }
        }

        public virtual void generateLabelText(GeoPoint3D labelPoint, [MarshalAs(UnmanagedType.U1)] bool isLat)
        {
            double labelDegrees;
            if (isLat)
            {
                labelDegrees = labelPoint.Latitude.Degrees;
            }
            else
            {
                labelDegrees = labelPoint.Longitude.Degrees;
            }

            string labelText;
            int second, degree, minute;
            // The hemisphere letter is held as an sbyte and cast back to char when the text is
            // built. Without that cast the concatenation would append its number, 78 for N.
            sbyte hemisphere;
            if (labelDegrees >= 0)
            {
                if (isLat)
                {
                    hemisphere = (sbyte)'N';
                }
                else
                {
                    hemisphere = (sbyte)'E';
                }
            }
            else
            {
                if (isLat)
                {
                    hemisphere = (sbyte)'S';
                }
                else
                {
                    hemisphere = (sbyte)'W';
                }

                // The sign is now carried by S or W, so the arithmetic below works on a positive
                // value.
                labelDegrees *= -1;
            }

            // A half arc-second offset, 1/7200 degree, makes the seconds truncation round to the
            // nearest second: 10.0833333 gives 10:5:0 rather than 10:4:59.
            labelDegrees += 0.0001388888888888889;
            degree = (int)labelDegrees;
            // The fraction of a degree times 60; its whole part goes to second (minutes) and the
            // rest, times 60 again, goes to minute (seconds).
            labelDegrees = (labelDegrees - degree) * 60;
            second = (int)labelDegrees;
            minute = (int)((labelDegrees - second) * 60);
            
            // No padding here, so 5 degrees 3 minutes north gives 5:3:0N rather than 05:03:00N.
            labelText = degree + ":" + second + ":" + minute + (char)hemisphere;
            @string.Text = labelText;
            @string.Length = (uint)labelText.Length;

            GC.KeepAlive(this);
        }

        public FontStyle Font
        {
            set
            {
                @string.Font = value;
                GC.KeepAlive(this);
            }
            get
            {
                FontStyle retval = @string.Font;
                GC.KeepAlive(this);
                return retval;
            }
        }

        public uint FontSize
        {
            set
            {
                @string.FontSize = value;
                GC.KeepAlive(this);
            }
            get
            {
                uint returnValue = @string.FontSize;
                GC.KeepAlive(this);
                return returnValue;
            }
        }
        public WorldString.HorizontalAlignment HAlignment
        {
            set
            {
                @string.HAlignment = value;
                GC.KeepAlive(this);
            }
            get
            {
                WorldString.HorizontalAlignment alignment = @string.HAlignment;
                GC.KeepAlive(this);
                return alignment;
            }
        }

        public WorldString.VerticalAlignment VAlignment
        {
            set
            {
                @string.VAlignment = value;
                GC.KeepAlive(this);
            }
            get
            {
                WorldString.VerticalAlignment alignment = @string.VAlignment;
                GC.KeepAlive(this);
                return alignment;
            }
        }

        public Color LabelColor
        {
            set
            {
                @string.PrimitiveColor = value;
                GC.KeepAlive(this);
            }
            get
            {
                Color aColor = @string.PrimitiveColor;
                GC.KeepAlive(this);
                return aColor;
            }
        }

        /// <summary>
        /// The copy has the source's styling and an empty text until generateLabelText runs.
        /// </summary>
        public virtual GridLabelString3D clone()
        {
            return new GridLabelString3D(this);
        }
    }
}
