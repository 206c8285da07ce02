using System;




using NorraRia;

namespace SolviZa
{
    /// <summary>
    /// An area in the worldspace, this WorldPrimitive does not create a geometry itself
    /// but can represent an area in the worldspace.
    /// This is so that other classes can do calculations on this area (doesContainVertex, doesIntersect, ...)
    /// </summary>
    public abstract partial class WorldArea : WorldPrimitive
    {
        /// <summary>
        /// The color of the area or the fill style color (with fill color priority).
        /// </summary>
        public virtual unsafe Color FillColor
        {
            get
            {
                // A dynamic fill color takes precedence; only when it is null is the static color
                // read from the native object.
                if (_dynamicFillColor != null)
                {
                    GC.KeepAlive(this);
                    return _dynamicFillColor;
                }

                // The color is read as packed RGBA and wrapped in a new Color on each call.
                uint toReturn = WorldArea_GetFillColor(getNativeObject(), NorraRia.Color.ColorFormat.RGBA);

                GC.KeepAlive(this);
                return new Color(toReturn);
            }
        }

        /// <summary>
        /// The linestyle to use for the area if it draws lines.
        /// </summary>
        private LineStyle _lineStyle;

        /// <summary>
        /// The fillstyle to use.
        /// </summary>
        private FillStyle _fillStyle;

        /// <summary>
        /// The dynamic color for the fill color.
        /// </summary>
        private DynamicColor _dynamicFillColor;

        /// <summary>
        /// Get the native pointer of the WorldArea object.
        /// </summary>
        /// <returns></returns>
        public unsafe NorraRia.WorldArea* getNativeObject()
        {
            return (NorraRia.WorldArea*)((DisplayObject)this).getNativeObject();
        }
    }
}
