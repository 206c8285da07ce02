using System;
using System.Drawing.Design;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
namespace SolviZa
{
  /// <summary>
  /// represents the Base.Primitive object
  /// </summary>
  public abstract class Primitive : DisplayObject
  {
    /// <summary>
    /// Sets or gets the object's drawing color
    /// </summary>
    unsafe public Color PrimitiveColor
    {
      // Passing a DynamicColor keeps a reference to it and links its native peer, so the engine
      // can follow later changes to that color. Any other Color is sent once as a fixed RGBA value
      // and clears the stored dynamic color.
      set
      {
        if (value.GetType() == typeof(SolviZa.DynamicColor))
        {
          _dynamicColor = (SolviZa.DynamicColor)value;          
          Module1.fuh(getNativeObject(), _dynamicColor.internalPeer.getNativeObject());
        }
        else
        {
          _dynamicColor = null;
          Module1.fuh(getNativeObject(), value.RGBA, NorraRia.Color.ColorFormat.RGBAHex);
        }
        // Keeps this wrapper alive until the native call returns, so a finalizer cannot release
        // the peer while the raw pointer is still in use.
        GC.KeepAlive(this);
      }
      get
      {
        // A stored dynamic color is returned as the same instance that was set, not read back from
        // the engine. A plain color is read back as a new Color on each get.
        if (_dynamicColor != null)
        {
          GC.KeepAlive(this);
          return _dynamicColor;
        }
        else
        {
          uint primColor = Module1.fui(getNativeObject(), NorraRia.Color.ColorFormat.RGBAHex);
          GC.KeepAlive(this);
          return new Color(primColor);

        }
      }
    }

    /// <summary>
    /// Sets or gets the object's outline fade.
    /// </summary>
    unsafe public float PrimitiveOutlineFade
    {
      get
      {
        float temp = Module1.fuk(getNativeObject());
        GC.KeepAlive(this);
        return temp;
      }
      set
      {
        Module1.fuj(getNativeObject(), value);
        GC.KeepAlive(this);
      }
    }
    /// <summary>
    /// Gets the object's outline color.
    /// </summary>
    unsafe public Color PrimitiveOutlineColor
    {
      get
      {
        if (_dynamicOutlineColor != null)
        {
          GC.KeepAlive(this);
          return _dynamicOutlineColor;
        }
        else
        {
          // The engine returns null when no outline color is set. The property then returns null
          // and does not return a default color.
          NorraRia.Color* colorptr;
          if ((colorptr = Module1.fum(getNativeObject())) != null)
          {
            Color returnval = new Color(Module1.dpv(colorptr, NorraRia.Color.ColorFormat.RGBAHex));
            GC.KeepAlive(this);
            return returnval;
          }
          else
          {
            GC.KeepAlive(this);
            return null;
          }
        }
      }
      set
      {
        // A DynamicColor is linked through its native peer; any other colour is copied.
        _dynamicOutlineColor = value as SolviZa.DynamicColor;
        NorraRia.Native.SetPtr(getNativeObject(), "Primitive.PrimitiveOutlineColor", _dynamicOutlineColor != null ? _dynamicOutlineColor.internalPeer.getNativeObject() : NorraRia.Color.Create(value.RGBA));
        GC.KeepAlive(this);
      }
    }
    /// <summary>
    /// Returns the peer Object class
    /// </summary>
    /// <returns>Pointer to the Object class
    /// </returns>
    unsafe public new NorraRia.Primitive* getNativeObject()
    {
      return (NorraRia.Primitive*)base.getNativeObject();
    }
    /// <summary>
    /// Object's dynamic color.
    /// </summary>
    protected SolviZa.DynamicColor _dynamicColor;
    /// <summary>
    /// Object's dynamic outline color.
    /// </summary>
    protected SolviZa.DynamicColor _dynamicOutlineColor;
  }
}
