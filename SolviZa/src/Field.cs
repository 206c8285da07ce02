using System;

namespace SolviZa {
    /// <summary>
    /// Map Data Field
    /// <para>
    /// A map data field is an object uses to store one data point about a feature contained within a MapDataRecord object.  
    /// </para>
    /// </summary>
    public partial class Field : BaseObject {
        public enum DataType {
            Empty = 0,
            Numeric = 1,
            String = 2
        }

        public enum FormatType {
            /// <summary>
            /// Each value is tied to the matching native format constant, so casting between the
            /// two enums keeps its meaning.
            /// </summary>
            FormatNull = (int)NorraRia.Field.Format.FORMAT_NULL,	// no format
            FormatInt32 = (int)NorraRia.Field.Format.FORMAT_INT32,	// 32-bit integer
            FormatFloat64 = (int)NorraRia.Field.Format.FORMAT_FLOAT64,	// floating point, defaults to double precision (64 bit)
            FormatUTF8 = (int)NorraRia.Field.Format.FORMAT_UTF8	// UTF8 formatted string
        }


        /// <summary>
        /// Method to get the type of current map data field
        /// </summary>
        public unsafe DataType Type {
            get {
                // KeepAlive is not called after this native read, unlike the other accessors.
                switch (((NorraRia.Field*)this.getNativeObject())->getType()) {
                    case NorraRia.Field.Type.EMPTY_TYPE: {
                        return DataType.Empty;
                    }
                    case NorraRia.Field.Type.STRING_TYPE: {
                        return DataType.String;
                    }
                    case NorraRia.Field.Type.NUMERIC_TYPE: {
                        return DataType.Numeric;
                    }
                }
                // Any native type not listed here is reported as Empty.
                return DataType.Empty;
            }
        }


        /// <summary>
        /// Method to get the type of format of current map field
        /// </summary>
        public unsafe FormatType Format {
            get {
                switch (((NorraRia.Field*)this.getNativeObject())->getTypeFormat()) {
                    case NorraRia.Field.Format.FORMAT_NULL: {	// no format
                        return FormatType.FormatNull;
                    }
                    case NorraRia.Field.Format.FORMAT_INT32: {	// 32-bit integer
                        return FormatType.FormatInt32;
                    }
                    case NorraRia.Field.Format.FORMAT_FLOAT64: {	// floating point, defaults to double precision (64 bit)
                        return FormatType.FormatFloat64;
                    }
                    case NorraRia.Field.Format.FORMAT_UTF8: {	// UTF8 formatted string
                        return FormatType.FormatUTF8;
                    }
                }
                // Any format not listed here is reported as FormatNull.
                return FormatType.FormatNull;
            }
        }


        /// <summary>
        /// Method to get the name of the current field object.
        /// </summary>
        public unsafe string Name {
            get {
                sbyte* theInt8 = ((NorraRia.Field*)this.getNativeObject())->getFieldName();
                GC.KeepAlive(this);
                if (theInt8 != null) {
                    // new String(sbyte*) copies the bytes up to the NUL terminator as ANSI text,
                    // so UTF8 field contents outside ASCII can read wrongly.
                    String name = new String(theInt8);
                    // The wrapper is kept alive until the native string has been copied.
                    GC.KeepAlive(this);
                    return name;
                } else {
                    // A null native pointer gives null rather than an empty string.
                    return null;
                }

            }
        }


        /// <summary>
        /// Method to get the description of the current field object.
        /// </summary>
        public unsafe string Description {
            get {
                sbyte* theInt8 = ((NorraRia.Field*)this.getNativeObject())->getFieldDescription();
                GC.KeepAlive(this);
                if (theInt8 != null) {
                    String description = new String(theInt8);
                    GC.KeepAlive(this);
                    return description;
                } else {
                    return null;
                }
            }
        }


        /// <summary>
        /// Method name AsString()
        /// <para>Method to get the string value of the current field object.</para>
        /// </summary>
        public unsafe string AsString() {
            sbyte* int8 = ((NorraRia.Field*)this.getNativeObject())->getAsString();
            GC.KeepAlive(this);
            if (int8 != null) {
                String text = new String(int8);
                GC.KeepAlive(this);
                return text;
            } else {
                return null;
            }
        }


        /// <summary>
        /// Method to get the integer value of the current field object.
        /// </summary>
        public unsafe int AsInt() {
            // The native conversion decides the result when the field holds a string or is empty.
            Int32 retValue = ((NorraRia.Field*)this.getNativeObject())->getAsInt32();
            GC.KeepAlive(this);
            return retValue;
        }


        /// <summary>
        /// Method to get the double value of the current field object.
        /// </summary>
        public unsafe double AsDouble() {
            double retValue = ((NorraRia.Field*)this.getNativeObject())->getAsFloat64();
            GC.KeepAlive(this);
            return retValue;
        }


        internal unsafe new NorraRia.Field* getNativeObject() {
            return (NorraRia.Field*)base.getNativeObject();
        }
    }
}
