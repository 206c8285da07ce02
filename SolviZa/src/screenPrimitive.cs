using System.Drawing.Design;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
namespace SolviZa
{
  /// <remarks>
  /// represents the Base.ScreenPrimitive object
  /// </remarks>
  public abstract class ScreenPrimitive : Primitive2D
  {
    /// <summary>
    /// Casts the base peer pointer. The result is valid only while this wrapper is kept alive.
    /// </summary>
    unsafe public new NorraRia.ScreenPrimitive* getNativeObject()
    {
      return (NorraRia.ScreenPrimitive*)base.getNativeObject();
    }
    /// <summary>
    /// Returns the current bounding extent of the ScreenPrimitive. 
    /// </summary>
    abstract public ScreenExtent Extent
    {
	    // Derived types supply the extent of their own peer.
	    get ;
    }
  }
}
