/*
 * Holds one planned flight line: its ID, height, speed limit and ordered captures, plus geometry
 * derived from the capture positions. Ground track and capture margin are computed on first
 * request and cached, so Captures should be filled and ordered (ValidateCapturesOrder) before they
 * are read. Reversed only changes which end the flight-order getters return, never the list order.
 * FlightLineId orders lines by Id and then SegmentId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelvaTo.FlightManagement.Helpers;
using VelvaTo.Utils;
using iXFlight.FlightManagement.Common.PositionedModels.CaptureModel;

namespace iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel
{
    /// <summary>
    /// Desired line values
    /// Wraps line values
    /// </summary>
    sealed class FlightLine
    {
        #region Members

        public FlightLineId ID { get; set; }

        public Int32 UniqueID { get; set; }

        public Double Height { get; set; }

        public Double MaxSpeed { get; set; }

        public Boolean Reversed { get; private set; }

        /// <summary>
        /// Helper property.
        /// </summary>
        public Boolean IsSelected { get; set; }

        public List<Capture> Captures { get; set; }

        public VelvaTo.FlightManagement.Helpers.Position ExtensionToStart { get; private set; } = VelvaTo.FlightManagement.Helpers.Position.Unknown;
        public VelvaTo.FlightManagement.Helpers.Position ExtensionFromEnd { get; private set; } = VelvaTo.FlightManagement.Helpers.Position.Unknown;

        /// <summary>
        /// helper variables for calculations
        /// </summary>
        private double _groundTrack = Double.NaN;
        /// <summary>
        /// NaN marks "not yet computed" for this field and _groundTrack; once a value is stored it
        /// is returned unchanged, even if Captures is edited later.
        /// </summary>
        private double _captureMargin = Double.NaN;

        #endregion Members
        public FlightLine()
        {
            ID = FlightLineId.Default;
            UniqueID = -1;
            Height = -1;
            Captures = new List<Capture>();
            MaxSpeed = -1;
            Reversed = false;
            IsSelected = false;
        }

        /// <summary>
        /// Calculates and returns line's extended start and end points
        /// </summary>
        /// <param name="meters"></param>
        /// <param name="toStart"></param>
        /// <param name="fromEnd"></param>
        public void GetExtendedPoints(double meters, ref Position toStart, ref Position fromEnd)
        {
            if (Captures.Count == 0)
                return;

            double directionToStart, directionFromEnd;

            if (Captures.Count > 1)
            {
                directionToStart = MathExtended.CalculateBearing(Captures[1].PlannedPosition, Captures[0].PlannedPosition);
                directionFromEnd = MathExtended.CalculateBearing(Captures[Captures.Count - 2].PlannedPosition, Captures[Captures.Count - 1].PlannedPosition);
            }
            else
            {
                // Adding 180 modulo 360 turns a bearing around; a track of 270 gives 90.
                directionToStart = (this.GetGroundTrack() + 180) % 360;
                directionFromEnd = this.GetGroundTrack();
            }

            toStart = MathExtended.CalculatePointWithDisplacement(Captures[0].PlannedPosition, directionToStart, meters);
            fromEnd = MathExtended.CalculatePointWithDisplacement(Captures[Captures.Count - 1].PlannedPosition, directionFromEnd, meters);

            ExtensionToStart = toStart;
            ExtensionFromEnd = fromEnd;

            return;
        }
        
        /// <summary>
        /// Calculates the ground track bearing from the first to the last capture.
        /// </summary>
        /// <returns></returns>
        public Double GetGroundTrack()
        {
            // Needs at least two captures; with fewer it returns -1 without caching, so a later
            // call after captures are added still computes the bearing from the first to the last
            // planned position.
            if (Double.IsNaN(_groundTrack))
            {
                if (this.Captures == null || this.Captures.Count < 2)
                    return -1;

                _groundTrack = VelvaTo.Utils.MathExtended.CalculateBearing(this.GetFirstCapturePosition(), this.GetLastCapturePosition());
            }

            return _groundTrack;
        }

        /// <summary>
        /// Calculates the distance between first and second capture
        /// </summary>
        /// <returns></returns>
        public Double GetCaptureMargin()
        {
            // Measured only between the first two captures; fewer than two give -1, which is not
            // cached.
            if (Double.IsNaN(_captureMargin))
            {
                if (this.Captures == null || this.Captures.Count < 2)
                    return -1;

                _captureMargin = VelvaTo.Utils.MathExtended.FindDistanceBetweenPositions(Captures[0].PlannedPosition, Captures[1].PlannedPosition);
            }

            return _captureMargin;
        }

        public Capture GetFirstCaptureInFlightOrder()
        {
            // When Reversed, the flight starts at the last list element; on an empty list the
            // index is -1 or 0 and the indexer throws.
            var index = (Reversed) ? Captures.Count - 1 : 0;
            return Captures[index];
        }

        public Capture GetLastCaptureInFlightOrder()
        {
            var index = (Reversed) ? 0 : Captures.Count - 1;
            return Captures[index];
        }

        /// <summary>
        /// Reverses the capture order regarding to flight direction.
        /// What was a start will become end and vice versa.
        /// </summary>
        public void ReverseCaptureNumbers()
        {
            this.Reversed = !this.Reversed;
        }

        public Boolean IsLineCompleted()
        {
            // Completed when no capture is in a state other than Captured or CapturedPreviously;
            // an empty line counts as completed.
            return this.Captures.Count(c => (c.State != CaptureState.Captured && c.State != CaptureState.CapturedPreviously)) == 0;
        }

        public void ValidateCapturesOrder()
        {
            // Reverse the capture order if last one is less than first one.
            if (Captures.Count > 1 && Captures.First().OriginalIndex > Captures.Last().OriginalIndex)
            {
                // Runs only when the first index exceeds the last, so 5,4,3 becomes 3,4,5; a list
                // such as 1,3,2, whose ends are already in order, is left as is.
                var sortedList = Captures.OrderBy(cap => cap.OriginalIndex);
                Captures = sortedList.ToList();
            }
        }

        public Position GetFirstCapturePosition()
        {
            return Captures.First().PlannedPosition;
        }

        public Position GetLastCapturePosition()
        {
            return Captures.Last().PlannedPosition;
        }
        public FlightLine Clone()
        {
            // MemberwiseClone copies every field, including ID, Reversed and the extension points.
            // The list is then replaced with a new one holding the same elements, so adding or
            // removing captures on either copy leaves the other's list alone.
            FlightLine line = this.MemberwiseClone() as FlightLine;
            line.Captures = new List<Capture>(this.Captures);
            // Computing through this line also fills its own cache; with fewer than two captures,
            // the clone stores -1 in both fields and will not recompute them later.
            line._groundTrack = this.GetGroundTrack();
            line._captureMargin = this.GetCaptureMargin();
            return line;
        }
    }

    public struct FlightLineId: IComparable
    {
        #region implementation of IComparable
        /// <summary>
        /// Orders by Id, then SegmentId; anything that is not a FlightLineId, including null,
        /// throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (!(obj is FlightLineId)) throw new ArgumentException("Object is not a FlightLineId.", nameof(obj));

            FlightLineId rhs = (FlightLineId)obj;

            var retVal = this.Id.CompareTo(rhs.Id);

            if (retVal == 0)
            {
                retVal = this.SegmentId.CompareTo(rhs.SegmentId);
            }

            return retVal;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is FlightLineId)) return false;

            FlightLineId rhs = (FlightLineId)obj;
            return this == rhs;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            // A segment of 0 or below prints the bare Id: Id 7 with segment 2 gives "7.2", and
            // with segment 0 gives "7".
            if (SegmentId > 0)
            {
                return $"{Id}.{SegmentId}";
            }
            else
            {
                return $"{Id}";
            }
        }
        #endregion

        #region operators
        public static bool operator ==(FlightLineId lhs, FlightLineId rhs)
        {
            return lhs.Id == rhs.Id && lhs.SegmentId == rhs.SegmentId;
        }

        public static bool operator !=(FlightLineId lhs, FlightLineId rhs)
        {
            return !(lhs == rhs);
        }

        public static bool operator >(FlightLineId lhs, FlightLineId rhs)
        {
            if (lhs.Id != rhs.Id)
            {
                return lhs.Id > rhs.Id;
            }

            return lhs.SegmentId > rhs.SegmentId;
        }

        public static bool operator <(FlightLineId lhs, FlightLineId rhs)
        {
            if (lhs.Id != rhs.Id)
            {
                return lhs.Id < rhs.Id;
            }

            return lhs.SegmentId < rhs.SegmentId;
        }
        #endregion

        /// <summary>
        /// Default is the zero struct (Id 0, segment 0) and is what new FlightLines get; Unknown
        /// has Id -1, so the two are not equal.
        /// </summary>
        public static readonly FlightLineId Default = new FlightLineId();
        public static readonly FlightLineId Unknown = new FlightLineId(UNKNOWN_ID);

        public FlightLineId(int id, int segmentId = 0)
        {
            Id = id;
            SegmentId = segmentId;
        }

        public int Id { get; set; }

        public int SegmentId { get; set; }

        private const int UNKNOWN_ID = -1;
    }
}
