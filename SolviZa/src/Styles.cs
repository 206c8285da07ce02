/*
 * Wraps styles held by the engine as managed peers whose properties are stored under named keys on
 * the native object, as the primitives' are. These cover lines, fills, fonts and symbols, plus
 * materials and projections. The line, fill and symbol base classes record a type tag in their
 * protected constructors, so a subclass's base call sets the tag before the subclass writes its
 * own keys. Static get helpers turn a native pointer back into its managed peer through
 * IVCCLIFactory.GetCLIObject and a cast. Each class hides getNativeObject with a version typed to
 * its own native pointer.
 */
using System;

namespace SolviZa
{
    /// <summary>A line style held by the engine; the managed peer is found again from its native pointer.</summary>
    public class LineStyle : BaseObject
    {
        public enum LineStyleType
        {
            Basic,
            Marker
        }

        protected unsafe LineStyle(LineStyleType type)
        {
            // The enum is stored as an int and cast back in TypeOfLineStyle, so the stored number,
            // not the name, is what the engine holds.
            NorraRia.Native.Set(getNativeObject(), "LineStyle.Type", (int)type);
        }

        public unsafe LineStyleType TypeOfLineStyle
        {
            get { return (LineStyleType)NorraRia.Native.Get<int>(getNativeObject(), "LineStyle.Type"); }
        }

        internal static unsafe LineStyle getLineStyle(NorraRia.LineStyle* nativeStyle)
        {
            // The explicit cast throws InvalidCastException if the peer found is not a LineStyle.
            return (LineStyle)IVCCLIFactory.GetCLIObject((NorraRia.Object*)nativeStyle);
        }

        /// <summary>
        /// This hides the base method rather than overriding it, so a call through a BaseObject
        /// reference still gets the untyped base pointer.
        /// </summary>
        public unsafe new NorraRia.LineStyle* getNativeObject()
        {
            return (NorraRia.LineStyle*)base.getNativeObject();
        }
    }

    /// <summary>A plain line: solid, dashed, dotted or none.</summary>
    public class BasicLine : LineStyle
    {
        public enum BasicLineType
        {
            SOLID_LINE,
            DASHED_LINE,
            kDotted,
            NO_LINE,
            LT_NONE = NO_LINE
        }

        /// <summary>
        /// A line made without arguments is solid.
        /// </summary>
        public BasicLine() : this(BasicLineType.SOLID_LINE) { }

        /// <summary>
        /// The base constructor runs first and stores the Basic tag; only then is LineType written.
        /// </summary>
        public unsafe BasicLine(BasicLineType lineType) : base(LineStyleType.Basic)
        {
            LineType = lineType;
        }

        public unsafe BasicLineType LineType
        {
            get { return NorraRia.Native.Get<BasicLineType>(getNativeObject(), "BasicLine.LineType"); }
            set { NorraRia.Native.Set(getNativeObject(), "BasicLine.LineType", value); }
        }
    }

    /// <summary>A fill style held by the engine.</summary>
    public class FillStyle : BaseObject
    {
        public enum FillStyleType
        {
            Basic,
            Marker
        }

        protected unsafe FillStyle(FillStyleType type)
        {
            // Same int-tag scheme as LineStyle, under "FillStyle.Type".
            NorraRia.Native.Set(getNativeObject(), "FillStyle.Type", (int)type);
        }

        public unsafe FillStyleType TypeOfFillStyle
        {
            get { return (FillStyleType)NorraRia.Native.Get<int>(getNativeObject(), "FillStyle.Type"); }
        }

        internal static unsafe FillStyle getFillStyle(NorraRia.FillStyle* nativeStyle)
        {
            // As with getLineStyle, the cast throws if the peer is of another family.
            return (FillStyle)IVCCLIFactory.GetCLIObject((NorraRia.Object*)nativeStyle);
        }

        public unsafe new NorraRia.FillStyle* getNativeObject()
        {
            return (NorraRia.FillStyle*)base.getNativeObject();
        }
    }

    /// <summary>A plain fill: solid, hatched, background or none.</summary>
    public class BasicFill : FillStyle
    {
        public enum BasicFillType
        {
            SOLID,
            NO_FILL,
            BAS_BACKGROUND_FILL,
            kDiagCross,
            kSolid = SOLID,
            BASIC_FILL_SOLID = SOLID,
            /// <summary>
            /// kSolid, BASIC_FILL_SOLID and FillTransparent are aliases, equal to SOLID and
            /// NO_FILL, so either name stores the same value.
            /// </summary>
            FillTransparent = NO_FILL
        }

        public BasicFill() : this(BasicFillType.SOLID) { }

        public unsafe BasicFill(BasicFillType fillType) : base(FillStyleType.Basic)
        {
            // Set after the base constructor has stored the Basic fill tag.
            FillType = fillType;
        }

        public unsafe BasicFillType FillType
        {
            get { return NorraRia.Native.Get<BasicFillType>(getNativeObject(), "BasicFill.FillType"); }
            set { NorraRia.Native.Set(getNativeObject(), "BasicFill.FillType", value); }
        }
    }

    /// <summary>A font held by the engine.</summary>
    public class FontStyle : BaseObject
    {
        /// <summary>
        /// FontStyle writes no type tag; a subclass such as BasicFont supplies all its keys itself.
        /// </summary>
        protected FontStyle() { }

        internal static unsafe FontStyle getFontStyle(NorraRia.FontStyle* nativeStyle)
        {
            return (FontStyle)IVCCLIFactory.GetCLIObject((NorraRia.Object*)nativeStyle);
        }

        public unsafe new NorraRia.FontStyle* getNativeObject()
        {
            return (NorraRia.FontStyle*)base.getNativeObject();
        }
    }

    /// <summary>A font by family name and style.</summary>
    public class BasicFont : FontStyle
    {
        public enum BasicFontStyle
        {
            Plain,
            bold,
            italic
        }

        public BasicFont(string family) : this(family, BasicFontStyle.Plain) { }

        /// <summary>
        /// Family and style are written once here, and the class exposes getters only, so they
        /// cannot be changed through it afterwards.
        /// </summary>
        public unsafe BasicFont(string family, BasicFontStyle style)
        {
            NorraRia.Native.Set(getNativeObject(), "BasicFont.Family", family);
            NorraRia.Native.Set(getNativeObject(), "BasicFont.Style", style);
        }

        public unsafe string Family { get { return NorraRia.Native.Get<string>(getNativeObject(), "BasicFont.Family"); } }
        public unsafe BasicFontStyle Style { get { return NorraRia.Native.Get<BasicFontStyle>(getNativeObject(), "BasicFont.Style"); } }
    }

    /// <summary>A symbol drawn by markers.</summary>
    public class Symbol : BaseObject
    {
        public enum SymbolType
        {
            SymbolScreenGroup,
            SymbolGraphic
        }

        protected unsafe Symbol(SymbolType type)
        {
            // The enum value is passed as it is, and TypeOfSymbol reads it back with the same enum
            // type argument.
            NorraRia.Native.Set(getNativeObject(), "Symbol.Type", type);
        }

        public unsafe SymbolType TypeOfSymbol { get { return NorraRia.Native.Get<SymbolType>(getNativeObject(), "Symbol.Type"); } }

        internal static unsafe Symbol getSymbol(NorraRia.Symbol* nativeSymbol)
        {
            return (Symbol)IVCCLIFactory.GetCLIObject((NorraRia.Object*)nativeSymbol);
        }

        public unsafe new NorraRia.Symbol* getNativeObject()
        {
            return (NorraRia.Symbol*)base.getNativeObject();
        }
    }

    /// <summary>A surface material of 3D primitives.</summary>
    public class Material : BaseObject
    {
        public unsafe new NorraRia.BaseMaterial* getNativeObject()
        {
            return (NorraRia.BaseMaterial*)base.getNativeObject();
        }
    }

    /// <summary>A map projection for 2D cameras.</summary>
    public class Projection : BaseObject
    {
        /// <summary>
        /// The base pointer is already NorraRia.Object*, so this version returns it without a cast.
        /// </summary>
        public unsafe new NorraRia.Object* getNativeObject()
        {
            return base.getNativeObject();
        }
    }
}
