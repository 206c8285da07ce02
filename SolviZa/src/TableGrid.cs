/*
 * Draws the background, border and internal grid lines behind a table, and rebuilds the grid
 * whenever the table reports a size change through onSize. One rectangle supplies both the fill
 * and the outer edge, while a child group holds one two-point polyline per gap between columns and
 * between rows. Transparency overrides the other flags by hiding the grid and the edge and using a
 * zero-alpha fill. When the border is hidden but the grid shown, the rectangle edge is drawn in
 * the grid colour. Setters store their values even while hidden, so a later toggle can apply them.
 */
using System;
using System.Collections.Generic;

namespace SolviZa
{
    class TableGrid : SolviZa.ScreenGroup
    {
        /// <summary>
        /// Supplies the column count, widths, heights and margins that onSize reads.
        /// </summary>
        TabularDataPeer tabular;

        ScreenRectangle backGround;
        // secondCorner of backGournd will be updated by call-back function.

        ScreenGroup gridGroup;
        /// <summary>
        /// hLines and vLines track the polylines inside gridGroup so setGridColor can recolour
        /// them; onSize rebuilds both lists.
        /// </summary>
        List<ScreenPolyline> hLines;
        List<ScreenPolyline> vLines;

        private Color backColor, transBackColor, gridColor, borderColor;
        /// <summary>
        /// Every setter returns early when the new value equals the stored one, so repeated calls
        /// do not restyle the rectangle.
        /// </summary>
        private bool gridVisibility, borderVisibility, backVisibility, transparency;

        // Constructor
        public TableGrid(TabularDataPeer parent)
          : base() // call base constructor
        {
            backGround = new ScreenRectangle();
            gridGroup = new ScreenGroup();
            backColor = new Color();
            // transBackColor stays as created here until setBackgroundColor builds a zero-alpha
            // copy of the background colour.
            transBackColor = new Color();
            gridColor = new Color();
            borderColor = new Color();

            hLines = new List<ScreenPolyline>(); 
            vLines = new List<ScreenPolyline>();

            // set parent
            tabular = parent;
            backColor = new Color(Convert.ToByte((Int32)0), Convert.ToByte((Int32)0), Convert.ToByte((Int32)0));
            gridColor = new Color(Convert.ToByte((Int32)0), Convert.ToByte((Int32)0), Convert.ToByte((Int32)0));
            borderColor = new Color(Convert.ToByte((Int32)255), Convert.ToByte((Int32)255), Convert.ToByte((Int32)0));
            gridVisibility = false;
            borderVisibility = true;
            backVisibility = true;
            transparency = false;  // Not Transparency

            // set default background appearance
            backGround.EdgeStyle = new SolviZa.BasicLine();
            // The rectangle gets its edge colour from borderColor but no FillColor here. The fill
            // is first set by setBackgroundColor, setBackgroundVisibility or setTransparency.
            backGround.Fill = new SolviZa.BasicFill(SolviZa.BasicFill.BasicFillType.BAS_BACKGROUND_FILL);
            backGround.PrimitiveColor = borderColor;
            backColor = new Color(Convert.ToByte((Int32)255), Convert.ToByte((Int32)255), Convert.ToByte((Int32)255));
            base.add(backGround);

            // The grid starts hidden, matching gridVisibility being false.
            gridGroup.Visibility = gridVisibility;
            base.add(gridGroup);

        }


        /* Grid visibility (visible or not) */
        public void setGridVisibility(bool visible)
        {
            if (gridVisibility != visible)
            {
                gridVisibility = visible;
                // While transparent, only the flag is stored, and setTransparency(false) later
                // shows or hides the grid group from it. The edge changes only when the border is
                // hidden, because a visible border keeps the border colour.
                if (!transparency)
                {
                    gridGroup.Visibility = visible;

                    if (!borderVisibility) // with border color
                    {
                        if (gridVisibility) // with grid color
                        {
                            backGround.EdgeStyle = new BasicLine();  // basic style of given color
                            backGround.PrimitiveColor = gridColor;  // set color of background edge
                        }
                        else
                        {
                            // Set BasicLine to LineType::NO_LINE
                            backGround.EdgeStyle = new BasicLine(SolviZa.BasicLine.BasicLineType.LT_NONE);
                        }
                    }
                }
            }
        }

        /* Grid visibility (visible or not) */
        public bool isGridVisible()
        {
            return gridVisibility;
        }

        /* Grid color setter */
        public void setGridColor(Color color)
        {
            // Recolours every existing line. The rectangle edge takes the colour only while the
            // grid is shown and the border hidden, which is when that edge is drawn in the grid
            // colour.
            if (gridColor != color)
            {
                gridColor = color;

                foreach (ScreenPolyline tic in vLines)
                {
                    tic.PrimitiveColor = gridColor;
                }
                foreach (ScreenPolyline tic in hLines)
                {
                    tic.PrimitiveColor = gridColor;
                }

                if (gridVisibility && !borderVisibility)
                {
                    backGround.PrimitiveColor = gridColor; // reset backgournd color
                }
            }
        }

        /* Grid color getter */
        public Color getGridColor()
        {
            return gridColor;
        }

        /* Border visibility (visible or not) */
        public void setBorderVisibility(bool visible)
        {
            if (borderVisibility != visible)
            {
                borderVisibility = visible;

                // Only the flag changes while transparent. Otherwise, hiding the border falls back
                // to a grid-coloured edge if the grid is visible, and to no edge if it is not.
                if (!transparency)
                {
                    if (visible)
                    {
                        backGround.EdgeStyle = new BasicLine();  // basic style of given color
                        backGround.PrimitiveColor = borderColor;  // set color of background edge
                    }
                    else
                    {
                        // need to check visibility of the grid
                        if (gridVisibility)
                        {
                            // default basic style of given color
                            backGround.EdgeStyle = new BasicLine();
                            // set color of background edge to grid color
                            backGround.PrimitiveColor = gridColor;
                        }
                        else // set edge style to no line
                        {
                            backGround.EdgeStyle = new BasicLine(SolviZa.BasicLine.BasicLineType.LT_NONE);
                        }
                    }
                }
            }
        }

        /* Border visibility */
        public bool isBorderVisible()
        {
            return borderVisibility;
        }

        /* Border color setter */
        public void setBorderColor(Color color)
        {
            if (borderColor != color)
            {
                borderColor = color;
                // A hidden border only stores the colour; setBorderVisibility(true) applies it
                // later.
                if (borderVisibility)
                {
                    backGround.PrimitiveColor = color;
                }
            }
        }

        /* Border color getter */
        public Color getBorderColor()
        {
            return borderColor;
        }

        /* Background visibility */
        public void setBackgroundVisibility(bool visible)
        {
            if (backVisibility != visible)
            {
                backVisibility = visible;
                // The fill uses the zero-alpha colour when the background is hidden or
                // transparency is on, and backColor otherwise.
                if (transparency || !visible)
                    backGround.FillColor = transBackColor;
                else
                    backGround.FillColor = backColor;
            }
        }

        /* Background visibility */
        public bool isBackgroundVisible()
        {
            return backVisibility;
        }

        /* Background color setter */
        public void setBackgroundColor(Color color)
        {
            if (backColor != color)
            {
                backColor = color;

                // create colors
                Color transBC = new Color(backColor.Red, backColor.Green, color.Blue, Convert.ToByte((Int32)0));
                // transBC keeps the red, green and blue of the new colour with the fourth
                // component set to 0. Because backColor was just set to color, its channels and
                // color's channels are the same values.
                transBackColor = transBC;

                if (!transparency && backVisibility)
                    backGround.FillColor = backColor;
                else
                    backGround.FillColor = transBC;
            }
        }

        /* Background color getter */
        public Color getBackgroundColor()
        {
            return backColor;
        }

        /* Infill setter between transparency and non-transparency. The transparency is 100% */
        public void setTransparency(bool transparent)
        {
            if (transparency != transparent)
            {
                // Turning transparency on hides the grid and the edge and uses the zero-alpha
                // fill. Turning it off restores grid visibility and the fill from the flags, and
                // restores a basic edge when the border or grid is shown. The edge colour is not
                // reassigned here, so it keeps the value the last border or grid setter gave it.
                transparency = transparent;

                //// for grid system
                if (transparent)
                    gridGroup.Visibility = false;
                else
                    gridGroup.Visibility = gridVisibility;

                // background fill setting
                if (!transparency && backVisibility)
                    backGround.FillColor = backColor;
                else
                    backGround.FillColor = transBackColor;

                //// for BASIC frames
                if (transparency)
                    backGround.EdgeStyle = new SolviZa.BasicLine(SolviZa.BasicLine.BasicLineType.LT_NONE);
                else if (borderVisibility || gridVisibility)
                    backGround.EdgeStyle = new BasicLine();
            }
        }

        /* Background transparency */
        public bool isTransparent()
        {
            return transparency;
        }

        /* Call-back function called by TabularDataPeer.onSize() when the size of TabularDataPeer changes */
        public void onSize()
        {
            // clear grid group
            gridGroup.clear();
            // Old lines leave the display when gridGroup is cleared and leave the colour lists
            // through removeLines, so every call starts from an empty grid.
            removeLines();

            int columnCount = (Int32)tabular.getColumnCount();

            // set secondCorner of the backGround
            ScreenPoint secondCorner = new ScreenPoint();
            // With no columns nothing is drawn, and the rectangle's second corner stays a default
            // ScreenPoint.
            if (columnCount > 0)
            {
                TableColumn firstColumn = tabular.getColumn(0);
                // margin holds the first column's height here; it serves as the table height and
                // as the length of every vertical line.
                int margin = (Int32)firstColumn.getHeight();
                int gromW = (Int32)tabular.getWidth();

                secondCorner.X = new ScreenDistance(gromW);
                secondCorner.Y = new ScreenDistance(margin);

                // get x-directional margin between cells
                int postMargin = (Int32)tabular.getColumnMargin();
                // create vertical lines
                List<ScreenPoint> points = new List<ScreenPoint>();
                // The first vertical line sits after the first column plus half the column gap,
                // rounded half up (5 gives 3, 4 gives 2). Each later line moves by the next
                // column's width plus a whole gap, which keeps every line centred in its gap. For
                // example, widths 100, 80 and 60 with a gap of 4 give lines at 102 and 186, one
                // fewer than the number of columns.
                int vLinePos = (Int32)firstColumn.getWidth() + (Int32)((float)postMargin * 0.5f + 0.5f);
                for (int i = 1; i < columnCount; i++)
                {
                    points.Add(new ScreenPoint(vLinePos, 0));
                    points.Add(new ScreenPoint(vLinePos, margin));
                    vLinePos += ((Int32)tabular.getColumn(i).getWidth() + postMargin);
                }

                //--------------------------------
                // get number of rows of the first column
                int rowCount = (Int32)firstColumn.getRowCount();
                
                // get y-directional margin between cells
                List<ScreenPoint> pts2 = new List<ScreenPoint>();
                // Rows are taken from the first column only. Horizontal lines span the full table
                // width, number one fewer than the rows, and are spaced like the vertical lines
                // using cell heights and the row margin.
                int postMargin1 = (Int32)firstColumn.getRowMargin();
                
                // create horizontal lines
                int hLinePos = ((Int32)firstColumn.getCellHeight(0) + (Int32)((float)postMargin1 * 0.5f + 0.5f));

                for (int i = 1; i < rowCount; i++)
                {
                    pts2.Add(new ScreenPoint(0, hLinePos));
                    pts2.Add(new ScreenPoint(gromW, hLinePos));
                    hLinePos += ((Int32)firstColumn.getCellHeight(i) + postMargin1); // rowMargin is between cells
                }

                // vLine add function
                int smH = points.Count;
                // Add vertical lines to the list
                for (int i = 0; i < smH; )
                {
                    // The points come in start/end pairs, so the count is even and each pass
                    // consumes exactly two.
                    List<ScreenPoint> pts = new List<ScreenPoint>();
                    pts.Add(points[i++]);
                    pts.Add(points[i++]);
                    ScreenPolyline tic = new ScreenPolyline();
                    tic.setPoints(pts);
                    tic.PrimitiveColor = gridColor;
                    gridGroup.add(tic);
                    vLines.Add(tic);
                }

                //----------------
                // hLine add function
                int bigH = pts2.Count;
                // Add horizontal lines to the list
                for (int i = 0; i < bigH; )
                {
                    List<ScreenPoint> pts = new List<ScreenPoint>();
                    pts.Add(pts2[i++]);
                    pts.Add(pts2[i++]);
                    ScreenPolyline tic = new ScreenPolyline();
                    tic.setPoints(pts);
                    tic.PrimitiveColor = gridColor;
                    gridGroup.add(tic);
                    hLines.Add(tic);
                }

            }

            // Also runs when there are no columns, resetting the rectangle to a default corner.
            backGround.SecondCorner = secondCorner;

        }


        /// <summary>
        /// Clears only the tracking lists; the polylines themselves already left the display when
        /// onSize cleared gridGroup first.
        /// </summary>
        private void removeLines()
        {
            vLines.Clear();
            hLines.Clear();
        }

    }
}
