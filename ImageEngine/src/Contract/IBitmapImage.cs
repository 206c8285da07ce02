/*
 * A disposable bitmap with its pixel format, dimensions, source crop, row stride and pixel bytes.
 */
using System;
using P1.ImageSdk;

namespace ImageEngine.Contract
{
    public interface IBitmapImage : IDisposable
    {
        BitmapFormat Format { get; }
        int Width { get; }
        int Height { get; }
        Rect SourceCrop { get; }
        int Stride { get; }
        ReadOnlySpan<byte> Data { get; }
    }
} 
