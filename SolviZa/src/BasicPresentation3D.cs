/*
 * Lets a 3D basic presentation take basic, geo and 3D groups and geo and 3D primitives. Every add
 * overload takes the same two steps in order: addDisplayObject records the child in the managed
 * container, then addWGroup or addWPrimitive attaches the child's native object to this
 * presentation's native object. GC.KeepAlive ends each call so that the wrapper stays reachable
 * while its native pointer is in use.
 */
using System;
using NorraRia;

namespace SolviZa
{
    public class BasicPresentation3D : Presentation3D
    {
        public unsafe void add(BasicGroup3D container)
        {
            base.addDisplayObject(container);
            // The child's own typed getNativeObject supplies its pointer, so the native side
            // receives a BasicGroup3D pointer rather than a base-class one.
            addWGroup((NorraRia.BasicPresentation3D*)getNativeObject(), container.getNativeObject());
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Add a BasicGroup to this Presentation.
        /// </summary>
        public unsafe void add(BasicGroup container)
        {
            base.addDisplayObject(container);
            addWGroup((NorraRia.BasicPresentation3D*)getNativeObject(), container.getNativeObject());
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Add a GeoGroup to this Presentation.
        /// </summary>
        public unsafe void add(GeoGroup container)
        {
            base.addDisplayObject(container);
            addWGroup((NorraRia.BasicPresentation3D*)getNativeObject(), container.getNativeObject());
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Add a GeoPrimitive to this Presentation.
        /// </summary>
        public unsafe void add(GeoPrimitive primitive)
        {
            base.addDisplayObject(primitive);
            addWPrimitive((NorraRia.BasicPresentation3D*)getNativeObject(), primitive.getNativeObject());
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Add a GeoGroup3D to this Presentation.
        /// </summary>
        public unsafe void add(GeoGroup3D container)
        {
            base.addDisplayObject(container);
            addWGroup((NorraRia.BasicPresentation3D*)getNativeObject(), container.getNativeObject());
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Add a GeoPrimitive3D to this Presentation.
        /// </summary>
        public unsafe void add(GeoPrimitive3D primitive)
        {
            base.addDisplayObject(primitive);
            addWPrimitive((NorraRia.BasicPresentation3D*)getNativeObject(), primitive.getNativeObject());
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Narrows the base Presentation3D pointer by a plain cast; the add methods pass this
        /// result as the parent.
        /// </summary>
        public unsafe NorraRia.BasicPresentation3D* getNativeObject()
        {
            return (NorraRia.BasicPresentation3D*)base.getNativeObject();
        }
    }
}
