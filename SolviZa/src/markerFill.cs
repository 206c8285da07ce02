/*
 * A fill style of the Marker type that keeps a managed ScreenMarker. Equality is decided natively
 * by dqx on the two native fills, not by comparing the markers. If the constructor body throws,
 * the object is disposed and the exception is rethrown.
 */
using System;
using System.Drawing.Design;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
namespace SolviZa
{
  /// <remarks>
  /// represents the Base.MarkerFill object
  /// </remarks>
  public class MarkerFill : SolviZa.FillStyle
  {
    public ScreenMarker Marker
    {
      get
      {
        return _ScreenMarker;
      }
    }
    unsafe public new NorraRia.MarkerFill* getNativeObject()
    {
      return (NorraRia.MarkerFill*)base.getNativeObject();
    }

    /// <summary>
    /// The casts to object stop this operator from calling itself. Two nulls are equal.
    /// </summary>
    unsafe public static bool operator ==(SolviZa.MarkerFill first, SolviZa.MarkerFill second)
    {
      if((object)first == null)
      {
        if((object)second == null)
          return true;
      }
      else if((object)second != null)
      {
        return Module1.dqx(((NorraRia.MarkerFill*)first.getNativeObject()), ((NorraRia.MarkerFill*)second.getNativeObject()));
      }
      return false;
    }
    unsafe public static bool operator !=(SolviZa.MarkerFill first, SolviZa.MarkerFill second)
    {
      return !(first == second);
    }
    public MarkerFill(SolviZa.ScreenMarker marker):
      base (SolviZa.FillStyle.FillStyleType.Marker)
    {
      try
      {
        _ScreenMarker = marker;
      }
      catch(Exception)
      {
        this.Dispose(true);
        throw;
      }
    }
    /// <summary>
    /// Nothing in this class passes this marker to the native fill; the constructor only stores it
    /// here.
    /// </summary>
    internal SolviZa.ScreenMarker _ScreenMarker;
  }
}
