/*
 * Holds a conversion config plus setters for canvas crop and output size or scale.
 */
using System.Drawing;
using P1.ImageSdk;

namespace ImageEngine.Contract
{
    public interface IConvertConfigurator
    {
        ConvertConfig Configuration { get; }
        void SetCanvasCrop(Rectangle rect);
        void SetConvertOutput(ConvertOutput output);
    }
} 
