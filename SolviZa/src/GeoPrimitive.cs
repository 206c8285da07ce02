/*
 * Abstract base for geo primitives, exposing the native pointer under its GeoPrimitive type.
 */
using NorraRia;

namespace SolviZa
{
    public abstract class GeoPrimitive : Primitive2D
    {
        public unsafe NorraRia.GeoPrimitive* getNativeObject()
        {
            return (NorraRia.GeoPrimitive*)base.getNativeObject();
        }
    }
}
