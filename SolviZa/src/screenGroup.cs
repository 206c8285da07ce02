using System;
using System.Drawing.Design;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
namespace SolviZa
{
  /// <remarks>
  /// represents the Base.ScreenGroup object
  /// </remarks>
  public class ScreenGroup : SolviZa.PrimitiveGroup
  {
    unsafe public new NorraRia.ScreenGroup* getNativeObject()
    {
      return (NorraRia.ScreenGroup*)base.getNativeObject();
    }
    /// <summary>
    /// Replaces the wrapped peer with the given ScreenGroup pointer.
    /// </summary>
    unsafe public void setNativeObject(NorraRia.ScreenGroup* screenGroup)
    {
      base.setNativeObject((NorraRia.Object*)screenGroup);
    }

    /// <summary>
    /// Makes the protected base refresh callable from outside.
    /// </summary>
    /// <summary>The group's anchor on the screen.</summary>
    unsafe public virtual ScreenPoint Position
    {
      get { return NorraRia.Native.Get(getNativeObject(), "ScreenGroup.Position", new ScreenPoint()); }
      set { NorraRia.Native.Set(getNativeObject(), "ScreenGroup.Position", value); }
    }

    public void refreshList()
    {
      base.refreshList();
    }
  }
}
