/*
 * A 2D world point whose X and Y are read-only WorldDistance values. Arithmetic works component by
 * component on meter values and always returns a new CartesianPoint. When the other operand is a
 * WorldPoint3D, its X pairs with X and its Z pairs with Y. Equality compares the coordinates
 * pairwise with WorldDistance equality, and two nulls are equal.
 */
using System.Drawing.Design;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
namespace SolviZa
{
  /// <remarks>
  /// represents the Base.WorldPoint object
  /// </remarks>
  public class WorldPoint
  {
    internal SolviZa.WorldDistance _x;
    internal SolviZa.WorldDistance _y;

    public SolviZa.WorldDistance X
    {
      get
      {
        return _x;
      }
    }
    public SolviZa.WorldDistance Y
    {
      get
      {
        return _y;
      }
    }
    /// <summary>
    /// Each coordinate starts as a fresh default WorldDistance.
    /// </summary>
    public WorldPoint()
    {
      _x = new SolviZa.WorldDistance();
      _y = new SolviZa.WorldDistance();
    }

    /// <summary>
    /// The 3D point's Y is ignored. For example, (1, 2) plus a 3D point with X = 3, Y = 9, Z = 4
    /// gives (4, 6). Neither operand is checked for null.
    /// </summary>
    public static WorldPoint operator+(WorldPoint first, WorldPoint3D second)
    {
      return new CartesianPoint(new WorldDistance(first._x._meterValue + second.X._meterValue),
		      new WorldDistance(first._y._meterValue + second.Z._meterValue));
    }
    public static WorldPoint operator+(WorldPoint first, WorldPoint second)
    {
      return new CartesianPoint(new WorldDistance(first._x._meterValue + second._x._meterValue),
		      new WorldDistance(first._y._meterValue + second._y._meterValue));
    }
    /// <summary>
    /// As with addition, the 3D point's Z is subtracted from Y and its Y is ignored.
    /// </summary>
    public static WorldPoint operator-(WorldPoint first, WorldPoint3D second)
    {
      return new CartesianPoint(new WorldDistance(first._x._meterValue - second.X._meterValue),
		      new WorldDistance(first._y._meterValue - second.Z._meterValue));
    }
    public static WorldPoint operator-(WorldPoint first, WorldPoint second)
    {
      return new CartesianPoint(new WorldDistance(first._x._meterValue - second._x._meterValue),
		      new WorldDistance(first._y._meterValue - second._y._meterValue));
    }
    /// <summary>
    /// Y is compared with the 3D point's Z, so the 3D point's Y never affects the result. The casts
    /// to object avoid recursive operator calls.
    /// </summary>
    public static bool  operator==(WorldPoint first, SolviZa.WorldPoint3D second)
    {
      if((object)first == null)
      {
        if((object)second == null)
          return true;
      }
      else if((object)second != null)
        return (first._x == second.X) &&
               (first._y == second.Z);
      return false;
    }
    /// <summary>
    /// The casts to object avoid recursion. Two nulls are equal, and a single null is unequal.
    /// </summary>
    public static bool  operator==(WorldPoint first, WorldPoint second)
    {
      if((object)first == null)
      {
        if((object)second == null)
          return true;
      }
      else if((object)second != null) 
        return (first._x == second._x) &&
               (first._y == second._y);
      return false;
    }
    public static bool operator!=(WorldPoint first, WorldPoint3D second)
    {
      return !(first == second);
    }
    public static bool operator!=(WorldPoint first, WorldPoint second)
    {
      return !(first == second);
    }
  }
}
