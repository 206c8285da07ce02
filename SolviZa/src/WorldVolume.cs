/*
 * Serves as the base for 3D volume primitives, forwarding material, wireframe, double-sided, edge
 * line and edge color settings to the native object through Module1 functions, each call followed
 * by GC.KeepAlive(this).
 */
using System;

namespace SolviZa
{
    abstract unsafe public class WorldVolume : WorldPrimitive3D
    {
        unsafe public Material ShapeMaterial
        {
            set
            {
                // Write-only; value must not be null, since its native pointer is read and
                // reinterpreted as NorraRia.BaseMaterial* for the call.
                Module1.gnp(getNativeObject(), (NorraRia.BaseMaterial*)value.getNativeObject());
                GC.KeepAlive(this);
            }
        }

        unsafe public bool Wireframe
        {
            get
            {
                bool rtn = Module1.gns(getNativeObject());
                GC.KeepAlive(this);
                return rtn;
            }
            set
            {
                // Wireframe, DoubleSidedMode and EdgeLine are plain flags forwarded without
                // checks.
                Module1.gnr(getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }
        unsafe public bool DoubleSidedMode
        {
            get
            {
                bool rtn = Module1.gld(getNativeObject());
                GC.KeepAlive(this);
                return rtn;
            }
            set
            {
                Module1.glc(getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }
        
        unsafe public bool EdgeLine
        {
            get
            {
                bool rtn = Module1.gnw(getNativeObject());
                GC.KeepAlive(this);
                return rtn;
            }
            set
            {
                Module1.gnv(getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }
        

        unsafe public Color EdgeColor
        {
            get
            {
                // Read-only; a null native edge color yields null, otherwise Module1.dpv packs it
                // as RGBA for the Color constructor.
                NorraRia.Color* clrEdge = Module1.gny(getNativeObject());
                if (clrEdge != null)
                {
                    Color retColor = new Color(Module1.dpv(clrEdge, NorraRia.Color.ColorFormat.RGBA));
                    GC.KeepAlive(this);
                    return retColor;
                }
                GC.KeepAlive(this);
                return null;
            }
        }

        unsafe public ushort EdgeLineSize
        {
            get
            {
                // The edge line size is a ushort, so it ranges from 0 to 65535.
                ushort rtn = Module1.goa(getNativeObject());
                GC.KeepAlive(this);
                return rtn;
            }
            set
            {
                Module1.gnz(getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        unsafe public NorraRia.WorldVolume* getNativeObject()
        {
            return (NorraRia.WorldVolume*)((DisplayObject)this).getNativeObject();
        }
    }

 }
