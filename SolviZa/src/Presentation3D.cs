using System;
using NorraRia;

namespace SolviZa
{
    /// <summary>
    /// Takes both 2D world children and 3D world children. Each kind is routed to the native
    /// addWPrimitive or addWGroup.
    /// </summary>
    public abstract class Presentation3D : Presentation
    {
        /// <summary>
        /// Add a WorldPrimitive to this Presentation.
        /// </summary>
        public unsafe void add(WorldPrimitive primitive)
        {
            // The managed registration comes before the native add. KeepAlive holds this wrapper
            // until the native call returns.
            base.addDisplayObject(primitive);
            addWPrimitive((NorraRia.Presentation3D*)getNativeObject(), primitive.getNativeObject());
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Add a WorldGroup to this Presentation.
        /// </summary>
        public unsafe void add(WorldGroup container)
        {
            base.addDisplayObject(container);
            addWGroup((NorraRia.Presentation3D*)getNativeObject(), container.getNativeObject());
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Add a WorldPrimitive3D to this Presentation.
        /// </summary>
        public unsafe void add(WorldPrimitive3D primitive)
        {
            base.addDisplayObject(primitive);
            addWPrimitive((NorraRia.Presentation3D*)getNativeObject(), primitive.getNativeObject());
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Add a WorldGroup3D to this Presentation.
        /// </summary>
        public unsafe void add(WorldGroup3D container)
        {
            base.addDisplayObject(container);
            addWGroup((NorraRia.Presentation3D*)getNativeObject(), container.getNativeObject());
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Narrows the base native pointer to the Presentation3D type.
        /// </summary>
        public unsafe NorraRia.Presentation3D* getNativeObject()
        {
            return (NorraRia.Presentation3D*)base.getNativeObject();
        }
    }
}
