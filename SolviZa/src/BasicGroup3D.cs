/*
 * Lets a 3D basic group take child groups and primitives of several kinds. Each add overload first
 * records the child in the managed container through addDisplayObject, then links the two native
 * objects. Group children go through addWGroup and primitive children through addWPrimitive, each
 * given this group's native pointer as the parent. The typed getNativeObject narrows the base
 * class's pointer so that the overloads can pass it on.
 */
using System;
using NorraRia;

namespace SolviZa
{
    public class BasicGroup3D : PrimitiveGroup3D
    {
        public unsafe void add(BasicGroup3D container)
        {
            base.addDisplayObject(container);
            NorraRia.BasicGroup3D* pBasicGroup = (NorraRia.BasicGroup3D*)container.getNativeObject();
            addWGroup((NorraRia.BasicGroup3D*)getNativeObject(), pBasicGroup);
            // Keeps this wrapper reachable until addWGroup has returned, so it cannot be collected
            // while its native pointer is in use.
            GC.KeepAlive(this);
        }

        public unsafe void add(BasicGroup container)
        {
            base.addDisplayObject(container);
            addWGroup((NorraRia.BasicGroup3D*)getNativeObject(), container.getNativeObject());
            GC.KeepAlive(this);
        }
        public unsafe void add(GeoGroup container)
        {
            base.addDisplayObject(container);
            addWGroup((NorraRia.BasicGroup3D*)getNativeObject(), container.getNativeObject());
            GC.KeepAlive(this);
        }

        public unsafe void add(GeoPrimitive primitive)
        {
            base.addDisplayObject(primitive);
            addWPrimitive((NorraRia.BasicGroup3D*)getNativeObject(), primitive.getNativeObject());
            GC.KeepAlive(this);
        }

        public unsafe void add(GeoGroup3D container)
        {
            base.addDisplayObject(container);
            addWGroup((NorraRia.BasicGroup3D*)getNativeObject(), container.getNativeObject());
            GC.KeepAlive(this);
        }

        public unsafe void add(GeoPrimitive3D primitive)
        {
            base.addDisplayObject(primitive);
            addWPrimitive((NorraRia.BasicGroup3D*)getNativeObject(), primitive.getNativeObject());
            GC.KeepAlive(this);
        }

        public unsafe NorraRia.BasicGroup3D* getNativeObject()
        {
            return (NorraRia.BasicGroup3D*)base.getNativeObject();
        }
    }
}
