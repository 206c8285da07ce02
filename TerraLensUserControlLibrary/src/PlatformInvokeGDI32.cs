/*
 * Exposes the GDI DeleteObject function, used to free HBITMAP handles after converting bitmaps.
 */
using System;
using System.Runtime.InteropServices;

namespace TerraLensUserControlLibrary {
    internal class PlatformInvokeGDI32 {
        [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
        public static extern IntPtr DeleteObject(IntPtr hDc);
    }
}
