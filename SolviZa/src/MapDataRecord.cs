/*
 * Wraps a native map data record: each method casts the inherited native pointer, forwards to the
 * native record and returns its result, with GC.KeepAlive holding the wrapper reachable until the
 * native call is done. The internal constructor adopts an existing native record, and names cross
 * the boundary as zero-terminated byte strings, copied into unmanaged memory for setting and
 * copied back into a managed string for reading.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Runtime.InteropServices;


namespace SolviZa {
    /// <summary>
    /// Map DataRecord
    /// <para>
    /// A map data record is an object used to store map feature data.This object stores geometry and data fields contianed within the record. 
    /// </para>
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public partial class MapDataRecord : BaseObject {
        internal unsafe MapDataRecord(NorraRia.MapDataRecord* native)
        {
            // If setNativeObject throws, success stays false and the finally block disposes the
            // partly built wrapper before the exception propagates.
            bool success = false;
            try
            {
                this.setNativeObject(native);
                success = true;
            }
            finally
            {
                if (success != true)
                    Dispose(true);
            }
        }


        /// <summary>
        /// Set the ID of the map data record to the value specified.
        /// <para>
        /// <paramref name="recordID">the ID of the map data record. </paramref>
        /// </para>
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool setID(int recordID) {
            bool retValue = ((NorraRia.MapDataRecord*)base.getNativeObject())->setID(recordID);
            GC.KeepAlive(this);
            return retValue;
        }


        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool setFeatureName(String name) {
            bool retValue;
            if (name != null) {
                // The name is copied into unmanaged ANSI memory that is freed right after the
                // native call returns, so the buffer is only valid for the duration of that call.
                IntPtr hGlobal = Marshal.StringToHGlobalAnsi(name);
                sbyte* stringPtr = (sbyte*)hGlobal.ToPointer();
                retValue = ((NorraRia.MapDataRecord*)base.getNativeObject())->setFeatureName(stringPtr);
                Marshal.FreeHGlobal(hGlobal);
            } else {
                // A null name is passed on as a null pointer rather than as an empty string.
                retValue = ((NorraRia.MapDataRecord*)base.getNativeObject())->setFeatureName(null);
            }
            GC.KeepAlive(this);

            return retValue;
        }


        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool setFeatureID(UInt32 featureID) {
            bool retValue = ((NorraRia.MapDataRecord*)base.getNativeObject())->setFeatureID(featureID);
            GC.KeepAlive(this);

            return retValue;
        }


        public int addPrimitives(List<GeoPoint> positions) {
            // Delegates to the two-argument overload with false as the second argument.
            return addPrimitives(positions, false);
        }


        public unsafe int clearPrimitives() {
            int retValue = ((NorraRia.MapDataRecord*)base.getNativeObject())->clearPrimitives();
            GC.KeepAlive(this);
            return retValue;
        }


        public unsafe int clearAttributes() {
            int retValue = ((NorraRia.MapDataRecord*)base.getNativeObject())->clearAttributes();
            GC.KeepAlive(this);
            return retValue;
        }


        public unsafe String getFeatureName() {
            sbyte* featurePtr = ((NorraRia.MapDataRecord*)base.getNativeObject())->getFeatureName();
            GC.KeepAlive(this);
            // A null native pointer yields null; otherwise the zero-terminated bytes are copied
            // into a managed string, and the second KeepAlive holds the wrapper alive through that
            // copy.
            if (featurePtr != null) {
                String name = new String(featurePtr);
                GC.KeepAlive(this);
                return name;
            } else {
                return null;
            }
        }


        public unsafe int getFeatureID() {
            int retValue = ((NorraRia.MapDataRecord*)base.getNativeObject())->getFeatureID();
            GC.KeepAlive(this);
            return retValue;
        }

        /// <summary>
        /// Reads the value through the native getRecordID call, the read side of setID.
        /// </summary>
        public unsafe int getID() {
            int retValue = ((NorraRia.MapDataRecord*)base.getNativeObject())->getRecordID();
            GC.KeepAlive(this);
            return retValue;
        }


        internal unsafe new NorraRia.MapDataRecord* getNativeObject() {
            return (NorraRia.MapDataRecord*)base.getNativeObject();
        }
    }
}
