/*
 * Wraps a native CGM picture, reporting its file name and whether a graphic extent is set, while
 * its Extent is always an empty ScreenExtent.
 */
using System;

namespace SolviZa
{
     unsafe public class ScreenCGM : ScreenPrimitive
    {
         unsafe public bool GraphicExtentIsSet
         {
             get
             {
                 bool rtn = Module1.fvb(getNativeObject());
                 GC.KeepAlive(this);
                 return rtn;
             }
         }

         unsafe public string FileName
         {
             get
             {
                 // The native char string is copied into a new managed string.
                 string rtn = new String(Module1.fvd(getNativeObject()));
                 GC.KeepAlive(this);
                 return rtn;
             }
         }

         /// <summary>A CGM picture has no extent until its graphic extent is set.</summary>
         public override ScreenExtent Extent
         {
             // A new default-constructed extent is built on each read, so callers may change it
             // freely.
             get { return new ScreenExtent(); }
         }
         unsafe public NorraRia.ScreenCGM* getNativeObject()
         {
             return (NorraRia.ScreenCGM*)((DisplayObject)this).getNativeObject();
         }

    }

    
}
