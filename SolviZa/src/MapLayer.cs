using System;
using System.Diagnostics.CodeAnalysis;

namespace SolviZa {
    /// <summary>
    /// Map Layer
    /// <para>A map layer class.  This class is the main way of adding drawing objects to a map presentation object.</para>
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public partial class MapLayer : Container {
        /// <summary>
        /// The values are numbered explicitly as 0, 1 and 2.
        /// </summary>
        public enum CacheMode {
            None = 0,
            TileCache = 1,
            LayerCache = 2
        }

        /// <summary>
        /// This class never reads or writes the field itself.
        /// </summary>
        internal MapSource currentMapSource;


        public unsafe void add(MapLayer layer) {
            // A null child is skipped in silence.
            if (layer != null) {
                // add the layer to the display object list.  This maintains a managed reference so that 
                // the backing isn't destroyed when it's still being used.  
                base.addDisplayObject(layer);
                NorraRia.MapLayer* nativeMapLayer = (NorraRia.MapLayer*)layer.getNativeObject();
                ((NorraRia.MapLayer*)this.getNativeObject())->addMapLayer(nativeMapLayer);
            }
            GC.KeepAlive(this);
        }


        public unsafe void add(MapPresentation presentation) {
            if (presentation != null) {
                // add the layer to the display object list.  This maintains a managed reference so that 
                // the backing isn't destroyed when it's still being used.  
                base.addDisplayObject(presentation);		// maintain a reference
                ((NorraRia.MapLayer*)this.getNativeObject())->addMapPresentation(presentation.getNativeObject());
            }
            GC.KeepAlive(this);
        }


        /// <summary>
        /// This method is now deprecated.  It's calling the native layer method to add a map group, which in turn 
        /// adds it to the default map presentation.  The MapPresentation should be explicitly constructed using the native
        /// API and then added to the MapLayer using the above add method.   
        /// </summary>
        [Obsolete("Please use add(MapPresentation^ presentation)")]
        public unsafe void add(MapGroup group) {
            if (group != null) {
                // add the layer to the display object list.  This maintains a managed reference so that 
                // the backing isn't destroyed when it's still being used.  
                base.addDisplayObject(group);		// maintain a reference
                ((NorraRia.MapLayer*)this.getNativeObject())->addMapGroup(group.getNativeObject());
            }
            GC.KeepAlive(this);
        }


        /// <summary>
        /// Each add overload keeps a managed reference first and then passes the native pointer to
        /// the matching native method.
        /// </summary>
        public unsafe void add(OGC3DTile tile) {
            if (tile != null) {
                // add the layer to the display object list.  This maintains a managed reference so that 
                // the backing isn't destroyed when it's still being used.  
                base.addDisplayObject(tile);
                ((NorraRia.MapLayer*)this.getNativeObject())->addOGC3DTile(tile.getNativeObject());
            }
            GC.KeepAlive(this);
        }


        public unsafe void add(Terrain terrain) {
            if (terrain != null) {
                // add the layer to the display object list.  This maintains a managed reference so that 
                // the backing isn't destroyed when it's still being used.  
                base.addDisplayObject(terrain);
                ((NorraRia.MapLayer*)this.getNativeObject())->addTerrain(terrain.getNativeObject());
            }
            GC.KeepAlive(this);
        }


        public unsafe void add(Map map) {
            if (map != null) {
                // add the layer to the display object list.  This maintains a managed reference so that 
                // the backing isn't destroyed when it's still being used.  
                base.addDisplayObject(map);
                ((NorraRia.MapLayer*)this.getNativeObject())->addMap(map.getNativeObject());
            }
            GC.KeepAlive(this);
        }


        /// <summary>
        /// Force an update on the layer.  Calling this method will force a full update recrawl of all the geometry the layer
        /// contains, across all the frames its drawn out.  So, calling this will force the layer to re-crawl and re-tesselate
        /// the geometry the next time the layer is drawn.  Changes to symbology will require a call to update to reflect the changes.
        /// </summary>
        public unsafe void update() {
            ((NorraRia.MapLayer*)this.getNativeObject())->update();
            GC.KeepAlive(this);
        }


        /// <summary>
        /// Lock the data which backs the map layer.  For a map these are archives stored on disk.  By locking the data, it forces
        /// those backing files open until the unlockData() call is made.  This is used to prevent un-necessary file open and
        /// close operations which adversely effect performance.  Currently this is only available with databases map sources.
        /// </summary>
        public unsafe void lockData() {
            ((NorraRia.MapLayer*)this.getNativeObject())->lockData();
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Unlocks the data which is backing the map layer.  It's assumed that lockData() has perviously been called.  Currently this
        /// only has an effect with database map sources.
        /// </summary>
        public unsafe void unlockData() {
            ((NorraRia.MapLayer*)this.getNativeObject())->unlockData();
            GC.KeepAlive(this);
        }


        public unsafe new NorraRia.MapLayer* getNativeObject() {
            return (NorraRia.MapLayer*)base.getNativeObject();
        }
    }
}
