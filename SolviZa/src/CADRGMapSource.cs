/*
 * Wraps a native CADRG map source as an RPF map source and exposes its color mode and category.
 * Each of these getters reads the native object on every access.
 */
using System;
using System.Security.Permissions;

namespace SolviZa {
public class CADRGMapSource : RPFMapSource {

	internal unsafe CADRGMapSource( NorraRia.CADRGMapSource* nativeMapSource )
	{
	    bool success = false;
	    // If storing the native pointer throws, the finally block disposes the half-built wrapper,
	    // and the exception still propagates to the caller.
	    try
	    {
		    setNativeObject( (NorraRia.Object*)nativeMapSource );
		    success = true;
	    }
	    finally
	    {
		    if ( !success )
		    {
			    this.Dispose( true );
		    }
	    }
    }

	public ColorMode CADRGColorMode
	{
		get
		{
			unsafe
			{
				// A native mode that matches neither case leaves this default enum value rather
				// than an explicit fallback.
				ColorMode cMode = new ColorMode();
				switch(NorraRia.CADRGMapSource.CADRGColorModeGet(this.getNativeObject()))
				{
					case NorraRia.ColorMode.Monochrome: cMode = ColorMode.Monochrome; break;
					case NorraRia.ColorMode.Color: cMode = ColorMode.Color; break;
				}
				GC.KeepAlive(this);
				return cMode;
			}
		}
	}

	public String CADRGCategory
	{
		get { unsafe{ String retStr = new String(NorraRia.CADRGMapSource.CADRGCategoryGet( this.getNativeObject() )); GC.KeepAlive(this); return retStr; } }
	}

	public override TiledMapSource.MapType TypeOfMap
	{
		get{ return TiledMapSource.MapType.CADRGMap; }
	}

	public unsafe NorraRia.CADRGMapSource* getNativeObject() { return ((NorraRia.CADRGMapSource*)(base.getNativeObject())); }
}
}
