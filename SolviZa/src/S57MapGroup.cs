/*
 * Wraps a native S57 map group, forwarding style, color table, visibility and size settings to the
 * native object and looking up individual S57 maps by name. Style properties pair a native setter
 * with a getter that rebuilds a managed wrapper from the native pointer. Each of these getters
 * caches its wrapper in a private field, which holds whatever the last get or set produced.
 * Numeric sizes travel to and from the native side as int and are exposed as uint. Native calls
 * are followed by GC.KeepAlive so the wrapper cannot be collected while its pointer is in use.
 */
using System;
using System.Runtime.InteropServices;

namespace SolviZa {

public class S57MapGroup : MapGroup {
	
	/// <summary>
	/// Cached wrappers from the last get or set of the matching property; a get replaces the field
	/// with the wrapper built from the native pointer, or with null.
	/// </summary>
	private LineStyle _lineStyle;
	private FillStyle _fillStyle;
	private BasicFont _basicFont;
	private Symbol _symbol;

	public void setMapSource( MapSource source )
	{
		unsafe{ NorraRia.S57MapGroup.SetMapSource( getNativeObject(), source.getNativeObject() ); GC.KeepAlive(this);  }
	}

	public Enum ColorTable
	{
		get
		{
			unsafe
			{
				NorraRia.S57MapLayer.ColorType ct =  NorraRia.S57MapGroup.ColorTableGet( getNativeObject() ); GC.KeepAlive(this); 
				// The default label shares the Day branch, so any unrecognised native color type
				// reads as DAY.
				switch(ct)
				{
					default:
					case NorraRia.S57MapLayer.ColorType.Day: return S57MapLayer.ColorType.DAY;
					case NorraRia.S57MapLayer.ColorType.Night: return S57MapLayer.ColorType.NIGHT;
					case NorraRia.S57MapLayer.ColorType.Dusk: return S57MapLayer.ColorType.DUSK;
				}
			}
		}
		set
		{
			unsafe
			{
				// Values other than DAY, NIGHT or DUSK, including null, match no branch and leave
				// the native color table unchanged.
				if( S57MapLayer.ColorType.DAY.Equals(value) )
					NorraRia.S57MapGroup.ColorTableSet( getNativeObject(), NorraRia.S57MapLayer.ColorType.Day );
				else if( S57MapLayer.ColorType.NIGHT.Equals(value) )
					NorraRia.S57MapGroup.ColorTableSet( getNativeObject(), NorraRia.S57MapLayer.ColorType.Night );
				else if( S57MapLayer.ColorType.DUSK.Equals(value) )
					NorraRia.S57MapGroup.ColorTableSet( getNativeObject(), NorraRia.S57MapLayer.ColorType.Dusk );
				GC.KeepAlive(this);
			}
		}
	}

	public bool S52VisibilityState
	{
		get
		{
			unsafe{ bool retState = NorraRia.S57MapGroup.S52VisibilityStateGet( this.getNativeObject() ); GC.KeepAlive(this);  return retState; } 
		}
		set
		{ 
			unsafe{ NorraRia.S57MapGroup.S52VisibilityStateSet( this.getNativeObject(), value ); GC.KeepAlive(this);} 
		}
	}

	public Symbol PointSymbol
	{
		set
		{
			if( value != null )
				_symbol = value;
			unsafe{ NorraRia.S57MapGroup.SymbolSet( this.getNativeObject(), value.getNativeObject() ); }
			GC.KeepAlive(this);
		}
		get
		{
			unsafe
			{
				NorraRia.Symbol* syymbol = NorraRia.S57MapGroup.SymbolGet( this.getNativeObject() );
				if( syymbol != null )
					_symbol = Symbol.getSymbol(syymbol);
				else
					_symbol = null;
				return _symbol;
			}
		}
	}
	public uint SymbolSize
	{
		get
		{ 
			// A negative native value wraps on the cast; for example, -1 reads as 4294967295.
			unsafe{ int retInt = NorraRia.S57MapGroup.SymbolSizeGet( this.getNativeObject() ); GC.KeepAlive(this);  return (uint)retInt;} 
		}
		set
		{ 
			// The setter casts back to int, so in an unchecked context values above int.MaxValue
			// arrive negative; for example, 3000000000 becomes -1294967296.
			unsafe{ NorraRia.S57MapGroup.SymbolSizeSet( this.getNativeObject(), (int)value ); GC.KeepAlive(this);} 
		}
	}
	public LineStyle LineFeaturesStyle
	{
		set
		{
			if( value != null )
				_lineStyle = value;
			unsafe{ NorraRia.S57MapGroup.LineStyleSet( this.getNativeObject(), value.getNativeObject() ); }
			GC.KeepAlive(this);
		}
		get
		{
			unsafe
			{
				NorraRia.LineStyle* lstyle = NorraRia.S57MapGroup.LineStyleGet( this.getNativeObject() );
				if( lstyle != null )
					_lineStyle = LineStyle.getLineStyle(lstyle);
				else
					_lineStyle = null;
				return _lineStyle;
			}
		}
	}
	public uint LineWidth
	{
		get
		{ 
			unsafe{ int retInt = NorraRia.S57MapGroup.LineWidthGet( this.getNativeObject() ); GC.KeepAlive(this);  return (uint)retInt;} 
		}
		set
		{ 
			unsafe{ NorraRia.S57MapGroup.LineWidthSet( this.getNativeObject(), (int)value ); GC.KeepAlive(this);} 
		}
	}
	public FillStyle Fill
	{
		set
		{
			if( value != null )
				_fillStyle = value;
			unsafe{ NorraRia.S57MapGroup.FillSet( this.getNativeObject(), value.getNativeObject() ); }
			GC.KeepAlive(this);
		}
		get
		{
			unsafe
			{
				NorraRia.FillStyle* fstyle = NorraRia.S57MapGroup.FillGet( this.getNativeObject() );
				if( fstyle != null )
					_fillStyle = FillStyle.getFillStyle(fstyle);
				else
					_fillStyle = null;
				return _fillStyle;
			}
		}
	}
	public uint TextSize
	{
		get
		{ 
			unsafe{ int retInt = NorraRia.S57MapGroup.TextSizeGet( this.getNativeObject() ); GC.KeepAlive(this);  return (uint)retInt;} 
		}
		set
		{ 
			unsafe{ NorraRia.S57MapGroup.TextSizeSet( this.getNativeObject(), (int)value ); GC.KeepAlive(this);} 
		}
	}
	public BasicFont Font
	{
		set
		{
			if( value != null )
				_basicFont = value;
			unsafe{ NorraRia.S57MapGroup.FontSet( this.getNativeObject(), value.getNativeObject() ); }
			GC.KeepAlive(this);
		}
	}

	public Color MapColor
	{
		get 
		{
			unsafe{ Color retColor = new Color(NorraRia.S57MapGroup.MapColorGet( this.getNativeObject() )); GC.KeepAlive(this);  return retColor;} 
		}
	}

	public unsafe NorraRia.S57VectorMap* getS57Map( String mapName )
	{

		unsafe
		{
			NorraRia.S57VectorMap* retmap = null;
			// The name is copied into an unmanaged ANSI buffer that is freed right after the
			// lookup, so the native side must not keep the pointer.
			sbyte* stg = (sbyte*)(void*)Marshal.StringToHGlobalAnsi(mapName);
			retmap = NorraRia.S57MapGroup.GetMapS57( this.getNativeObject(), stg );
			IntPtr pointer = new IntPtr( stg );
			Marshal.FreeHGlobal( pointer );
			// Returns the raw native map pointer, or null when the native lookup returns null; no
			// managed wrapper is created.
			if( retmap != null )
			{
				GC.KeepAlive(this);
				return retmap;
			}
		}
		return null;
	}

	public unsafe NorraRia.S57MapGroup* getNativeObject() { return ((NorraRia.S57MapGroup*)(base.getNativeObject())); }

	/// <summary>
	/// Replaces the base cleanUp with an empty body.
	/// </summary>
	protected override void cleanUp()
	{
	}
}
}
