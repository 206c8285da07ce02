/*
 * Abstract base for 3D geo primitives; getNativeObject only recasts the inherited Primitive3D
 * pointer.
 */
using NorraRia;

namespace SolviZa
{
    public abstract class GeoPrimitive3D : Primitive3D
    {
        public unsafe NorraRia.GeoPrimitive3D* getNativeObject()
        {
            return (NorraRia.GeoPrimitive3D*)base.getNativeObject();
        }
    }
}
