/*
 * An abstract step between Primitive and the 2D primitives whose only work is to narrow the native
 * pointer, through a protected accessor.
 */
using System.Drawing.Design;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
namespace SolviZa
{
  /// <summary>
  /// represents the Base.Primitive2D object
  /// </summary>
  public abstract class Primitive2D : Primitive
  {
    unsafe protected new NorraRia.Primitive2D* getNativeObject()
    {
      return (NorraRia.Primitive2D*)base.getNativeObject();
    }

    protected Primitive2D()
    {}
  }
}
