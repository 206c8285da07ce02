/*
 * A symbol of the SymbolScreenGroup type that is built around a native pointer passed to its
 * internal constructor. It links a screen group natively, reads and writes the symbol's ID string
 * through unmanaged memory, and reads its size.
 */
using System;
using System.Drawing.Design;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Runtime.InteropServices;
namespace SolviZa
{
  /// <remarks>
  /// represents the Base.ScreenGroupSymbol object
  /// </remarks>
  public class ScreenGroupSymbol : SolviZa.Symbol
  {
    unsafe internal ScreenGroupSymbol(NorraRia.ScreenGroupSymbol* screenGroupSymbol):
      base (SolviZa.Symbol.SymbolType.SymbolScreenGroup)
    {
      // If storing the native pointer throws, the object is disposed before the exception is
      // rethrown.
      try
      {
        setNativeObject(screenGroupSymbol);
      }
      catch(Exception)
      {
        this.Dispose(true);
        throw;
      }
    }
    unsafe public void setScreenGroup(SolviZa.ScreenGroup screenGroup)
    {
      // A null screenGroup throws here before any native call.
      NorraRia.ScreenGroup* nskScreenGroup = screenGroup.getNativeObject();
      Module1.drm((NorraRia.ScreenGroupSymbol*)(getNativeObject()), nskScreenGroup);
      GC.KeepAlive(this);
    }
    unsafe public string SymbolID
    {
      set
      {
        // The string is copied into an unmanaged ANSI buffer that is freed as soon as drn returns,
        // so the pointer is valid only for that call. A null value passes a null pointer.
        IntPtr tempstring = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(value);
        sbyte* tmp_sbyteptr = (sbyte*)tempstring.ToPointer();
        Module1.drn(getNativeObject(), tmp_sbyteptr);
        System.Runtime.InteropServices.Marshal.FreeHGlobal(tempstring);
        GC.KeepAlive(this);
      }
      get
      {
        sbyte* tmp_sbyteptr = Module1.dro(getNativeObject());
        // Copies the native characters up to the terminating zero into a managed string.
        string ret_val = new string(tmp_sbyteptr);
        GC.KeepAlive(this);
        return ret_val;
      }
    }
    unsafe public uint SymbolSize
    {
      get
      {
        uint ret_val = Module1.drq(getNativeObject());
        GC.KeepAlive(this);
        return ret_val;
      }
    }
    unsafe public new NorraRia.ScreenGroupSymbol* getNativeObject()
    {
      return (NorraRia.ScreenGroupSymbol*)base.getNativeObject();
    }
    unsafe public void setNativeObject(NorraRia.ScreenGroupSymbol* screenGroupSymbol)
    {
      base.setNativeObject((NorraRia.Object*)screenGroupSymbol);
    }
  }
}
