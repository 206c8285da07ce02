/*
 * Lets a geo presentation hold world groups and world primitives. Each add registers the child
 * with the managed container, then attaches its native object through addWGroup or addWPrimitive,
 * and keeps this wrapper alive until that call returns.
 */
using System;
using NorraRia;

namespace SolviZa
{
    public partial class GeoPresentation : Presentation2D
    {
        public unsafe void add(WorldGroup container)
        {
            base.addDisplayObject(container);
            addWGroup((NorraRia.GeoPresentation*)getNativeObject(), container.getNativeObject());
            GC.KeepAlive(this);
        }

        public unsafe void add(WorldPrimitive primitive)
        {
            base.addDisplayObject(primitive);
            addWPrimitive((NorraRia.GeoPresentation*)getNativeObject(), primitive.getNativeObject());
            GC.KeepAlive(this);
        }

        public unsafe NorraRia.GeoPresentation* getNativeObject()
        {
            return (NorraRia.GeoPresentation*)base.getNativeObject();
        }
    }
}
