/*
 * Models an axis-aligned screen rectangle as two corner points kept in a fixed order. lowerLeft
 * has the smaller X and the larger Y, and upperRight has the larger X and the smaller Y, so Y
 * grows downward. setCorners establishes this order from any two corners, and the constructor and
 * both corner setters go through it. The containment, intersection, union and equality tests then
 * compare coordinates assuming that order, and getIntersection and getUnion build new extents
 * through the same normalizing constructor.
 */
using System;

namespace SolviZa
{
    unsafe public class ScreenExtent : Extent
    {
        /// <summary>
        /// The corner objects are created once and mutated in place; FirstCorner and SecondCorner
        /// hand out these same objects, so changing a returned point alters the extent without
        /// re-normalizing it.
        /// </summary>
        readonly ScreenPoint lowerLeft = new SolviZa.ScreenPoint();
        readonly ScreenPoint upperRight = new SolviZa.ScreenPoint();

        /// <summary>
        /// Both corners stay as freshly built ScreenPoint objects; getIntersection and
        /// ScreenCGM.Extent return such an extent when there is no area.
        /// </summary>
        public ScreenExtent() { }
        public ScreenExtent(ScreenPoint firstCorner, ScreenPoint secondCorner) { setCorners(firstCorner, secondCorner); }

        unsafe public void setCorners(ScreenPoint firstCorner, ScreenPoint secondCorner)
        {
            if (firstCorner == null || secondCorner == null)
            {
                GC.KeepAlive(this);
                return;
            }
            // All four coordinates are read before any is written, which matters because the
            // corner setters pass one of this extent's own points back in.
            ScreenDistance firstX = firstCorner.X,
                firstY = firstCorner.Y,
                secondX = secondCorner.X,
                secondY = secondCorner.Y;
            // Example: corners (30, 5) and (10, 40) give lowerLeft (10, 40) and upperRight (30,
            // 5); equal coordinates put the same value in both corners.
            if (firstX <= secondX)
            {
                lowerLeft.X = firstX;
                upperRight.X = secondX;
            }
            else
            {
                lowerLeft.X = secondX;
                upperRight.X = firstX;
            }

            // The smaller Y goes to upperRight and the larger to lowerLeft, matching a downward Y
            // axis.
            if (firstY <= secondY)
            {
                upperRight.Y = firstY;
                lowerLeft.Y = secondY;
            }
            else
            {
                upperRight.Y = secondY;
                lowerLeft.Y = firstY;
            }

            GC.KeepAlive(this);
        }

        unsafe public ScreenPoint FirstCorner
        {
            get
            {
                return lowerLeft;
            }
            set
            {
                // The new point is normalized against the current upper right, so it may end up as
                // either corner: setting (50, 50) when upper right is (30, 5) gives lowerLeft (30,
                // 50) and upperRight (50, 5).
                setCorners(value, upperRight);
            }
        }
        unsafe public ScreenPoint SecondCorner
        {
            get
            {
                return upperRight;
            }
            set
            {
                setCorners(value, lowerLeft);
            }
        }

        unsafe public ScreenPoint Center
        {
            get
            {
                int lowerLeftY = lowerLeft.Y._pixelValue;
                int upperRightY = upperRight.Y._pixelValue;
                int lowerLeftX = lowerLeft.X._pixelValue;
                // Integer division truncates: corners (10, 40) and (30, 5) give a center of (20,
                // 22).
                ScreenPoint center = new ScreenPoint((upperRight.X._pixelValue + lowerLeftX) / 2, (upperRightY + lowerLeftY) / 2);
                GC.KeepAlive(this);
                return center;
            }

        }

        unsafe public bool isPointContained(ScreenPoint point)
        {
            if (point == null)
            {
                GC.KeepAlive(this);
                return false;
            }

            bool rtnVal = false;
            // Edges are inclusive, and Y must lie between the top (upperRight.Y) and the bottom
            // (lowerLeft.Y).
            if (point.X <= upperRight.X && point.X >= lowerLeft.X &&
                point.Y <= lowerLeft.Y && point.Y >= upperRight.Y)
            {
                rtnVal = true;
            }
            GC.KeepAlive(this);
            return rtnVal == true;
        }

        unsafe public ScreenExtent getIntersection(ScreenExtent source)
        {
            if (source == null)
            {
                GC.KeepAlive(this);
                return null;
            }


            // Without overlap the result is an empty default extent, not null; null is returned
            // only for a null source.
            if (this.isIntersecting(source))
            {
                ScreenDistance minX, minY, maxX, maxY;
                // The overlap takes the larger left X, the smaller right X, the smaller
                // lowerLeft.Y and the larger upperRight.Y. Example: (0,10)-(20,0) with
                // (10,15)-(30,5) gives lowerLeft (10,10) and upperRight (20,5).
                minX = (lowerLeft.X >= source.lowerLeft.X) ? lowerLeft.X : source.lowerLeft.X;
                maxX = (upperRight.X < source.upperRight.X) ? upperRight.X : source.upperRight.X;

                minY = (lowerLeft.Y < source.lowerLeft.Y) ? lowerLeft.Y : source.lowerLeft.Y;
                maxY = (upperRight.Y < source.upperRight.Y) ? source.upperRight.Y : upperRight.Y;

                GC.KeepAlive(this);
                return new ScreenExtent(new ScreenPoint(minX, minY), new ScreenPoint(maxX, maxY));
            }

            return new ScreenExtent();
        }
        
        unsafe public ScreenExtent getUnion(ScreenExtent source)
        {
            if (source == null)
            {
                GC.KeepAlive(this);
                return null;
            }

            ScreenDistance minX, minY, maxX, maxY;

            // The union takes the outer edge on each side (smaller left X, larger right X, larger
            // lowerLeft.Y, smaller upperRight.Y), so any gap between extents that do not overlap
            // is included.
            minX = (lowerLeft.X <= source.lowerLeft.X) ? lowerLeft.X : source.lowerLeft.X;
            maxX = (upperRight.X <= source.upperRight.X) ? source.upperRight.X : upperRight.X;

            minY = (lowerLeft.Y <= source.lowerLeft.Y) ? source.lowerLeft.Y : lowerLeft.Y;
            maxY = (upperRight.Y <= source.upperRight.Y) ? upperRight.Y : source.upperRight.Y;

            GC.KeepAlive(this);
            return new ScreenExtent(new ScreenPoint(minX, minY), new ScreenPoint(maxX, maxY));

        }

        unsafe public bool isIntersecting(ScreenExtent source)
        {
            if (source == null)
            {
                GC.KeepAlive(this);
                return false;
            }
            bool intersectX, intersectY;
            // Each axis checks whether the interval that starts first reaches the other's start;
            // touching edges count, so X spans 0-10 and 10-20 intersect.
            if (lowerLeft.X <= source.lowerLeft.X)
                intersectX = (upperRight.X >= source.lowerLeft.X) ? true : false;
            else
                intersectX = (source.upperRight.X >= lowerLeft.X) ? true : false;

            if (upperRight.Y <= source.upperRight.Y)
                intersectY = (lowerLeft.Y >= source.upperRight.Y) ? true : false;
            else
                intersectY = (source.lowerLeft.Y >= upperRight.Y) ? true : false;
            GC.KeepAlive(this);
            return (intersectX && intersectY == true);
        }

        unsafe public bool isContaining(ScreenExtent source)
        {
            if(source == null)
            {
                GC.KeepAlive(this);
                return false;
            }

            bool rtnVal = false;
            // This extent contains source when every source edge lies on or inside its own; equal
            // extents contain each other, and isContained is the same test with the roles swapped.
            if (lowerLeft.X <= source.lowerLeft.X && upperRight.X >= source.upperRight.X &&
                lowerLeft.Y >= source.lowerLeft.Y && upperRight.Y <= source.upperRight.Y)
            {
                rtnVal = true;
            }
            GC.KeepAlive(this);
            return rtnVal == true;

        }

        unsafe public bool isContained(ScreenExtent source)
        {
            if (source == null)
            {
                GC.KeepAlive(this);
                return false;
            }

            bool rtnVal = false;
            if (lowerLeft.X >= source.lowerLeft.X && upperRight.X <= source.upperRight.X &&
                lowerLeft.Y <= source.lowerLeft.Y && upperRight.Y >= source.upperRight.Y)
            {
                rtnVal = true;
            }
            GC.KeepAlive(this);
            return rtnVal == true;
        }

        unsafe public static bool operator == (ScreenExtent first, ScreenExtent second)
        {
            // The casts to object compare references, so this operator is not re-entered; two
            // nulls are equal, and one null is not.
            if ((object)first == null)
            {
                if ((object)second == null)
                    return true;
            }
            else
            {
                if ((object)second != null)
                {
                    bool rtnVal = false;
                    if (first.lowerLeft.X == second.lowerLeft.X && first.upperRight.X == second.upperRight.X &&
                        first.lowerLeft.Y == second.lowerLeft.Y && first.upperRight.Y == second.upperRight.Y)
                    {
                        rtnVal = true;
                    }

                    return rtnVal == true;
                }
            }

            return false;

        }

        unsafe public static bool operator != (ScreenExtent first, ScreenExtent second)
        {
            return (first == second) ? false : true;
        }
        unsafe public void extentToPoints(ScreenPoint extentUpperLeft, ScreenPoint extentUpperRight, 
            ScreenPoint extentLowerRight, ScreenPoint extentLowerLeft)
        {
            // The four output points are filled in place, and nothing is written unless all four
            // are non-null.
            if (extentUpperLeft == null || extentUpperRight == null || extentLowerRight == null || extentLowerLeft == null)
            {
                GC.KeepAlive(this);
                return;
            }

            // Upper left pairs the left X with the top Y (upperRight.Y); lower right pairs the
            // right X with the bottom Y (lowerLeft.Y).
            extentUpperLeft.X._pixelValue = lowerLeft.X._pixelValue;
            extentUpperLeft.Y._pixelValue = upperRight.Y._pixelValue;

            extentUpperRight.X._pixelValue = upperRight.X._pixelValue;
            extentUpperRight.Y._pixelValue = upperRight.Y._pixelValue;

            extentLowerRight.X._pixelValue = upperRight.X._pixelValue;
            extentLowerRight.Y._pixelValue = lowerLeft.Y._pixelValue;

            extentLowerLeft.X._pixelValue = lowerLeft.X._pixelValue;
            extentLowerLeft.Y._pixelValue = lowerLeft.Y._pixelValue;
            GC.KeepAlive(this);
            
        }
    }
}
