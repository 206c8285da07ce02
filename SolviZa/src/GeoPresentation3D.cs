/*
 * Exposes two settings of a native 3D geographic presentation, terrain-relative placement and
 * screen billboard mode, by casting the inherited native pointer and forwarding each get and set
 * to it.
 */
using System;
using System.Runtime.InteropServices;


namespace SolviZa {
    public class GeoPresentation3D : Presentation3D {
        public unsafe bool TerrainRelative {
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                // GC.KeepAlive after each native call keeps the wrapper reachable until the call
                // through its raw pointer has returned.
                bool retValue = ((NorraRia.GeoPresentation3D*)getNativeObject())->getTerrainRelative();
                GC.KeepAlive(this);
                return retValue;
            }

            [param: MarshalAs(UnmanagedType.U1)]
            set {
                ((NorraRia.GeoPresentation3D*)getNativeObject())->setTerrainRelative(value);
                GC.KeepAlive(this);
            }
        }

        public unsafe NorraRia.ScreenObjectBillboardMode ScreenBillboardMode {
            get {
                NorraRia.ScreenObjectBillboardMode rval = ((NorraRia.GeoPresentation3D*)getNativeObject())->getScreenBillboardMode();
                GC.KeepAlive(this);
                return rval;
            }
            set {
                ((NorraRia.GeoPresentation3D*)getNativeObject())->setBillboardMode(value);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Hides the base accessor with one typed as the native presentation pointer.
        /// </summary>
        public unsafe new NorraRia.GeoPresentation3D* getNativeObject() {
            return (NorraRia.GeoPresentation3D*)base.getNativeObject();
        }
    }
}
