/*
 * Wraps a native S57 map source group and exposes its rendering and catalog properties, nearly all
 * read-only, by querying the native object on each access. Getters that return styles or symbols
 * build managed wrappers from native pointers and cache them in private fields. Enum getters
 * translate native values to managed ones, with explicit fallbacks for values they do not
 * recognise. Expression is the only writable property, and it reports rejection by throwing.
 * updateDefaultS57Attributes passes an S57MapGroup's native object to the native attribute update
 * and returns its result.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;


namespace SolviZa {

public class S57MapSourceGroup : TiledMapSource
{
	/// <summary>
	/// Holds the list produced by the most recent getAvailableAttributesList call.
	/// </summary>
	private List<VectorAttribute> _attributesList;
	private LineStyle _lineStyle;
	private FillStyle _fillStyle;
	private BasicFont _basicFont;
	private Symbol _symbol;
	/// <summary>
	/// Hands both native pointers to the native update and returns its boolean result; s57MapGroup
	/// must be non-null because its pointer is read directly.
	/// </summary>
	public bool updateDefaultS57Attributes( S57MapGroup s57MapGroup )
	{
		unsafe
		{
			bool retInt = NorraRia.S57MapSourceGroup.UpdateDefaultS57Attributes( (NorraRia.S57MapSourceGroup*)getNativeObject(), s57MapGroup.getNativeObject() ); GC.KeepAlive(this);  return retInt;
		}
	}
	public LineStyle MapLineStyle
	{
		get
		{
			unsafe
			{
				// A null native style pointer yields null; otherwise LineStyle.getLineStyle builds
				// the wrapper, which is cached and returned.
				NorraRia.LineStyle* lstyle = NorraRia.S57MapSourceGroup.MapLineStyleGet( ( NorraRia.S57MapSourceGroup* )getNativeObject() );
				if( lstyle != null )
					_lineStyle = LineStyle.getLineStyle(lstyle);
				else
					_lineStyle = null;
				return _lineStyle;
			}
		}
	}
	public FillStyle MapFillStyle
	{
		get
		{
			unsafe
			{
				NorraRia.FillStyle* fstyle = NorraRia.S57MapSourceGroup.MapFillStyleGet( this.getNativeObject() );
				if( fstyle != null )
					_fillStyle = FillStyle.getFillStyle(fstyle);
				else
					_fillStyle = null;
				return _fillStyle;
			}
		}
	}
	public Symbol MapSymbol
	{ 
		get
		{
			unsafe
			{
				NorraRia.Symbol* syymbol = NorraRia.S57MapSourceGroup.MapSymbolGet( this.getNativeObject() );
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
			unsafe{ uint retInt = NorraRia.S57MapSourceGroup.SymbolSizeGet( this.getNativeObject() ); GC.KeepAlive(this); return retInt; } 
		}
	}
	public S57FeatureType FeatureType
	{
		get
		{ 
			unsafe
			{
				NorraRia.S57MapSourceGroup* ms = (NorraRia.S57MapSourceGroup*)getNativeObject();
				// Starts at S57NoFeature, so a native type that matches no case reads as no
				// feature.
				S57FeatureType retEnum = S57FeatureType.S57NoFeature;
				switch(NorraRia.S57MapSourceGroup.FeatureTypeGet( ms ))
				{
					case NorraRia.S57FeatureType.Point: retEnum = S57FeatureType.S57Point; break;
					case NorraRia.S57FeatureType.Line: retEnum = S57FeatureType.S57Line; break;
					case NorraRia.S57FeatureType.Area: retEnum = S57FeatureType.S57Area; break;
					case NorraRia.S57FeatureType.PointText: retEnum = S57FeatureType.S57PointText; break;
					case NorraRia.S57FeatureType.LineText: retEnum = S57FeatureType.S57LineText; break;
					case NorraRia.S57FeatureType.AreaText: retEnum = S57FeatureType.S57AreaText; break;
					case NorraRia.S57FeatureType.P3D: retEnum = S57FeatureType.S57Point3D; break;
				}
				GC.KeepAlive(this);   
				return retEnum;
			} 
		}
	}
	public String DatabaseName
	{
		get
		{
			unsafe
			{
				String retString = new String(NorraRia.S57MapSourceGroup.DatabaseNameGet( this.getNativeObject() )); GC.KeepAlive(this);   return retString; 
			}
		}
	}

	public override TiledMapSource.MapType TypeOfMap
	{
		get{ return TiledMapSource.MapType.S57Map; }
	}
		       

	public Enum ColorType
	{
		get
		{ 	
			unsafe
			{
				NorraRia.S57MapSourceGroup* ms = (NorraRia.S57MapSourceGroup*)getNativeObject();
				// Unknown native color types fall back to DAY; unlike the S57MapGroup color table
				// getter, Custom has its own case here and maps to CUSTOM.
				S57MapLayer.ColorType cType = S57MapLayer.ColorType.DAY;
				switch(NorraRia.S57MapSourceGroup.ColorTypeGet( ms ) )
				{
					case NorraRia.S57MapLayer.ColorType.Day: cType = S57MapLayer.ColorType.DAY; break;
					case NorraRia.S57MapLayer.ColorType.Night: cType = S57MapLayer.ColorType.NIGHT; break;
					case NorraRia.S57MapLayer.ColorType.Dusk: cType = S57MapLayer.ColorType.DUSK; break;
					case NorraRia.S57MapLayer.ColorType.Custom: cType = S57MapLayer.ColorType.CUSTOM; break;
				}
				// The enum is boxed into the general Enum return type, so callers compare it with
				// Equals or cast it back.
				Enum retEnum = cType;
				GC.KeepAlive(this);   
				return retEnum;
			} 
		}
	}

	public String Coverage
	{
		get
		{
			unsafe
			{
				String retString = new String(NorraRia.S57MapSourceGroup.CoverageGet( this.getNativeObject() )); GC.KeepAlive(this);
				return retString; 
			}
		}
	}

	public String Expression
	{
		set
		{ 
			unsafe
			{
				// The expression is copied to an unmanaged ANSI buffer and freed before the result
				// is checked, so the buffer is released on both the success path and the failure
				// path.
				sbyte* stg = (sbyte*)(void*)Marshal.StringToHGlobalAnsi(value);
				bool ret = NorraRia.S57MapSourceGroup.ExpressionSet( this.getNativeObject(), stg );
				IntPtr pointer = new IntPtr( stg );
				Marshal.FreeHGlobal( pointer );
				// A false native result means the expression was rejected; it surfaces as an
				// AdvancedMappingException carrying InvalidInputParameters.
				if( !ret )
				{
					AdvancedMappingException Ex = new AdvancedMappingException();
					Ex.ErrorValue = AdvancedMappingReturnCode.InvalidInputParameters;
					throw Ex;
				}
				GC.KeepAlive(this);
			}
		}
		get
		{ 
			unsafe
			{
				String retString = new String(NorraRia.S57MapSourceGroup.ExpressionGet( this.getNativeObject() )); GC.KeepAlive(this); return retString; 
			}
		}
	}

	public String FeatureClass
	{
		get 
		{
			unsafe
			{
				String retString = new String(NorraRia.S57MapSourceGroup.FeatureClassGet( this.getNativeObject() )); GC.KeepAlive(this);
				return retString; 
			}
		}
	}

	public uint FeatureCode
	{
		get
		{
			unsafe{ uint retInt = NorraRia.S57MapSourceGroup.FeatureCodeGet( this.getNativeObject() ); GC.KeepAlive(this);  return retInt;} 
		}
	}

	public uint FontSize
	{
		get
		{ 
			unsafe{ uint retInt = NorraRia.S57MapSourceGroup.FontSizeGet( this.getNativeObject() ); GC.KeepAlive(this);  return retInt;} 
		}
	}

	public String Library
	{
		get 
		{
			unsafe
			{
				String retString = new String(NorraRia.S57MapSourceGroup.LibraryGet( this.getNativeObject() )); GC.KeepAlive(this);
				return retString; 
			}
		}
	}

	public uint LineWidth
	{
		get
		{ 
			unsafe{ uint retInt = NorraRia.S57MapSourceGroup.LineWidthGet( this.getNativeObject() ); GC.KeepAlive(this);  return retInt;} 
		}
	}

	public bool S52VisibilityState
	{
		get
		{
			unsafe{ bool retState = NorraRia.S57MapSourceGroup.S52VisibilityStateGet( this.getNativeObject() ); GC.KeepAlive(this);  return retState;} 
		}
	}

	public List<VectorAttribute> getAvailableAttributesList()
	{
		unsafe
		{
			NorraRia.S57MapSourceGroup* sgc = (NorraRia.S57MapSourceGroup*)getNativeObject();
			// Each call converts the native attribute collection through TypeConvert and replaces
			// the cached field with the result, which is also the list returned.
			_attributesList = TypeConvert.toVectorAttributeslist(NorraRia.S57MapSourceGroup.GetAvailableAttributes( sgc ));
			GC.KeepAlive(this);
			return _attributesList;
		}
	}

	/// <summary>
	/// Reinterprets the base pointer as the native group type with no runtime check, so this
	/// wrapper must hold that native type.
	/// </summary>
	public unsafe NorraRia.S57MapSourceGroup* getNativeObject() { return (NorraRia.S57MapSourceGroup*)(base.getNativeObject()); }

	private bool updateDefaultAttributes(Map mapPresentationObj)
	{ 
		return false;
	}
}
}
