/*
 * Base wrapper for vector maps that forwards drawing style settings to the native object: point
 * symbol, line, fill, font, outline and text placement. Style objects are stored or rebuilt as
 * managed wrappers and cached in private fields. Numeric sizes cross as int or uint. Alignment and
 * offset values are unpacked into the separate arguments the native setters take. Getters read the
 * native object on each access, so the cached fields only hold the last wrapper handed out or set.
 */
using System;
using System.Security.Permissions;

namespace SolviZa {
public class VectorMap : Map {
	/// <summary>
	/// Each field holds the wrapper from the last get or set of its property; a get replaces the
	/// field with the wrapper built from the native pointer, or with null.
	/// </summary>
	private LineStyle _lineStyle;
	private FillStyle _fillStyle;
	private FontStyle _fontStyle;
	private Symbol _symbol;

	public enum HorizontalAlignment
	{
		Left,
		Center,
		Right
	}
	public enum VerticalAlignment
	{
		Top,
		Middle,
		Bottom
	}

	public Symbol PointSymbol
	{
		set
		{
			if( value != null )
				_symbol = value;
			unsafe{ NorraRia.VectorMap.SymbolSet( this.getNativeObject(), value.getNativeObject() ); }
			GC.KeepAlive(this);
		}
		get
		{
			unsafe
			{
				NorraRia.Symbol* syymbol = NorraRia.VectorMap.SymbolGet( this.getNativeObject() );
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
			// The native int is cast to uint, so a negative value such as -1 reads as 4294967295.
			// The setter casts back and, in an unchecked context, maps values above int.MaxValue
			// to negatives.
			unsafe{ int retInt = NorraRia.VectorMap.SymbolSizeGet( this.getNativeObject() ); GC.KeepAlive(this);  return (uint)retInt;} 
		}
		set
		{ 
			unsafe{ NorraRia.VectorMap.SymbolSizeSet( this.getNativeObject(), (int)value ); GC.KeepAlive(this);} 
		}
	}
	public LineStyle LineFeaturesStyle
	{
		set
		{
			if( value != null )
				_lineStyle = value;
			unsafe{ NorraRia.VectorMap.LineStyleSet( this.getNativeObject(), value.getNativeObject() ); }
			GC.KeepAlive(this);
		}
		get
		{
			unsafe
			{
				NorraRia.LineStyle* lstyle = NorraRia.VectorMap.LineStyleGet( this.getNativeObject() );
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
			unsafe{ int retInt = NorraRia.VectorMap.LineWidthGet( this.getNativeObject() ); GC.KeepAlive(this);  return (uint)retInt;} 
		}
		set
		{ 
			unsafe{ NorraRia.VectorMap.LineWidthSet( this.getNativeObject(), (int)value ); GC.KeepAlive(this);} 
		}
	}
	public FillStyle Fill
	{
		set
		{
			if( value != null )
				_fillStyle = value;
			unsafe{ NorraRia.VectorMap.FillSet( this.getNativeObject(), value.getNativeObject() ); }
			GC.KeepAlive(this);
		}
		get
		{
			unsafe
			{
				NorraRia.FillStyle* fstyle = NorraRia.VectorMap.FillGet( this.getNativeObject() );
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
			unsafe{ int retInt = NorraRia.VectorMap.TextSizeGet( this.getNativeObject() ); GC.KeepAlive(this);  return (uint)retInt;} 
		}
		set
		{ 
			unsafe{ NorraRia.VectorMap.TextSizeSet( this.getNativeObject(), (int)value ); GC.KeepAlive(this);} 
		}
	}
	public FontStyle Font
	{
		set
		{
			if( value != null )
				_fontStyle = value;
			unsafe{ NorraRia.VectorMap.FontSet( this.getNativeObject(), value.getNativeObject() ); }
			GC.KeepAlive(this);
		}
		get
		{
			unsafe
			{
				// A null native font pointer yields null; otherwise FontStyle.getFontStyle builds
				// the wrapper, which is cached and returned.
				NorraRia.FontStyle* fstyle = NorraRia.VectorMap.FontGet( this.getNativeObject() );
				if( fstyle != null )
					_fontStyle = FontStyle.getFontStyle(fstyle);
				else
					_fontStyle = null;
				return _fontStyle;
			}
		}
	}
	public uint OutlineSize 
	{
		get 
		{ 
			// OutlineSize already crosses as uint, so unlike the other sizes it needs no cast.
			unsafe{ uint retInt = NorraRia.VectorMap.OutlineSizeGet( this.getNativeObject() ); GC.KeepAlive(this);  return retInt;} 
		}
		set 
		{ 
			unsafe{ NorraRia.VectorMap.OutlineSizeSet( this.getNativeObject(), value ); GC.KeepAlive(this);} 
		}
	}
	public float OutlineFade 
	{
		get 
		{ 
			// The fade value is passed to and from the native object as a float, with no range
			// check here.
			unsafe{ float retFloat = NorraRia.VectorMap.OutlineFadeGet( this.getNativeObject() ); GC.KeepAlive(this);  return retFloat;} 
		}
		set 
		{ 
			unsafe{ NorraRia.VectorMap.OutlineFadeSet( this.getNativeObject(), value ); GC.KeepAlive(this);} 
		}
	}
	public Color OutlineColor
	{
		get
		{ 
			unsafe
			{
				// A null native color pointer returns null; otherwise the color is read in ARGB
				// format and wrapped in a managed Color.
				NorraRia.Color* cole = NorraRia.VectorMap.OutlineColorGet( this.getNativeObject() );
				if( cole != null )
				{
					Color retColor = new Color(NorraRia.Color.GetColor(cole,NorraRia.Color.ColorFormat.ARGB));
					GC.KeepAlive(this);
					return retColor;
				}
				GC.KeepAlive(this);
			}
			return null;
		}
	}
	public Alignment TextAlignment
	{
		set
		{
            unsafe
            {
                // Each of the nine Alignment values splits into a horizontal and a vertical native
                // value; for example, MiddleRight becomes Right and Middle. Any other value makes
                // no native call.
                switch (value)
                {
                    case Alignment.TopLeft: NorraRia.VectorMap.TextAlignmentSet(this.getNativeObject(), NorraRia.VectorMap.HorizontalAlignment.Left, NorraRia.VectorMap.VerticalAlignment.Top); break;
                    case Alignment.TopCenter: NorraRia.VectorMap.TextAlignmentSet(this.getNativeObject(), NorraRia.VectorMap.HorizontalAlignment.Center, NorraRia.VectorMap.VerticalAlignment.Top); break;
                    case Alignment.TopRight: NorraRia.VectorMap.TextAlignmentSet(this.getNativeObject(), NorraRia.VectorMap.HorizontalAlignment.Right, NorraRia.VectorMap.VerticalAlignment.Top); break;
                    case Alignment.MiddleLeft: NorraRia.VectorMap.TextAlignmentSet(this.getNativeObject(), NorraRia.VectorMap.HorizontalAlignment.Left, NorraRia.VectorMap.VerticalAlignment.Middle); break;
                    case Alignment.MiddleCenter: NorraRia.VectorMap.TextAlignmentSet(this.getNativeObject(), NorraRia.VectorMap.HorizontalAlignment.Center, NorraRia.VectorMap.VerticalAlignment.Middle); break;
                    case Alignment.MiddleRight: NorraRia.VectorMap.TextAlignmentSet(this.getNativeObject(), NorraRia.VectorMap.HorizontalAlignment.Right, NorraRia.VectorMap.VerticalAlignment.Middle); break;
                    case Alignment.BottomLeft: NorraRia.VectorMap.TextAlignmentSet(this.getNativeObject(), NorraRia.VectorMap.HorizontalAlignment.Left, NorraRia.VectorMap.VerticalAlignment.Bottom); break;
                    case Alignment.BottomCenter: NorraRia.VectorMap.TextAlignmentSet(this.getNativeObject(), NorraRia.VectorMap.HorizontalAlignment.Center, NorraRia.VectorMap.VerticalAlignment.Bottom); break;
                    case Alignment.BottomRight: NorraRia.VectorMap.TextAlignmentSet(this.getNativeObject(), NorraRia.VectorMap.HorizontalAlignment.Right, NorraRia.VectorMap.VerticalAlignment.Bottom); break;
                }
                GC.KeepAlive(this);
            }
		}
	}
	public ScreenPoint TextOffset
	{
		set
		{
			// Only the pixel values of the offset are used, and they are passed in x, y order even
			// though Y is read first.
			int y = value.Y._pixelValue;
			int x = value.X._pixelValue;
            unsafe
            {
                NorraRia.VectorMap.TextOffsetSet(this.getNativeObject(), x, y);
            }
			GC.KeepAlive(this);
		}
	}
	public string TextFormat
	{ 
		get 
		{
            unsafe
            {
                // The native text is copied into a managed string before KeepAlive, so the result
                // does not depend on native memory afterwards.
                string retString = new string(NorraRia.VectorMap.TextFormatGet(this.getNativeObject()));
                GC.KeepAlive(this);
			    return retString;
            }
		} 
	         
	}
		
	/// <summary>
	/// Derived wrappers hide this with casts to their own native types; the cast here is unchecked,
	/// so the base pointer must be a native vector map.
	/// </summary>
	public unsafe NorraRia.VectorMap* getNativeObject()
	{
		
		    return ((NorraRia.VectorMap*)(base.getNativeObject()));
		
	}
}

}
