/*
 * A mutable geodetic position with attitude: latitude, longitude, altitude and pitch, yaw, roll,
 * all zero by default. Equality compares the six values exactly, with no tolerance.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace VelvaTo.FlightManagement.Helpers
{
    public class Position : IEquatable<Position>
    {
        /// <summary>
        /// A single shared, mutable instance with every field at zero; changing its properties
        /// changes it for every code path that reads Position.Unknown.
        /// </summary>
        public static Position Unknown = new Position();

        public Position()
        {
            Latitude = 0;
            Longitude = 0;
            Altitude = 0;
            Pitch = 0;
            Yaw = 0;
            Roll = 0;
        }

        /// <summary>
        /// Copies the six values, so later changes to either instance do not affect the other.
        /// </summary>
        public Position(Position other)
        {
            Latitude = other.Latitude;
            Longitude = other.Longitude;
            Altitude = other.Altitude;
            Pitch = other.Pitch;
            Yaw = other.Yaw;
            Roll = other.Roll;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double Altitude { get; set; }

        public double Pitch { get; set; }

        public double Yaw { get; set; }

        public double Roll { get; set; }

        public override string ToString()
        {
            // Uses the current culture's number format; latitude 1.5, longitude 2 and the rest
            // zero print "(1.5,2,0,0,0,0)".
            return $"({Latitude},{Longitude},{Altitude},{Pitch},{Yaw},{Roll})";
        }

        public bool Equals([AllowNull] Position other)
        {
            // Position does not overload ==, so this is a reference null check.
            if (other == null)
                return false;

            if (this.Latitude != other.Latitude)
                return false;

            if (this.Longitude != other.Longitude)
                return false;

            if (this.Altitude != other.Altitude)
                return false;

            if (this.Pitch != other.Pitch)
                return false;

            if (this.Yaw != other.Yaw)
                return false;

            if (this.Roll != other.Roll)
                return false;

            return true;
        }
    }
}
