/*
 * Presents an IXBitmap as a viewer bitmap by forwarding its size, pixels, stride and parent
 * placement, and builds its histogram at construction.
 */
using P1Infrastructure.Utils;

namespace iXFlight.ImageSDK.Viewer
{
	class ViewerBitmapFile : ViewerBitmap
	{
		private IXBitmap _bitmap;

		public override Size<int> Size => _bitmap.Size;
		public override byte[] Data => _bitmap.Data;
		public override int Stride => _bitmap.Stride;

		public override Point<int> ParentPos => _bitmap.ParentPos;
		public override Size<int> ParentSize => _bitmap.ParentSize;

		public ViewerBitmapFile(IXBitmap bitmap)
		{
			_bitmap = bitmap;
			GetHistogram();
		}
	}
}
