
/*
 * Adapts an IXImage to the ViewerSource interface for still images. Size and bitmap availability
 * come from the image. Each preview or tile callback wraps the image's result in a
 * ViewerBitmapFile before passing it on.
 */
namespace iXFlight.ImageSDK.Viewer
{
    internal class ViewerSourceFile : ViewerSource
    {
        public IXImage Image { get; }

        public Size<int> Size => Image.Size;

        public bool IsVideo => false;

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewerSourceFile"/> class.
        /// </summary>
        /// <param name="image">The image.</param>
        public ViewerSourceFile(IXImage image)
        {
            Image = image;
        }

        /// <summary>
        /// Dispose does nothing, so disposing this source leaves the wrapped image undisposed.
        /// </summary>
        public void Dispose()
        {
        }

        public Action GetPreview(Action<ViewerBitmap> loaded)
            => Image.GetPreview(x => loaded(new ViewerBitmapFile(x)));

        public Action GetBitmap(Action<ViewerBitmap> loaded, int level, int x0, int y0, int width, int height)
            => Image.GetBitmap(x => loaded(new ViewerBitmapFile(x)), level, x0, y0, width, height);

        public bool HasBitmap
            => Image.HasImage();
    }
}
