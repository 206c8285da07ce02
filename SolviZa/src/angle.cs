/*
 * Holds an angle as a single radian value and converts it to degrees on every Degrees get and set.
 * For example, π/2 radians reads back as 90 degrees, and setting 180 degrees stores π. Arithmetic
 * operators always build a new Angle and return null when any operand is null. Ordering operators
 * return false when either side is null, even when both are.
 */
using System;
using System.Drawing.Design;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
namespace SolviZa
{
	/// <remarks>
	/// represents the Base.Angle
	/// </remarks>
	public class Angle
	{
		internal double _radianValue;

		/// <summary>
		/// The radian value is copied once from the native angle, and no link to that native angle
		/// is kept afterwards.
		/// </summary>
		unsafe internal Angle(NorraRia.Angle* nativeAngle)
		{
			_radianValue=Module1.edz(nativeAngle);
		}

		unsafe public double Radians
		{
			get
			{
				return _radianValue;
			}
			set
			{
				_radianValue=value;
			}
		}

		public double Degrees
		{
      get
      {
        return ( _radianValue * (180 / Math.PI) );
      }
      set
      {
        _radianValue = (value * (Math.PI / 180) );
      }
		}

		public Angle(double radians)
		{
			_radianValue=radians;
		}
		public Angle()
		{
			_radianValue=0;
		}
		public static SolviZa.Angle operator+(SolviZa.Angle first, SolviZa.Angle second)
		{
		  if((first != null) && (second != null))
			return new SolviZa.Angle(first._radianValue + second._radianValue);
		  return null;
		}
		public static SolviZa.Angle operator-(SolviZa.Angle source)
		{
		  if(source != null)
		  return new SolviZa.Angle( -(source._radianValue));
		  return null;
		}
		public static SolviZa.Angle operator-(SolviZa.Angle first, SolviZa.Angle second)
		{
		  if((first != null) && (second != null))
			return new SolviZa.Angle(first._radianValue - second._radianValue);
		  return null;
		}
		public static SolviZa.Angle operator*(SolviZa.Angle  source, double x)
		{
      if (source == null)
        return null;
			return new SolviZa.Angle(source._radianValue * x);
		}
		public static SolviZa.Angle operator/(SolviZa.Angle  source, double x)
		{
      if (source == null)
        return null;
			return new SolviZa.Angle(source._radianValue / x);
		}
		/// <summary>
		/// The casts to object stop this operator from calling itself. Two nulls are equal, and
		/// non-null angles must match exactly as doubles.
		/// </summary>
		public static bool operator==(SolviZa.Angle first, SolviZa.Angle second)
		{
			if((object)first == null)
			{
				if((object)second == null)
					return true;
			}
			else if((object)second != null)
				return (first._radianValue == second._radianValue);

			return false;
		}
		public static bool operator!=(SolviZa.Angle first, SolviZa.Angle second)
		{
			// Because this defers to ==, two nulls are not unequal, while a null and a non-null
			// angle are.
			return !(first == second);
		}
		public static bool operator<(SolviZa.Angle first, SolviZa.Angle second)
		{
			if((first != null) && (second != null))
			   return first._radianValue < second._radianValue;
			return false;
		}
		public static bool operator>(SolviZa.Angle first, SolviZa.Angle second)
		{
			if((first != null) && (second != null))
				return first._radianValue > second._radianValue;
			return false;
		}	
		/// <summary>
		/// Unlike ==, this returns false for two null angles.
		/// </summary>
		public static bool operator<=(SolviZa.Angle first, SolviZa.Angle second)
		{
			if((first != null) && (second != null))
			   return first._radianValue <= second._radianValue;
			return false;
		}
		public static bool operator>=(SolviZa.Angle first, SolviZa.Angle second)
		{
			if((first != null) && (second != null))
				return first._radianValue >= second._radianValue;
			return false;
		}
  }
}
