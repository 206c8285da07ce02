/*
 * Draws a velocity as a two-point world line from the Cartesian origin, with a length proportional
 * to speed in meters. update scales the speed by TimeInterval, divides by RatioSpeed, and
 * multiplies that count by RatioDistance in meters. Setting either ratio resets TimeInterval to 1,
 * so the interval has to be set after them.
 */
using System;
using System.Collections.Generic;

namespace SolviZa
{
    public class WorldVelocityVector : WorldPolyline
    {
        protected WorldDistance _unitDistance;
        protected Speed _unitSpeed;
        protected Int64 _timeInterval;

        public WorldVelocityVector()
        {
            bool error = false;
            try
            {
                _unitDistance = new Meter(1.0);
                _unitSpeed = new MetersPerSecond(1.0);
                _timeInterval = 1;
                   List<WorldPoint> points = new List<WorldPoint>();
                points.Add(new CartesianPoint());
                points.Add(new CartesianPoint());
                this.setPoints(points);
                // error becomes true only once the two-point line is set. If an earlier step
                // throws, finally disposes the object and the exception continues.
                error = true;
            }
            finally
            {
                if (!error)
                {
                    this.Dispose(true);
                }

            }
        }

        public Speed RatioSpeed
        {
            set
            {
                this._unitSpeed = value;
                this._timeInterval = 1;
            }
            get
            {
                return this._unitSpeed;
            }
        }

        public WorldDistance RatioDistance
        {
            set
            {
                this._unitDistance = value;
                this._timeInterval = 1;
            }
            get
            {
                return this._unitDistance;
            }
        }

        public Int64 TimeInterval
        {
            set
            {
                this._timeInterval = value;
            }
            get
            {
                return this._timeInterval;
            }
        }

        public void update(SolviZa.Azimuth heading, SolviZa.Speed speed)
        {
            var distanceTravelled = speed.MetersPerSecondValue * this._timeInterval;

            var unitCount = distanceTravelled / this._unitSpeed.MetersPerSecondValue;

            var lengthInMeters = this._unitDistance.MeterValue * unitCount;

            WorldDistance someD = new Meter(lengthInMeters);

            var sinHeading = Math.Sin(heading.AngleValue.Radians);
            var cosHeading = Math.Cos(heading.AngleValue.Radians);

            // Unlike the screen vector, y is cos · length without negation, so a heading of 0
            // points along positive y. Both components are truncated to whole meters. For example,
            // 1 m per 1 m/s, interval 10 and speed 2.5 m/s give 25 m, and a heading of π/6 gives x
            // = 12.5, truncated to 12, and y ≈ 21.65, truncated to 21.
            var newX = (Int32)(sinHeading * someD.MeterValue);
            var newY = (Int32)(cosHeading * someD.MeterValue);

            List<WorldPoint> tuple = new List<WorldPoint>();
            tuple.Add(new CartesianPoint());
            tuple.Add(new CartesianPoint(new Meter(newX), new Meter(newY)));

            //overwrites previous second coordinate
            this.setPoints(tuple);
        }
    }

}
