/*
 * Draws a rectangular screen group with an optional one- or two-pixel border around a content area
 * of a set size. init builds a tree: a frame group holds a body group and four border polylines,
 * and the body holds a filled background rectangle and a content group. setBorderStyle picks which
 * polylines show, their colors and how far the body is offset, and recalculateBorder rebuilds
 * their points from the content size, so both run when style or size changes. The background fill
 * comes from the background color or its transparent copy, chosen by the visibility and
 * transparency flags, and getWidth and getHeight report content size plus border thickness.
 */
using System;
using System.Collections.Generic;

namespace SolviZa
{
    partial class BorderedScreenGroup : ScreenGroup
    {
        /// <summary>
        /// Border thickness per style: None adds nothing, Simple draws one line per side, and
        /// Sunken, Raised and Framed draw two lines per side; the body offset in setBorderStyle and
        /// the sizes from getWidth and getHeight follow these counts.
        /// </summary>
        public enum BorderStyle
        {
	        None,
	        Simple,
	        Sunken,
	        Raised,
	        Framed
        };
        /// <summary>
        /// Regions a point can fall in relative to the group: outside, inside, or one of the four
        /// border sides.
        /// </summary>
        public enum HitTestType
        {
	        Outside,
	        Inside,
	        LeftBorder,
	        TopBorder,
	        RightBorder,
	        BottomBorder
        };

        /// <summary>
        /// Filled rectangle inside body whose second corner tracks the content size and whose fill
        /// switches between backColor and transColor.
        /// </summary>
        ScreenRectangle background;
        /// <summary>
        /// Outer and inner polylines for the left-top and right-bottom sides; the inner pair is
        /// shown only for the two-line styles.
        /// </summary>
        ScreenPolyline outerLeftTopEdge; 
        ScreenPolyline innerLeftTopEdge; 
        ScreenPolyline outerRightBottomEdge;
        ScreenPolyline innerRightBottomEdge;
        /// <summary>
        /// Content size in pixels, excluding the border; changed through setContentSize, which
        /// rejects negative values.
        /// </summary>
        ScreenDistance contentWidth;
        ScreenDistance contentHeight;
        /// <summary>
        /// Transparency hides the content and forces a transColor fill; a hidden background also
        /// fills with transColor.
        /// </summary>
        bool transparency;
        bool backVisibility;
        Color backColor;
        /// <summary>
        /// Copy of backColor with alpha 0, rebuilt whenever setBackgroundColor changes backColor.
        /// </summary>
        Color transColor;
        BorderStyle borderStyle;

	// Frame covers the body and the border lines
        //
        ScreenGroup frame;

        // The body holds the content and the background.
        ScreenGroup body;

        // This group holds the actual screen content.
        ScreenGroup content;
        /// <summary>
        /// Border palette set in init, from brightest to darkest; setBorderStyle assigns these to
        /// the edges.
        /// </summary>
        Color brightHighlightColor;
        Color highlightColor ;
        Color shadowColor;
        Color deepShadowColor;

        /// <summary>
        /// init must run before setBorderStyle, which writes to the polylines and body that init
        /// creates; if either step throws, Dispose(true) runs in the finally block before the
        /// exception leaves the constructor.
        /// </summary>
        public BorderedScreenGroup(BorderStyle style) {
            transparency = false ;
            backVisibility = true ;
            backColor = new Color((byte)0, (byte)0, (byte)0);
            bool constructed = false;

            try {

                init();
                setBorderStyle(style);
                constructed = true;

            }
            finally {
                if (!constructed) {
                    Dispose(true);
                }
    	    }
        }
        /// <summary>
        /// Same as the style constructor, with BorderStyle.Simple.
        /// </summary>
        public BorderedScreenGroup() {
            transparency = false;
            backVisibility = true;
            backColor = new Color((byte)0, (byte)0, (byte)0);
            bool constructed = false;
            try
            {
                init();
                setBorderStyle(BorderStyle.Simple);
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    Dispose(true);
                }
            }
        }
        /// <summary>
        /// Replaces whatever the content group held with the given group, so getContent then
        /// returns it as the front item.
        /// </summary>
        public void setContent(ScreenGroup group) 
        {
            content.clear();
            content.add(group);
            // GC.KeepAlive keeps this object from being collected before the calls above finish;
            // several methods here end with the same call.
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Returns the front item of the content group, cast to ScreenGroup.
        /// </summary>
        public ScreenGroup getContent() 
        {
            ScreenGroup retVal = (ScreenGroup)content.getFront();
            GC.KeepAlive(this);
            return retVal;
        }
        public void removeContent() 
        {
            content.clear();
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The style is stored first because recalculateBorder switches on borderStyle to lay out
        /// the points; then visibility, colors and the body offset for that thickness are set.
        /// </summary>
        public void setBorderStyle(BorderStyle style) 
        {
                borderStyle = style;
                recalculateBorder();

                switch (borderStyle)
                {

                    case BorderStyle.None:
                        {
                            outerLeftTopEdge.Visibility = false;
                            innerLeftTopEdge.Visibility = false;
                            outerRightBottomEdge.Visibility = false;
                            innerRightBottomEdge.Visibility = false;
                            // With no border the body sits at the frame origin; Simple shifts it
                            // by one pixel and the two-line styles by two, matching the extra size
                            // getWidth and getHeight report.
                            body.Position = new ScreenPoint(0, 0);
                            break;
                        }
                    case BorderStyle.Simple:
                        {
                            outerLeftTopEdge.Visibility = true;
                            innerLeftTopEdge.Visibility = false;
                            outerRightBottomEdge.Visibility = true;
                            innerRightBottomEdge.Visibility = false;
                            body.Position = new ScreenPoint(1, 1);
                            // Simple draws both outer lines in the same shadow gray.
                            outerLeftTopEdge.PrimitiveColor = shadowColor;
                            outerRightBottomEdge.PrimitiveColor = shadowColor;
                            break;
                        }
                    case BorderStyle.Sunken:
                        {

                            outerLeftTopEdge.Visibility = true;
                            innerLeftTopEdge.Visibility = true;
                            outerRightBottomEdge.Visibility = true;
                            innerRightBottomEdge.Visibility = true;
                            body.Position = new ScreenPoint(2, 2);
                            // Sunken puts the darker colors on the left-top edges and the lighter
                            // ones on the right-bottom edges; Raised reverses this, and Framed
                            // pairs a highlight with a shadow on each side.
                            outerLeftTopEdge.PrimitiveColor= shadowColor;
                            innerLeftTopEdge.PrimitiveColor= deepShadowColor;
                            outerRightBottomEdge.PrimitiveColor= brightHighlightColor;
                            innerRightBottomEdge.PrimitiveColor= highlightColor;
                            break;
                        }
                    case BorderStyle.Raised:
                        {
                            outerLeftTopEdge.Visibility = true;
                            innerLeftTopEdge.Visibility = true;
                            outerRightBottomEdge.Visibility = true;
                            innerRightBottomEdge.Visibility = true;
                            body.Position = new ScreenPoint(2, 2);
                            outerLeftTopEdge.PrimitiveColor = highlightColor;
                            innerLeftTopEdge.PrimitiveColor = brightHighlightColor;
                            outerRightBottomEdge.PrimitiveColor = deepShadowColor;
                            innerRightBottomEdge.PrimitiveColor = shadowColor;
                            break;
                        }
                    case BorderStyle.Framed:
                        {
                            outerLeftTopEdge.Visibility = true;
                            innerLeftTopEdge.Visibility = true;
                            outerRightBottomEdge.Visibility = true;
                            innerRightBottomEdge.Visibility = true;
                            body.Position = new ScreenPoint(2, 2);
                            outerLeftTopEdge.PrimitiveColor= highlightColor;
                            innerLeftTopEdge.PrimitiveColor= shadowColor;
                            outerRightBottomEdge.PrimitiveColor= shadowColor;
                            innerRightBottomEdge.PrimitiveColor= highlightColor;
                            break;
                        }
                }

                GC.KeepAlive(this);
        }

        public BorderStyle getBorderStyle() 
        {
            return borderStyle;
        }
        /// <summary>
        /// The fill is recomputed only when the flag actually changes; it is backColor only when
        /// the group is opaque and the background visible, otherwise transColor.
        /// </summary>
        public void setBackgroundVisibility(bool visible) 
        {
            if (backVisibility != visible) {
                backVisibility = visible ;
                Color ncolor ;
                if (!transparency && backVisibility ) {
		            ncolor = backColor ;
                }else {
		            ncolor = transColor ;
                }
                background.FillColor= ncolor ;
            }
            GC.KeepAlive(this);
        }
        public bool isBackgroundVisible() 
        {
             return backVisibility; 
        }
        public void setBackgroundColor( Color color) 
        {
            if (backColor != color) {
                backColor = color;
                // transColor keeps backColor's red, green and blue with alpha 0, so hiding the
                // background or turning on transparency changes only the alpha.
                transColor = new Color(backColor.Red, backColor.Green, color.Blue, (byte)0);
                Color ncolor;
                if (!transparency && backVisibility ) {
		            ncolor = backColor ;
                }else {
		            ncolor = transColor ;
                }
                background.FillColor= ncolor ;
            }
           GC.KeepAlive(this);
        }
        public Color getBackgroundColor() 
        { 
            return backColor; 
        }

        /// <summary>
        /// Turning transparency on hides the content group and fills with transColor; turning it
        /// off shows the content again and restores the backColor fill if the background is
        /// visible.
        /// </summary>
        public void  setTransparency( bool transparent) 
        {
                // Set whether we want transparency or not.
                if( transparent != transparency ) {
                    transparency = transparent;
                    Color ncolor ;
                    content.Visibility = (transparent ? false : true) ;
                    if (!transparency && backVisibility )
                    {
			            ncolor = backColor ;
                    }else 
                    {
			            ncolor = transColor ;
                    }

                    background.FillColor= ncolor ;
                    // While transparent, the two-line styles are drawn as Simple, but borderStyle
                    // is restored afterwards, so getBorderStyle, getWidth and getHeight keep the
                    // chosen style and turning transparency off redraws it through setBorderStyle.
                    if( transparency ) {
                        // Since this is transparent then there can be no border shadows
                        switch (borderStyle) 
                        {
					        case BorderStyle.None:
					        case BorderStyle.Simple:
                                 break;
					        default: {
                                BorderStyle b = borderStyle;
                                setBorderStyle(BorderStyle.Simple);
                                borderStyle= b;
				            }
				            break;
                        }
                    }else {
                        setBorderStyle(borderStyle) ;
                    }
                }
        }
        public bool isTransparent() 
        {
             return transparency; 
        }

        /// <summary>
        /// Adds the border on both sides to the content width: for example, 100 pixels of content
        /// gives 100 with None, 102 with Simple and 104 with the two-line styles.
        /// </summary>
        public ScreenDistance getWidth()
        {
            int width;
            switch (borderStyle)
            {
                case BorderStyle.None:
                    {
                        width = contentWidth.PixelValue;
                        break;
                    }
                case BorderStyle.Simple:
                    {
                        width = contentWidth.PixelValue + 2;
                        break;
                    }
                case BorderStyle.Sunken:
                case BorderStyle.Raised:
                case BorderStyle.Framed:
                    {
                        width = contentWidth.PixelValue + 4;
                        break;
                    }
                // Reached only by a BorderStyle value outside the declared members, which gives 0.
                default:
                    width = 0;
                    break;

            }

            GC.KeepAlive(this);
            return new ScreenDistance(width);
        }
        /// <summary>
        /// Same rule as getWidth, applied to the content height.
        /// </summary>
        public ScreenDistance getHeight()
        {
            int height;
            switch (borderStyle)
            {
                case BorderStyle.None:
                    {
                        height = contentHeight.PixelValue;
                        break;
                    }
                case BorderStyle.Simple:
                    {
                        height = contentHeight.PixelValue + 2;
                        break;
                    }
                case BorderStyle.Sunken:
                case BorderStyle.Raised:
                case BorderStyle.Framed:
                    {
                        height = contentHeight.PixelValue + 4;
                        break;
                    }
                default:
                    height = 0;
                    break;
            }
            GC.KeepAlive(this);
            return new ScreenDistance(height);
        }
        /// <summary>
        /// Negative or unchanged sizes are ignored; otherwise the background is resized to the new
        /// content area and the border points are rebuilt.
        /// </summary>
        public void setContentSize(ScreenDistance width, ScreenDistance height)
        {
               // Set the content size.
                if( width.PixelValue >=0 && height.PixelValue >=0 ) {
                    if( contentWidth != width || contentHeight != height ) {
                        contentWidth = width;
                        contentHeight = height;
                        background.SecondCorner= new ScreenPoint(width, height);
                        recalculateBorder();
                    }
                }
        }
        public ScreenDistance getContentWidth() 
        {
             return contentWidth; 
        }
        public ScreenDistance getContentHeight() 
        {
             return contentHeight; 
        }
   
        /// <summary>
        /// Lays out three-point L-shaped lines for the current borderStyle in frame coordinates;
        /// None leaves the polylines as they are, since setBorderStyle hides them.
        /// </summary>
        private void recalculateBorder() 
        {
                // Adjust polyline values to match new size
                List<ScreenPoint> points = new List<ScreenPoint>();
                switch (borderStyle)                                                                                     
                {	                                                                                         
                case BorderStyle.None: {                                                                         
			        break;
                }                                                                                        
                case BorderStyle.Simple: {                                                                       
                    // For 100 by 50 content, the left-top line runs (0,50) to (0,0) to (100,0) and
                    // the right-bottom line runs (1,50) to (100,50) to (100,-1).
                    points.Add(new ScreenPoint(0, contentHeight.PixelValue));
                    points.Add(new ScreenPoint(0, 0));
                    points.Add(new ScreenPoint(contentWidth.PixelValue, 0));
                    outerLeftTopEdge.setPoints(points);

                    points.Clear();
                    points.Add(new ScreenPoint(1, contentHeight.PixelValue));
                    points.Add(new ScreenPoint(contentWidth.PixelValue, contentHeight.PixelValue));
                    points.Add(new ScreenPoint(contentWidth.PixelValue, -1));
                    outerRightBottomEdge.setPoints(points) ;
                    points.Clear();

			        break;

                }                                                                                        
                case BorderStyle.Sunken:
                case BorderStyle.Raised:
                case BorderStyle.Framed: 
                {   
                    // For 100 by 50 content: outer left-top (0,52)-(0,0)-(102,0), inner left-top
                    // (1,51)-(1,1)-(101,1), outer right-bottom (1,52)-(102,52)-(102,-1), and inner
                    // right-bottom (2,51)-(101,51)-(101,0).
                    points.Add(new ScreenPoint(0, contentHeight.PixelValue + 2));
                    points.Add(new ScreenPoint(0, 0));
                    points.Add(new ScreenPoint(contentWidth.PixelValue + 2, 0));
                    outerLeftTopEdge.setPoints(points);
                    points.Clear();
                    points.Add(new ScreenPoint(1, contentHeight.PixelValue + 1));
                    points.Add(new ScreenPoint(1, 1));
                    points.Add(new ScreenPoint(contentWidth.PixelValue + 1, 1));
                    innerLeftTopEdge.setPoints(points) ;
                    points.Clear();
                    points.Add(new ScreenPoint(1, contentHeight.PixelValue + 2));
                    points.Add(new ScreenPoint(contentWidth.PixelValue + 2, contentHeight.PixelValue + 2));
                    points.Add(new ScreenPoint(contentWidth.PixelValue + 2, -1));
                    outerRightBottomEdge.setPoints(points);
                    points.Clear();
                    points.Add(new ScreenPoint(2, contentHeight.PixelValue + 1));
                    points.Add(new ScreenPoint(contentWidth.PixelValue + 1, contentHeight.PixelValue + 1));
                    points.Add(new ScreenPoint(contentWidth.PixelValue + 1, 0));
                    innerRightBottomEdge.setPoints(points);
                    points.Clear();
			        break;
                }
                }                                                                                        
                GC.KeepAlive(this);
        }
        /// <summary>
        /// Builds the tree: background and content inside body, body and then the four polylines
        /// inside frame, and frame inside this group; the background gets no edge line and a solid
        /// fill.
        /// </summary>
        private void init() 
        {
            brightHighlightColor = new Color((byte)255, (byte)255, (byte)255);
	        highlightColor = new Color((byte)212, (byte)208, (byte)200) ;
            shadowColor = new Color((byte)128, (byte)128, (byte)128);
            deepShadowColor = new Color((byte)64, (byte)64, (byte)64);
            background = new ScreenRectangle();
            outerLeftTopEdge = new ScreenPolyline() ;
            innerLeftTopEdge = new ScreenPolyline(); 
            outerRightBottomEdge= new ScreenPolyline(); 
            innerRightBottomEdge= new ScreenPolyline(); 
            contentWidth = new ScreenDistance(); 
            contentHeight = new ScreenDistance();
            frame = new ScreenGroup();
            body = new ScreenGroup();
            content = new ScreenGroup();

            background.EdgeStyle = new BasicLine(BasicLine.BasicLineType.NO_LINE);
            background.Fill = new BasicFill(BasicFill.BasicFillType.SOLID);
            // Replaces the black set in the constructors, so a new group starts with a white
            // backColor; transColor stays a default Color until setBackgroundColor rebuilds it.
            backColor= new Color((byte)255, (byte)255, (byte)255);
            transColor= new Color();
            body.add(background);
            body.add(content);

            frame.add(body);
            frame.add(outerLeftTopEdge);
            frame.add(innerLeftTopEdge);
            frame.add(outerRightBottomEdge);
            frame.add(innerRightBottomEdge);

            add(frame);
        }
    }
}
