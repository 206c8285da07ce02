/*
 * Draws a velocity as a two-point screen line from the origin, with a length proportional to
 * speed. update scales the speed by TimeInterval and divides by RatioSpeed to get a count of
 * RatioDistance units, then points the tip along the heading. Setting either ratio resets
 * TimeInterval to 1, so TimeInterval has to be set after the ratios.
 */
using System;
using System.Collections.Generic;

namespace SolviZa
{
    public class ScreenVelocityVector : ScreenPolyline
    {
        protected ScreenDistance _unitDistance;
        protected Speed _unitSpeed;
        protected Int64 _timeInterval;

        public ScreenVelocityVector()
        {
            bool error = false;
            try
            {
                _unitDistance = new ScreenDistance(1);
                _unitSpeed = new MetersPerSecond(1.0);
                _timeInterval = 1;
                List<ScreenPoint> points = new List<ScreenPoint>();
                points.Add(new ScreenPoint());
                points.Add(new ScreenPoint());
                this.setPoints(points);
                // error becomes true only once the two-point line is set. If an earlier step
                // throws, finally disposes the object and the exception continues.
                error = true;
            }
            finally
            {
                if(!error)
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

        public ScreenDistance RatioDistance 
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
      
        public long TimeInterval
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

            ScreenDistance someD = this._unitDistance * unitCount;

            var sinHeading = Math.Sin(heading.AngleValue.Radians);
            var cosHeading = Math.Cos(heading.AngleValue.Radians);

            // The tip is (sin · length, -cos · length), truncated toward zero, so a heading of 0
            // points toward negative y. For example, 10 px per 1 m/s, interval 1 and speed 5 m/s
            // give unitCount 5 and length 50 px, and heading 0 puts the tip at (0, -50).
            var newX = (Int32)(sinHeading * someD.PixelValue);
            var newY = (Int32)(cosHeading * -someD.PixelValue);

            List<ScreenPoint> tuple = new List<ScreenPoint>();
            tuple.Add(new ScreenPoint());
            tuple.Add(new ScreenPoint(newX, newY));

            //overwrites previous second coordinate
            this.setPoints(tuple);
        }
    }

}
