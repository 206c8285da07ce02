/*
 * Lets a world group nest other world groups and world primitives. Each child is recorded through
 * addDisplayObject before being attached natively with addTGroup or addTPrimitive, and
 * GC.KeepAlive keeps the wrapper reachable until that native call returns.
 */
using System;

namespace SolviZa
{
    public class WorldGroup : PrimitiveGroup
    {
        public unsafe void add(WorldGroup container)
        {
            base.addDisplayObject(container);
            NorraRia.WorldGroup* pWorldGroup = (NorraRia.WorldGroup*)container.getNativeObject();
            addTGroup((NorraRia.WorldGroup*)getNativeObject(), pWorldGroup);
            GC.KeepAlive(this);
        }

        public unsafe void add(WorldPrimitive primitive)
        {
            base.addDisplayObject(primitive);
            addTPrimitive((NorraRia.WorldGroup*)getNativeObject(), primitive.getNativeObject());
            GC.KeepAlive(this);
        }

        public unsafe NorraRia.WorldGroup* getNativeObject()
        {
            return (NorraRia.WorldGroup*)base.getNativeObject();
        }
    }
}
