/*
 * Lets a 2D basic presentation hold geo and world groups, geo and world primitives, and basic
 * groups. Each add registers the child with the managed base through addDisplayObject before
 * linking the native objects, groups through addWGroup and primitives through addWPrimitive.
 * GC.KeepAlive after each native call keeps this wrapper alive until that call has used its
 * pointer.
 */
using System;
using NorraRia;

namespace SolviZa
{
    public class BasicPresentation : Presentation2D
    {
        public unsafe void add(GeoGroup container)
        {
            base.addDisplayObject(container);
            addWGroup((NorraRia.BasicPresentation*)getNativeObject(), container.getNativeObject());
            GC.KeepAlive(this);
        }

        public unsafe void add(GeoPrimitive primitive)
        {
            base.addDisplayObject(primitive);
            addWPrimitive((NorraRia.BasicPresentation*)getNativeObject(), primitive.getNativeObject());
            GC.KeepAlive(this);
        }

        public unsafe void add(WorldGroup container)
        {
            base.addDisplayObject(container);
            addWGroup((NorraRia.BasicPresentation*)getNativeObject(), container.getNativeObject());
            GC.KeepAlive(this);
        }

        public unsafe void add(WorldPrimitive primitive)
        {
            base.addDisplayObject(primitive);
            addWPrimitive((NorraRia.BasicPresentation*)getNativeObject(), primitive.getNativeObject());
            GC.KeepAlive(this);
        }

        public unsafe void add(BasicGroup container)
        {
            base.addDisplayObject(container);
            addWGroup((NorraRia.BasicPresentation*)getNativeObject(), container.getNativeObject());
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Reinterprets the base Presentation2D pointer as this class's native type by a plain
        /// cast, with no check.
        /// </summary>
        public unsafe NorraRia.BasicPresentation* getNativeObject()
        {
            return (NorraRia.BasicPresentation*)base.getNativeObject();
        }
    }
}
