/*
 * Wraps a native CIB map source and reports its data set name and product level through getters
 * that read the native object. The constructor stores the pointer and disposes itself if that step
 * fails.
 */
using System;
using System.Security.Permissions;

namespace SolviZa {
public class CIBMapSource : RPFMapSource {
	
	internal unsafe CIBMapSource( NorraRia.CIBMapSource* nativeMapSource )
    {
	    bool success = false;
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
	
	public override TiledMapSource.MapType TypeOfMap
	{
		get { return TiledMapSource.MapType.CIBMap; }
	}

	public String DataSetName
	{
		get 
		{
			// GC.KeepAlive keeps the wrapper reachable until the native string has been copied
			// into a managed string.
			unsafe{ String retString = new String(NorraRia.CIBMapSource.DataSetNameGet( this.getNativeObject() )); GC.KeepAlive(this);  return retString;}
		}
	}

	public uint CIBProductLevel
	{
		get
		{ 
			unsafe{ uint retInt = NorraRia.CIBMapSource.CIBProductLevelGet( this.getNativeObject() ); GC.KeepAlive(this);  return retInt;} 
		}
	}
	public unsafe NorraRia.CIBMapSource* getNativeObject() { return ((NorraRia.CIBMapSource*)(base.getNativeObject())); }
}
}
