/*
 * Exposes two native settings of a 3D geo group as properties: whether it is placed relative to
 * terrain, and its screen billboard mode. Each accessor casts this wrapper's pointer and forwards
 * straight to the native getter or setter. GC.KeepAlive keeps the wrapper reachable until that
 * call returns.
 */
using System;
using System.Runtime.InteropServices;
using NorraRia;

namespace SolviZa
{
    public partial class GeoGroup3D : PrimitiveGroup3D
    {
        public unsafe bool TerrainRelative
        {
            // The bool crosses the native boundary as a single byte, which the U1 attribute
            // declares for both the getter's result and the setter's value.
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool result = getTerrainRelative((NorraRia.GeoGroup3D*)getNativeObject());
                GC.KeepAlive(this);
                return result;
            }

            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                setTerrainRelative((NorraRia.GeoGroup3D*)getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        public unsafe NorraRia.ScreenObjectBillboardMode ScreenBillboardMode
        {
            get
            {
                NorraRia.ScreenObjectBillboardMode mode = getScreenBillboardMode((NorraRia.GeoGroup3D*)getNativeObject());
                GC.KeepAlive(this);
                return mode;
            }

            set
            {
                setScreenBillboardMode((NorraRia.GeoGroup3D*)getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        public unsafe NorraRia.GeoGroup3D* getNativeObject()
        {
            return (NorraRia.GeoGroup3D*)base.getNativeObject();
        }
    }
}
