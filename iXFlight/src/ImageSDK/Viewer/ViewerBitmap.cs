/*
 * Defines the bitmap the viewer draws: its pixels plus where it sits within the full image
 * (ParentPos, ParentSize). The histogram is built once and cached. The camera variant copies a
 * live-view frame's pixels and builds that histogram at construction.
 */
using System;
using System.Linq;

namespace iXFlight.ImageSDK.Viewer
{
	abstract class ViewerBitmap
	{
		public abstract Size<int> Size { get; }
		public abstract byte[] Data { get; }
		public abstract int Stride { get; }
		public abstract Point<int> ParentPos { get; }
		public abstract Size<int> ParentSize { get; }

		Histogram _histogram;

		/// <summary>
		/// Uses integer math: a 1024×768 bitmap of a 4000×3000 crop predicts 1024*3000/4000 = 768
		/// rows, an error of 0; 7 or more counts as a mismatch.
		/// </summary>
		public int AspectRatioError => Math.Abs(Size.Height - (Size.Width * ParentSize.Height) / ParentSize.Width);
		public bool HasAspectRatioError => AspectRatioError >= 7;

		public Histogram GetHistogram() => _histogram ?? (_histogram = new Histogram(Data, Size.Width, Size.Height, 4));
	}

	class ViewerBitmapCamera : ViewerBitmap
	{
		public override Size<int> Size { get; }
		public override byte[] Data { get; }
		public override int Stride { get; }

		public override Point<int> ParentPos { get; }
		public override Size<int> ParentSize { get; }

		public ViewerBitmapCamera(CaptureEngine.Contract.ILiveViewImage bitmap, Point<int> parentPos, Size<int> parentSize)
		{
			ParentPos = parentPos;
			ParentSize = parentSize;

			Size = new Size<int>((int)bitmap.Width, (int)bitmap.Height);
			Data = bitmap.GetData().ToArray();
			Stride = (int)(bitmap.Width * bitmap.PixelSize);
			GetHistogram();
		}
	}
}
