using System;




using NorraRia;

namespace SolviZa
{
    /// <summary>
    /// A GeoPrimitive3D used to represent a line in WGS84.
    /// </summary>
    public partial class GeoLine3D : GeoPrimitive3D
    {
        /// <summary>
        /// Holds a managed reference to the line style, so its wrapper stays reachable as long as
        /// this line.
        /// </summary>
        private LineStyle _lineStyle;

        /// <summary>
        /// Sets the linestyle to use for the line.
        /// </summary>
        public virtual unsafe LineStyle Style
        {
            set
            {
                // Assigning null leaves the native line style unchanged.
                if (value != null)
                {
                    _lineStyle = value;
                    GeoLine3D_SetLineStyle(getNativeObject(), value.getNativeObject());
                }
                GC.KeepAlive(this);
            }
            get
            {
                // The cache is refreshed from the native object on every read; a null native
                // pointer clears it.
                NorraRia.LineStyle* nativeLineStyle = GeoLine3D_GetLineStyle(getNativeObject());
                if (nativeLineStyle != null)
                {
                    _lineStyle = LineStyle.getLineStyle(nativeLineStyle);
                }
                else
                {
                    _lineStyle = null;
                }
                return _lineStyle;
            }
        }

        /// <summary>
        /// Sets the width of the line, if no line style is set. (default: 0)
        /// </summary>
        public virtual unsafe uint LineWidth
        {
            get
            {
                // The native width applies only when no line style is set.
                uint toReturn = GeoLine3D_GetLineWidth(getNativeObject());
                GC.KeepAlive(this);
                return toReturn;
            }
            set
            {
                GeoLine3D_SetLineWidth(getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Get the native pointer of the GeoLine3D object.
        /// </summary>
        /// <returns></returns>
        public unsafe NorraRia.GeoLine3D* getNativeObject()
        {
            return (NorraRia.GeoLine3D*)((DisplayObject)this).getNativeObject();
        }
    }
}
