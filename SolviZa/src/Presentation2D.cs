/*
 * Abstract 2D presentation whose only member recasts the inherited native pointer.
 */
using NorraRia;

namespace SolviZa
{
    public abstract class Presentation2D : Presentation
    {
        public unsafe NorraRia.Presentation2D* getNativeObject()
        {
            return (NorraRia.Presentation2D*)base.getNativeObject();
        }
    }
}
