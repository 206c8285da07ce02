/*
 * Wraps one WorldString child in a geo group to label a grid line with a degrees, minutes and
 * seconds reading. The font, size, alignment and colour properties read and write the wrapped
 * string directly, so the group holds no copy of them. generateLabelText takes the latitude or
 * longitude of the given point, adds the hemisphere letter and writes the text into the string.
 * The copy constructor builds a fresh string and copies the source's styling, but not its text.
 */
using System;
using System.Runtime.InteropServices;

namespace SolviZa
{
    public class GridLabelString : GeoGroup
    {
        /// <summary>
        /// Created and added as a child in both constructors, before any property below reads it.
        /// </summary>
        protected WorldString @string;

        public GridLabelString(GridLabelString rhs)
            : base()
        {
           // If a step throws, the finally block calls Dispose(true) on the partly built group.
           bool constructionSucceeded = false;
            
            try
            {
                @string = new WorldString();
                add(@string);
                
                // The new string gets a fresh default CartesianPoint as its position rather than
                // the source string's position.
                @string.Position = new CartesianPoint();
                FontStyle? rhsFont = rhs.Font;
                if (rhsFont != null)
                {
                    Font = rhsFont;
                }
                else
                {
                    // A null font or colour on the source falls back to plain Courier or to white.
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
                // Visibility is set both on the group and on the wrapped string itself.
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


        public GridLabelString() : base()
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

        public virtual void generateLabelText(GeoPoint labelPoint, [MarshalAs(UnmanagedType.U1)] bool isLat)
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
            string hemisphere;
            if (labelDegrees >= 0)
            {
                if (isLat)
                {
                    hemisphere = "N";
                }
                else
                {
                    hemisphere = "E";
                }
            }
            else
            {
                if (isLat)
                {
                    hemisphere = "S";
                }
                else
                {
                    hemisphere = "W";
                }

                // Once the hemisphere letter records the sign, the value is made positive, so
                // -45.75 latitude becomes 45.75 with S.
                labelDegrees *= -1;
            }

            // Adds 1/7200 degree, half an arc-second, so that truncating the seconds rounds to the
            // nearest one. For example, 10.0833333 gives 10:05:00 where plain truncation would
            // give 10:04:59.
            labelDegrees += 0.0001388888888888889;
            degree = (int)labelDegrees;
            // Here second holds the whole minutes and minute the whole seconds. For 45.75 plus the
            // offset, degree is 45, second 45 and minute 0.
            labelDegrees = (labelDegrees - degree) * 60;
            second = (int)labelDegrees;
            minute = (int)((labelDegrees - second) * 60);
            
            // PadLeft only widens to two digits, so 5 degrees shows as 05 but 120 stays 120; the
            // example above gives 45:45:00S.
            labelText = degree.ToString().PadLeft(2, '0') + ":" + second.ToString().PadLeft(2,'0') + ":" + minute.ToString().PadLeft(2,'0') + hemisphere;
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
        /// Returns a styled copy with no text; call generateLabelText on it to fill it.
        /// </summary>
        public virtual GridLabelString clone()
        {
            return new GridLabelString(this);
        }
    }
}
