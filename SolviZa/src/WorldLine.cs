using NorraRia;

namespace SolviZa
{
    /// <summary>
    /// A WorldPrimitive used to represent a line.
    /// </summary>
    public class WorldLine : WorldPrimitive
    {
        /// <summary>
        /// Get the native pointer of the WorldLine object.
        /// </summary>
        /// <returns></returns>
        public unsafe NorraRia.WorldLine* getNativeObject()
        {
            // Reinterprets the DisplayObject pointer; valid only if the native object really is a
            // WorldLine.
            return (NorraRia.WorldLine*)((DisplayObject)this).getNativeObject();
        }

        /// <summary>
        /// Holds a managed reference to a line style wrapper so it stays reachable as long as this
        /// line.
        /// </summary>
        private LineStyle _lineStyle;
    }
}
