/*
 * Builds a framed window from nested groups: an outer bordered group holding a Title bar, a
 * bordered content area and a rectangle frame, plus a separate text group that shows the title
 * string. Property setters change one part and then call updateLayout. From the content size,
 * frame width and content edge width, updateLayout recomputes the title width, the outer border
 * size, the content position and the frame corners. The title text and caller-supplied title-bar
 * content take turns: setting content hides the text, and removing it shows the text again.
 * hitTest maps a point to a window region, testing the title bar and its close button before the
 * outer border.
 */
namespace SolviZa
{
    public class Table : ScreenPresentation
    {
        public enum BorderStyle
        {
            None,
            Simple,
            Sunken,
            Raised,
            Framed
        };

        public enum HitTestType
        {
            Outside,
            Inside,
            LeftBorder,
            TopBorder,
            RightBorder,
            BottomBorder,
            CloseButton,
            TitleBar
        };

        public Table()
        {
            transparencyEnabled = true;
            frameWidth = 2;

            group = new ScreenGroup();
            titleGroup = new ScreenGroup();
            frame = new ScreenRectangle();
            _titleText = new ScreenString();
            border = new BorderedScreenGroup();
            _content = new BorderedScreenGroup();
            title = new Title();
            title.Position = new ScreenPoint((int)frameWidth, (int)frameWidth);
            group.add(title); // 0 title bar
            group.add(_content); // 1 content
            frame.PrimitiveColor = new Color(0xff, 0x0, 0x0);
            frame.EdgeWidth = frameWidth;
            group.add(frame);
            border.setContent(group);
            border.setBackgroundColor(new Color(0x0, 0x0, 0x0));
            // The outer border is the presentation's first child; the text group added last sits
            // beside it rather than inside it, so updateLayout never moves the text from (6,6).
            add(border);
            Pickability = true;
            _content.setBorderStyle(BorderedScreenGroup.BorderStyle.Sunken);
            // Each of these setters runs updateLayout. contentEdgeWidth stays 0 until
            // ContentBorderStyle sets it to 2 for Sunken, and frameWidth was already set to 2
            // above.
            TableBorderStyle = BorderStyle.Raised;
            ContentBorderStyle = BorderStyle.Sunken;
            TitleBarHeight = new ScreenDistance(Module1.MinTitleBarHeight);
            TitleBarVisibility = true;
            FrameVisibility = true;
            FrameColor = new Color(0xd4, 0xd0, 0xc8);
            _titleText.Font = new BasicFont("Arial", BasicFont.BasicFontStyle.bold);
            _titleText.FontSize = (uint)Module1.TITLE_FONT_SIZE;
            _titleText.PrimitiveColor = new Color(0xff, 0xff, 0xff);
            _titleText.VAlignment = ScreenString.VerticalAlignment.alignTop;
            _titleText.Text = "";
            titleGroup.Position = new ScreenPoint(6, 6);
            titleGroup.add(_titleText);
            titleGroup.Visibility = true;
            add(titleGroup);
        }


        //--------------------------------------------------------------------------------------
        // Public interface

        public ScreenGroup Content { set { _content.removeContent(); _content.setContent(value); }
            get { return _content.getContent(); } }

        public void removeContent()
        {
            _content.removeContent();
        }

        public ScreenGroup TitleBarContent
        {
            set
            {
                title.setContent(value);
                // Custom title-bar content and the title text are shown one at a time;
                // removeTitleBarContent and TitleText show the text again once the custom content
                // is gone.
                if (!title.IsUserContentEmpty() && titleGroup.Visibility)
                    titleGroup.Visibility = false;
            }
            get { return title.getContent(); }
        }

        public void removeTitleBarContent()
        {
            title.removeContent();
            if (title.IsUserContentEmpty() && !titleGroup.Visibility)
            {
                titleGroup.Visibility = true;
            }
        }

        public ScreenDistance TitleBarHeight
        {
            set
            {
                // Only the height comes from the value; updateLayout replaces the width with the
                // content width plus both content edges.
                ScreenDistance width = title.getContentWidth();
                ScreenDistance height = title.getContentHeight();
                title.setContentSize(width, value);
                updateLayout();
            }
        }


        public ScreenDistance TitleBarContentHeight { get { return title.getContentHeight();} }

        public ScreenDistance TitleBarContentWidth { get { return title.getContentWidth(); } }

        public BorderStyle TableBorderStyle
        {
            set
            {
                // Both enums are cast by underlying value, so the member order of
                // Table.BorderStyle must match BorderedScreenGroup.BorderStyle; the same holds for
                // the content style below.
                border.setBorderStyle((BorderedScreenGroup.BorderStyle)value);
                updateLayout();
            }
            get { return (BorderStyle)border.getBorderStyle(); }
        }

        public void setContentSize(ScreenDistance width, ScreenDistance height)
        {
            // A width or height of zero or less is ignored and leaves the layout as it was.
            if (width.PixelValue > 0 && height.PixelValue > 0)
            {
                _content.setContentSize(width, height);
                updateLayout();
            }
        }


        public ScreenDistance ContentHeight {
            get
            {
                title.getContentHeight();
                ScreenDistance height, titleBarHeight = title.getContentHeight();
                // Traced: a border content height of 127 with a 20-pixel title gives 107 while the
                // title bar is visible, and 127 when it is hidden.
                height = border.getContentHeight();
                if (TitleBarVisibility)
                    height = new ScreenDistance(height.PixelValue - titleBarHeight.PixelValue);
                return height;
            }
        }

        public ScreenDistance  ContentWidth { get { return border.getContentWidth(); } }

        public BorderStyle ContentBorderStyle
        {
            set
            {
                // Edge width per side: None 0, Simple 1, and the three 3D styles 2; any other
                // value keeps the previous width.
                switch (value) {
                    case BorderStyle.None: contentEdgeWidth = 0; break;
                    case BorderStyle.Simple: contentEdgeWidth = 1; break;
                    case BorderStyle.Sunken:
                    case BorderStyle.Raised:
                    case BorderStyle.Framed: contentEdgeWidth = 2; break;
                    default: break;
                }
                _content.setBorderStyle((BorderedScreenGroup.BorderStyle)value);
                updateLayout();
            }
            get { return (BorderStyle)_content.getBorderStyle(); }
        }

        public bool Transparency
        {
            set
            {
                // Transparency is applied to all three parts only while transparencyEnabled holds;
                // the getter reads the outer border alone.
                if (transparencyEnabled)
                {
                    title.setTransparency(value);
                    border.setTransparency(value);
                    _content.setTransparency(value);
                }
            }
            get { return border.isTransparent(); }
        }

        public bool FrameVisibility 
        { 
            set
            {
                // updateLayout uses frameWidth as padding, so hiding the frame also removes its
                // 2-pixel margin around the title and content.
                if (value == true)
                    frameWidth = 2;
                else
                    frameWidth = 0;
                frame.Visibility = value;
                updateLayout();
            }
            get { return frame.Visibility; }
        }

        public Color FrameColor { set { frame.PrimitiveColor = value; }
            get { return frame.PrimitiveColor; } }

        public bool TitleBarVisibility
        {
            set
            {
                // This acts only on a change. The text group follows the bar only when no custom
                // content is set, because custom content keeps the text hidden.
                if (value != TitleBarVisibility)
                {
                    title.Visibility = value;
                    if (title.IsUserContentEmpty())
                    {
                        titleGroup.Visibility = value;
                    }
                    updateLayout();
                }
            }
            get { return title.Visibility; }
        }

        public bool CloseButtonVisibility
        {
            set { title.setCloseButtonVisibility(value); }
            // Reports the button's actual visibility, which Title also clears when the bar is
            // hidden or too small, so this can read false after true was set.
            get { return title.getCloseButton().Visibility; }
        }

        public bool BackgroundVisibility
        {
            set
            {
                title.setBackgroundVisibility(value);
                border.setBackgroundVisibility(value);
                _content.setBackgroundVisibility(value);
            }
            get { return border.isBackgroundVisible(); }
        }

        /// <summary>
        /// The colour goes to the outer border and content area but not the title bar, which has
        /// TitleBarBackgroundColor.
        /// </summary>
        public Color BackgroundColor { set { border.setBackgroundColor(value);
                _content.setBackgroundColor(value);
            }
            get { return border.getBackgroundColor(); } }

        public Color TitleBarBackgroundColor { set { title.setBackgroundColor(value); }
            get { return title.getBackgroundColor(); } }

        public string TitleText
        {
            set
            {
                // Setting text shows the text group again if no custom title-bar content is
                // present.
                if (title.IsUserContentEmpty() && !titleGroup.Visibility)
                {
                    titleGroup.Visibility = true;
                }
                _titleText.Text = value;
            }
        }

        public Color TitleBarTextColor {
            set { _titleText.PrimitiveColor = value; }
            get { return _titleText.PrimitiveColor; }
        }
        

        public HitTestType hitTest(ScreenPoint point)
        {
            if (TitleBarVisibility)
            {
                // Title regions are tested first while the bar is visible, and the close button
                // takes priority over the rest of the bar when it is shown.
                Title.HitTestType titleSpot = title.hitTest(point);
                if (titleSpot == Title.HitTestType.Inside)
                {
                    if (CloseButtonVisibility)
                    {  // Check the close button first
                        if (title.getCloseButton().hitTest(point) != Button.HitTestType.Outside)
                            return HitTestType.CloseButton;
                    }
                    return HitTestType.TitleBar; // Other spots on the title bar return this value.
                }
                else if (titleSpot == Title.HitTestType.BottomBorder)
                {
                    // The title's bottom edge meets the content area, and a hit there counts as
                    // title bar rather than as a border.
                    return HitTestType.TitleBar;
                }
                else if (titleSpot != Title.HitTestType.Outside)
                {
                    // Other title regions are cast by value, so they must line up with the
                    // same-named members here; the border result below relies on the same
                    // ordering.
                    return (HitTestType)titleSpot;
                }
            }
            return (HitTestType)border.hitTest(point);
        }

        /// <summary>
        /// This only changes the close button's look: pressed sinks its border and released raises
        /// it.
        /// </summary>
        public void onCloseButton(bool pressed)
        {
            if (pressed)
                title.getCloseButton().onPressed();
            else
                title.getCloseButton().onReleased();
        }

        //--------------------------------------------------------------------------------------
        // Helper functions

        void updateLayout()
        {
            // Starts at 1 so that, with the title hidden, the minus-one terms below cancel and the
            // content sits exactly frameWidth from the corner.
            ScreenDistance titleHeight = new ScreenDistance(1);
            ScreenDistance contentWidth = _content.getContentWidth();
            ScreenDistance contentHeight = _content.getContentHeight();


            if (title.Visibility) //title area starts at the frame width from the corner
            {
                title.getContentWidth();
                titleHeight = title.getContentHeight();
                // The title spans the content area's full outer width, its content width plus both
                // edges.
                title.setContentSize(new ScreenDistance(contentWidth.PixelValue + (int)contentEdgeWidth * 2), titleHeight);
                title.Position = new ScreenPoint((int)frameWidth, (int)frameWidth);
            }

            //border size includes frame and content edges on both sides
            border.setContentSize(new ScreenDistance(
                contentWidth.PixelValue + (int)((frameWidth + contentEdgeWidth)*2)),
                new ScreenDistance((int)((frameWidth + contentEdgeWidth)*2) + contentHeight.PixelValue + titleHeight.PixelValue - 1));

            //content Starts below title and frame width from border
            _content.Position = new ScreenPoint((int)frameWidth, (int)
                frameWidth + titleHeight.PixelValue - 1);
            //frame starts at corner (1, 1)
            frame.FirstCorner = new ScreenPoint(1 , 1);
            // With frameWidth 2, contentEdgeWidth 2, content 200 by 100 and title height 20, the
            // border is 208 by 127 and the content sits at (2,21), overlapping the title's last
            // row. The frame runs from (1,1) to (207,126).
            frame.SecondCorner = new ScreenPoint(
                contentWidth.PixelValue + ((int)(frameWidth + contentEdgeWidth) * 2) - 1,
                (int)(frameWidth + contentEdgeWidth) * 2 + contentHeight.PixelValue + titleHeight.PixelValue - 2);
        }

        /// <summary>
        /// Gates the Transparency setter; the constructor sets it to true.
        /// </summary>
        bool transparencyEnabled;
        /// <summary>
        /// Content border width per side, 0 to 2, set by ContentBorderStyle.
        /// </summary>
        uint contentEdgeWidth;
        /// <summary>
        /// Frame padding per side, 2 while the frame is shown and 0 when hidden.
        /// </summary>
        uint frameWidth;

        Title title;
        BorderedScreenGroup border;
        BorderedScreenGroup _content;
        ScreenGroup group;
        /// <summary>
        /// Holds only the title string, outside the border that updateLayout arranges.
        /// </summary>
        ScreenGroup titleGroup;
        ScreenRectangle frame;
        ScreenString _titleText;
    }
}
