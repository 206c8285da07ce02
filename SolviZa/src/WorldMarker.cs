using System;




using NorraRia;

namespace SolviZa
{
    /// <summary>
    /// A WorldPrimitive that is used to represent a marker (symbol).
    /// </summary>
    public partial class WorldMarker : WorldPrimitive
    {
        private Symbol _symbol;

        /// <summary>
        /// Sets the symbol to use for this marker.
        /// </summary>
        public unsafe Symbol MarkerSymbol
        {
            set
            {
                // Assigning null keeps the current native symbol in place.
                if (value != null)
                {
                    _symbol = value;
                    WorldMarker_SetSymbol(getNativeObject(), value.getNativeObject());
                }
                GC.KeepAlive(this);
            }
            get
            {
                NorraRia.Symbol* nativeMarkerSymbol = WorldMarker_GetSymbol(getNativeObject());
                if (nativeMarkerSymbol != null)
                {
                    _symbol = Symbol.getSymbol(nativeMarkerSymbol);
                }
                else
                {
                    _symbol = null;
                }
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
                // uint.MaxValue is treated as "no size set". If a symbol is attached, the native
                // size is still returned even when it equals MaxValue; with no symbol, 0 is
                // returned instead.
                if (WorldMarker_GetSymbolSize(getNativeObject()) != uint.MaxValue)
                {
                    // The native size is queried a second time instead of reusing the first
                    // result.
                    uint toReturn = WorldMarker_GetSymbolSize(getNativeObject());
                    GC.KeepAlive(this);
                    return toReturn;
                }
                else if (WorldMarker_GetSymbol(getNativeObject()) != null)
                {
                    uint toReturn = WorldMarker_GetSymbolSize(getNativeObject());
                    GC.KeepAlive(this);
                    return toReturn;
                }
                GC.KeepAlive(this);
                return 0;
            }
            set
            {
                WorldMarker_SetSymbolSize(getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }


        /// <summary>
        /// Get the native pointer of the WorldMarker object.
        /// </summary>
        /// <returns></returns>
        public unsafe NorraRia.WorldMarker* getNativeObject()
        {
            return (NorraRia.WorldMarker*)((DisplayObject)this).getNativeObject();
        }

    }
}
