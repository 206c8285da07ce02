using System;
using System.Collections.Generic;

namespace SolviZa
{
    public partial class MapDataRecord
    {
        // Keeps the wrappers of the record's primitives and fields alive as long as the record.
        private readonly List<BaseObject> _held = new List<BaseObject>();

        internal MapDataRecord()
        {
        }

        /// <summary>
        /// Adds the positions as one primitive: a marker for a single position, a polygon when
        /// closed, a polyline otherwise. Returns the number of primitives the record then holds.
        /// </summary>
        public int addPrimitives(List<GeoPoint> positions, bool closed)
        {
            Primitive primitive;
            if (positions.Count == 1)
                primitive = new GeoMarker(positions[0]);
            else if (closed)
                primitive = new GeoPolygon(positions);
            else
            {
                var polyline = new GeoPolyline();
                polyline.setPoints(positions);
                primitive = polyline;
            }
            addPrimitive(primitive);
            return getPrimitives().Count;
        }

        internal unsafe void addPrimitive(Primitive primitive)
        {
            _held.Add(primitive);
            NorraRia.Native.List(getNativeObject(), "primitives").Add((nint)primitive.getNativeObject());
        }

        internal unsafe void addAttribute(Field field)
        {
            _held.Add(field);
            NorraRia.Native.List(getNativeObject(), "attributes").Add((nint)field.getNativeObject());
        }

        public List<Primitive> getPrimitives()
        {
            return peers<Primitive>("primitives");
        }

        public List<Field> getAttributes()
        {
            return peers<Field>("attributes");
        }

        private unsafe List<T> peers<T>(string key) where T : BaseObject
        {
            var result = new List<T>();
            foreach (nint p in NorraRia.Native.List(getNativeObject(), key))
            {
                if (IVCCLIFactory.GetCLIObject((NorraRia.Object*)p) is T peer)
                    result.Add(peer);
            }
            GC.KeepAlive(this);
            return result;
        }
    }

    public partial class Field
    {
        /// <summary>A field of an attribute table row: its name and its value (number or text).</summary>
        internal static unsafe Field create(string name, object value)
        {
            var field = new Field();
            NorraRia.Native.Set(field.getNativeObject(), "Field.FieldName", name);
            NorraRia.Native.Set(field.getNativeObject(), "Field.Value", value);
            return field;
        }
    }
}
