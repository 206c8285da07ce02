/*
 * Managed container for a native map group. Each add overload first records the child in the base
 * display-object list, which keeps a managed reference to it, then attaches the child's native
 * pointer to this group's native object.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace SolviZa {
    /// <summary>
    /// A group of display objects responsible for drawing a group of map objects.
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public class MapGroup : Container {


        public unsafe void add(MapGroup group) {
            base.addDisplayObject(group);
            NorraRia.MapGroup* nativeGroup = (NorraRia.MapGroup*)group.getNativeObject();
            ((NorraRia.MapGroup*)this.getNativeObject())->addMapGroup(nativeGroup);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Terrains and maps follow the same two steps, each through its own native add call.
        /// </summary>
        public unsafe void add(Terrain terrain) {
            base.addDisplayObject(terrain);
            ((NorraRia.MapGroup*)this.getNativeObject())->addTerrain(terrain.getNativeObject());
            GC.KeepAlive(this);
        }

        public unsafe void add(Map map) {
            base.addDisplayObject(map);
            ((NorraRia.MapGroup*)this.getNativeObject())->addMap(map.getNativeObject());
            GC.KeepAlive(this);
        }


        /// <summary>
        /// Hides the base accessor with one typed as the native group pointer.
        /// </summary>
        public unsafe new NorraRia.MapGroup* getNativeObject() {
            return (NorraRia.MapGroup*)base.getNativeObject();
        }
    }
}
