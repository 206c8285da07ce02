/*
 * A line style of the Marker type that keeps a managed ScreenMarker. Equality is decided natively
 * by dqz on the two native lines, not by comparing the markers. If the constructor body throws,
 * the object is disposed and the exception is rethrown.
 */
using System;
using System.Drawing.Design;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
namespace SolviZa
{
  /// <remarks>
  /// represents the Base.MarkerLine object
  /// </remarks>
  public class MarkerLine : SolviZa.LineStyle
  {
    public ScreenMarker Marker
    {
      get
      {
        return _ScreenMarker;
      }
    }
    unsafe public new NorraRia.MarkerLine* getNativeObject()
    {
      return (NorraRia.MarkerLine*)base.getNativeObject();
    }

    /// <summary>
    /// The casts to object stop this operator from calling itself. Two nulls are equal.
    /// </summary>
    unsafe public static bool operator ==(SolviZa.MarkerLine first, SolviZa.MarkerLine second)
    {
      if((object)first == null)
      {
        if((object)second == null)
          return true;
      }
      else if((object)second != null)
      {
        return Module1.dqz(((NorraRia.MarkerLine*)first.getNativeObject()), ((NorraRia.MarkerLine*)second.getNativeObject()));
      }
      return false;
    }
    unsafe public static bool operator !=(SolviZa.MarkerLine first, SolviZa.MarkerLine second)
    {
      return !(first == second);
    }
    public MarkerLine(SolviZa.ScreenMarker marker):
      base (SolviZa.LineStyle.LineStyleType.Marker)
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
    /// Nothing in this class passes this marker to the native line; the constructor only stores it
    /// here.
    /// </summary>
    internal SolviZa.ScreenMarker _ScreenMarker;
  }
}
