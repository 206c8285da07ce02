/*
 * Lets a geo group hold world groups and world primitives. Each add registers the child with the
 * managed container first and then attaches it natively through addWGroup or addWPrimitive.
 */
using System;
using NorraRia;

namespace SolviZa
{
    public partial class GeoGroup : PrimitiveGroup
    {
        public unsafe void add(WorldGroup container)
        {
            base.addDisplayObject(container);
            addWGroup((NorraRia.GeoGroup*)getNativeObject(), container.getNativeObject());
            GC.KeepAlive(this);
        }

        public unsafe void add(WorldPrimitive primitive)
        {
            base.addDisplayObject(primitive);
            addWPrimitive((NorraRia.GeoGroup*)getNativeObject(), primitive.getNativeObject());
            GC.KeepAlive(this);
        }

        public unsafe NorraRia.GeoGroup* getNativeObject()
        {
            return (NorraRia.GeoGroup*)base.getNativeObject();
        }
    }
}
