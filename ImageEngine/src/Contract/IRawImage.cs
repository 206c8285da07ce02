/*
 * A disposable raw image that creates configurators, optionally from a prototype config, and
 * converts through them, either directly or as a prioritized task with left and right gains
 * defaulting to 0. It also gives histogram data, white-balance gains picked around a point, and
 * canvas dimensions.
 */
using P1.ImageSdk;
using System;
using System.Threading.Tasks;

namespace ImageEngine.Contract
{
    public interface IRawImage : IHaveAuxAndMetaDataOfImage, IDisposable
    {
        IConvertConfigurator CreateConvertConfigurator(ConvertConfig prototype = default);
        IBitmapImage Convert(IConvertConfigurator canvasConfigurator);
        Task<IBitmapImage> ConvertAsync(IConvertConfigurator canvasConfig, ConversionPriority priority, float gainLeft = 0f, float gainRight = 0f);
        Histogram GetIceHistogramData();
        (float box, float dock, float right) PickWhiteBalanceGain(IConvertConfigurator configurator, Point2D point2D, int radius);
        (int width, int height) GetCanvasDimensions(IConvertConfigurator convertConfigurator);
    }
}
