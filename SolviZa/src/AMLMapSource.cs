using System;
using System.Linq;

namespace SolviZa
{
    /// <summary>
    /// An enum of colormodes used in NetCDF maps.
    /// </summary>
    public enum ColorMode
    {
        Greyscale = 0,
        HEAT = 1,
        Monochrome = 2,
        Color = 3
    }

    /// <summary>
    /// A subclass of TiledMapSource used to describe NetCDF or AML maps.
    /// </summary>
    public class NetCDFMapSource : TiledMapSource
    {
        /// <summary>
        /// Matches the Aml map's color mode.
        /// </summary>
        public unsafe ColorMode NetCDFColorMode
        {
            get
            {
                SolviZa.ColorMode colorMode = ColorMode.Greyscale;
                // The switch turns the native mode into the managed one; unknown native modes are
                // reported as Greyscale.
                NorraRia.ColorMode color = NorraRia.NativeMethods.NetCDFMapSource_getGreyScaleColorMode((NorraRia.NetCDFMapSource*)base.getNativeObject());                switch (color)
                {
                    case NorraRia.ColorMode.DEFAULT_COLOR_GREYSCALE:
                        colorMode = ColorMode.Greyscale;
                        break;
                    case NorraRia.ColorMode.DEFAULT_COLOR_HEAT:
                        colorMode = ColorMode.HEAT;
                        break;
                }      
                GC.KeepAlive(this);
                return colorMode;
            }
        }

        /// <summary>
        /// Overrides the underlying MapSource's type of map function.
        /// </summary>
        public override MapType TypeOfMap
        {
            get
            {
                // Fixed per subclass, so getListOfMaps can filter NetCDF maps by type and tell
                // them apart from AML maps.
                return MapType.NetCDFMap;
            }
        }

        /// <summary>
        /// Get's an integer intensity of the map from 0 to 255.
        /// </summary>
        public unsafe Int32 Intensity
        {
            get
            {
                int val = NorraRia.NativeMethods.NetCDFMapSource_getIntensity((NorraRia.NetCDFMapSource*)base.getNativeObject());
                GC.KeepAlive(this);
                return val;
            }
        }

        /// <summary>
        /// Sets whether the map should use a no data value. This allows a different scale for when data is not available or
        /// when undefined regions of the map are accessed.
        /// </summary>
        /// <param name="enable">Whether to enable the no data value or not.</param>
        /// <param name="value">Value to be interpreted in the location of undefined data.</param>
        public unsafe void setNoDataValue(bool enable, double value)
        {
            // A single native call sets both the enable flag and the value, so the value is sent
            // even when the flag is turned off.
            NorraRia.NativeMethods.NetCDFMapSource_setReplacementValueIsEnabled((NorraRia.NetCDFMapSource*)base.getNativeObject(),enable, value);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Returns whether the value of the no data value is enabled.
        /// </summary>
        public unsafe bool hasNoDataValue()
        {
            bool enabled = NorraRia.NativeMethods.NetCDFMapSource_getReplacementValueIsEnabled((NorraRia.NetCDFMapSource*)base.getNativeObject());
            GC.KeepAlive(this);
            return enabled;
        }

        /// <summary>
        /// Returns the no data value that is set.
        /// </summary>
        public unsafe double getNoDataValue()
        {
            double val = NorraRia.NativeMethods.NetCDFMapSource_getReplacementValue((NorraRia.NetCDFMapSource*)base.getNativeObject());
            GC.KeepAlive(this);
            return val;
        }

        /// <summary>
        /// Returns an unsafe (native) pointer to an object.
        /// </summary>
        /// <returns>The native pointer.</returns>
        public unsafe NorraRia.NetCDFMapSource* getNativeObject()
        {
            return (NorraRia.NetCDFMapSource*)base.getNativeObject();
        }
    }

    /// <summary>
    /// A subclass of NetCDFMapSource used to describe Aml maps.
    /// </summary>
    public class AMLMapSource : NetCDFMapSource
    {
        /// <summary>
        /// Copy constructor.
        /// </summary>
        public AMLMapSource(AMLMapSource source)
        {
        }

        /// <summary>
        /// Creates no native object itself; the copy constructor above also ignores its argument.
        /// </summary>
        public AMLMapSource()
        {
        }

        /// <summary>
        /// See NetCDFMapSource.NetCDFColorMode
        /// </summary>
        public SolviZa.ColorMode AMLColorMode
        {
            get
            {
                return NetCDFColorMode;
            }
        }

        /// <summary>
        /// Overrides the underlying NetCDF's type of map function.
        /// </summary>
        public override MapType TypeOfMap
        {
            get
            {
                // AML maps report AMLMap even though they derive from NetCDFMapSource, so
                // filtering by NetCDFMap leaves them out.
                return MapType.AMLMap;
            }
        }

    }
}
