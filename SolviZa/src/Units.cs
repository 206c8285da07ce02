/*
 * Holds distances and speeds as small classes, each storing one quantity in a fixed unit: meters,
 * pixels or meters per second. Unit subclasses only convert by a constant on the way in and out.
 * Every subclass writes the same base field, so equality and hashing compare base-unit values
 * across units. Arithmetic operators return the base class, not the unit subclass.
 */
using System;

namespace SolviZa
{
    /// <summary>
    /// A distance in the world, held in meters. The unit classes below only change the unit their
    /// own value property reads and writes.
    /// </summary>
    public class WorldDistance
    {
        /// <summary>
        /// Every unit subclass reads and writes this one field, so a Foot and a Meter of the same
        /// length hold the same number.
        /// </summary>
        internal double _meterValue;

        public WorldDistance() { }
        public WorldDistance(double meters) { _meterValue = meters; }
        public WorldDistance(WorldDistance source) { _meterValue = source._meterValue; }

        public double MeterValue { get { return _meterValue; } init { _meterValue = value; } }

        public static bool operator ==(WorldDistance first, WorldDistance second)
        {
            // Two nulls are equal and one null is unequal. Otherwise the meter values are compared
            // exactly as doubles, so new Meter(0.3048) == new Foot(1) holds.
            if ((object)first == null) return (object)second == null;
            return (object)second != null && first._meterValue == second._meterValue;
        }
        public static bool operator !=(WorldDistance first, WorldDistance second) { return !(first == second); }
        /// <summary>
        /// The result is always a plain WorldDistance, whatever unit subclass the operand was.
        /// </summary>
        public static WorldDistance operator /(WorldDistance source, double x) { return new WorldDistance(source._meterValue / x); }
        public static WorldDistance operator *(WorldDistance source, double x) { return new WorldDistance(source._meterValue * x); }
        public override bool Equals(object obj) { return obj is WorldDistance d && this == d; }
        /// <summary>
        /// Hashes the same field that equality compares, so equal distances in different units hash
        /// alike.
        /// </summary>
        public override int GetHashCode() { return _meterValue.GetHashCode(); }
    }

    public class Meter : WorldDistance
    {
        public Meter() { }
        public Meter(double meters) : base(meters) { }
        public Meter(WorldDistance source) : base(source) { }
    }

    public class Foot : WorldDistance
    {
        private const double MetersPerFoot = 0.3048;
        public Foot() { }
        /// <summary>
        /// One foot is stored as 0.3048 meters; FootValue divides by the same constant to read it
        /// back.
        /// </summary>
        public Foot(double feet) : base(feet * MetersPerFoot) { }
        public double FootValue { get { return _meterValue / MetersPerFoot; } init { _meterValue = value * MetersPerFoot; } }
    }

    public class NauticalMile : WorldDistance
    {
        private const double MetersPerNauticalMile = 1852.0;
        public NauticalMile() { }
        /// <summary>
        /// Setting NauticalMileValue to 2 stores 3704 meters.
        /// </summary>
        public double NauticalMileValue { get { return _meterValue / MetersPerNauticalMile; } init { _meterValue = value * MetersPerNauticalMile; } }
    }

    public class Mile : WorldDistance
    {
        private const double MetersPerMile = 1609.344;
        public Mile() { }
        /// <summary>
        /// Setting MileValue to 1 stores 1609.344 meters.
        /// </summary>
        public double MileValue { get { return _meterValue / MetersPerMile; } init { _meterValue = value * MetersPerMile; } }
    }

    /// <summary>A distance on the screen in pixels.</summary>
    public class ScreenDistance
    {
        internal int _pixelValue;

        public ScreenDistance() { }
        public ScreenDistance(int pixels) { _pixelValue = pixels; }

        public int PixelValue { get { return _pixelValue; } set { _pixelValue = value; } }

        /// <summary>
        /// Null-safe like WorldDistance, but the ordering and arithmetic operators below read both
        /// operands' fields directly, so they throw NullReferenceException if either operand is
        /// null.
        /// </summary>
        public static bool operator ==(ScreenDistance first, ScreenDistance second)
        {
            if ((object)first == null) return (object)second == null;
            return (object)second != null && first._pixelValue == second._pixelValue;
        }
        public static bool operator !=(ScreenDistance first, ScreenDistance second) { return !(first == second); }
        public static bool operator <=(ScreenDistance first, ScreenDistance second) { return first._pixelValue <= second._pixelValue; }
        public static bool operator >=(ScreenDistance first, ScreenDistance second) { return first._pixelValue >= second._pixelValue; }
        public static bool operator <(ScreenDistance first, ScreenDistance second) { return first._pixelValue < second._pixelValue; }
        public static bool operator >(ScreenDistance first, ScreenDistance second) { return first._pixelValue > second._pixelValue; }
        public static ScreenDistance operator +(ScreenDistance first, ScreenDistance second) { return new ScreenDistance(first._pixelValue + second._pixelValue); }
        public static ScreenDistance operator -(ScreenDistance first, ScreenDistance second) { return new ScreenDistance(first._pixelValue - second._pixelValue); }
        public static ScreenDistance operator *(ScreenDistance source, int x) { return new ScreenDistance(source._pixelValue * x); }
        /// <summary>
        /// Casting to int truncates toward zero: 7 × 0.5 gives 3 and −7 × 0.5 gives −3.
        /// </summary>
        public static ScreenDistance operator *(ScreenDistance source, double x) { return new ScreenDistance((int)(source._pixelValue * x)); }
        /// <summary>
        /// Integer division truncates as well, so 7 / 2 gives 3; dividing by zero throws
        /// DivideByZeroException.
        /// </summary>
        public static ScreenDistance operator /(ScreenDistance source, int x) { return new ScreenDistance(source._pixelValue / x); }
        public override bool Equals(object obj) { return obj is ScreenDistance d && this == d; }
        /// <summary>
        /// The pixel count is its own hash, matching the field that equality compares.
        /// </summary>
        public override int GetHashCode() { return _pixelValue; }
    }

    /// <summary>A speed, held in meters per second.</summary>
    public class Speed
    {
        internal double _metersPerSecondValue;

        public Speed() { }
        public Speed(double metersPerSecond) { _metersPerSecondValue = metersPerSecond; }

        public double MetersPerSecondValue { get { return _metersPerSecondValue; } set { _metersPerSecondValue = value; } }

        public static bool operator ==(Speed first, Speed second)
        {
            // Same null rules as WorldDistance, comparing meters per second exactly.
            if ((object)first == null) return (object)second == null;
            return (object)second != null && first._metersPerSecondValue == second._metersPerSecondValue;
        }
        public static bool operator !=(Speed first, Speed second) { return !(first == second); }
        public override bool Equals(object obj) { return obj is Speed s && this == s; }
        public override int GetHashCode() { return _metersPerSecondValue.GetHashCode(); }
    }

    public class MetersPerSecond : Speed
    {
        public MetersPerSecond() { }
        public MetersPerSecond(double metersPerSecond) : base(metersPerSecond) { }
        public MetersPerSecond(Speed source) : base(source._metersPerSecondValue) { }
    }

    public class Knots : Speed
    {
        private const double MetersPerSecondPerKnot = 1852.0 / 3600.0;
        public Knots() { }
        public Knots(double knots) : base(knots * MetersPerSecondPerKnot) { }
        /// <summary>
        /// Copies the stored meters per second, so KnotsValue then reads the same speed in knots.
        /// </summary>
        public Knots(Speed source) : base(source._metersPerSecondValue) { }
        /// <summary>
        /// One knot is 1852 meters per hour, which is 1852 / 3600, about 0.514 meters per second;
        /// setting KnotsValue to 10 stores about 5.14.
        /// </summary>
        public double KnotsValue { get { return _metersPerSecondValue / MetersPerSecondPerKnot; } init { _metersPerSecondValue = value * MetersPerSecondPerKnot; } }
    }

    public class KilometersPerHour : Speed
    {
        public KilometersPerHour() { }
        /// <summary>
        /// Dividing by 3.6 turns km/h into m/s, so 36 km/h is stored as 10.
        /// </summary>
        public double KilometersPerHourValue { get { return _metersPerSecondValue * 3.6; } init { _metersPerSecondValue = value / 3.6; } }
    }

    public class MilesPerHour : Speed
    {
        private const double MetersPerSecondPerMph = 1609.344 / 3600.0;
        public MilesPerHour() { }
        /// <summary>
        /// One mile per hour is 1609.344 / 3600 = 0.44704 meters per second.
        /// </summary>
        public double MilesPerHourValue { get { return _metersPerSecondValue / MetersPerSecondPerMph; } init { _metersPerSecondValue = value * MetersPerSecondPerMph; } }
    }
}
