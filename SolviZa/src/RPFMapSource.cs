/*
 * Base wrapper for RPF map sources that reports map type RPFMap and reads intensity from the
 * native object; the CADRG and CIB subclasses override the type.
 */
using System;
using System.Security.Permissions;

namespace SolviZa {
public class RPFMapSource : TiledMapSource {

	public override TiledMapSource.MapType TypeOfMap
	{
		get{ return TiledMapSource.MapType.RPFMap; }
	}
	public int Intensity
	{
		get{ unsafe{ int retInt = NorraRia.RPFMapSource.IntensityGet( this.getNativeObject() ); GC.KeepAlive(this);  return retInt;} } 
	}
	public unsafe NorraRia.RPFMapSource* getNativeObject() { return ((NorraRia.RPFMapSource*)(base.getNativeObject())); }
}

}
