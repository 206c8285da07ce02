/*
 * An abstract container that attaches screen primitives and screen groups. Each add records the
 * child through addDisplayObject and then links it natively with dvh. It also exposes the native
 * scale and orientation and finds the enclosing presentation.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
namespace SolviZa
{
  /// <remarks>
  /// represents the Base.PrimitiveGroup object
  /// </remarks>
  public abstract class PrimitiveGroup : SolviZa.Container
  {
    unsafe public void add(ScreenPrimitive primitive)
    {
      addDisplayObject(primitive);
      Module1.dvh(getNativeObject(), primitive.getNativeObject());
      GC.KeepAlive(this);
    }
    unsafe public void add(ScreenGroup container)
    {
      addDisplayObject(container);
      NorraRia.ScreenGroup* contian = container.getNativeObject();
      Module1.dvh(getNativeObject(), contian);
      GC.KeepAlive(this);
    }
    /// <summary>
    /// The walk starts at this group's parent, so the group itself is never returned. It climbs
    /// until isPresentation is true and returns null at the top of the chain.
    /// </summary>
    public SolviZa.Presentation ParentPresentation
    {
      get
      {
        SolviZa.Container currobjparent = this.Parent;
        while (currobjparent != null)
        {
          if (currobjparent.isPresentation())
          {
            GC.KeepAlive(this);
            return (SolviZa.Presentation)currobjparent;
          }
          currobjparent = currobjparent.Parent;
        }
        GC.KeepAlive(this);
        return null;
      }
    }

    unsafe public double Scale
    {
      get
      {
        double returnVal = Module1.dvi(getNativeObject());
        GC.KeepAlive(this);
        return returnVal;
      }
    }
    unsafe public SolviZa.Angle Orientation
    {
      set
      {
        // The angle is narrowed to float, so reading Orientation back can differ slightly from the
        // value set. A null value throws here.
        float radians = (float)(value.Radians);
        Module1.dvj(getNativeObject(), radians);
        GC.KeepAlive(this);
      }
      get
      {
        float radVal = Module1.dvk(getNativeObject());
        GC.KeepAlive(this);
        // Each read returns a new Angle built from the native float.
        return new SolviZa.Angle(radVal);
      }
    }
    unsafe public new NorraRia.PrimitiveGroup* getNativeObject()
    {
      return (NorraRia.PrimitiveGroup*)base.getNativeObject();
    }

    protected PrimitiveGroup()
    {}
  }
}
