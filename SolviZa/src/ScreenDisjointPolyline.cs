/*
 * Draws a set of unconnected two-point segments, each held as its own ScreenPolyline child of a
 * screen group. The colour, line style and width are kept in fields, so parts made later by set or
 * append receive them, and each setter also pushes the new value to every existing part. set
 * reuses parts and adds or removes them to match the input count. get reads the first two points
 * of each part back in enumeration order.
 */
using System;
using System.Collections.Generic;

namespace SolviZa
{
    public class ScreenDisjointPolyline : ScreenGroup
    {
        /// <summary>
        /// A null colour or style means new parts keep their own default for it; the width starts
        /// at 1.
        /// </summary>
        private Color? _color;
        private LineStyle _lineStyle;
        private uint _lineWidth;

        public ScreenDisjointPolyline(List<ScreenPoint[]> points)
            : base()
        {
            // The defaults are set before set(points) runs, so the first parts are built with
            // them.
            _color = null;
            _lineStyle = null;
            _lineWidth = 1;
           // If set throws, the finally block calls Dispose(true) on the partly built group.
           bool constructionSucceeded = false;
            
            try
            {
                set(points);
                constructionSucceeded = true;
            }
            finally
            {
                if (!constructionSucceeded)
                    Dispose(true);
            }
        }

        public ScreenDisjointPolyline()
            : base()
        {
            _color = null;
            _lineStyle = null;
            _lineWidth = 1;
        }
        /// <summary>
        /// Resizes the group to points.Count parts, reusing existing parts, then sets both
        /// endpoints of each entry. Each entry must hold at least two points, and only the first
        /// two are used.
        /// </summary>
        public void set(List<ScreenPoint[]> points)
        {
            uint numberOfParts = (uint)points.Count;
            ScreenPolyline? pLine;

            uint currentSize = (uint)getNumberOfObjects();

            if (currentSize < numberOfParts)
            {
                // For example, 2 existing parts and 5 entries add 3 new parts, each given the
                // current colour, style and width.
                uint numberOfNewParts = numberOfParts - currentSize;
                do
                {
                    pLine = new ScreenPolyline();
                    {
                        Color? partColor = _color;
                        if (partColor != null)
                        {
                            ((Primitive)pLine).PrimitiveColor = partColor;
                        }
                    }

                    {
                        LineStyle partStyle = _lineStyle;
                        if (partStyle != null)
                        {
                            ((ScreenLine)pLine).Style = partStyle;
                        }
                    }

                    ((ScreenLine)pLine).LineWidth = _lineWidth;
                    add(pLine);
                    numberOfNewParts--;
                }
                while (numberOfNewParts > 0);
            }
            else if (numberOfParts < currentSize)
            {
                // Surplus parts are removed from the start of the enumeration until the count
                // matches, so an empty list removes them all.
                IEnumerator<DisplayObject> removeParts = enumerator();
                removeParts.MoveNext();
                if ((uint)getNumberOfObjects() > numberOfParts)
                {
                    do
                    {
                        remove(removeParts.Current);
                        removeParts.MoveNext();
                    }
                    while ((uint)getNumberOfObjects() > numberOfParts);
                }
            }

            // Each part's points are replaced, so reused parts hold only the new endpoints.
            if (points.Count <= getNumberOfObjects())
            {
                IEnumerator<DisplayObject> lines = enumerator();

                // Entries are matched to parts in enumeration order, the first entry going to the
                // first part.
                foreach(ScreenPoint[] line in points)
                {
                    lines.MoveNext();
                    ScreenPolyline displayLine = (ScreenPolyline)lines.Current;
                    displayLine.setPoints(new List<ScreenPoint> { line[0], line[1] });
                }
            }

            GC.KeepAlive(this);
        }
        public List<ScreenPoint[]> get()
        {
            ScreenPoint[]? aPoint;
            IEnumerator<DisplayObject>? iter = enumerator();
            List<ScreenPoint[]> retval = new List<ScreenPoint[]>();

            while (iter.MoveNext())
            {
                // Each part must hold at least two points; a shorter list makes the indexer below
                // throw ArgumentOutOfRangeException.
                List<ScreenPoint>? retrievePoints = ((ScreenPolyline)iter.Current).getPoints();

                aPoint = new ScreenPoint[2];
                aPoint[0] = retrievePoints[0];
                aPoint[1] = retrievePoints[1];

                retval.Add(aPoint);
            } 

            GC.KeepAlive(this);
            return retval;
        }
        public void append(ScreenPoint[] line)
        {
            // The new part gets the stored colour, style and width just as parts made by set do;
            // only line[0] and line[1] are used.
            ScreenPolyline? pLine = new ScreenPolyline();
            {
                Color? lineColor = _color;
                if (lineColor != null)
                {
                    ((Primitive)pLine).PrimitiveColor = lineColor;
                }
            }

            {
                LineStyle lineStyle = _lineStyle;
                if (lineStyle != null)
                {
                    ((ScreenLine)pLine).Style = lineStyle;
                }
            }

            ((ScreenLine)pLine).LineWidth = _lineWidth;
            pLine.append(line[0]);
            pLine.append(line[1]);
            add((ScreenPrimitive)pLine);
            sendToBack(getFront());
        }
        public void setColor(Color? color)
        {
            // The colour is kept for future parts and assigned to every current part, null
            // included.
            _color = color;
            IEnumerator<DisplayObject>? iter = enumerator();
            while (iter.MoveNext())
            {
                ((Primitive)(ScreenPolyline)iter.Current).PrimitiveColor = color;
            } 

            GC.KeepAlive(this);
        }
        public Color? getColor()
        {
            return _color;
        }
        public void setLineStyle(LineStyle? LineStyle)
        {
            // The style is stored for parts made later and written to every existing part, even
            // when it is null.
            _lineStyle = LineStyle;
            IEnumerator<DisplayObject>? iter = enumerator();
            while (iter.MoveNext())
            {
                ((ScreenLine)(ScreenPolyline)iter.Current).Style = LineStyle;
            } 

            GC.KeepAlive(this);
        }
        public LineStyle? getLineStyle()
        {
            return _lineStyle;
        }
        public void setLineWidth(uint LineWidth)
        {
            // The width is stored for later parts and applied to each existing part.
            _lineWidth = LineWidth;
            IEnumerator<DisplayObject>? iter = enumerator();
            while (iter.MoveNext())
            {
                ((ScreenLine)(ScreenPolyline)iter.Current).LineWidth = LineWidth;
            } 

            GC.KeepAlive(this);
        }
        public uint getLineWidth()
        {
            return _lineWidth;
        }
    }
}
