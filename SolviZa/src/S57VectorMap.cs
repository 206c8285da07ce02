/*
 * Wraps a native S57 vector map, forwarding its source, color table, visibility flag and name to
 * the native object. Strings cross the boundary as ANSI copies. Each call ends with GC.KeepAlive
 * so the wrapper stays reachable while its native pointer is in use.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace SolviZa {

public class S57VectorMap : VectorMap {
	
	[Obsolete("Please use setMapSource")]
	public void setMapSource( MapSource newSource,
		int id,
		String expression )
	{
		unsafe
		{
			// Only newSource reaches the native call; id and expression are not used, so this acts
			// like the one-argument overload.
			NorraRia.S57VectorMap.SetMapSource(this.getNativeObject(),newSource.getNativeObject());
			GC.KeepAlive(this);
		}
	}

	public void setMapSource( MapSource newSource )
	{
		unsafe
		{
			NorraRia.S57VectorMap.SetMapSource(this.getNativeObject(),newSource.getNativeObject());
			GC.KeepAlive(this);
		}
	}

	public Enum ColorTable
	{
		get
		{
			unsafe
			{
				NorraRia.S57MapLayer.ColorType ct = NorraRia.S57VectorMap.ColorTableGet( getNativeObject() );
				// Any native value other than Night or Dusk, including Custom, reads as DAY
				// through the shared default branch.
				switch(ct)
				{
					default:
					case NorraRia.S57MapLayer.ColorType.Day: GC.KeepAlive(this);return S57MapLayer.ColorType.DAY;
					case NorraRia.S57MapLayer.ColorType.Night: GC.KeepAlive(this);return S57MapLayer.ColorType.NIGHT;
					case NorraRia.S57MapLayer.ColorType.Dusk: GC.KeepAlive(this);return S57MapLayer.ColorType.DUSK;
				}
			}
		}
		set
		{
			unsafe
			{
				NorraRia.S57VectorMap* nativeMap = getNativeObject();
				// Values other than DAY, NIGHT or DUSK make no native call, so the current table
				// stays as it was.
				if( S57MapLayer.ColorType.DAY.Equals(value) )
					NorraRia.S57VectorMap.ColorTableSet(nativeMap,NorraRia.S57MapLayer.ColorType.Day);
				else if( S57MapLayer.ColorType.NIGHT.Equals(value) )
					NorraRia.S57VectorMap.ColorTableSet(nativeMap,NorraRia.S57MapLayer.ColorType.Night);
				else if( S57MapLayer.ColorType.DUSK.Equals(value) )
					NorraRia.S57VectorMap.ColorTableSet(nativeMap,NorraRia.S57MapLayer.ColorType.Dusk);
				GC.KeepAlive(this);
			}
		}
	}

	[Obsolete("Please use style sheets")]
	public bool S52VisibilityState
	{
		get
		{
			unsafe{ bool retState = NorraRia.S57VectorMap.S52VisibilityStateGet( this.getNativeObject() ); GC.KeepAlive(this);  return retState;} 
		}
		set
		{ 
			unsafe{ NorraRia.S57VectorMap.S52VisibilityStateSet( this.getNativeObject(), value ); GC.KeepAlive(this);} 
		}
	}

	public String MapName
	{
		set 
		{ 
			unsafe
			{
				// The ANSI copy is freed right after MapNameSet returns, so the native side must
				// copy the name if it keeps it.
				sbyte* stg = (sbyte*)(void*)Marshal.StringToHGlobalAnsi(value);
				NorraRia.S57VectorMap.MapNameSet(this.getNativeObject(),stg);
				IntPtr pointer = new IntPtr( stg );
				Marshal.FreeHGlobal( pointer );
				GC.KeepAlive(this);
			}
		}
		get
		{
			unsafe
			{
				sbyte* stg = NorraRia.S57VectorMap.MapNameGet( this.getNativeObject() ); String name = new String(stg); GC.KeepAlive(this);  return name;
			}
		}
	}

	public unsafe NorraRia.S57VectorMap* getNativeObject() { return ((NorraRia.S57VectorMap*)(base.getNativeObject())); }
}

}
