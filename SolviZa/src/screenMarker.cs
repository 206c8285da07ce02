/*
 * A screen primitive drawn with a Symbol. Setting MarkerSymbol stores the symbol natively and
 * caches it, while getting it rereads the native symbol and wraps it again through
 * Symbol.getSymbol. SymbolSize treats uint.MaxValue from the native side as a special value.
 * Extent is a square centred on the anchor and sized from SymbolSize.
 */
using System;
using System.Drawing.Design;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
namespace SolviZa
{
  /// <summary>
  /// represents the Base.ScreenMarker object
  /// </summary>
  public class ScreenMarker : SolviZa.ScreenPrimitive
  {
    /// <remarks>
    /// Get/Set the symbol used to display the marker
    /// </remarks>
    unsafe public SolviZa.Symbol MarkerSymbol
    {
      set
      {
        // Null is ignored, and the previous symbol stays in place.
        if (value != null)
        {
          _symbol = value;
          // The cast selects the DisplayObject accessor, so fxm and fxn receive the base native
          // pointer.
          Module1.fxm(((DisplayObject)this).getNativeObject(), value.getNativeObject());
        }
        GC.KeepAlive(this);
      }
      get
      {
        NorraRia.Symbol* peerSymbol;
        peerSymbol = Module1.fxn(((DisplayObject)this).getNativeObject());
        if(peerSymbol != null)
          _symbol = Symbol.getSymbol(peerSymbol);
        else
          _symbol = null;
        return _symbol;
      }
    }
    unsafe public uint SymbolSize
    {
      get
      {
        // If fxp returns uint.MaxValue, that value is returned only when a native symbol exists.
        // With no symbol the result is 0, so uint.MaxValue never comes back without a symbol.
        if(Module1.fxp(((DisplayObject)this).getNativeObject()) != uint.MaxValue)
        {
          uint returnval = Module1.fxp(((DisplayObject)this).getNativeObject());
          GC.KeepAlive(this);
          return returnval;
        }
        else if(Module1.fxn(((DisplayObject)this).getNativeObject()) != null)
        {
          uint returnval = Module1.fxp(((DisplayObject)this).getNativeObject());
          GC.KeepAlive(this);
          return returnval;
        }
        else
        {
          GC.KeepAlive(this);
          return 0;
        }
      }
      set
      {
        Module1.fxo(((DisplayObject)this).getNativeObject(), value);
        GC.KeepAlive(this);
      }
    }
    /// <summary>The square the symbol covers around the marker's anchor.</summary>
    public override ScreenExtent Extent
    {
      // Integer division halves the size: a size of 15 gives half = 7 and the extent (-7,-7) to
      // (7,7). uint.MaxValue becomes -1 as an int, which gives half = 0.
      get { int half = (int)SymbolSize / 2; return new ScreenExtent(new ScreenPoint(-half, -half), new ScreenPoint(half, half)); }
    }
    unsafe public new NorraRia.ScreenMarker* getNativeObject()
    {
      return (NorraRia.ScreenMarker*)base.getNativeObject();
    }

    /// <summary>
    /// A cache that is overwritten by every read of MarkerSymbol.
    /// </summary>
    private SolviZa.Symbol _symbol;
  }
}
