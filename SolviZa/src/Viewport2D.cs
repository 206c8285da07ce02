/*
 * Binds a Camera2D and display layers to a native 2D viewport and takes snapshots. The managed
 * side keeps references that mirror what has been set natively.
 */
using System;

using NorraRia;

using System.Security;
using System.Security.Permissions;

namespace SolviZa
{
public partial class Viewport2D : Viewport
{
	internal Camera2D currentCamera;
	protected Renderer renderer;
	

	public unsafe Camera2D Camera
	{
		set
		{
			// Stored before the native call, so the getter returns this cached camera; a null
			// value throws at value.getNativeObject() after the field has already been set to
			// null.
			this.currentCamera = value;
			NorraRiaWrapper.viewport2DSetCamera(this.getNativeObject(), value.getNativeObject() );
			GC.KeepAlive(this);
		}

		get
		{
			return this.currentCamera;
		}
	}


	public unsafe void add(MapLayer layer)
	{
		this.addDisplayObject(layer);
		// Gives the layer a back-reference to this viewport before it is attached natively.
		layer._viewport = this;
		NorraRiaWrapper.viewport2DAddDisplayElement(this.getNativeObject(), layer.getNativeObject() );
		GC.KeepAlive(this);
	}
	public unsafe void add(PresentationLayer2D layer)
	{
		this.addDisplayObject(layer);
		layer._viewport = this;
		NorraRiaWrapper.viewport2DAddDisplayElement(this.getNativeObject(), layer.getNativeObject() );
		GC.KeepAlive(this);
	}

	public unsafe void snapShot(int systemBitmap)
	{
		// The bitmap is passed as a plain int handle, straight to native code.
		NorraRiaWrapper.viewport2DSnapShot(this.getNativeObject(), systemBitmap);
		GC.KeepAlive(this);
	}

	public unsafe NorraRia.Viewport2D* getNativeObject()	{ return (NorraRia.Viewport2D*)base.getNativeObject(); }


	protected override void cleanUp()
	{
		base.cleanUp();
	}
	/// <summary>
	/// When disposing, base.Dispose(true) runs inside finally, so the base cleanup still happens
	/// even if work is added to the empty try.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			try
			{
			}
			finally
			{
				base.Dispose(true);
			}
			return;
		}
		base.Dispose(false);
	}
}
}
