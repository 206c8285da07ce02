using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace SolviZa
{
	/// <summary>
	/// A class for handling and creating Stylesheets which can hold lists of MapStyles.
	/// </summary>
    public abstract class StyleSheet : BaseObject
    {
        /// <summary>
        /// An enum for describing how map styles in a stylestheet should be applied.
        /// </summary>
        public enum ApplyMode
        {
            /// <summary>
            /// Appends any styles read from the stylesheet file to the list of styles used by the object.
            /// </summary>
            ApplyMode_Append = 0,
            /// <summary>
            /// Replaces any styles of the object with the styles in the stylesheet file.
            /// </summary>
            ApplyMode_Replace = 1
        };

        /// <summary>
        /// An enum describing the version of a stylesheet file.
        /// </summary>
        public enum FileFormat
        {
            /// <summary>
            /// Unknown format stylesheet file.
            /// </summary>
            Format_None = 0,
            /// <summary>
            /// The pre-XML version of a stylesheet file.
            /// </summary>
            Legacy_MapStyle = 1
        };

        /// <summary>
        /// Returns the number of MapStyles in the StyleSheet.
        /// </summary>
        public unsafe int Count
        {
            get
            {
                int count = NorraRia.NativeMethods.StyleSheet_size(getNativeObject());
                GC.KeepAlive(this);
                return count;
            }
        }

        /// <summary>
        /// Clears the current list of MapStyles in the StyleSheet
        /// </summary>
        public unsafe void clear()
        {
            NorraRia.NativeMethods.StyleSheet_clear(getNativeObject());
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Loads a stylesheet from a string buffer.
        /// </summary>
        /// <param name="str">A string containing the contents of a StyleSheet.</param>
        /// <returns>True upon success else false.</returns>
        public unsafe bool loadFromString(string str)
        { 
 	        // The ANSI buffer is freed after the native load returns, so the native side must not
 	        // keep the pointer.
 	        IntPtr strBuff = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(str);
            bool value;
            sbyte* strBuf = (sbyte*) (void*) strBuff;
            value = NorraRia.NativeMethods.StyleSheet_loadFromString(getNativeObject(), strBuf);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(strBuff);
            GC.KeepAlive(this);
            return value;
        }

        /// <summary>
        /// Converts the stylesheet contents intro a string representation.
        /// </summary>
        /// <returns>A string representation of the stylesheet object.</returns>
       unsafe public string saveToString()
        {
            // The native call returns a string the caller owns; it is copied into a managed string
            // and then freed with the native free.
            sbyte* str = NorraRia.NativeMethods.StyleSheet_saveToString(getNativeObject(), NorraRia.StyleSheet.FileFormat.Format_None);

            string value = new string(str);
            // Must come after the managed copy; freeing first would read freed memory.
            NorraRia.NativeMethods.free(str);

            GC.KeepAlive(this);
            return value;
        }


        /// <summary>
        /// Loads a StyleSheet from a file and appends its styles to a StyleSheet. (currently only supports legacy formats).
        /// </summary>
        /// <param name="fileName">The name of the stylesheet file.</param>
        /// <returns>True upon success.</returns>
        public unsafe bool loadFromFile(string fileName)
        {
            IntPtr str = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(fileName);
            bool value;
            sbyte* filename = (sbyte*) (void*) str;
            value = NorraRia.NativeMethods.StyleSheet_loadFromFile(getNativeObject(), filename);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(str);
            GC.KeepAlive(this);
            return value;
        }

        /// <summary>
        /// Saves a StyleSheet to a file.
        /// </summary>
        /// <param name="fileName">The name of the stylesheet file.</param>
        /// <returns>True upon success.</returns>
        public unsafe bool saveToFile(string fileName)
        {
            IntPtr str = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(fileName);
            bool value;
            sbyte* filename = (sbyte*) (void*) str;
            // Format_None is always passed, so the caller cannot choose the file format.
            value = NorraRia.NativeMethods.StyleSheet_saveToFile(getNativeObject(), filename, NorraRia.StyleSheet.FileFormat.Format_None);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(str);
            GC.KeepAlive(this);
            return value;
        }

        internal unsafe NorraRia.StyleSheet* getNativeObject()
        {
            return (NorraRia.StyleSheet*)base.getNativeObject();
        }
    }
    
    /// <summary>
    /// A class for handling and creating MapStyleSheets to a list of Map Styles.
    /// </summary> 
    public class MapStyleSheet : StyleSheet
    {
        /// <summary>
        /// Applies the MapStyles in the StyleSheet to a specific layer.
        /// </summary>
        /// <param name="layer">The MapLayer object.</param>
        /// <param name="mode">An ApplyMode, see ApplyMode.</param>
        public unsafe void apply(MapLayer layer, StyleSheet.ApplyMode mode)
        {

            // Modes outside the two cases do nothing, with no error.
            switch (mode)
            {
                case StyleSheet.ApplyMode.ApplyMode_Append:
                    NorraRia.NativeMethods.MapStyleSheet_apply(getNativeObject(), layer.getNativeObject(), NorraRia.StyleSheet.ApplyMode.ApplyMode_Append);
                    break;
                case StyleSheet.ApplyMode.ApplyMode_Replace:
                    NorraRia.NativeMethods.MapStyleSheet_apply(getNativeObject(), layer.getNativeObject(), NorraRia.StyleSheet.ApplyMode.ApplyMode_Replace);
                    break;
            }
            
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Applies the MapStyles in the StyleSheet to a presentation.
        /// </summary>
        /// <param name="presentation">A MapPresentation object.</param>
        /// <param name="mode">An ApplyMode, see ApplyMode.</param>
        public unsafe void apply(MapPresentation presentation, StyleSheet.ApplyMode mode)
        {
            switch (mode)
            {
                case StyleSheet.ApplyMode.ApplyMode_Append:
                    NorraRia.NativeMethods.MapStyleSheet_apply(getNativeObject(), presentation.getNativeObject(), NorraRia.StyleSheet.ApplyMode.ApplyMode_Append);
                    break;
                case StyleSheet.ApplyMode.ApplyMode_Replace:
                    NorraRia.NativeMethods.MapStyleSheet_apply(getNativeObject(), presentation.getNativeObject(), NorraRia.StyleSheet.ApplyMode.ApplyMode_Replace);
                    break;
            }


            GC.KeepAlive(this);
        }

        /// <summary>
        /// Applies the MapStyles in the StyleSheet to a group.
        /// </summary>
        /// <param name="group">The MapGroup object.</param>
        /// <param name="mode">An ApplyMode, see ApplyMode.</param>
        public unsafe void apply(MapGroup group, StyleSheet.ApplyMode mode)
        {
            switch (mode)
            {
                case StyleSheet.ApplyMode.ApplyMode_Append:
                    NorraRia.NativeMethods.MapStyleSheet_apply(getNativeObject(), group.getNativeObject(), NorraRia.StyleSheet.ApplyMode.ApplyMode_Append);
                    break;
                case StyleSheet.ApplyMode.ApplyMode_Replace:
                    NorraRia.NativeMethods.MapStyleSheet_apply(getNativeObject(), group.getNativeObject(), NorraRia.StyleSheet.ApplyMode.ApplyMode_Replace);
                    break;
            }

            GC.KeepAlive(this);

        }

        /// <summary>
        /// Applies the MapStyles in the StyleSheet to a map.
        /// </summary>
        /// <param name="map">The Map object.</param>
        /// <param name="mode">An ApplyMode, see ApplyMode.</param>
        public unsafe void apply(Map map, StyleSheet.ApplyMode mode)
        {
           switch(mode)
           {
               case StyleSheet.ApplyMode.ApplyMode_Append:
                   NorraRia.NativeMethods.MapStyleSheet_apply(getNativeObject(), map.getNativeObject(), NorraRia.StyleSheet.ApplyMode.ApplyMode_Append);
                   break;
               case StyleSheet.ApplyMode.ApplyMode_Replace:
                   NorraRia.NativeMethods.MapStyleSheet_apply(getNativeObject(), map.getNativeObject(), NorraRia.StyleSheet.ApplyMode.ApplyMode_Replace);
                   break;
           }

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Adds a MapStyle object to the stylesheet.
        /// </summary>
        /// <param name="style">The MapStyle object.</param>
        public unsafe void add(MapStyle style)
        {
            // Adds the native style object; whether the sheet copies it or refers to it is decided
            // on the native side.
            NorraRia.NativeMethods.MapStyleSheet_addStyle(getNativeObject(), style.getNativeObject());
            GC.KeepAlive(this);
        }
        
        internal unsafe NorraRia.MapStyleSheet* getNativeObject()
        {
            return (NorraRia.MapStyleSheet*)base.getNativeObject();
        }
    }

}
