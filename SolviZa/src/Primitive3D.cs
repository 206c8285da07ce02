/*
 * Abstract base for 3D primitives, with a protected constructor and a recast of the inherited
 * native pointer.
 */
using NorraRia;

namespace SolviZa
{
    public abstract class Primitive3D : Primitive
    {
        protected Primitive3D()
        {
        }

        public unsafe NorraRia.Primitive3D* getNativeObject()
        {
            return (NorraRia.Primitive3D*)base.getNativeObject();
        }
    }
}
