using System;
using System.Drawing.Design;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
namespace SolviZa
{
	/// <remarks>
	/// represents the Base.DegreeAngle
	/// </remarks>
	public class DegreeAngle : SolviZa.Angle
	{
    /// <summary>
    /// Initializes a new <see cref="DegreeAngle"/> a a value of 0 degrees
    /// </summary>
    internal DegreeAngle()
		{}

    /// <summary>
    /// Initializes a new <see cref="DegreeAngle"/> from <paramref name="degrees"/> degrees
    /// </summary>
    /// <param name="degrees">the new angle, in degrees</param>
		public DegreeAngle(double degrees):
      base ( degrees * (Math.PI / 180) )
		{}
	}
}
