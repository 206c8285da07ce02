/*
 * Wraps a native screen image: file name, transparency, intensity, alpha and premultiplied-alpha
 * settings are forwarded to Module1 functions, with GC.KeepAlive(this) after each call.
 * BitmapFromMemory moves a System.Drawing bitmap into native memory. It converts the bitmap to
 * 32-bit ARGB if needed, copies the locked pixels into a managed array and then into a natively
 * allocated buffer, hands that buffer to the native image with its size and BGRA order, and frees
 * the buffer. Extent is derived from the native width and height.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace SolviZa
{
     unsafe public partial class ScreenImage: ScreenPrimitive
    {
         unsafe public string FileName
         {
             get
             {
                string rtn = new String(Module1.fwg(getNativeObject()));
                GC.KeepAlive(this);
                return rtn;
             }
             set
             {
                // The getter reads the name with Module1.fwg, but the setter writes it through
                // NorraRia.Native.Set under the key "ScreenImage.FileName".
                NorraRia.Native.Set(getNativeObject(), "ScreenImage.FileName", value);
                GC.KeepAlive(this);
             }
         }

         unsafe public System.Drawing.Bitmap BitmapFromMemory
         {
             set
             {
                 // The error code starts as UNKNOWN_IMAGE_TYPE, so a null bitmap or a failed
                 // native allocation reaches ThrowImageError instead of passing silently.
                 NorraRia.ImageStruct.Error error_code = NorraRia.ImageStruct.Error.UNKNOWN_IMAGE_TYPE;
                 if (value != null)
                 {
                     
                     System.Drawing.Bitmap bitmapToSet = value, tempBitmap = null;
                     // Other formats are copied and cloned into Format32bppArgb, so every pixel is
                     // four bytes; the caller's bitmap is only read here and never disposed.
                     if (value.PixelFormat != System.Drawing.Imaging.PixelFormat.Format32bppArgb )
                     {
                         tempBitmap = new Bitmap(value);
                         Rectangle origPixels = new Rectangle(0, 0, tempBitmap.Width, tempBitmap.Height);
                         bitmapToSet = tempBitmap.Clone(origPixels, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                     }
                     Rectangle rect = new Rectangle(0, 0, bitmapToSet.Width, bitmapToSet.Height);
                     System.Drawing.Imaging.BitmapData imageBitmapData = bitmapToSet.LockBits(rect,
                         System.Drawing.Imaging.ImageLockMode.ReadWrite, bitmapToSet.PixelFormat);
                     IntPtr imageDataPointer = imageBitmapData.Scan0;
                     // Stride is negative for bottom-up bitmaps, hence Math.Abs; the byte count
                     // covers padded rows, so 100 by 50 pixels at a 400-byte stride give 20000
                     // bytes.
                     int imageByteCount = Math.Abs(imageBitmapData.Stride) * bitmapToSet.Height;
                     
                     byte[] imageInBytes = new byte[imageByteCount];
                     //Marshal the pixels into memory
                     Marshal.Copy(imageDataPointer, imageInBytes, 0, imageByteCount);
                     
                     // Module1.dom allocates a native buffer of that size; when it returns null,
                     // nothing is sent to the native image.
                     byte* nativeImage = (byte*)Module1.dom((UInt64)imageByteCount);
                     if (nativeImage != null)
                     {
                         // On little-endian machines, 32-bit ARGB pixels are laid out in memory as
                         // B, G, R, A, which is why BGRA is passed to Module1.fwh.
                         IntPtr ptr = new IntPtr(nativeImage);
                         Marshal.Copy(imageInBytes, 0, ptr, imageByteCount);
                         
                         //Send to native c++ code
                        error_code = Module1.fwh(getNativeObject(), bitmapToSet.Width,
                             bitmapToSet.Height, (sbyte*)nativeImage, NorraRia.Color.ColorFormat.BGRA);

                        
                        //Clean up
                        Module1.dok((void*)nativeImage);
                     }
                     //Unlock imagedata  
                     bitmapToSet.UnlockBits(imageBitmapData);
                     // tempBitmap is non-null only after a conversion, and then bitmapToSet is the
                     // clone; both are disposed after UnlockBits, while an unconverted input is
                     // left to its owner.
                     if (tempBitmap != null)
                     {
                         bitmapToSet.Dispose();
                         tempBitmap.Dispose();
                     }
                     
                 }
                 if (error_code != NorraRia.ImageStruct.Error.SUCCESS)
                 {
                     ImageException.ThrowImageError(error_code);
                 }
                 GC.KeepAlive(this);
                 
             }
         }

         unsafe public void setByteArrayFromMemory(int width, int height, byte[] imageData)
         {
             // Without a format, the raw bytes are taken as BGRA.
             setByteArrayFromMemory(width, height, imageData, Color.ColorFormat.BGRA);
         }

         unsafe public Color.ColorFormat getRawDataFormat()
         {
             Color.ColorFormat formatToSet;
             NorraRia.Color.ColorFormat format = Module1.fwj(getNativeObject());
             switch (format)
             {
                 case NorraRia.Color.ColorFormat.RGBA:
                     formatToSet = Color.ColorFormat.RGBA;
                     break;
                 case NorraRia.Color.ColorFormat.ARGB:
                     formatToSet = Color.ColorFormat.ARGB;
                     break;
                 case NorraRia.Color.ColorFormat.BGR:
                     formatToSet = Color.ColorFormat.BGR;
                     break;
                 case NorraRia.Color.ColorFormat.RGB:
                     formatToSet = Color.ColorFormat.RGB;
                     break;
                 // Any native format other than the four listed, BGRA included, comes back as
                 // BGRA.
                 default:
                     formatToSet = Color.ColorFormat.BGRA;
                     break;
             }
             GC.KeepAlive(this);
             return formatToSet;
         }

         unsafe public void unloadImage()
         {
             Module1.fwk(getNativeObject());
             GC.KeepAlive(this);
         }

        unsafe public Color TransparentColor
        {
            set
            {
                // value must not be null, as its RGBA is read.
                Module1.fwl(getNativeObject(),value.RGBA);
                GC.KeepAlive(this);
            }
        }

        unsafe public int PixelAsTransparent
        {
            set
            {
                // The int is cast to uint, so a negative value wraps: -1 becomes 4294967295.
                Module1.fwn(getNativeObject(),(uint)value);
                GC.KeepAlive(this);
            }
        }

        unsafe public void resetTransparency()
        {
            Module1.fwp(getNativeObject());
            GC.KeepAlive(this);
        }

        unsafe public byte Intensity
        {
            get
            {
                byte rtn = Module1.fwt(getNativeObject());
                GC.KeepAlive(this);
                return rtn;
            }
            set
            {
                Module1.fws(getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        unsafe public byte Alpha
        {
            get
            {
                byte rtn = Module1.fwv(getNativeObject());
                GC.KeepAlive(this);
                return rtn;
            }
            set
            {
                Module1.fwu(getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        unsafe public bool PremultiplyAlpha
        {
            get
            {
                bool rtn = Module1.fwr(getNativeObject());
                GC.KeepAlive(this);
                return rtn;
            }
            set
            {
                Module1.fwq(getNativeObject(), value);
                GC.KeepAlive(this);
            }

        }

        unsafe public void restoreColor()
        {
            Module1.fww(getNativeObject());
            GC.KeepAlive(this);
        }

        /// <summary>The rectangle of the loaded image, from its origin; empty when none is loaded.</summary>
        public override unsafe ScreenExtent Extent
        {
            // The image spans (0, 0) to its native width and height; through the normalizing
            // constructor, a 640 by 480 image gives lowerLeft (0, 480) and upperRight (640, 0).
            get { return new ScreenExtent(new ScreenPoint(0, 0), new ScreenPoint(NorraRia.Native.Get<int>(getNativeObject(), "ScreenImage.Width"), NorraRia.Native.Get<int>(getNativeObject(), "ScreenImage.Height"))); }
        }
        unsafe public NorraRia.ScreenImage* getNativeObject()
         {
             return (NorraRia.ScreenImage*)((DisplayObject)this).getNativeObject();
         }
    }
}
