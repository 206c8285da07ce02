/*
 * Holds a screen text label for a compass ring and turns a bearing into its text and, optionally,
 * its anchor point. generateLabelText formats the bearing's degrees with the stored format string.
 * When automatic alignment is on, it then picks horizontal and vertical alignment from the
 * quadrant the bearing falls in, so the text sits outside or inside the ring. The copy
 * constructor, and clone through it, carry over the font, size, colour, alignments, visibility and
 * both settings, but not the text itself.
 */
using System;

namespace SolviZa
{
    public class CompassRingLabelString : ScreenString
    {
        /// <summary>
        /// Numeric format passed to double.ToString for the degree value; an empty string makes
        /// generateLabelText write an empty label.
        /// </summary>
        protected string formatString = "0.00";
        /// <summary>
        /// Decides whether generateLabelText also rewrites HAlignment and VAlignment; the default
        /// leaves them as they were set by hand.
        /// </summary>
        protected LabelAlignment labelAlignment = LabelAlignment.NoAutomaticAlignment;

        public enum LabelAlignment
        {
            NoAutomaticAlignment,
            AutoAlignmentOutside,
            AutoAlignmentInside
        }

        public CompassRingLabelString(CompassRingLabelString rhs)
        {
            // If any step below throws, the finally block calls Dispose(true) on the half-built
            // label before the exception leaves the constructor.
            bool constructionSucceeded = false;
            
            try
            {
                
                {
                    FontStyle? rhsFont = rhs.Font;
                    if (rhsFont != null)
                    {
                        base.Font = rhsFont;
                    }
                    else
                    {
                        // A null font on the source falls back to plain Courier, and a null colour
                        // further down falls back to white (255, 255, 255).
                        base.Font = new BasicFont("Courier", BasicFont.BasicFontStyle.Plain);
                    }
                }

                base.FontSize = rhs.FontSize;

                
                {
                    Color? rhsColor = rhs.PrimitiveColor;
                    if (rhsColor != null)
                    {
                        base.PrimitiveColor = rhsColor;
                    }
                    else
                    {
                        base.PrimitiveColor = new Color(255, 255, 255);
                    }
                }

                base.HAlignment = rhs.HAlignment;
                base.VAlignment = rhs.VAlignment;
                base.Visibility = rhs.Visibility;
                formatString = rhs.formatString;
                labelAlignment = rhs.labelAlignment;
                
                constructionSucceeded = true;
            }
            finally
            {
                if (!constructionSucceeded)
                    Dispose(true);
            }
        }


        public CompassRingLabelString() : base()
        {
        }

        public virtual void generateLabelText(Angle bearing)
        {
            if (formatString.Length > 0)
            {
                Text = bearing.Degrees.ToString(formatString);
            }
            else
            {
                Text = "";
            }

            if (labelAlignment != LabelAlignment.NoAutomaticAlignment)
            {
                // The cast truncates toward zero and the remainder keeps its sign. So -45 degrees
                // gives -45 and then 315 after the correction below, 89.9 gives 89, and 450 gives
                // 90.
                int nearestInt = (int)(bearing.Radians * 180 / Math.PI) % 360;
                if (nearestInt < 0)
                    nearestInt += 360;

                switch (labelAlignment)
                {
                    // Outside mode anchors the text on the side facing away from the ring: up to
                    // 90 gives left and bottom, up to 180 left and top, up to 270 right and top,
                    // and the rest right and bottom.
                    case LabelAlignment.AutoAlignmentOutside:
                        if (nearestInt <= 90)
                        {
                            HAlignment = HorizontalAlignment.ALIGN_LEFT;
                            VAlignment = VerticalAlignment.ALIGN_BOTTOM;
                        }
                        else if (nearestInt <= 180)
                        {
                            HAlignment = HorizontalAlignment.ALIGN_LEFT;
                            VAlignment = VerticalAlignment.ALIGN_TOP;
                        }
                        else if (nearestInt <= 270)
                        {
                            HAlignment = HorizontalAlignment.ALIGN_RIGHT;
                            VAlignment = VerticalAlignment.ALIGN_TOP;
                        }
                        else
                        {
                            HAlignment = HorizontalAlignment.ALIGN_RIGHT;
                            VAlignment = VerticalAlignment.ALIGN_BOTTOM;
                        }
                        break;
                    // Inside mode swaps both alignments of each quadrant, so the text hangs toward
                    // the centre; 45 gives right and top.
                    case LabelAlignment.AutoAlignmentInside:
                        if (nearestInt <= 90)
                        {
                            HAlignment = HorizontalAlignment.ALIGN_RIGHT;
                            VAlignment = VerticalAlignment.ALIGN_TOP;
                        }
                        else if (nearestInt <= 180)
                        {
                            HAlignment = HorizontalAlignment.ALIGN_RIGHT;
                            VAlignment = VerticalAlignment.ALIGN_BOTTOM;
                        }
                        else if (nearestInt <= 270)
                        {
                            HAlignment = HorizontalAlignment.ALIGN_LEFT;
                            VAlignment = VerticalAlignment.ALIGN_BOTTOM;
                        }
                        else
                        {
                            HAlignment = HorizontalAlignment.ALIGN_LEFT;
                            VAlignment = VerticalAlignment.ALIGN_TOP;
                        }
                        break;
                }

                // Bearings exactly on an axis override one alignment from the quadrant step: 0 and
                // 180 centre horizontally, and 90 and 270 centre vertically. So 90 in outside mode
                // ends as left and middle.
                switch (nearestInt)
                {
                    case 0:
                    case 180:
                        HAlignment = HorizontalAlignment.ALIGN_CENTER;
                        break;
                    case 90:
                    case 270:
                        VAlignment = VerticalAlignment.ALIGN_MIDDLE;
                        break;
                }
            }
        }

        public string LabelFormatString
        {
            get
            {
                return formatString;
            }
            set
            {
                formatString = value;
            }
        }

        public LabelAlignment AutoAlignment
        {
            get
            {
                return labelAlignment;
            }
            set
            {
                labelAlignment = value;
            }
        }

        /// <summary>
        /// Copies through the copy constructor, so the clone has no text until generateLabelText
        /// runs on it.
        /// </summary>
        public virtual CompassRingLabelString clone()
        {
            return new CompassRingLabelString(this);
        }
    }
}
