/*
 * Abstract base for world primitives, recasting the inherited native pointer to its own type.
 */
namespace SolviZa
{
    public abstract class WorldPrimitive : Primitive2D
    {
        public unsafe NorraRia.WorldPrimitive* getNativeObject()
        {
            return (NorraRia.WorldPrimitive*)base.getNativeObject();
        }
    }
}
