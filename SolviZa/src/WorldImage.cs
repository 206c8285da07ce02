using System;


using System.Linq;


using System.Drawing;

using System.Drawing.Imaging;

using System.Runtime.InteropServices;

using NorraRia;

namespace SolviZa
{
    /// <summary>
    /// A WorldPrimitive that represents an image in the worldspace.
    /// </summary>
    public partial class WorldImage : WorldPrimitive
    {

        /// <summary>
        /// Gets the name of the image file that the WorldImage represents.
        /// </summary>
        public unsafe string FileName
        {
            get
            {
                // Copies the native string into a managed string, so the result stays valid after
                // the native buffer changes.
                String fileName = new String(WorldImage_GetImageFilename(getNativeObject()));
                GC.KeepAlive(this);
                return fileName;
            }
        }

        /// <summary>
        /// Sets a bitmap from mem for the worldimage to visualize.
        /// </summary>
        public unsafe System.Drawing.Bitmap BitmapFromMemory
        {
            set
            {
                int nData = 0;
                IntPtr Scan0 = IntPtr.Zero;
                System.Drawing.Imaging.BitmapData bitmapData;
                System.Drawing.Bitmap bmp = null;
                NorraRia.ImageStruct.Error imageError = NorraRia.ImageStruct.Error.Failure;

                // A null bitmap leaves imageError at Failure, so assigning null always throws an
                // image error.
                if (value != null)
                {
                    Bitmap bitmap = value;
                    // Other pixel formats are redrawn into a 32bpp ARGB copy so that every pixel
                    // is 4 bytes before the data is handed over.
                    if (bitmap.PixelFormat != PixelFormat.Format32bppArgb)
                    {
                        bmp = new Bitmap(value);
                        System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height);
                        bitmap = (Bitmap)bmp.Clone(rect, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                    }

                    Rectangle rec = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
                    // LockBits pins the pixel memory; UnlockBits must follow on every path, and
                    // this code does not use a finally, so a native exception would leave the
                    // bitmap locked.
                    bitmapData = bitmap.LockBits(rec, ImageLockMode.ReadWrite, bitmap.PixelFormat);

                    Scan0 = bitmapData.Scan0;
                    // Stride can be negative for bottom-up bitmaps, so its absolute value is used.
                    // For example, 100 x 50 pixels at 4 bytes each gives 400 * 50 = 20000 bytes.
                    nData = Math.Abs(bitmapData.Stride) * bitmap.Height;

                    byte[] buffer = new byte[nData];
                    // Copy data from pointer to array
                    Marshal.Copy(Scan0, buffer, 0, nData);

                    // The managed buffer is pinned so its address stays fixed while the native
                    // call reads it.
                    fixed (byte* pinned = buffer)
                    {
                        IntPtr ptr = new IntPtr(pinned);
                        Marshal.Copy(buffer, 0, ptr, nData);
                        // Format32bppArgb is laid out in memory as B, G, R, A on little-endian
                        // systems, which is why the data is passed as BGRA.
                        imageError = WorldImage_BitmapFromMemory(getNativeObject(), bitmap.Width, bitmap.Height, (System.SByte*)pinned, NorraRia.Color.ColorFormat.BGRA);

                    }
                    bitmap.UnlockBits(bitmapData);
                    if (bmp != null)
                    {
                        bitmap.Dispose();
                        bmp.Dispose();
                    }
                }

                // Errors are thrown only after UnlockBits, so the bitmap is not left locked when
                // the native load fails.
                if (imageError != NorraRia.ImageStruct.Error.OK)
                    ImageException.ThrowImageError(imageError);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Sets an rawdata-array from mem for the worldimage to visualize.
        /// </summary>
        /// <param name="width">Width</param>
        /// <param name="height">Height</param>
        /// <param name="imageData">Raw byte array, must have 4 byte per pixel</param>
        public void setByteArrayFromMemory(int width, int height, byte[] imageData)
        {
            // Defaults to BGRA, matching the byte layout that BitmapFromMemory hands over.
            setByteArrayFromMemory(width, height, imageData, SolviZa.Color.ColorFormat.BGRA);
        }

        /// <summary>
        /// Returns the raw data format of the worldimage.
        /// </summary>
        /// <returns>The color format of the raw data</returns>
        public unsafe SolviZa.Color.ColorFormat getRawDataFormat()
        {
            SolviZa.Color.ColorFormat toReturn;
            switch (WorldImage_GetRawDataFormat(getNativeObject()))
            {
                case NorraRia.Color.ColorFormat.RGBA:
                    {
                        toReturn = SolviZa.Color.ColorFormat.RGBA;
                        break;
                    }
                case NorraRia.Color.ColorFormat.ARGB:
                    {
                        toReturn = SolviZa.Color.ColorFormat.ARGB;
                        break;
                    }
                case NorraRia.Color.ColorFormat.BGR:
                    {
                        toReturn = SolviZa.Color.ColorFormat.BGR;
                        break;
                    }
                case NorraRia.Color.ColorFormat.RGB:
                    {
                        toReturn = SolviZa.Color.ColorFormat.RGB;
                        break;
                    }
                // Any native format without an explicit case, including BGRA itself, is reported
                // as BGRA.
                default:
                    {
                        toReturn = SolviZa.Color.ColorFormat.BGRA;
                        break;
                    }
            }
            GC.KeepAlive(this);
            return toReturn;
        }

        /// <summary>
        /// Unloads the image filedata, reducing memory consumption if it is not cached by the imageloader.
        /// </summary>
        public unsafe void unloadImage()
        {
            WorldImage_UnloadImage(getNativeObject());
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Sets the color that is to be used as transparent (not drawn).
        /// </summary>
        public unsafe Color TransparentColor
        {
            set
            {
                // Assigning null throws here, because value.RGBA is read before the native call.
                WorldImage_SetTransparentColor(getNativeObject(), value.RGBA);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Sets the number of the pixel to be used as transparent (not drawn).
        /// 0 = Top Left, 1 = Top Right, 2 = Bottom Left, 3 = Bottom Right.
        /// </summary>
        public unsafe int PixelAsTransparent
        {
            set
            {
                // A negative value turns into a very large uint through the cast and is not
                // rejected on the managed side.
                WorldImage_SetPXLTransparent(getNativeObject(), ((uint)value));
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Resets any set transparencies (color or pxl).
        /// </summary>
        public unsafe void resetTransparency()
        {
            WorldImage_ResetTransparency(getNativeObject());
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Sets the intensity of the worldimage (RGB).
        /// </summary>
        public unsafe byte Intensity
        {
            get
            {
                byte toReturn = WorldImage_GetIntensity(getNativeObject());
                GC.KeepAlive(this);
                return toReturn;
            }
            set
            {
                WorldImage_SetIntensity(getNativeObject(), (Byte)value);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Sets the alpha value of the worldimage.
        /// </summary>
        public unsafe byte Alpha
        {
            get
            {
                byte toReturn = WorldImage_GetAlpha(getNativeObject());
                GC.KeepAlive(this);
                return toReturn;
            }
            set
            {
                WorldImage_SetAlpha(getNativeObject(), (Byte)value);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Sets if the worldimage should premultiply the alpha values (default: false).
        /// </summary>
        public unsafe bool PremultiplyAlpha
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get 
            {
                bool toReturnBool = WorldImage_IsAlphaPremultiplied(getNativeObject());
                GC.KeepAlive(this);
                return toReturnBool;
            }
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            set
            {
                WorldImage_PremultiplyAlpha(getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Reverts intensity and alpha to default.
        /// </summary>
        public unsafe void restoreColor()
        {
            WorldImage_RestoreColor(getNativeObject());
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Get the native pointer of the WorldImage object.
        /// </summary>
        /// <returns></returns>
        public unsafe NorraRia.WorldImage* getNativeObject()
        {
            return (NorraRia.WorldImage*)((DisplayObject)this).getNativeObject();
        }
    }
}
