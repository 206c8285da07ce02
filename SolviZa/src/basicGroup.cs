/*
 * Each add overload first records the child in the managed list through addDisplayObject and then
 * attaches the child's native peer to this group with dsi. GC.KeepAlive keeps this wrapper
 * reachable until the native call has returned. A null argument is ignored by addDisplayObject but
 * then throws when its getNativeObject is read.
 */
using System;
using System.Drawing.Design;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
namespace SolviZa
{
  /// <remarks>
  /// represents the Base.BasicGroup object
  /// </remarks>
  public class BasicGroup : SolviZa.PrimitiveGroup
  {
    unsafe public void add(WorldGroup container)
    {
      addDisplayObject(container);
      Module1.dsi(getNativeObject(), container.getNativeObject());
      GC.KeepAlive(this);
    }
    unsafe public void add(SolviZa.WorldPrimitive primitive)
    {
      addDisplayObject(primitive);
      Module1.dsi(getNativeObject(), primitive.getNativeObject());
      GC.KeepAlive(this);
    }
    unsafe public void add(SolviZa.GeoGroup container)
    {
      addDisplayObject(container);
      Module1.dsi(getNativeObject(), container.getNativeObject());
      GC.KeepAlive(this);
    }
    unsafe public void add(SolviZa.GeoPrimitive primitive)
    {
      addDisplayObject(primitive);
      Module1.dsi(getNativeObject(), primitive.getNativeObject());
      GC.KeepAlive(this);
    }
    unsafe public void add(SolviZa.BasicGroup container)
    {
      addDisplayObject(container);
      // The native pointer of the child group is cast explicitly to NorraRia.BasicGroup* before it
      // is handed to dsi.
      NorraRia.BasicGroup* contian = (NorraRia.BasicGroup*)container.getNativeObject();
      Module1.dsi(getNativeObject(), contian);
      GC.KeepAlive(this);
    }
    /// <summary>
    /// Hides the base accessor and reinterprets the same pointer as NorraRia.BasicGroup*.
    /// </summary>
    unsafe public new NorraRia.BasicGroup* getNativeObject()
    {
      return (NorraRia.BasicGroup*)base.getNativeObject();
    }
  }
}
