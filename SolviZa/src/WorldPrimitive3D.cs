/*
 * Abstract base for 3D world primitives; getNativeObject hides the Primitive3D version explicitly
 * with new.
 */
using NorraRia;

namespace SolviZa
{
    public abstract class WorldPrimitive3D : Primitive3D
    {
        public unsafe new NorraRia.WorldPrimitive3D* getNativeObject()
        {
            return (NorraRia.WorldPrimitive3D*)base.getNativeObject();
        }
    }
}
