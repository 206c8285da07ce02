/*
 * Wraps a native WMTS web service and lets WMTSLayers be attached to it through their native
 * pointers.
 */
using System;
using NorraRia;

namespace SolviZa
{
	public class WMTSService : WebService
	{
		#region Types

		public enum RenderFlags
		{
			TopToBottom ,
			BottomToTop ,
		};

		public enum PixelFormat
		{
			BGRA ,
			RGBA ,
			ARGB ,
			BGR ,
			RGB ,
		};

		#endregion

		#region Construction

		/// <summary>
		/// If binding the native pointer throws, the finally block disposes the base object before
		/// the exception propagates.
		/// </summary>
		public unsafe WMTSService(NorraRia.WMTSService* source)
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
	

		public unsafe NorraRia.WMTSService* getNativeObject()	{ return (NorraRia.WMTSService*)base.getNativeObject(); }
		#endregion

		/// <summary>
		/// A null layer throws NullReferenceException before the native add.
		/// </summary>
		public void add(WMTSLayer layer)
		{
			unsafe{
				NorraRia.WMTSLayer* ml = layer.getNativeObject();
				NorraRiaWrapper.wmtsServiceAdd(this.getNativeObject(), ml);
			}
		}


	}
}
