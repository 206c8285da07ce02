/*
 * Keeps a geographic marker's point list as a bounded trail that holds only the newest points. The
 * limit in maximumHistories starts at 0, and while it is 0 append and the Point setter ignore
 * their input, so MaximumHistory has to be set first. setPoints, append and a lowered limit all
 * trim from the front, dropping the oldest points.
 */
using System;
using System.Collections.Generic;

namespace SolviZa
{
    public class GeoHistoryTrail : GeoMarker
    {
        protected uint maximumHistories;

        public GeoHistoryTrail()
            : base() // call base constructor
        {
            this.maximumHistories = 0;
        }

        public uint MaximumHistory
        {
            set
            {
                // Trims only when the limit drops below the old one and more points exist than the
                // new limit allows. For example, cutting 5 points to a limit of 3 gives first = 2,
                // and the loop copies indexes 2, 3 and 4.
                if (maximumHistories > value)
                {
                    List<GeoPoint> geoPoints = this.getPoints();
                    int first = geoPoints.Count - (Int32)value;

                    if (first > 0)
                    {
                        List<GeoPoint> newPts = new List<GeoPoint>();

                        for (uint i = value; i > 0; --i, ++first)
                        {
                            newPts.Add(geoPoints[first]);
                        }
                        base.setPoints(newPts);
                    }
                }
                this.maximumHistories = value;
            }
            get
            {
                return maximumHistories;
            }
        }
        public GeoPoint Point
        {
            set
            {
                if (maximumHistories > 0)
                    base.Point = value;
            }
        }
        public void setPoints(List<GeoPoint> points)
        {
            uint pointCount = (uint)points.Count;
            // Under the limit the list passes through untouched. Above it, only the last
            // maximumHistories entries are kept: a limit of 2 with 5 points copies indexes 3 and
            // 4.
            if (maximumHistories >= pointCount)
            {
                base.setPoints(points);
            }
            else
            {
                List<GeoPoint> newPoints = new List<GeoPoint>();
                uint newPointCount = maximumHistories;
                Int32 first = (Int32)(pointCount - newPointCount);
                for (uint i = 0; i < maximumHistories; ++i, ++first)
                {
                    newPoints.Add(points[first]);
                }
                base.setPoints(newPoints);
            }
        }

        public List<GeoPoint> getPoints()
        {
            return base.getPoints();
        }

        /* Appended to the end of GeoPoint databas - Always last element */
        public void append(GeoPoint point)
        {
            if (maximumHistories > 0)
            {
                List<GeoPoint> points = getPoints();
                points.Add(point);
                setPoints(points); // previous 0th element will be removed when the history size is reached to the maximum history size
            }
        }
    }
}
