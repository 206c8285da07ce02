/*
 * Wraps native web vector layers and services. A WebVectorService collects WebVectorLayers, and
 * each layer accepts a MapLayer, a MapPresentation or a Map. Each add takes the child's typed
 * native pointer and hands it to the matching native add overload.
 */
using System;
using NorraRia;

namespace SolviZa
{
	public class WebVectorLayer : Container
	{
		#region Construction

		/// <summary>
		/// A failure in setNativeObject leaves _realized false, so the finally block disposes the
		/// base object before the exception propagates.
		/// </summary>
		internal unsafe WebVectorLayer(NorraRia.WebVectorLayer* source)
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

		/// <summary>
		/// Copies the native null-terminated title into a managed string, or returns null when the
		/// pointer is null.
		/// </summary>
		public unsafe string getTitle()
		{
		  sbyte* value = NorraRiaWrapper.webVectorLayerGetTitle(this.getNativeObject());
		  if (value != null)
		  {
			string title = new string(value);
			GC.KeepAlive(this);
			return (title);
		  }

		  return (null);
		}

		public void add (MapLayer layer)
		{
			unsafe{
				NorraRia.MapLayer* ml = layer.getNativeObject();
				NorraRiaWrapper.webVectorLayerAdd(this.getNativeObject(), ml);
			}
		}

	  public void add(MapPresentation mapPresentation)
		{
			unsafe{
				NorraRia.MapPresentation* nativeMapPresentation = mapPresentation.getNativeObject();
				// The overload of webVectorLayerAdd is chosen by the pointer type, here
				// MapPresentation*.
				NorraRiaWrapper.webVectorLayerAdd(this.getNativeObject(), nativeMapPresentation);
			}
		}
	  public void add(Map map)
		{
			unsafe{
				NorraRia.Map* nativeMap = map.getNativeObject();
				NorraRiaWrapper.webVectorLayerAdd(this.getNativeObject(), nativeMap);
			}
		}
		#endregion
		internal unsafe NorraRia.WebVectorLayer* getNativeObject()	{ return (NorraRia.WebVectorLayer*)base.getNativeObject(); }
	}

	//---------------------------------------------WebVectorService
	public class WebVectorService : WebService
	{
		#region Construction

		/// <summary>
		/// Implicitly runs the protected WebService() constructor first, then binds the native
		/// service.
		/// </summary>
		internal unsafe WebVectorService(NorraRia.WebVectorService* source)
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
			public void add (WebVectorLayer layer) 
		{
			unsafe{
				NorraRia.WebVectorLayer* wvl = layer.getNativeObject();
				NorraRiaWrapper.webVectorServiceAdd(this.getNativeObject(), wvl);
			}		
		}
	  
		#endregion
		internal unsafe NorraRia.WebVectorService* getNativeObject()	{ return (NorraRia.WebVectorService*)base.getNativeObject(); }
	}



}
