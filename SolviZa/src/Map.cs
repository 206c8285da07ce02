using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;


namespace SolviZa {
    /// <summary>
    /// Map DisplayObject
    /// <para>
    /// A description for the Map class.  A map is an object used to display features contained within it's MapSource which can
    /// be one of 3 types: Terrain, Map, or Moving map.  This object is typically not created directly with a constructor call, but rather
    /// indirectly using the createMap function of the MapSource class.
    /// </para>
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public class Map : DisplayObject {
        /// <summary>
        /// These fields keep managed references only; assigning Source never forwards anything to
        /// the native map.
        /// </summary>
        internal MapSource currentMapSource;
        internal MapSet parentMapSet;
        internal RasterColorList colorListInternal;


        /// <summary>
        /// Get method for MapSource^
        /// </summary>
        public MapSource Source {
            // Only the managed field is read or written; unlike Terrain.Source, the native map's
            // source is never set here.
            get {
                return currentMapSource;
            }

            set {
                currentMapSource = value;
            }
        }


        /// <summary>
        /// Empty method for map class
        /// </summary>
        public unsafe void clear() {
            ((NorraRia.Map*)base.getNativeObject())->clear();
            GC.KeepAlive(this);
        }


        /// <summary>
        /// Get/Set method for UInt32 intensity
        /// </summary>
        public unsafe UInt32 Intensity {
            get {
                // KeepAlive after the call keeps the wrapper alive until the native call returns,
                // so its finalizer cannot free the native map too early.
                uint intens = ((NorraRia.Map*)base.getNativeObject())->getIntensity();
                GC.KeepAlive(this);
                return intens;
            }

            set {
                ((NorraRia.Map*)base.getNativeObject())->setIntensity(value);
                GC.KeepAlive(this);
            }
        }


        public unsafe byte Alpha {
            get {
                byte alph = ((NorraRia.Map*)base.getNativeObject())->getAlpha();
                GC.KeepAlive(this);
                return alph;
            }

            set {
                ((NorraRia.Map*)base.getNativeObject())->setAlpha(value);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Return raster colors to their default colorings.  This method does not return the color that were set by setRasterColor().  You need
        /// to call the method setRasterColor with the desired colors again to set those colors.
        /// </summary>
        public unsafe void restoreColor() {
            ((NorraRia.Map*)base.getNativeObject())->restoreRasterColors();
            GC.KeepAlive(this);
        }


        public RasterColorList RasterColors {
            get {
                return colorListInternal;
            }
        }


        public unsafe float Saturation {
            get {
                float value = ((NorraRia.Map*)base.getNativeObject())->getSaturation();
                GC.KeepAlive(this);
                return value;
            }


            set {
                ((NorraRia.Map*)base.getNativeObject())->setSaturation(value);
                GC.KeepAlive(this);
            }
        }


        public unsafe float Brightness {
            get {
                float result = ((NorraRia.Map*)base.getNativeObject())->getBrightness();
                GC.KeepAlive(this);
                return result;
            }

            set {
                ((NorraRia.Map*)base.getNativeObject())->setBrightness(value);
                GC.KeepAlive(this);
            }
        }


        public unsafe float Contrast {
            get {
                float contr = ((NorraRia.Map*)base.getNativeObject())->getContrast();
                GC.KeepAlive(this);
                return contr;
            }

            set {
                ((NorraRia.Map*)base.getNativeObject())->setContrast(value);
                GC.KeepAlive(this);
            }
        }


        public unsafe bool RasterCompression {
            // U1 marshals the bool as a single byte to match the native bool.
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                bool compr = ((NorraRia.Map*)base.getNativeObject())->getCompression();
                GC.KeepAlive(this);
                return compr;
            }

            [param: MarshalAs(UnmanagedType.U1)]
            set {
                ((NorraRia.Map*)base.getNativeObject())->setCompression(value);
                GC.KeepAlive(this);
            }
        }


        public unsafe bool Pickability {
            [return: MarshalAs(UnmanagedType.U1)] 
            get {
                bool pick = ((NorraRia.Map*)base.getNativeObject())->getPickability();
                GC.KeepAlive(this);
                return pick;
            }

            [param: MarshalAs(UnmanagedType.U1)] 
            set {
                ((NorraRia.Map*)base.getNativeObject())->setPickability((bool)value);
                GC.KeepAlive(this);
            }
        }


        public unsafe int Priority {
            get {
                int prior = ((NorraRia.Map*)base.getNativeObject())->getPriority();
                GC.KeepAlive(this);
                return prior;
            }

            set {
                ((NorraRia.Map*)base.getNativeObject())->setPriority(value);
                GC.KeepAlive(this);
            }
        }


        public unsafe new NorraRia.Map* getNativeObject() {
            return (NorraRia.Map*)base.getNativeObject();
        }


        protected override void cleanUp() {
            // Drops the managed MapSource reference before the base class cleans up.
            this.Source = null;
            base.cleanUp();
        }
    }
}
