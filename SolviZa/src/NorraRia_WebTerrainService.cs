/*
 * Wraps native web terrain layers and services: a constructor binds a native pointer, and add
 * passes child native pointers on to the native container. A WebTerrainService collects
 * WebTerrainLayers, and each layer collects MapSources.
 */
using System;
using NorraRia;

namespace SolviZa
{
	public class WebTerrainLayer : Container
	{
		#region Construction

		/// <summary>
		/// If setNativeObject throws, _realized stays false, so the finally block disposes the base
		/// object before the exception propagates.
		/// </summary>
		internal unsafe WebTerrainLayer(NorraRia.WebTerrainLayer* source)
		{
		  bool _realized = false;
		  try
		  {
			this.setNativeObject( (NorraRia.Object*) source );
			_realized = true;
		  }
		  finally
		  {
			if (!_realized)
			{
			  base.Dispose(true);
			}
		  }
		}

		public unsafe string getTitle()
		{
		  // The native title arrives as a null-terminated byte string.
		  sbyte* value = NorraRiaWrapper.webTerrainLayerGetTitle(this.getNativeObject());
		  if (value != null)
		  {
			string title = new string(value);
			GC.KeepAlive(this);
			return (title);
		  }

		  // A null native pointer gives a null title rather than an empty string.
		  return (null);
		}

		public void add (MapSource map)
		{
			unsafe{
				// A null map throws NullReferenceException here, before any native call.
				NorraRia.MapSource* ms = map.getNativeObject();
				NorraRiaWrapper.webTerrainLayerAdd(this.getNativeObject(), ms);
			}
		}
		#endregion
		internal unsafe NorraRia.WebTerrainLayer* getNativeObject()	{ return (NorraRia.WebTerrainLayer*)base.getNativeObject(); }
	}

	//-------------------------------------WebTerrainService

	public class WebTerrainService : WebService
	{
		#region Construction

		/// <summary>
		/// No explicit base call, so the protected parameterless WebService constructor runs first,
		/// and the native pointer is bound afterwards.
		/// </summary>
		internal unsafe WebTerrainService(NorraRia.WebTerrainService* source)
		{
		  bool _realized = false;
		  try
		  {
			this.setNativeObject( (NorraRia.Object*) source);
			
			_realized = true;
		  }
		  finally
		  {
			if (!_realized)
			{
			  base.Dispose(true);
			}
		  }
		}
			public void add (WebTerrainLayer layer) 
		{
			unsafe{
				NorraRia.WebTerrainLayer* wtl = layer.getNativeObject();
				NorraRiaWrapper.webTerrainServiceAdd(this.getNativeObject(), wtl);
			}		
		}

		
		#endregion
		internal unsafe NorraRia.WebTerrainService* getNativeObject()	{ return (NorraRia.WebTerrainService*)base.getNativeObject(); }
	}

}
