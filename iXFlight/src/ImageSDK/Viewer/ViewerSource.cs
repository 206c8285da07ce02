/*
 * Disposable image source. GetPreview and GetBitmap deliver a ViewerBitmap through a callback and
 * each return an Action.
 */
using System;

namespace iXFlight.ImageSDK.Viewer
{
    interface ViewerSource : IDisposable
    {
        Size<int> Size { get; }
        Action GetPreview(Action<ViewerBitmap> loaded);
        Action GetBitmap(Action<ViewerBitmap> loaded, int level, int x0, int y0, int width, int height);
        bool IsVideo { get; }
        bool HasBitmap { get; }
    }
}
