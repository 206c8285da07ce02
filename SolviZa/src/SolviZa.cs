/*
 * Managed wrappers for the NorraRia engine covering 3D points, mesh groups, meshes, corridors,
 * filled areas, viewports, records and pick results. WorldPoint3D is purely managed: three
 * WorldDistance components with Y as altitude, and its arithmetic works directly on meter values.
 * The wrapper classes each hold a native peer set through setNativeObject and cast getNativeObject
 * to their own native pointer type. Each property or method forwards to one Module1 function and
 * then calls GC.KeepAlive(this), so the wrapper stays reachable until the native call has
 * returned. Native objects that carry a managed peer are turned back into managed objects by
 * reading a GCHandle stored on the native side.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

using ColorFormat = NorraRia.Color.ColorFormat;

namespace SolviZa
{
    /// <summary>
    /// A 3D point whose Y component holds altitude. Its X and Z components line up with a 2D
    /// WorldPoint's X and Y, and the constructors, the WorldPoint2D property and the mixed
    /// operators below all rely on that mapping.
    /// </summary>
    public class WorldPoint3D
    {
        /// <summary>
        /// The components are internal fields so the operators can read _meterValue directly. The
        /// X, Y and Z properties only get and set these fields, with no validation or conversion.
        /// </summary>
        internal WorldDistance _x;
        internal WorldDistance _y;
        internal WorldDistance _z;

        public WorldPoint3D(WorldPoint position, WorldDistance altitude)
        {
            // The ground position's Y becomes Z and the altitude becomes Y. For example, position
            // (10, 20) with altitude 5 gives X 10, Y 5, Z 20.
            _x = position.X;
            _y = altitude;
            _z = position.Y;
            GC.KeepAlive(this);
        }

        public WorldPoint3D(
            WorldDistance x,
            WorldDistance y,
            WorldDistance z)
        {
            // The components are stored exactly as given, with no validation and no reordering;
            // unlike the first constructor, y here is already the altitude.
            _x = x;
            _y = y;
            _z = z;
        }

        public WorldPoint3D()
        {
            // Each component starts as a fresh default WorldDistance, so the operators below
            // always find a value to read on a point built this way.
            _x = new WorldDistance();
            _y = new WorldDistance();
            _z = new WorldDistance();
        }

        public WorldDistance X
        {
            get
            {
                return _x;
            }
            set
            {
                _x = value;
            }
        }

        public WorldDistance Y
        {
            get
            {
                return _y;
            }
            set
            {
                _y = value;
            }
        }

        public WorldDistance Z
        {
            get
            {
                return _z;
            }
            set
            {
                _z = value;
            }
        }

        public WorldPoint WorldPoint2D
        {
            get
            {
                // Projects the point onto the ground plane by dropping Y. X and Z become the 2D X
                // and Y, which reverses the first constructor's mapping.
                return new CartesianPoint(_x, _z);
            }
            set
            {
                _x = value.X;
                // Setting from a 2D point resets Y to a default WorldDistance. A point read
                // through this property and written back therefore loses its altitude.
                _y = new WorldDistance();
                _z = value.Y;
                GC.KeepAlive(this);
            }
        }

        public static WorldPoint3D operator +(WorldPoint3D first, WorldPoint second)
        {
            // Offsets the point horizontally by a 2D point: the 2D X adds to X and the 2D Y adds
            // to Z, while the altitude Y is carried over unchanged. The sums are taken on
            // _meterValue, so (1, 2, 3) + (10, 20) gives (11, 2, 23). A new point is returned and
            // neither operand changes.
            var firstZ = first._z;
            var secondY = second.Y;
            var z = new WorldDistance(secondY._meterValue + firstZ._meterValue);
            var y = first._y;
            var firstX = first._x;
            var secondX = second.X;
            var x = new WorldDistance(secondX._meterValue + firstX._meterValue);
            return new WorldPoint3D(x, y, z);
        }

        public static WorldPoint3D operator +(WorldPoint3D first, WorldPoint3D second)
        {
            // Component-wise sum in meters that returns a new point. For example, (1, 2, 3) + (4,
            // 5, 6) gives (5, 7, 9).
            var firstZ = first._z._meterValue;
            var secondZ = second._z._meterValue;
            var z = new WorldDistance(secondZ + firstZ);
            var firstY = first._y._meterValue;
            var secondY = second._y._meterValue;
            var y = new WorldDistance(secondY + firstY);
            var firstX = first._x._meterValue;
            var secondX = second._x._meterValue;
            var x = new WorldDistance(secondX + firstX);
            return new WorldPoint3D(x, y, z);
        }

        public static WorldPoint3D operator -(WorldPoint3D first, WorldPoint second)
        {
            // Subtracts a 2D offset, first minus second: X minus the 2D X and Z minus the 2D Y,
            // with Y kept. For example, (5, 2, 7) - (1, 4) gives (4, 2, 3).
            var firstZ = first._z;
            var secondY = second.Y;
            var z = new WorldDistance(firstZ._meterValue - secondY._meterValue);
            var y = first._y;
            var firstX = first._x;
            var secondX = second.X;
            var x = new WorldDistance(firstX._meterValue - secondX._meterValue);
            return new WorldPoint3D(x, y, z);
        }

        public static WorldPoint3D operator -(WorldPoint3D first, WorldPoint3D second)
        {
            // Component-wise difference in meters, always first minus second. For example, (5, 7,
            // 9) - (4, 5, 6) gives (1, 2, 3).
            var firstZ = first._z._meterValue;
            var secondZ = second._z._meterValue;
            var z = new WorldDistance(firstZ - secondZ);
            var firstY = first._y._meterValue;
            var secondY = second._y._meterValue;
            var y = new WorldDistance(firstY - secondY);
            var firstX = first._x._meterValue;
            var secondX = second._x._meterValue;
            var x = new WorldDistance(firstX - secondX);
            return new WorldPoint3D(x, y, z);
        }

        public static bool operator ==(WorldPoint3D first, WorldPoint second)
        {
            // Uses is null rather than == so the null checks do not call this overload again and
            // recurse. Two nulls compare equal; exactly one null compares unequal.
            if (first is null)
            {
                if (second is null)
                {
                    return true;
                }
                return false;
            }

            if (!(second is null))
            {
                // Only the ground position is compared: X against the 2D X and Z against the 2D Y.
                // Points at any altitude therefore equal the same 2D point. Each component
                // comparison goes through WorldDistance's own == operator.
                return first._x == second.X && first._z == second.Y;
            }

            return false;
        }

        public static bool operator ==(WorldPoint3D first, WorldPoint3D second)
        {
            // Same null rules as the 2D overload, with is null again used to avoid recursion.
            if (first is null)
            {
                if (second is null)
                {
                    return true;
                }
                return false;
            }

            if (!(second is null))
            {
                var secondZ = second._z;
                var secondX = second._x;
                var secondY = second._y;
                // All three components must match through WorldDistance's ==, so, unlike the 2D
                // overload, altitude counts here.
                return first._x == secondX && first._y == secondY && first._z == secondZ;
            }

            return false;
        }

        public static bool operator !=(WorldPoint3D first, WorldPoint second)
        {
            // Defined as the negation of the matching == overload, so null handling is the same.
            // For example, two null points are not unequal.
            return !(first == second);
        }

        public static bool operator !=(WorldPoint3D first, WorldPoint3D second)
        {
            return !(first == second);
        }
    }


    //-------------------------------------------------------------------------
    // MeshGroup
    //-------------------------------------------------------------------------

    public class MeshGroup : BaseObject
    {
        /// <summary>
        /// Managed mirror of NorraRia.MeshGroup.MeshGroupType. Values are translated by name
        /// through switch statements rather than by a numeric cast, so a member added here needs a
        /// case in the GroupType getter and setter and in getNativeType and getManagedType.
        /// </summary>
        public enum MeshGroupType
        {
            MeshGroupTriangles,
            MeshGroupTriangleStrip,
            MeshGroupTriangleFan,
            MeshGroupQuads,
            MeshGroupQuadStrip
        }

        public unsafe MeshGroupType GroupType
        {
            get
            {
                // Reads the native group type through Module1.fhf on this peer, then maps it name
                // by name to the managed enum.
                var nativeMeshGroup = (NorraRia.MeshGroup*)getNativeObject();
                // default(MeshGroupType) is MeshGroupTriangles, the first member, so a native
                // value with no case here comes back as triangles.
                var result = default(MeshGroupType);
                switch (Module1.fhf(nativeMeshGroup))
                {
                    case NorraRia.MeshGroup.MeshGroupType.MeshGroupTriangles:
                        {
                            result = MeshGroupType.MeshGroupTriangles;
                            break;
                        }

                    case NorraRia.MeshGroup.MeshGroupType.MeshGroupTriangleStrip:
                        {
                            result = MeshGroupType.MeshGroupTriangleStrip;
                            break;
                        }

                    case NorraRia.MeshGroup.MeshGroupType.MeshGroupTriangleFan:
                        {
                            result = MeshGroupType.MeshGroupTriangleFan;
                            break;
                        }

                    case NorraRia.MeshGroup.MeshGroupType.MeshGroupQuads:
                        {
                            result = MeshGroupType.MeshGroupQuads;
                            break;
                        }

                    case NorraRia.MeshGroup.MeshGroupType.MeshGroupQuadStrip:
                        {
                            result = MeshGroupType.MeshGroupQuadStrip;
                            break;
                        }
                }

                GC.KeepAlive(this);
                return result;
            }

            set
            {
                // Triangles is the fallback when value is outside the managed enum, because no
                // case matches and nativeType keeps this initial value.
                var nativeType = NorraRia.MeshGroup.MeshGroupType.MeshGroupTriangles;
                switch (value)
                {
                    case MeshGroupType.MeshGroupTriangles:
                        {
                            nativeType = NorraRia.MeshGroup.MeshGroupType.MeshGroupTriangles;
                            break;
                        }
                    case MeshGroupType.MeshGroupTriangleStrip:
                        {
                            nativeType = NorraRia.MeshGroup.MeshGroupType.MeshGroupTriangleStrip;
                            break;
                        }

                    case MeshGroupType.MeshGroupTriangleFan:
                        {
                            nativeType = NorraRia.MeshGroup.MeshGroupType.MeshGroupTriangleFan;
                            break;
                        }

                    case MeshGroupType.MeshGroupQuads:
                        {
                            nativeType = NorraRia.MeshGroup.MeshGroupType.MeshGroupQuads;
                            break;
                        }

                    case MeshGroupType.MeshGroupQuadStrip:
                        {
                            nativeType = NorraRia.MeshGroup.MeshGroupType.MeshGroupQuadStrip;
                            break;
                        }
                }

                // The native setter runs only after the mapping is done. An unmapped managed value
                // therefore writes triangles to the native group.
                Module1.fhe((NorraRia.MeshGroup*)getNativeObject(), nativeType);
                GC.KeepAlive(this);
            }
        }

        //---------------------------------------------------------------------
        // getNativeObject()
        //---------------------------------------------------------------------

        public unsafe NorraRia.MeshGroup* getNativeObject()
        {
            // Reinterprets the BaseObject peer pointer as a mesh group. No type check is made, so
            // the peer must really be a native MeshGroup.
            return (NorraRia.MeshGroup*)base.getNativeObject();
        }

        //---------------------------------------------------------------------
        // getNativeType()
        //---------------------------------------------------------------------

        private protected NorraRia.MeshGroup.MeshGroupType getNativeType(MeshGroupType type)
        {
            // Same name-by-name mapping as the GroupType setter, with MeshGroupTriangles as the
            // answer for any value that has no case. For example, (MeshGroupType)99 gives
            // MeshGroupTriangles.
            var result = NorraRia.MeshGroup.MeshGroupType.MeshGroupTriangles;
            switch (type)
            {
                case MeshGroupType.MeshGroupTriangles:
                    {
                        result = NorraRia.MeshGroup.MeshGroupType.MeshGroupTriangles;
                        break;
                    }

                case MeshGroupType.MeshGroupTriangleStrip:
                    {
                        result = NorraRia.MeshGroup.MeshGroupType.MeshGroupTriangleStrip;
                        break;
                    }

                case MeshGroupType.MeshGroupTriangleFan:
                    {
                        result = NorraRia.MeshGroup.MeshGroupType.MeshGroupTriangleFan;
                        break;
                    }

                case MeshGroupType.MeshGroupQuads:
                    {
                        result = NorraRia.MeshGroup.MeshGroupType.MeshGroupQuads;
                        break;
                    }

                case MeshGroupType.MeshGroupQuadStrip:
                    {
                        result = NorraRia.MeshGroup.MeshGroupType.MeshGroupQuadStrip;
                        break;
                    }
            }

            return result;
        }

        //---------------------------------------------------------------------
        // getManagedType()
        //---------------------------------------------------------------------

        private protected MeshGroupType getManagedType(NorraRia.MeshGroup.MeshGroupType nativeType)
        {
            // Inverse of getNativeType, with the same triangles fallback for native values that
            // have no case.
            var result = MeshGroupType.MeshGroupTriangles;
            switch (nativeType)
            {
                case NorraRia.MeshGroup.MeshGroupType.MeshGroupTriangles:
                    {
                        result = MeshGroupType.MeshGroupTriangles;
                        break;
                    }

                case NorraRia.MeshGroup.MeshGroupType.MeshGroupTriangleStrip:
                    {
                        result = MeshGroupType.MeshGroupTriangleStrip;
                        break;
                    }

                case NorraRia.MeshGroup.MeshGroupType.MeshGroupTriangleFan:
                    {
                        result = MeshGroupType.MeshGroupTriangleFan;
                        break;
                    }

                case NorraRia.MeshGroup.MeshGroupType.MeshGroupQuads:
                    {
                        result = MeshGroupType.MeshGroupQuads;
                        break;
                    }

                case NorraRia.MeshGroup.MeshGroupType.MeshGroupQuadStrip:
                    {
                        result = MeshGroupType.MeshGroupQuadStrip;
                        break;
                    }
            }

            return result;
        }

        //---------------------------------------------------------------------
        // MeshGroup()
        //---------------------------------------------------------------------

        internal MeshGroup()
        {
        }

        internal unsafe MeshGroup(NorraRia.MeshGroup* nativeMeshGroup)
        {
            // success is set only after setNativeObject returns. If setNativeObject throws, the
            // finally block calls Dispose(true) on this partly built wrapper before the exception
            // leaves the constructor.
            var success = false;
            try
            {
                setNativeObject((NorraRia.Object*)nativeMeshGroup);
                success = true;
            }
            finally
            {
                if (!success)
                {
                    Dispose(true);
                }
            }
        }
    }

    //-------------------------------------------------------------------------
    // MeshGroupIndices
    //-------------------------------------------------------------------------

    public class MeshGroupIndices : MeshGroup
    {
        //---------------------------------------------------------------------
        // getNativeObject()
        //---------------------------------------------------------------------

        public new unsafe NorraRia.MeshGroupIndices* getNativeObject()
        {
            // new hides the base accessor, so callers holding a MeshGroupIndices get the
            // index-group pointer type. The class adds nothing else.
            return (NorraRia.MeshGroupIndices*)base.getNativeObject();
        }
    }

    //-------------------------------------------------------------------------
    // MeshGroupRange
    //-------------------------------------------------------------------------

    public class MeshGroupRange : MeshGroup
    {
        public unsafe uint StartIndex
        {
            get
            {
                // The start index and the vertex count live on the native range. The getters and
                // setters go straight through Module1 with no range check on the managed side, and
                // being uint they cannot be negative.
                var value = Module1.fhm((NorraRia.MeshGroupRange*)getNativeObject());
                GC.KeepAlive(this);
                return value;
            }
            set
            {
                Module1.fhk((NorraRia.MeshGroupRange*)getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        public unsafe uint NumberOfVertices
        {
            get
            {
                var value = Module1.fhn((NorraRia.MeshGroupRange*)getNativeObject());
                GC.KeepAlive(this);
                return value;
            }
            set
            {
                Module1.fhl((NorraRia.MeshGroupRange*)getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        //---------------------------------------------------------------------
        // getNativeObject()
        //---------------------------------------------------------------------

        public new unsafe NorraRia.MeshGroupRange* getNativeObject()
        {
            // Hides the base accessor with the MeshGroupRange pointer type; the cast is unchecked.
            return (NorraRia.MeshGroupRange*)base.getNativeObject();
        }
    }

    //-----------------------------------------------------------------
    // GeoMesh
    //-----------------------------------------------------------------

    public class GeoMesh : GeoPrimitive3D
    {
        /// <summary>
        /// Plain holder that pairs a geographic vertex with a normal. The parameterless constructor
        /// leaves both fields at their defaults, so callers must fill them in.
        /// </summary>
        public class GeoVertices
        {
            public GeoPoint3D vertex;
            public WorldPoint3D normal;

            public GeoVertices()
            { }
        }

        /// <summary>
        /// Holds the most recent getMeshGroups result. Each call overwrites it with the list built
        /// by that call.
        /// </summary>
        private List<MeshGroup> _meshGroupsList;

        //-------------------------------------------------------------
        // getMeshGroups()
        //-------------------------------------------------------------

        public unsafe List<MeshGroup> getMeshGroups()
        {
            var nativeGeoMesh = (NorraRia.GeoMesh*)getNativeObject();
            // Gets the native group collection with Module1.fpp and converts it to a managed list
            // with Module1.dho. The conversion runs again on every call rather than reusing the
            // field.
            _meshGroupsList = Module1.dho(Module1.fpp(nativeGeoMesh));
            GC.KeepAlive(this);
            return _meshGroupsList;
        }

        //-------------------------------------------------------------
        // MeshMaterial
        //-------------------------------------------------------------

        public unsafe Material MeshMaterial
        {
            set
            {
                // Passes the material's native peer as a BaseMaterial pointer. The property has no
                // getter, and value is dereferenced directly, so a null material throws before any
                // native call is made.
                Module1.fpq((NorraRia.GeoMesh*)getNativeObject(), (NorraRia.BaseMaterial*)value.getNativeObject());
                GC.KeepAlive(this);
            }
        }

        //-------------------------------------------------------------
        // Wireframe
        //-------------------------------------------------------------

        public unsafe bool Wireframe
        {
            get
            {
                // Each flag here is read through one Module1 function and written through another.
                // The wrapper keeps no copy, so every read returns the current native state.
                var value = Module1.fpt((NorraRia.GeoMesh*)getNativeObject());
                GC.KeepAlive(this);
                return value;
            }
            set
            {
                Module1.fps((NorraRia.GeoMesh*)getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        //-------------------------------------------------------------
        // DoubleSidedMode
        //-------------------------------------------------------------

        public unsafe bool DoubleSidedMode
        {
            get
            {
                var value = Module1.fpv((NorraRia.GeoMesh*)getNativeObject());
                GC.KeepAlive(this);
                return value;
            }
            set
            {
                Module1.fpu((NorraRia.GeoMesh*)getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        //-------------------------------------------------------------
        // EdgeLine
        //-------------------------------------------------------------

        public unsafe bool EdgeLine
        {
            get
            {
                var value = Module1.fpx((NorraRia.GeoMesh*)getNativeObject());
                GC.KeepAlive(this);
                return value;
            }
            set
            {
                Module1.fpw((NorraRia.GeoMesh*)getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        //-------------------------------------------------------------
        // EdgeColor
        //-------------------------------------------------------------

        public unsafe Color EdgeColor
        {
            get
            {
                // Read-only. If the native edge colour pointer is null, null is returned.
                // Otherwise Module1.dpv converts it in ARGB format and the result is wrapped in a
                // new Color, so each read returns a fresh Color object.
                var clrEdge = Module1.fpz((NorraRia.GeoMesh*)getNativeObject());
                if (clrEdge != null)
                {
                    var intColor = Module1.dpv(clrEdge, ColorFormat.ColorARGB);
                    var value = new Color(intColor);
                    GC.KeepAlive(this);
                    return value;
                }
                GC.KeepAlive(this);
                return null;
            }
        }

        //-------------------------------------------------------------
        // EdgeLineSize
        //-------------------------------------------------------------

        public unsafe ushort EdgeLineSize
        {
            get
            {
                // The size is an unsigned 16-bit value, so it ranges from 0 to 65535 and negative
                // sizes cannot be passed.
                var value = Module1.fqb((NorraRia.GeoMesh*)getNativeObject());
                GC.KeepAlive(this);
                return value;
            }
            set
            {
                Module1.fqa((NorraRia.GeoMesh*)getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        public new unsafe NorraRia.GeoMesh* getNativeObject()
        {
            // Hides the base accessor with the GeoMesh pointer type; the cast is unchecked.
            return (NorraRia.GeoMesh*)base.getNativeObject();
        }
    }

    //-----------------------------------------------------------------
    // GeoCorridor
    //-----------------------------------------------------------------

    public class GeoCorridor : GeoPrimitive3D
    {
        /// <summary>
        /// A corridor sample point made of a position with a width and a height. Unlike the mesh
        /// vertex holders, its constructor fills every field with a fresh default instance.
        /// </summary>
        public class GeoCorridorPoint
        {
            public GeoPoint3D position;
            public WorldDistance width;
            public WorldDistance height;

            public GeoCorridorPoint()
            {
                position = new GeoPoint3D();
                width = new WorldDistance();
                height = new WorldDistance();
            }
        }

        //-------------------------------------------------------------
        // setMaxRadialResolution()
        //-------------------------------------------------------------

        public unsafe void setMaxRadialResolution(System.ValueType maxRadialResolution)
        {
            // maxRadialResolution is unboxed with (int), which succeeds only when the box holds an
            // int. A boxed long, short or double throws InvalidCastException.
            Module1.fld((NorraRia.GeoCorridor*)getNativeObject(), (int)maxRadialResolution);
            GC.KeepAlive(this);
        }

        //-------------------------------------------------------------
        // getMaxRadialResolution()
        //-------------------------------------------------------------

        public unsafe System.ValueType getMaxRadialResolution()
        {
            // The native result is boxed into a ValueType, so callers must unbox it to its exact
            // type to read the number.
            System.ValueType value = Module1.fle((NorraRia.GeoCorridor*)getNativeObject());
            GC.KeepAlive(this);
            return value;
        }

        //-------------------------------------------------------------
        // setRadialResolution()
        //-------------------------------------------------------------

        public unsafe void setRadialResolution(System.ValueType radialResolution)
        {
            // Same unboxing rule as setMaxRadialResolution: only a boxed int is accepted.
            Module1.flf((NorraRia.GeoCorridor*)getNativeObject(), (int)radialResolution);
            GC.KeepAlive(this);
        }

        //-------------------------------------------------------------
        // getRadialResolution()
        //-------------------------------------------------------------

        public unsafe System.ValueType getRadialResolution()
        {
            System.ValueType value = Module1.flg((NorraRia.GeoCorridor*)getNativeObject());
            GC.KeepAlive(this);
            return value;
        }

        //-------------------------------------------------------------
        // MeshMaterial
        //-------------------------------------------------------------

        public unsafe Material MeshMaterial
        {
            set
            {
                // Same pattern as GeoMesh.MeshMaterial: a setter only, and the material must not
                // be null.
                Module1.fll((NorraRia.GeoCorridor*)getNativeObject(), (NorraRia.BaseMaterial*)value.getNativeObject());
                GC.KeepAlive(this);
            }
        }

        //-------------------------------------------------------------
        // EdgeLine
        //-------------------------------------------------------------

        public unsafe bool EdgeLine
        {
            get
            {
                // The corridor flags follow the mesh pattern, with a separate Module1 getter and
                // setter and no managed copy.
                var value = Module1.flo((NorraRia.GeoCorridor*)getNativeObject());
                GC.KeepAlive(this);
                return value;
            }
            set
            {
                Module1.fln((NorraRia.GeoCorridor*)getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        //-------------------------------------------------------------
        // EdgeColor
        //-------------------------------------------------------------

        public unsafe Color EdgeColor
        {
            get
            {
                // Same null-or-fresh-Color result as the mesh EdgeColor getters.
                var clrEdge = Module1.flq((NorraRia.GeoCorridor*)getNativeObject());
                if (clrEdge != null)
                {
                    var intColor = Module1.dpv(clrEdge, ColorFormat.ColorARGB);
                    var value = new Color(intColor);
                    GC.KeepAlive(this);
                    return value;
                }
                GC.KeepAlive(this);
                return null;
            }
        }

        //-------------------------------------------------------------
        // EdgeLineSize
        //-------------------------------------------------------------

        public unsafe ushort EdgeLineSize
        {
            get
            {
                var value = Module1.fls((NorraRia.GeoCorridor*)getNativeObject());
                GC.KeepAlive(this);
                return value;
            }
            set
            {
                Module1.flr((NorraRia.GeoCorridor*)getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        //-------------------------------------------------------------
        // getNativeObject()
        //-------------------------------------------------------------

        private new unsafe NorraRia.GeoCorridor* getNativeObject()
        {
            // Declared private, so it hides the base accessor only inside GeoCorridor. Outside
            // code that calls getNativeObject on a corridor gets the inherited member.
            return (NorraRia.GeoCorridor*)base.getNativeObject();
        }
    }

    //-----------------------------------------------------------------
    // WorldMesh
    //-----------------------------------------------------------------

    public class WorldMesh : WorldPrimitive3D
    {
        /// <summary>
        /// World-space counterpart of GeoVertices: both vertex and normal are WorldPoint3D, and the
        /// constructor leaves them unset.
        /// </summary>
        public class WorldVertices
        {
            public WorldPoint3D vertex;
            public WorldPoint3D normal;

            public WorldVertices()
            { }
        }

        private List<MeshGroup> _meshGroupsList;

        //-------------------------------------------------------------
        // getMeshGroups()
        //-------------------------------------------------------------

        public unsafe List<MeshGroup> getMeshGroups()
        {
            var nativeWorldMesh = (NorraRia.WorldMesh*)getNativeObject();
            // Same rebuild-and-cache pattern as GeoMesh.getMeshGroups, here using Module1.ggv and
            // Module1.djf.
            _meshGroupsList = Module1.djf(Module1.ggv(nativeWorldMesh));
            GC.KeepAlive(this);
            return _meshGroupsList;
        }

        //-------------------------------------------------------------
        // MeshMaterial
        //-------------------------------------------------------------

        public unsafe Material MeshMaterial
        {
            set
            {
                Module1.ggy((NorraRia.WorldMesh*)getNativeObject(), (NorraRia.BaseMaterial*)value.getNativeObject());
                GC.KeepAlive(this);
            }
        }

        //-------------------------------------------------------------
        // Wireframe
        //-------------------------------------------------------------

        public unsafe bool Wireframe
        {
            get
            {
                var value = Module1.ghb((NorraRia.WorldMesh*)getNativeObject());
                GC.KeepAlive(this);
                return value;
            }
            set
            {
                Module1.gha((NorraRia.WorldMesh*)getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        //-------------------------------------------------------------
        // DoubleSidedMode
        //-------------------------------------------------------------

        public unsafe bool DoubleSidedMode
        {
            get
            {
                var value = Module1.ghd((NorraRia.WorldMesh*)getNativeObject());
                GC.KeepAlive(this);
                return value;
            }
            set
            {
                Module1.ghc((NorraRia.WorldMesh*)getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        //-------------------------------------------------------------
        // Scale
        //-------------------------------------------------------------

        public unsafe double Scale
        {
            get
            {
                // Scale is a double passed through unchecked. No range, such as positive-only, is
                // enforced on the managed side.
                var value = Module1.ghh((NorraRia.WorldMesh*)getNativeObject());
                GC.KeepAlive(this);
                return value;
            }
            set
            {
                Module1.ghg((NorraRia.WorldMesh*)getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        //-------------------------------------------------------------
        // EdgeLine
        //-------------------------------------------------------------

        public unsafe bool EdgeLine
        {
            get
            {
                var value = Module1.ghj((NorraRia.WorldMesh*)getNativeObject());
                GC.KeepAlive(this);
                return value;
            }
            set
            {
                Module1.ghi((NorraRia.WorldMesh*)getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        //-------------------------------------------------------------
        // EdgeColor
        //-------------------------------------------------------------

        public unsafe Color EdgeColor
        {
            get
            {
                // Returns null for a null native colour, otherwise a fresh Color built in ARGB
                // format.
                var clrEdge = Module1.ghl((NorraRia.WorldMesh*)getNativeObject());
                if (clrEdge != null)
                {
                    var intColor = Module1.dpv(clrEdge, ColorFormat.ColorARGB);
                    var value = new Color(intColor);
                    GC.KeepAlive(this);
                    return value;
                }
                GC.KeepAlive(this);
                return null;
            }
        }

        //-------------------------------------------------------------
        // EdgeLineSize
        //-------------------------------------------------------------

        public unsafe ushort EdgeLineSize
        {
            get
            {
                var value = Module1.ghn((NorraRia.WorldMesh*)getNativeObject());
                GC.KeepAlive(this);
                return value;
            }
            set
            {
                Module1.ghm((NorraRia.WorldMesh*)getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        public unsafe NorraRia.WorldMesh* getNativeObject()
        {
            return (NorraRia.WorldMesh*)base.getNativeObject();
        }
    }

    //-------------------------------------------------------------------------
    // GeoArea
    //-------------------------------------------------------------------------

    /// <summary>Defines the relationship between vector data and some background terrain.
    /// This can also be called an area</summary>
    public abstract class GeoArea : GeoPrimitive
    {
        private LineStyle _lineStyle;
        private FillStyle _fillStyle;
        /// <summary>
        /// Holds the fill colour only when it was set as a DynamicColor. It is null after a plain
        /// Color is assigned, which sends the getter to the native fill value instead.
        /// </summary>
        private DynamicColor _dynamicFillColor;

        public virtual unsafe Color FillColor
        {
            get
            {
                // A linked dynamic colour is returned as the same instance. Otherwise a new Color
                // is built from the native fill read in ARGB format, so each read of a static fill
                // returns a fresh object.
                if ((Color)_dynamicFillColor != (Color)null)
                {
                    GC.KeepAlive(this);
                    return _dynamicFillColor;
                }
                var temp = Module1.fjt((NorraRia.GeoArea*)getNativeObject(), ColorFormat.ColorARGB);
                GC.KeepAlive(this);
                return new Color(temp);
            }
            set
            {
                // A DynamicColor is linked through its native peer; any other colour is copied.
                _dynamicFillColor = value as DynamicColor;
                // The cache field is updated before the native pointer is set. A null value
                // reaches value.RGBA, because as gives null, and so throws there.
                NorraRia.Native.SetPtr(getNativeObject(), "GeoArea.FillColor", _dynamicFillColor != null ? _dynamicFillColor.internalPeer.getNativeObject() : NorraRia.Color.Create(value.RGBA));
                GC.KeepAlive(this);
            }

        }

        public unsafe NorraRia.GeoArea* getNativeObject()
        {
            return (NorraRia.GeoArea*)base.getNativeObject();
        }
    }

    //-------------------------------------------------------------------------
    // GeoPolygon
    //-------------------------------------------------------------------------

    public partial class GeoPolygon : GeoArea
    {
        public new unsafe NorraRia.GeoPolygon* getNativeObject()
        {
            // Hides GeoArea's accessor with the GeoPolygon pointer type; the cast is unchecked.
            return (NorraRia.GeoPolygon*)base.getNativeObject();
        }
    }


    //-------------------------------------------------------------------------
    // ScreenPresentation
    //-------------------------------------------------------------------------

    public class ScreenPresentation : Presentation2D
    {
        public new unsafe NorraRia.ScreenPresentation* getNativeObject()
        {
            // Hides the base accessor with the ScreenPresentation pointer type.
            return (NorraRia.ScreenPresentation*)base.getNativeObject();
        }
    }


    //-------------------------------------------------------------------------
    // Viewport
    //-------------------------------------------------------------------------

    public abstract class Viewport : Container
    {
        //---------------------------------------------------------------------
        // update()
        //---------------------------------------------------------------------

        /// <summary>Redraws the layer. The programmer should call this method 
        /// whenever a change is made to a layer property.</summary>        
        public unsafe void update()
        {
            // update calls Module1.ecx and updateRender calls Module1.ecy on the native viewport.
            // Nothing is cached on the managed side, so each call goes straight through.
            Module1.ecx((NorraRia.Viewport*)getNativeObject());
            GC.KeepAlive(this);
        }

        //---------------------------------------------------------------------
        // updateRender()
        //---------------------------------------------------------------------

        /// <summary>Redraws the layer. The programmer should call this method
        /// whenever a change is made to a layer property.</summary>
        public unsafe void updateRender()
        {
            Module1.ecy((NorraRia.Viewport*)getNativeObject());
            GC.KeepAlive(this);
        }

        //---------------------------------------------------------------------
        // onSize()
        //---------------------------------------------------------------------

        /// <summary>Updates the window size.</summary>
        public unsafe void onSize(int w, int h)
        {
            // This overload always passes 1.0F as the third native argument alongside width and
            // height. w and h are not checked, so zero or negative sizes reach native code
            // unchanged.
            Module1.edb((NorraRia.Viewport*)getNativeObject(), w, h, 1.0F);
            GC.KeepAlive(this);
        }

        /// <summary>Updates the window size based on the window size it has at time of calling.</summary>
        public unsafe void onSize()
        {
            // The parameterless overload calls Module1.edb with the viewport alone and passes no
            // size.
            Module1.edb((NorraRia.Viewport*)getNativeObject());
            GC.KeepAlive(this);
        }

        //---------------------------------------------------------------------
        // PickAperture
        //---------------------------------------------------------------------

        /// <summary>Allows the user to potentially pick more than one object at a time.</summary>
        public unsafe uint PickAperture
        {
            get
            {
                // The aperture is a uint, so negative values cannot be set; larger values are
                // passed to native code unchecked.
                var value = Module1.edj((NorraRia.Viewport*)getNativeObject());
                GC.KeepAlive(this);
                return value;
            }
            set
            {
                Module1.edi((NorraRia.Viewport*)getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        /// <summary>Updates the position perpendicular to yRotate if autoPositioning is true.</summary>
        public unsafe void updateAutoPositioning()
        {
            Module1.edm((NorraRia.Viewport*)getNativeObject());
            GC.KeepAlive(this);
        }

        /// <summary>Retrieves a HWND for the underlying system window implementation.</summary>
        public unsafe void* getSystemWindow()
        {
            // The native handle is returned as an untyped pointer with no managed wrapper, so
            // callers cast it to the platform type themselves.
            var value = Module1.edn((NorraRia.Viewport*)getNativeObject());
            GC.KeepAlive(this);
            return value;
        }

        /// <summary>Retrieves an xDisplay for the underlying system display implementation.</summary>
        public unsafe void* getDisplay()
        {
            var value = Module1.edo((NorraRia.Viewport*)getNativeObject());
            GC.KeepAlive(this);
            return value;
        }

        /// <summary>Returns whether the Viewport has finished (true) or is in the processed of (false) loading complex map data. This is aggregated from all maps.</summary>
        public unsafe bool isMapLoadingComplete()
        {
            // The three map-loading calls each forward to their own Module1 function. The wrapper
            // stores neither the tracked flag nor the loading state.
            var value = Module1.edt((NorraRia.Viewport*)getNativeObject());
            GC.KeepAlive(this);
            return value;
        }

        /// <summary>Enables the Viewport to track the loading status of complex data in all of its maps.</summary>
        public unsafe void setMapLoadingTracked(System.Boolean trackLoading)
        {
            Module1.edu((NorraRia.Viewport*)getNativeObject(), trackLoading);
            GC.KeepAlive(this);
        }

        /// <summary>Returns whether Viewport is attempting to track map loading status or not.</summary>
        public unsafe bool getMapLoadingTracked()
        {
            var value = Module1.edv((NorraRia.Viewport*)getNativeObject());
            GC.KeepAlive(this);
            return value;
        }

        /// <summary>High performance NorraRia API programming may require that
        ///  the developer manage the lock and unlock Viewport state directly
        /// when making display object updates.</summary>
        public unsafe void lockData()
        {
            // No managed state pairs lockData with unlockData. Any balancing of the two calls is
            // left to the caller.
            Module1.edp((NorraRia.Viewport*)getNativeObject());
            GC.KeepAlive(this);
        }

        /// <summary>High performance NorraRia API programming may require that
        ///  the developer manage the lock and unlock Viewport state directly
        /// when making display object updates.</summary>
        public unsafe void unlockData()
        {
            Module1.edq((NorraRia.Viewport*)getNativeObject());
            GC.KeepAlive(this);
        }

        /// <summary>Saves a snapshot of the viewport content to a file.
        /// @param path the path (file name with no extension)</summary>
        public unsafe int snapShotToFile(System.String path)
        {
            // The path is copied into unmanaged ANSI memory for the native call and freed once it
            // returns. The image format is always JPG, and the native int result is returned
            // unchanged.
            var ansiPath = (sbyte*)Marshal.StringToHGlobalAnsi(path);
            var result = Module1.eds((NorraRia.Viewport*)getNativeObject(), ansiPath, NorraRia.Viewport.ImageFormat.imageformat_jpg);
            Marshal.FreeHGlobal((nint)ansiPath);
            GC.KeepAlive(this);
            return result;
        }

        protected override void addDisplayObject(DisplayObject displayObject)
        {
            // The base add runs first and the back-reference is set afterwards, so the object
            // points at this viewport only once the base call has returned without throwing.
            base.addDisplayObject(displayObject);
            displayObject._viewport = this;
        }

        protected unsafe Viewport()
        {
        }

        public new unsafe NorraRia.Viewport* getNativeObject()
        {
            return (NorraRia.Viewport*)base.getNativeObject();
        }
    }

    //-------------------------------------------------------------------------
    // Record
    //-------------------------------------------------------------------------

    public class Record : BaseObject
    {
        //---------------------------------------------------------------------
        // Count
        //---------------------------------------------------------------------

        public unsafe int Count
        {
            get
            {
                var value = (int)Module1.env((NorraRia.Record*)base.getNativeObject());
                GC.KeepAlive(this);
                return value;
            }
        }

        //---------------------------------------------------------------------
        // Parent
        //---------------------------------------------------------------------

        public unsafe Map Parent
        {
            get
            {
                Map parent;
                {
                    // Finds the managed Map in three steps. Module1.enx gets the record's native
                    // parent, Module1.dob reads the peer reference stored on it, and that value is
                    // turned back into a GCHandle whose Target is the Map. The cast throws
                    // InvalidCastException if the target is some other type.
                    var ptrToGCHandle = new System.IntPtr(Module1.dob((NorraRia.Object*)Module1.enx((NorraRia.Record*)base.getNativeObject()), default(NorraRia.Object.PeerReference)));
                    var gcHandle = GCHandle.FromIntPtr(ptrToGCHandle);
                    parent = (Map)gcHandle.Target;
                }
                GC.KeepAlive(this);
                return parent;
            }
        }

        internal unsafe NorraRia.Record* getNativeObject()
        {
            return (NorraRia.Record*)base.getNativeObject();
        }
    }

    //-------------------------------------------------------------------------
    // PickResult
    //-------------------------------------------------------------------------

    public class PickResult : BaseObject
    {
        //---------------------------------------------------------------------
        // PickedPrimitive
        //---------------------------------------------------------------------

        public unsafe Primitive PickedPrimitive
        {
            get
            {
                var nativePrimitive = Module1.fhu((NorraRia.PickResult*)base.getNativeObject());
                // Returns null unless the native pick result has a primitive and that primitive
                // carries a managed peer. The peer value from Module1.dob is read once for this
                // check and again to build the handle.
                if (nativePrimitive != null && Module1.dob((NorraRia.Object*)nativePrimitive, default(NorraRia.Object.PeerReference)) != null)
                {
                    var ptrToGCHandle = new System.IntPtr(Module1.dob((NorraRia.Object*)nativePrimitive, default(NorraRia.Object.PeerReference)));
                    // The handle is only read through Target and is not freed here.
                    var gcHandle = GCHandle.FromIntPtr(ptrToGCHandle);
                    var managedCounterpart = gcHandle.Target;
                    GC.KeepAlive(this);
                    // The cast throws InvalidCastException if the handle's target is not a
                    // Primitive.
                    return (Primitive)managedCounterpart;
                }
                GC.KeepAlive(this);
                return null;
            }
        }

        //---------------------------------------------------------------------
        // PickedPresentation
        //---------------------------------------------------------------------

        public unsafe Presentation PickedPresentation
        {
            get
            {
                // Same lookup as PickedPrimitive, applied to the picked presentation and cast to
                // Presentation.
                var nativePresentation = Module1.fhv((NorraRia.PickResult*)base.getNativeObject());
                if (nativePresentation != null && Module1.dob((NorraRia.Object*)nativePresentation, default(NorraRia.Object.PeerReference)) != null)
                {
                    var ptrToGCHandle = new System.IntPtr(Module1.dob((NorraRia.Object*)nativePresentation, default(NorraRia.Object.PeerReference)));
                    var gcHandle = GCHandle.FromIntPtr(ptrToGCHandle);
                    var managedCounterpart = gcHandle.Target;
                    GC.KeepAlive(this);
                    return (Presentation)managedCounterpart;
                }
                GC.KeepAlive(this);
                return null;
            }
        }

        //---------------------------------------------------------------------
        // PickedIndex
        //---------------------------------------------------------------------

        public unsafe int PickedIndex
        {
            get
            {
                // The index from Module1.fhw is cast to int, and the managed side applies no range
                // check.
                var value = (int)Module1.fhw((NorraRia.PickResult*)base.getNativeObject());
                GC.KeepAlive(this);
                return value;
            }
        }

        internal unsafe NorraRia.PickResult* getNativeObject()
        {
            return (NorraRia.PickResult*)base.getNativeObject();
        }
    }
}
