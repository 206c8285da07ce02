using NorraRia;

namespace SolviZa
{
    /// <summary>
    /// An area in the worldspace represented by a polygon in IVC.
    /// </summary>
    public class WorldPolygon : WorldArea
    {
        /// <summary>
        /// Get the native pointer of the WorldPolygon object.
        /// </summary>
        /// <returns></returns>
        public unsafe NorraRia.WorldPolygon* getNativeObject()
        {
            // Reinterprets the DisplayObject pointer; valid only if the native object really is a
            // WorldPolygon.
            return (NorraRia.WorldPolygon*)((DisplayObject)this).getNativeObject();
        }
    }
}
