/*
 * Managed wrapper for a native terrain whose map source is kept on both sides: setting Source
 * stores the managed object and passes its native pointer to the terrain.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace SolviZa {
    /// <summary>
    /// A terrain object.
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public class Terrain : DisplayObject {
        internal MapSource currentMapSource;


        /// <summary>
        /// Gets/Sets the MapSource of this Terrain
        /// </summary>
        public unsafe MapSource Source {
            set {
                currentMapSource = value;
                // A null source clears the native map source by passing a null pointer.
                NorraRia.MapSource* nativeMapSource = (value == null) ? null : value.getNativeObject();
                ((NorraRia.Terrain*)this.getNativeObject())->setMapSource(nativeMapSource);
                GC.KeepAlive(this);
            }


            get {
                return currentMapSource;
            }
        }


        public unsafe new NorraRia.Terrain* getNativeObject() {
            return (NorraRia.Terrain*)base.getNativeObject();
        }


        /// <summary>
        /// Lets internal code attach the native terrain object after construction.
        /// </summary>
        internal unsafe void setNativeTerrainObject(NorraRia.Object* obj) {
            base.setNativeObject(obj);
        }
    }
}
