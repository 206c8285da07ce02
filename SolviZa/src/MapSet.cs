using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace SolviZa
{
	/// <summary>
	/// This structure is used to hold section information.
	/// </summary>
	public struct MapSetSection
	{
		/// <summary>
		/// Gets and sets the tile intensity.
		/// </summary>
		public int intensity
		{
			set
			{
				intensityValue = value;
			}
			
			get
			{
				return intensityValue;
			}
		}

		/// <summary>
		/// Gets and sets the slice index of this section.
		/// </summary>
		public int sliceIndex
		{
			set
			{
				sliceIndexValue = value;
			}

			get
			{
				return sliceIndexValue;
			}
		}

		/// <summary>
		/// Gets and sets the row index of this section.
		/// </summary>
		public int rowIndex
		{
			set
			{
				rowIndexValue = value;
			}

			get
			{
				return rowIndexValue;
			}
		}

		/// <summary>
		/// Gets and sets the column index of this section.
		/// </summary>
		public int colIndex
		{
			set
			{
				colIndexValue = value;
			}

			get
			{
				return colIndexValue;
			}
		}

		/// <summary>
		/// Gets and sets the pixel width of this section.
		/// </summary>
		public uint pixelWidth
		{
			set
			{
				pixelWidthValue = value;
			}

			get
			{
				return pixelWidthValue;
			}
		}

		/// <summary>
		/// Gets and sets the pixel height of this section.
		/// </summary>
		public uint pixelHeight
		{
			set
			{
				pixelHeightValue = value;
			}

			get
			{
				return pixelHeightValue;
			}
		}

		/// <summary>
		/// Gets and sets the number of surrounding sections.
		/// </summary>
		public uint siblingCount
		{
			set
			{
				siblingCountValue = value;
			}

			get
			{
				return siblingCountValue;
			}
		}

		/// <summary>
		/// Gets and sets the data byte buffer.
		/// </summary>
		public byte[] runtimeDataBuffer
		{
			set
			{
				runtimeDataBufferValue = value;
				runtimeDataSizeValue = (value == null) ? 0u : (uint)value.Length;
			}
			
			get
			{
				
				return runtimeDataBufferValue;
			}
		}

		/// <summary>
		/// Returns the size of the buffer in bytes.
		/// </summary>
		public uint runtimeDataSize
		{
			get
			{
				return runtimeDataSizeValue;
			}        
		}

		private int intensityValue;
		private int sliceIndexValue;
		private int rowIndexValue;
		private int colIndexValue;
		private uint pixelWidthValue;
		private uint pixelHeightValue;
		private uint siblingCountValue;
		private byte[] runtimeDataBufferValue;
		/// <summary>
		/// Set from the buffer length whenever the buffer is assigned; zero while no buffer is set.
		/// </summary>
		private uint runtimeDataSizeValue;

	}

	//#################################################

	/// <summary>
	/// This class represents a container of map sources used in 
	/// advanced mapping.  It gives access to access specific maps and to copy in
	/// other maps' data.
	/// </summary>
	public partial class MapSet : BaseObject
	{
        /// <summary>
        /// The direction of a copy operation. See copy() for discussion of each direction.
        /// </summary>
        public enum CopyDirective
        {
            /// <summary>
            /// Specifies that the newest data is chosen when the source and destination
            /// maps overlap.
            /// 
            /// This method behavior is not supported at this time.
            /// 
            /// </summary>
            copyNewest = 0,
            /// <summary>
            /// Specifies that the overlapping data from both the source and destination
            /// maps should be copied to a client callback function (that you have defined), which then
            /// decides what data should be copied.
            /// 
            /// This method behavior is not supported at this time.
            /// 
            /// </summary>
            confirmCopy = 1,
            /// <summary>
            /// Specifies that the data in the source map always overwrites the data in the
            /// destination map.
            /// </summary>
            overwrite = 2		
        }

		/// <summary>
		/// Sets or gets the path to the directory containing maps.
		/// 
		/// Set is deprecated. Use TiledMapSource for updates. Shouldn't ever have to reset the path explicitly.
		/// Get is deprecated as well.
		/// </summary>
		public unsafe string MapsPath
		{
			set
			{
				// The ANSI copy lives in unmanaged memory and must be freed on every path; it is
				// freed before the result is checked so a throw cannot leak it.
				sbyte* str = (sbyte*)(void*)Marshal.StringToHGlobalAnsi(value);
				bool retVal = NorraRia.NativeMethods.MapSet_setBackgroundLayerPath(getNativeObject(), str);

				IntPtr pstr = new System.IntPtr(str);
				Marshal.FreeHGlobal(pstr);

				if( false == retVal )
				{
					AdvancedMappingException exception = new AdvancedMappingException();
					exception.ErrorValue = AdvancedMappingReturnCode.InvalidInputParameters;
					throw exception;
				}

				// Refreshes the managed list of wrappers so it matches the maps found under the
				// new path.
				updateTiledMapReferences();
			}
		
			get
			{
				// The native object is borrowed while the string is copied; KeepAlive below keeps
				// the wrapper from being collected before this returns.
				String outStr = new string(NorraRia.NativeMethods.MapSet_getBackgroundLayerPath(
					(NorraRia.MapSet*)getNativeObject()));
				GC.KeepAlive(this);
				return outStr;
			}
		} 

		/// <summary>
		/// Adds a map to the map set and names the map. The name is a reference.
		/// </summary>
		/// <param name="map">The map file to add.</param>
		/// <param name="mapName">The name to assign as reference for the map object.</param>
		public unsafe void addMap(TiledMapSource map, string mapName)
		{
			//adding a map must be performed BEFORE the mapset_init function is called
			//to do so on natives maps should be added using the mapSet version from
			//init_ScanForMaps().
			sbyte* str = (sbyte*)(void*)Marshal.StringToHGlobalAnsi(mapName);
			// Precondition: map must not be null, because its native pointer is read before any
			// native call.
			NorraRia.TiledMapSource* mapObj = map.getNativeObject();
			NorraRia.NativeMethods.MapSet_addMap(getNativeObject(), mapObj, str);
			IntPtr pstr = new System.IntPtr(str);
			// The name buffer is freed right after the call; the native side has to copy the name
			// if it keeps it.
			Marshal.FreeHGlobal(pstr);
			// Rebuilds tiledMapReferences so the new map shows in later lookups by name or type.
			updateTiledMapReferences();
		}

		/// <summary>
		/// Adds a map to the map set. Maps without names are given a unique 
		/// name internally but can't be refered to via the get mapName interface.
		/// </summary>
		/// <param name="map">The map to add.</param>
		public unsafe void addMap(TiledMapSource map)
		{
			NorraRia.TiledMapSource* mapObj = map.getNativeObject();
			NorraRia.NativeMethods.MapSet_addMap(getNativeObject(), mapObj);
			updateTiledMapReferences();
		}

		/// <summary>
		/// Gets a list of the TiledMapSource types of a certain type from the current MapSet.
		/// </summary>
		/// <param name="mapType">The type of maps to retrieve from the current MapSet.</param>
		public List<TiledMapSource> getListOfMaps(TiledMapSource.MapType mapType)
		{
		    // Refresh first so the filter runs on the current native contents, not on a stale
		    // list.
		    updateTiledMapReferences();
            
			List<TiledMapSource> returnList = new List<TiledMapSource>();

			TiledMapSource fileMap;

			foreach (TiledMapSource map in tiledMapReferences)
			{
                fileMap = (TiledMapSource)map;
				if (fileMap.TypeOfMap == mapType)
				{
					returnList.Add(fileMap);
				}
			}		
			
			GC.KeepAlive(this);          
			return returnList;
		}

		/// <summary>
		/// Returns the list of all maps in the current MapSet.
		/// </summary>
		public List<TiledMapSource> getListOfMaps()
		{
           updateTiledMapReferences();

           // Returns the internal list itself, not a copy, so changes a caller makes alter the
           // set's own references until the next refresh.
           return tiledMapReferences;
		}

		/// <summary>
		/// Gets a TileMapSource object from the MapSet, for a given name.
		/// </summary>
		/// <param name="name">The name of the map to retrieve from the MapSet.</param>
		public TiledMapSource getMap(string name)
		{
           // Lookup compares names exactly and returns the first match; if no map has the name,
           // null is returned.
           updateTiledMapReferences();

           TiledMapSource map;
		   foreach (TiledMapSource m in tiledMapReferences)
           {
               map = (TiledMapSource)m;

			   if( map.MapName == name )
			   {
				   GC.KeepAlive(this);          
				   return map;
			   }                      
		   }

           return null;		   
		}

		/// <summary>
		/// This method initiates a copy of the data from the sourceMap remains after this call finishes to
		/// determine the status of the copy. The exact behavior of how data is copyied during this operation
		/// depends on the copyDirective parameter that specifies what should happen when source and destination maps
		/// overlap.
		/// </summary>
		/// <param name="sourceMap">The source map to copy data from.</param>
		/// <param name="copyDirective">The copy directive.</param>
		/// <exception cref="AdvancedMappingException">Thrown by the native code.</exception>
		public unsafe void copy(TiledMapSource sourceMap, CopyDirective copyDirective)
		{
			// Unknown enum values fall through the switch and keep this default-constructed native
			// value.
			NorraRia.CopyDirective nativeCopyDirective = new NorraRia.CopyDirective();

            switch (copyDirective)
            {
                case CopyDirective.copyNewest:
                   nativeCopyDirective = NorraRia.CopyDirective.COPY_NEWEST;
                    break;

                case CopyDirective.confirmCopy:
                    nativeCopyDirective = NorraRia.CopyDirective.CONFIRM_COPY;
                    break;

                case CopyDirective.overwrite:
                    nativeCopyDirective = NorraRia.CopyDirective.OVERWRITE;
                    break;
            }

			NorraRia.MappingErrorCode nativeErrorCode = NorraRia.NativeMethods.
				MapSet_copyTiledMapSource(getNativeObject(), sourceMap.getNativeObject(), nativeCopyDirective);

			// Anything other than MAPPING_COPY_SUCCESSFUL, including in-progress codes, is raised
			// as an AdvancedMappingException.
			if(nativeErrorCode != NorraRia.MappingErrorCode.MAPPING_COPY_SUCCESSFUL)
			{
				AdvancedMappingException exception = new AdvancedMappingException();
				exception.ErrorValue = getReturnCode(nativeErrorCode);
				throw exception;
			}	 			
			GC.KeepAlive(this);
		}

		/// <summary>
		/// This is a synchronous copy method that will copy
		/// </summary>
		/// <param name="destinationMap">The destination map to copy data to.</param>
		/// <param name="sourceMapSet">The source map set to copy from.</param>
		/// <exception cref="AdvancedMappingException">Thrown by the native code.</exception>
		public unsafe void copy(TiledMapSource destinationMap, MapSet sourceMapSet)
		{	
			// Precondition: sourceMapSet and destinationMap must not be null; their native
			// pointers are read without a check.
			NorraRia.MapSet* nativeSourceMapSet = (NorraRia.MapSet*)sourceMapSet.getNativeObject();


			NorraRia.MappingErrorCode nativeErrorCode = NorraRia.NativeMethods.
				MapSet_copyTiledMapSource(getNativeObject(), destinationMap.getNativeObject(), nativeSourceMapSet);

			if(nativeErrorCode != NorraRia.MappingErrorCode.MAPPING_COPY_SUCCESSFUL)
			{
				AdvancedMappingException exception = new AdvancedMappingException();
				exception.ErrorValue = getReturnCode(nativeErrorCode);
				throw exception;
			}	
			GC.KeepAlive(this);
		}

		/// <summary>
		/// This is an ansychronous start method for copying. Once invoked you can check the status of the copy by calling the
		/// getCopyStatus() method call. 
		/// 
		/// This method initiates a copy of the data from the sourceMap remains after this call finishes to
		/// determine the status of the copy. The exact behavior of how data is copyied during this operation
		/// depends on the copyDirective parameter that specifies what should happen when source and destination maps
		/// overlap.
		/// </summary>
		/// <param name="sourceMap">The source map to copy data from.</param>
		/// <param name="copyDirective">The copy directive.</param>
		/// <exception cref="AdvancedMappingException">Thrown by the native code.</exception>
		public unsafe void startCopy(TiledMapSource sourceMap, CopyDirective copyDirective)
		{
			NorraRia.CopyDirective nativeCopyDirective = new NorraRia.CopyDirective();

            switch (copyDirective)
            {
                case CopyDirective.copyNewest:
                   nativeCopyDirective = NorraRia.CopyDirective.COPY_NEWEST;
                    break;

                case CopyDirective.confirmCopy:
                    nativeCopyDirective = NorraRia.CopyDirective.CONFIRM_COPY;
                    break;

                case CopyDirective.overwrite:
                    nativeCopyDirective = NorraRia.CopyDirective.OVERWRITE;
                    break;
            }

			NorraRia.MappingErrorCode nativeErrorCode = NorraRia.NativeMethods.
				MapSet_attachCopyTiledMapSource(getNativeObject(), sourceMap.getNativeObject(), nativeCopyDirective);
            
			// The asynchronous start reports success with the same code as a finished copy;
			// progress is read later by map name.
			if(nativeErrorCode != NorraRia.MappingErrorCode.MAPPING_COPY_SUCCESSFUL)
			{
				AdvancedMappingException exception = new AdvancedMappingException();
				exception.ErrorValue = getReturnCode(nativeErrorCode);
				throw exception;
			}	 
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Get's the status of the copy from the source map to the destination map.
		/// </summary>
		/// <param name="mapName">The map name.</param>
		/// <returns>The appropriate return code.</returns>
		public unsafe AdvancedMappingReturnCode getMapCopyStatus(string mapName)
		{
			// The name is passed as an ANSI copy, so characters with no ANSI form may not match
			// the stored map name.
			sbyte* str = (sbyte*)(void*)Marshal.StringToHGlobalAnsi( mapName);

			NorraRia.MappingErrorCode nativeRetCode = NorraRia.NativeMethods.
				MapSet_getMapCopyStatus(getNativeObject(), str);
			IntPtr pstr = new System.IntPtr(str);
			Marshal.FreeHGlobal(pstr);

			// Codes with no case in getReturnCode come back as NoError.
			AdvancedMappingReturnCode netRetCode = getReturnCode(nativeRetCode);
			GC.KeepAlive(this);
            return netRetCode;
		}

		/// <summary>
		/// Use this method to getStatus on a copy operation that was initiated with the startCopy method call.
		/// The return value of this method returns whether the maps are able to initiate a copy operation
		/// which is to say they are valid map paths, the copy destination map is not set to be locked, or there
		/// is no reason that a copy operation shouldn't be allowed.
		/// 
		/// This method can be used to test whether or not a map should be used as a copy source or target.
		/// </summary>
		public unsafe double getMapCopyPercentComplete(string mapName)
		{
			sbyte* str = (sbyte*)(void*)Marshal.StringToHGlobalAnsi( mapName);
			double perCompl = NorraRia.NativeMethods.MapSet_getMapCopyPercentComplete(getNativeObject(), str);
			IntPtr pstr = new System.IntPtr(str);
			Marshal.FreeHGlobal(pstr);

			GC.KeepAlive(this);			
			return perCompl;
		}

		/// <summary>
		/// Returns whether or not the map set is empty. Exists for symmetry with the native map sets.
		/// </summary>
		/// <returns>True if the map set is empty, false otherwise.</returns>
		public unsafe bool isEmpty() 
		{
			bool retVal = NorraRia.NativeMethods.MapSet_isEmpty(getNativeObject());
			GC.KeepAlive(this);
			return retVal;
		}

		/// <summary>
		/// Deprecated.
		/// </summary>
		public unsafe void clear()
		{			
			// Unlike the other members, this does not refresh tiledMapReferences, so the managed
			// list can still hold cleared maps until the next refresh.
			NorraRia.NativeMethods.MapSet_clear(getNativeObject());
		}

        /// <summary>
        /// Default progress handler returns 1 for every call; subclasses override it to react to
        /// copy progress.
        /// </summary>
        public virtual int copyProgressCallback(double percentage, string mapName)
        {            
            return 1;
        }

        /// <summary>
        /// Default confirmation accepts every overlap; it applies only to confirmCopy, which the
        /// CopyDirective notes mark as unsupported.
        /// </summary>
        public virtual bool copyConfirmCallback(TiledMapSource srcMap,
            MapSetSection srcMapSection, TiledMapSource destMap, List<MapSetSection> overlappingSections)
        {
            return true;
        }

        /// <summary>
        /// Sets and gets the current user for MapPackage support.
        /// </summary>
        public unsafe string CurrentUser
		{
			set
			{
            // Frees the ANSI copy after the native call, so the native side must copy the user
            // name to keep it.
            sbyte* str = (sbyte*)(void*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(value);
				NorraRia.NativeMethods.MapSet_setCurrentUser(getNativeObject(), str);

				IntPtr pstr = new System.IntPtr(str);
				Marshal.FreeHGlobal(pstr);
				GC.KeepAlive(this);

			}

			get
			{
				string user = new string(NorraRia.NativeMethods.MapSet_getCurrentUser(getNativeObject()));
				GC.KeepAlive(this);
				return user;
			}
		}

		/// <summary>
		/// Helper function to reload an individual map inside the Mapset.
		/// 
		/// Most useful for reloading a single map after the mapping cache has been reset or sstm has been updated.
		/// </summary>
		/// <param name="mapName">The string that matches the map's name in the mapset.</param>
		/// <exception cref="AdvancedMappingException">Thrown by the native code.</exception>
		public unsafe void reloadMap(string mapName)
		{
			sbyte* str = (sbyte*)(void*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(mapName);
			bool retVal = NorraRia.NativeMethods.MapSet_reloadMap(getNativeObject(), str);
			
			IntPtr pstr = new System.IntPtr(str);
			Marshal.FreeHGlobal(pstr);
			// Any false from the native reload is reported as CopyFailed, since there is no more
			// specific code for it.
			if (false == retVal)
			{
				AdvancedMappingException exception = new AdvancedMappingException();
				exception.ErrorValue = AdvancedMappingReturnCode.CopyFailed;
				throw exception;
			}
			GC.KeepAlive(this);		
		}
	   
		/// <summary>
		/// Returns a common error code for the passed native code.
		/// </summary>
		/// <param name="nativeErrorCode">The native error code.</param>
		/// <returns>The AdvancedMappingReturnCode code associated with the native error code.</returns>
		public static AdvancedMappingReturnCode getReturnCode(NorraRia.MappingErrorCode nativeErrorCode)
		{
			// Default for codes with no case below, so an unmapped native code reads as success.
			AdvancedMappingReturnCode netRetCode = AdvancedMappingReturnCode.NoError;

			switch(nativeErrorCode)
	        {				
				case NorraRia.MappingErrorCode.MAPPING_ERROR_INVALID_INPUT_PARAMETERS:
					netRetCode = AdvancedMappingReturnCode.InvalidInputParameters;
					break;
				case NorraRia.MappingErrorCode.MAPPING_ERROR_UNABLE_TO_CONNECT_TO_SERVER:
					netRetCode = AdvancedMappingReturnCode.UnableToConnectToServer;
					break;
				case NorraRia.MappingErrorCode.MAPPING_ERROR_NO_SERVER_ATTACH_INITIATED:
					netRetCode = AdvancedMappingReturnCode.NoServerAccessInitiated;
					break;
				case NorraRia.MappingErrorCode.MAPPING_ERROR_SERVER_ATTACH_IN_PROGRESS:
					netRetCode = AdvancedMappingReturnCode.ServerAccessInProgress;
					break;
				case NorraRia.MappingErrorCode.MAPPING_ERROR_SERVER_ATTACH_FAILED:
					netRetCode = AdvancedMappingReturnCode.ServerAccessFailed;
					break;
				case NorraRia.MappingErrorCode.MAPPING_SERVER_ATTACH_SUCCESSFUL:
					netRetCode = AdvancedMappingReturnCode.ServerAccessSuccessful;
					break;
				case NorraRia.MappingErrorCode.MAPPING_NATIVE_DATA_ATTACH_SUCCESSFUL:
					netRetCode = AdvancedMappingReturnCode.NativeDataAccessSuccessful;
					break;
				case NorraRia.MappingErrorCode.MAPPING_NATIVE_DATA_ATTACH_IN_PROGRESS:
					netRetCode = AdvancedMappingReturnCode.NativeDataAccessInProgress;
					break;
				case NorraRia.MappingErrorCode.MAPPING_NATIVE_DATA_ATTACH_FAILED:
					netRetCode = AdvancedMappingReturnCode.NativeDataAccessFailed;
					break;
				case NorraRia.MappingErrorCode.MAPPING_ERROR_NO_COPY_INITIATED:
					netRetCode = AdvancedMappingReturnCode.NoCopyInitiated;
					break;
				case NorraRia.MappingErrorCode.MAPPING_COPY_SUCCESSFUL:
					netRetCode = AdvancedMappingReturnCode.CopySuccessful;
					break;
				case NorraRia.MappingErrorCode.MAPPING_COPY_FAILED:
					netRetCode = AdvancedMappingReturnCode.CopyFailed;
					break;
				case NorraRia.MappingErrorCode.MAPPING_COPY_IN_PROGRESS:
					netRetCode = AdvancedMappingReturnCode.CopyInProgress;
					break;
				case NorraRia.MappingErrorCode.MAPPING_COPY_NOT_ALLOWED:
					netRetCode = AdvancedMappingReturnCode.CopyNotAllowed;
					break;
				case NorraRia.MappingErrorCode.MAPPING_COPY_STOPPED:
					netRetCode = AdvancedMappingReturnCode.CopyStopped;
					break;
				case NorraRia.MappingErrorCode.MAPPING_COPY_OUT_OF_MEMORY:
					netRetCode = AdvancedMappingReturnCode.CopyOutOfMemory;
					break;
			}
			return netRetCode;
		}

		/// <summary>
		/// Returns an unsafe (native) pointer to an object.
		/// </summary>
		/// <returns>The native pointer.</returns>
		public unsafe NorraRia.MapSet* getNativeObject()
		{
			return (NorraRia.MapSet*)base.getNativeObject();
		}


		public NorraRia.CopyDirective copyDirectiveToNative(CopyDirective copyDirective)
		{
			// Same mapping as used inline in copy and startCopy; unknown values give the default
			// native value.
			NorraRia.CopyDirective nativeCopyDirective = new NorraRia.CopyDirective();

            switch (copyDirective)
            {
                case CopyDirective.copyNewest:
                   nativeCopyDirective = NorraRia.CopyDirective.COPY_NEWEST;
                    break;

                case CopyDirective.confirmCopy:
                    nativeCopyDirective = NorraRia.CopyDirective.CONFIRM_COPY;
                    break;

                case CopyDirective.overwrite:
                    nativeCopyDirective = NorraRia.CopyDirective.OVERWRITE;
                    break;
            }
			return nativeCopyDirective;		
		}

        //INTERNAL SCOPE (triggered by native event listener)
        unsafe public int HandleCopyProgressEvent(double percentage, void* constCharPtrParam)
        {
            // The native side passes the map name as a C string; it is copied here before the
            // managed callback runs.
            string mapName = new string((sbyte*)constCharPtrParam);
            return copyProgressCallback(percentage, mapName);
        }

        /// <summary>
        /// Raw native pointer held by the wrapper; this class neither sets nor frees it.
        /// </summary>
        unsafe public NativeEventForwarder* eventForwarder;

        //protected scope
        protected MapSet()
        {
            // If the list allocation throws, the finally block disposes the base object so no
            // half-built native state is left.
            bool constructed = false; 

            try
            {
                tiledMapReferences = new List<TiledMapSource>(); 
                constructed = true;
            }
            finally
            {
                if (!constructed) base.Dispose(true);
            }
        }

        protected List<TiledMapSource> tiledMapReferences;

        protected List<string> mapNameList;

    }


	/// <summary>
	/// A basic map set does not allow copying data from one map to any other type of map. 
	/// It is commonly used with daylight maps.
	/// </summary>
	public class BasicMapSet : MapSet
	{
		/// <summary>
		/// Returns an unsafe (native) pointer to an object.
		/// </summary>
		/// <returns>The native pointer.</returns>
		public unsafe NorraRia.BasicMapSet* getNativeObject()
		{
			// Narrows the pointer to BasicMapSet; this holds only when the native object really is
			// one.
			return (NorraRia.BasicMapSet*)base.getNativeObject();
		}
	}
}
