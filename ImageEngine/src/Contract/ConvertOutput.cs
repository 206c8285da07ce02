/*
 * Describes a conversion's output either as a scale factor or as a fixed pixel size. Values are
 * built only through the two factory methods, and whichever form is not chosen stays 0.
 */
using System.Drawing;

namespace ImageEngine.Contract
{
    public readonly struct ConvertOutput
    {
        public readonly double Scale;
        public readonly int Width;
        public readonly int Height;

        public static ConvertOutput FromScale(double scale)
        {
            return new ConvertOutput(scale);
        }

        public static ConvertOutput FromSize(Size size)
        {
            return new ConvertOutput(size);
        }

        private ConvertOutput(double scale)
        {
            Scale = scale;
            Width = 0;
            Height = 0;
        }

        private ConvertOutput(Size size)
        {
            Scale = 0;
            Width = size.Width;
            Height = size.Height;
        }
    }
} 
