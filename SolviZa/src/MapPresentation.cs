/*
 * Managed wrapper for a native map presentation that holds map groups and maps. A null argument is
 * ignored; otherwise the child is kept in the base display-object list and its native pointer
 * handed to the native presentation.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace SolviZa {
    /// <summary>
    /// The MapPresentation is used to draw a collection of MapGroups.
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public class MapPresentation : Container {
        /// <summary>
        /// Source exposes this field read-only; nothing in this class assigns it.
        /// </summary>
        internal MapSource currentMapSource;


        public MapSource Source {
            get {
                return currentMapSource;
            }
        }


        public unsafe void add(MapGroup group) {
            if (group != null) {
                base.addDisplayObject(group);
                ((NorraRia.MapPresentation*)this.getNativeObject())->addMapGroup(group.getNativeObject());
            }
            GC.KeepAlive(this);
        }


        public unsafe void add(Map map) {
            if (map != null) {
                base.addDisplayObject(map);
                ((NorraRia.MapPresentation*)this.getNativeObject())->addMap(map.getNativeObject());
            }
            GC.KeepAlive(this);
        }


        public unsafe new NorraRia.MapPresentation* getNativeObject() {
            return (NorraRia.MapPresentation*)base.getNativeObject();
        }
    }
}
