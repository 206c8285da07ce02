using System;




using NorraRia;

namespace SolviZa
{
    /// <summary>
    /// A GeoPrimitive3D used to represent a marker (symbol) in WGS84.
    /// </summary>
    public partial class GeoMarker3D : GeoPrimitive3D
    {
        /// <summary>
        /// Holds a managed reference to the last symbol that was set or read, so that wrapper stays
        /// reachable as long as this marker.
        /// </summary>
        private Symbol _symbol;

        /// <summary>
        /// Sets the symbol to use for this marker.
        /// </summary>
        public unsafe Symbol MarkerSymbol
        {
            set
            {
                // Assigning null is ignored: the native symbol is left as it was, not cleared.
                if (value != null)
                {
                    _symbol = value;
                    GeoMarker3D_SetSymbol(getNativeObject(), value.getNativeObject());
                }
                GC.KeepAlive(this);
            }
            get
            {
                // Each read rebuilds _symbol from the native pointer, so the cached field always
                // follows the native state; null means no symbol is set.
                NorraRia.Symbol* nativeMarkerSymbol = GeoMarker3D_GetSymbol(getNativeObject());
                if (nativeMarkerSymbol != null)
                {
                    _symbol = Symbol.getSymbol(nativeMarkerSymbol);
                }
                else
                {
                    _symbol = null;
                }
                // Unlike the other accessors, this getter makes no GC.KeepAlive call after the
                // native calls.
                return _symbol;
            }
       }

        /// <summary>
        /// Sets the symbol size to use if no custom symbol is set.
        /// </summary>
        public unsafe uint SymbolSize
        {
            get
            {
                // This value matters only when no custom symbol is set.
                uint toReturn= GeoMarker3D_GetSymbolSize(getNativeObject());
                GC.KeepAlive(this);
                return toReturn; 
            }
            set
            {
                GeoMarker3D_SetSymbolSize(getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Sets if the marker is positioned relative to the terrain. (default: false)
        /// </summary>
        public unsafe bool TerrainRelative
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                bool toReturn = GeoMarker3D_IsTerrainRelative(getNativeObject());
                GC.KeepAlive(this);
                return toReturn; 
            }
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            set
            {
                GeoMarker3D_SetTerrainRelative(getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Get the native pointer of the GeoMarker3D object.
        /// </summary>
        /// <returns></returns>
        public unsafe NorraRia.GeoMarker3D* getNativeObject()
        {
            return (NorraRia.GeoMarker3D*)((SolviZa.DisplayObject)this).getNativeObject();
        }
    }
}
