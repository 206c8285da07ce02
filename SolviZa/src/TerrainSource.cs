using System;

namespace SolviZa
{
	[Obsolete("Use MapSource")]
	public partial class TerrainSource : MapSource
	{
		internal MapSource source;
		
		/// <summary>
		/// The name of the theme file used by this map.
		/// </summary>
		public unsafe string ThemeName
		{
			get
			{
				// A null pointer from the native side means no theme path is set, so null is
				// returned rather than building a string from it.
				sbyte* result = NorraRia.NativeMethods.TerrainSource_getThemePath(getNativeObject());
				if (result != null)
				{
					// Keeps this wrapper alive until the native string has been read, so
					// finalization cannot free the native object under the pointer.
					string themeName = new string(result);
					GC.KeepAlive(this);
					return themeName;
				}
				else 
					return null;
			}
		}

		/// <summary>
		/// Sets the value of the Tile Cache Size in the Registry for the application using the map.
		/// </summary>
		/// <param name="cacheSize">The value to set in the Registry, 
		/// any value <= 0 signifies an infinite cache size (the entire map is read into memory).</param>
		public static void setDefaultCacheSize(System.UInt32 cacheSize)
		{
			NorraRia.NativeMethods.TerrainSource_setDefaultCacheSize(cacheSize);
		}

		/// <summary>
		/// Retrieves the Tile Cache Size in the Registry for the application using the map.
		/// </summary>
		/// <returns>The value stored in the Registry, 
		/// any value <= 0 signifies an infinite cache size (the entire map is read into memory).</returns>
		public static System.UInt32 getDefaultCacheSize()
		{
			return NorraRia.NativeMethods.TerrainSource_getDefaultCacheSize();
		}

		/// <summary>
		/// Each call builds a new TerrainSource from the path alone; other state on the given
		/// MapSource is not carried across.
		/// </summary>
		public static TerrainSource FromMapSource(MapSource mapSource) 
        { 
            return new TerrainSource(mapSource.Path); 
        }

		/// <summary>
		/// Returns an unsafe (native) pointer to an object.
		/// </summary>
		/// <returns>The native pointer.</returns>
		public unsafe NorraRia.MapSource* getNativeObject()
		{
			// Narrows the base pointer to the native MapSource type without changing the address.
			return (NorraRia.MapSource*)base.getNativeObject();
		}

	}
}
