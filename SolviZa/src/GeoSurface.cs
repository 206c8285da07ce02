/*
 * Wraps a native surface primitive so that managed code can read and change its drawing type,
 * material, wireframe, double-sided and edge-line settings. Each property gets the native pointer
 * through getNativeObject, calls the matching native function, then calls GC.KeepAlive so the
 * wrapper stays reachable while the native call uses its pointer. The surface type crosses the
 * boundary between two parallel enums, converted by switch statements that fall back to Triangles.
 * Some properties work in one direction only: SurfaceMaterial can only be set and EdgeColor can
 * only be read.
 */
using System;




using NorraRia;

namespace SolviZa
{
    /// <summary>
    /// A GeoPrimitive3D that is used to represent surface data.
    /// </summary>
    public partial class GeoSurface : GeoPrimitive3D
    {

        /// <summary>
        /// Various types of surfaces the the GeoSurface can represent.
        /// </summary>
        public enum GeoSurfaceType 
        { 
          GeoSurfaceLines, 
          GeoSurfaceLineLoop, 
          GeoSurfaceLineStrip, 
          GeoSurfaceTriangles, 
          GeoSurfaceTriangleStrip, 
          GeoSurfaceTriangleFan, 
          GeoSurfaceQuads, 
          GeoSurfaceQuadStrip, 
          GeoSurfacePolygon
        };


        /// <summary>
        /// The type of the surface, or Triangles if it is not set.
        /// </summary>
        public GeoSurfaceType SurfaceType
        {
            // Reads the type from the native object on every call and converts it through
            // getManagedType, so the native object, not a managed field, holds the current value.
            get
            {
                unsafe
                {

                    // The getter maps back every native type that the setter can store; any other
                    // value reads as Triangles.
                    GeoSurfaceType managedType = getManagedType(GeoSurface_GetSurfaceType(getNativeObject()));

                    GC.KeepAlive(this);
                    return managedType;
                }
            }
            set
            {
                
                // Triangles is the starting value. A value outside the nine named members, for
                // example (GeoSurfaceType)42, matches no case, so the native surface is set to
                // Triangles, and reading SurfaceType afterwards gives Triangles, not 42.
                NorraRia.GeoSurface.GeoSurfaceType nativeType = NorraRia.GeoSurface.GeoSurfaceType.GeoSurfaceTriangles;

                // This is the same mapping as getNativeType. Adding a member to either enum means
                // changing this switch, getNativeType and getManagedType, so that set and get stay
                // symmetric.
                switch (value)
                {
                    case GeoSurfaceType.GeoSurfaceLines: nativeType = NorraRia.GeoSurface.GeoSurfaceType.GeoSurfaceLines; break;
                    case GeoSurfaceType.GeoSurfaceLineLoop: nativeType = NorraRia.GeoSurface.GeoSurfaceType.GeoSurfaceLineLoop; break;
                    case GeoSurfaceType.GeoSurfaceLineStrip: nativeType = NorraRia.GeoSurface.GeoSurfaceType.GeoSurfaceLineStrip; break;
                    case GeoSurfaceType.GeoSurfaceTriangles: nativeType = NorraRia.GeoSurface.GeoSurfaceType.GeoSurfaceTriangles; break;
                    case GeoSurfaceType.GeoSurfaceTriangleStrip: nativeType = NorraRia.GeoSurface.GeoSurfaceType.GeoSurfaceTriangleStrip; break;
                    case GeoSurfaceType.GeoSurfaceTriangleFan: nativeType = NorraRia.GeoSurface.GeoSurfaceType.GeoSurfaceTriangleFan; break;
                    case GeoSurfaceType.GeoSurfaceQuads: nativeType = NorraRia.GeoSurface.GeoSurfaceType.GeoSurfaceQuads; break;
                    case GeoSurfaceType.GeoSurfaceQuadStrip: nativeType = NorraRia.GeoSurface.GeoSurfaceType.GeoSurfaceQuadStrip; break;
                    case GeoSurfaceType.GeoSurfacePolygon: nativeType = NorraRia.GeoSurface.GeoSurfaceType.GeoSurfacePolygon; break;
                }

                unsafe
                {
                    // GC.KeepAlive must stay after the native call, because it keeps this wrapper
                    // reachable until the pointer from getNativeObject is no longer in use.
                    GeoSurface_SetSurfaceType(getNativeObject(), nativeType);
                    GC.KeepAlive(this);
                }
            }
        }

        /// <summary>
        /// Sets the Material for the surface.
        /// </summary>
        public unsafe Material SurfaceMaterial
        {
            set
            {
                // The material's native pointer is cast to the base material pointer type that the
                // native setter takes. This class keeps no managed field for the material and has
                // no getter, so the assigned material cannot be read back here.
                GeoSurface_SetSurfaceMaterial(getNativeObject(), (NorraRia.BaseMaterial*)value.getNativeObject());
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Sets if the surface is to be drawn as a wireframe or not. (default: false)
        /// </summary>
        public unsafe bool Wireframe
        {
            // The MarshalAs U1 attributes describe the bool as a single byte, as on the other
            // boolean properties of this class.
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            set
            {
                GeoSurface_SetSurfaceWireframe(getNativeObject(), value);
                GC.KeepAlive(this);
            }
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                unsafe
                {
                    // The wireframe flag is read from the native object each time, with no cached
                    // managed copy.
                    bool toReturn = GeoSurface_GetSurfaceWireframe(getNativeObject());
                    GC.KeepAlive(this);
                    return toReturn;
                }
            }
        }

        /// <summary>
        /// Sets the doubleside mode of the surface or returns the enabled/disabled state.
        /// </summary>
        public unsafe bool DoubleSidedMode
        {
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            set
            {
                GeoSurface_SetDoubleSidedMode(getNativeObject(), value);
                GC.KeepAlive(this);
            }
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                unsafe
                {
                    // Like the other flags, the double-sided state lives only in the native
                    // object, so this returns whatever was last set there, including changes made
                    // outside this wrapper.
                    bool toReturn = GeoSurface_IsDoubleSidedMode(getNativeObject());
                    GC.KeepAlive(this);

                    return toReturn;
                }
            }
        }

        /// <summary>
        /// Sets if the surface is to be drawn with an edge or not. (default: false)
        /// </summary>
        public unsafe bool EdgeLine
        {
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            set
            {
                GeoSurface_SetEdgeLine(getNativeObject(), value);
                GC.KeepAlive(this);
            }
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                unsafe
                {
                    // EdgeLine only switches the border on or off. Its color is read through
                    // EdgeColor and its width through EdgeLineSize.
                    bool toReturn = GeoSurface_IsEdgeLineEnabled(getNativeObject());
                    GC.KeepAlive(this);
                    return toReturn;
                }
            }
        }

        /// <summary>
        /// Returns the edgeline color if it is set.
        /// </summary>
        public unsafe Color EdgeColor
        {
            get
            {
                // The native getter returns a pointer to the border color, or null when none is
                // set. In the null case the property returns null rather than a default color.
                NorraRia.Color* temp = GeoSurface_GetLinePolygonBorderColor(getNativeObject());
                if (temp != null)
                {
                    // The pointer is dereferenced while the wrapper is still kept alive. makeColor
                    // packs the native color in RGBA order, and the managed Color is built from
                    // that packed value.
                    Color managedColor = new SolviZa.Color(temp->makeColor(NorraRia.Color.ColorFormat.RGBA));
                    GC.KeepAlive(this);
                    return managedColor;
                }
                // KeepAlive is called on both return paths, so the wrapper stays reachable until
                // the native pointer has been checked.
                GC.KeepAlive(this);
                return null;
            }
        }

        /// <summary>
        /// Sets the width for the edgeline or returns the width.
        /// </summary>
        public unsafe ushort EdgeLineSize
        {
            get
            {
                // The width is a ushort, so only 0 to 65535 can be passed in or read back.
                ushort toReturn = GeoSurface_GetLinePolygonBorderWidth(getNativeObject());
                GC.KeepAlive(this);
                return toReturn;
            }
            set
            {
                // The width is stored only in the native object, and the getter reads it from the
                // same place, so a set followed by a get returns the same value.
                GeoSurface_SetLinePolygonBorderWidth(getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// This method returns the pointer to the encapsulated GeoSurface object.
        /// </summary>
        /// <returns>Void pointer to encapsulated object</returns>
        public unsafe NorraRia.GeoSurface* getNativeObject()
        {
            // The cast to DisplayObject calls the base class method. Without the cast, this
            // method, which hides the base one of the same name, would call itself.
            return (NorraRia.GeoSurface*)((DisplayObject)this).getNativeObject();
        }


        /// <summary>
        /// Converts the managed type to the native type.
        /// </summary>
        /// <param name="managedType">Managed type</param>
        /// <returns>Native type</returns>
        internal NorraRia.GeoSurface.GeoSurfaceType getNativeType(GeoSurfaceType managedType)
        {
            // This internal helper uses the same mapping and the same Triangles fallback as the
            // SurfaceType setter, which does not call it.
            NorraRia.GeoSurface.GeoSurfaceType nativeType = NorraRia.GeoSurface.GeoSurfaceType.GeoSurfaceTriangles;

            switch (managedType)
            {
                case GeoSurfaceType.GeoSurfaceLines: nativeType = NorraRia.GeoSurface.GeoSurfaceType.GeoSurfaceLines; break;
                case GeoSurfaceType.GeoSurfaceLineLoop: nativeType = NorraRia.GeoSurface.GeoSurfaceType.GeoSurfaceLineLoop; break;
                case GeoSurfaceType.GeoSurfaceLineStrip: nativeType = NorraRia.GeoSurface.GeoSurfaceType.GeoSurfaceLineStrip; break;
                case GeoSurfaceType.GeoSurfaceTriangles: nativeType = NorraRia.GeoSurface.GeoSurfaceType.GeoSurfaceTriangles; break;
                case GeoSurfaceType.GeoSurfaceTriangleStrip: nativeType = NorraRia.GeoSurface.GeoSurfaceType.GeoSurfaceTriangleStrip; break;
                case GeoSurfaceType.GeoSurfaceTriangleFan: nativeType = NorraRia.GeoSurface.GeoSurfaceType.GeoSurfaceTriangleFan; break;
                case GeoSurfaceType.GeoSurfaceQuads: nativeType = NorraRia.GeoSurface.GeoSurfaceType.GeoSurfaceQuads; break;
                case GeoSurfaceType.GeoSurfaceQuadStrip: nativeType = NorraRia.GeoSurface.GeoSurfaceType.GeoSurfaceQuadStrip; break;
                case GeoSurfaceType.GeoSurfacePolygon: nativeType = NorraRia.GeoSurface.GeoSurfaceType.GeoSurfacePolygon; break;
            }

            return nativeType;
        }

        /// <summary>
        /// Converts the native type to the managed type.
        /// </summary>
        /// <param name="nativeType">Native type</param>
        /// <returns>Managed type</returns>
        internal GeoSurfaceType getManagedType(NorraRia.GeoSurface.GeoSurfaceType nativeType)
        {
            // Every type the setter can store is mapped; any other value comes back as Triangles.
            GeoSurfaceType managedType = GeoSurfaceType.GeoSurfaceTriangles;

            // The cases come in a different order than in getNativeType, but each native member
            // maps to the managed member of the same name. For example, a native QuadStrip returns
            // QuadStrip.
            switch (nativeType)
            {
                case NorraRia.GeoSurface.GeoSurfaceType.GeoSurfaceLines:
                    {
                        managedType = GeoSurfaceType.GeoSurfaceLines;
                        break;
                    }
                case NorraRia.GeoSurface.GeoSurfaceType.GeoSurfaceLineLoop:
                    {
                        managedType = GeoSurfaceType.GeoSurfaceLineLoop;
                        break;
                    }
                case NorraRia.GeoSurface.GeoSurfaceType.GeoSurfaceLineStrip:
                    {
                        managedType = GeoSurfaceType.GeoSurfaceLineStrip;
                        break;
                    }
                case NorraRia.GeoSurface.GeoSurfaceType.GeoSurfacePolygon:
                    {
                        managedType = GeoSurfaceType.GeoSurfacePolygon;
                        break;
                    }
                case NorraRia.GeoSurface.GeoSurfaceType.GeoSurfaceTriangles:
                    {
                        managedType = GeoSurfaceType.GeoSurfaceTriangles;
                        break;
                    }
                case NorraRia.GeoSurface.GeoSurfaceType.GeoSurfaceTriangleStrip:
                    {
                        managedType = GeoSurfaceType.GeoSurfaceTriangleStrip;
                        break;
                    }
                case NorraRia.GeoSurface.GeoSurfaceType.GeoSurfaceTriangleFan:
                    {
                        managedType = GeoSurfaceType.GeoSurfaceTriangleFan;
                        break;
                    }
                case NorraRia.GeoSurface.GeoSurfaceType.GeoSurfaceQuads:
                    {
                        managedType = GeoSurfaceType.GeoSurfaceQuads;
                        break;
                    }
                case NorraRia.GeoSurface.GeoSurfaceType.GeoSurfaceQuadStrip:
                    {
                        managedType = GeoSurfaceType.GeoSurfaceQuadStrip;
                        break;
                    }
            }

            return managedType;
        }
    }
}
