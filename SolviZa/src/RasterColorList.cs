/*
 * Holds two parallel color tables indexed 0 to 215, the cube colors and their transforms, as
 * packed RGBA values, and reads or writes single entries by index.
 */
using System;

namespace SolviZa {
    public class RasterColorList : DisplayObject {
        internal UInt32[] rgbCubeColor;
        internal UInt32[] rgbTransformColor;

        /// <summary>
        /// Set the raster color.
        /// </summary>
        public void setRasterColor(int rgbCubeEntry, Color transformColor) {
            unchecked {
                uint c = (uint)transformColor.RGBA;
                // Casting to uint turns negative indexes into large values, so this one comparison
                // rejects both negatives and values of 216 or more; such writes are silently
                // dropped.
                if ((uint)rgbCubeEntry < 216) rgbTransformColor[rgbCubeEntry] = c;
            }

        }

        /// <summary>
        /// Retrieve the RasterCubColor.
        /// </summary>
        public Color getRasterCubeColor(int rgbCubeEntry) {
            // Out-of-range indexes return this all-zero color instead of throwing.
            Color color = new Color(0, 0, 0, 0);
            if ((uint)rgbCubeEntry < 216) color.RGBA = rgbCubeColor[rgbCubeEntry];
            GC.KeepAlive(this);
            return color;
        }

        /// <summary>
        /// Retrieve the rasterTransformColor.
        /// </summary>
        public Color getRasterTransformColor(int rgbCubeEntry) {
            Color color = new Color(0, 0, 0, 0);
            if ((uint)rgbCubeEntry < 216) color.RGBA = rgbTransformColor[rgbCubeEntry];
            GC.KeepAlive(this);
            return color;
        }

        /// <summary>
        /// Retrieve the raster transform color. 
        /// </summary>
        public UInt32[] getRasterTransformColors() {
            // Returns the array itself, so changes made by the caller alter the table.
            return rgbTransformColor;
        }
    }
}
