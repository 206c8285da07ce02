/*
 * Wraps a native video primitive, forwarding size, intensity, alpha, color key and
 * premultiplied-alpha settings to Module1 functions, with GC.KeepAlive(this) after each call. The
 * only managed state is currentProjector, the Camera3D last assigned to Projector.
 */
using System;

namespace SolviZa
{
     unsafe public class GeoVideo : GeoPrimitive
    {
         /// <summary>
         /// Holds the projector reference for the getter; the getter never queries the native
         /// object.
         /// </summary>
         internal SolviZa.Camera3D currentProjector = null;
        unsafe public Camera3D Projector
        {
            get
            {
                return currentProjector;
            }
            
            set
            {
                // The reference is stored before the null check, so assigning null makes Projector
                // return null while no native call is made and the native side keeps its previous
                // projector.
                currentProjector = value;
                if (value != null)
                    Module1.fts(getNativeObject(), value.getNativeObject());
                GC.KeepAlive(this);
            }
        }

         [Obsolete("Please use writeToBackBuffer", false)]
        unsafe public void swapBuffer()
        {

        }

         unsafe public int Width
         {
             get
             {
                 int rtn = Module1.ftw(getNativeObject());
                 GC.KeepAlive(this);
                 return rtn;
             }
             set
             {
                 // Width and Height are plain ints forwarded as given, with no range check.
                 Module1.ftv(getNativeObject(), value);
                 GC.KeepAlive(this);
             }

         }

         unsafe public int Height
         {
             get
             {
                 int rtn = Module1.ftu(getNativeObject());
                 GC.KeepAlive(this);
                 return rtn;
             }
             set
             {
                 Module1.ftt(getNativeObject(), value);
                 GC.KeepAlive(this);
             }

         }

         unsafe public byte Intensity
         {
             get
             {
                byte rtn = Module1.fuc(getNativeObject());
                 GC.KeepAlive(this);
                 return rtn;
             }
             set
             {
                 // Intensity and Alpha are bytes, so only 0 to 255 can be passed.
                 Module1.fub(getNativeObject(), value);
                 GC.KeepAlive(this);
             }
         }

         unsafe public byte Alpha
         {
             get
             {
                 byte rtn = Module1.fue(getNativeObject());
                 GC.KeepAlive(this);
                 return rtn;
             }
             set
             {
                 Module1.fud(getNativeObject(), value);
                 GC.KeepAlive(this);
             }
         }
         unsafe public Color ColorKey
         {
             set
             {
                 // value must not be null, because its RGBA is read before the native call; the
                 // color travels as a single RGBA value.
                 Module1.fuf(getNativeObject(), value.RGBA);
                 GC.KeepAlive(this);
             }
         }

         unsafe public bool PreMultiplyAlpha
         {
             get
             {
                 bool rtn = Module1.fua(getNativeObject());
                 GC.KeepAlive(this);
                 return rtn;
             }
             set
             {
                 Module1.ftz(getNativeObject(), value);
                 GC.KeepAlive(this);
             }
         }

         unsafe public NorraRia.GeoVideo* getNativeObject()
         {
             return (NorraRia.GeoVideo*)((DisplayObject)this).getNativeObject();
         }


    }
}
