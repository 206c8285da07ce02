/*
 * Exposes ADRG-specific, read-only settings of a tiled map source. Each getter forwards to the
 * native object and converts the result to managed types, then calls GC.KeepAlive so the wrapper
 * stays reachable while its native pointer is in use.
 */
using System;
using System.Security.Permissions;

namespace SolviZa {
public class ADRGMapSource : TiledMapSource {

	public ColorMode ADRGColorMode
	{
		get
		{
			unsafe
			{
				ColorMode cMode;
				// A native mode other than Monochrome or Color falls to the default branch and is
				// reported as Monochrome.
				switch(NorraRia.ADRGMapSource.ADRGColorModeGet(this.getNativeObject()))
				{
					case NorraRia.ColorMode.Monochrome: cMode = ColorMode.Monochrome; break;
					case NorraRia.ColorMode.Color: cMode = ColorMode.Color; break;
					default:  cMode = ColorMode.Monochrome; break;
				}
				GC.KeepAlive(this);
				return cMode;
			}
		}
	}

	public String ADRGCategory
	{
		get{ unsafe{ String retStr = new String(NorraRia.ADRGMapSource.ADRGCategoryGet( this.getNativeObject() )); GC.KeepAlive(this); return retStr; } }
	}

	public override TiledMapSource.MapType TypeOfMap
	{
		get{ return TiledMapSource.MapType.ADRGMap; }
	}
	public int Intensity
	{
		get{ unsafe{ int retInt = NorraRia.ADRGMapSource.IntensityGet( this.getNativeObject() ); GC.KeepAlive(this);  return retInt;} } 
	}
	/// <summary>
	/// Reinterprets the base pointer as the native ADRG type with no runtime check.
	/// </summary>
	public unsafe NorraRia.ADRGMapSource* getNativeObject() { return ((NorraRia.ADRGMapSource*)(base.getNativeObject())); }
}
}
