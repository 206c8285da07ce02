/*
 * Drives a zoomable, pannable view of an image source. Zoom, a normalized Center and the rotation
 * decide which part of the rotated full image is visible. Update picks a pyramid level and asks
 * the source for that region plus a margin. Bitmap holds that detailed region and Bitmap2 a
 * whole-image preview; both arrive through Invoker-dispatched callbacks, after which the clipping
 * rectangles are recomputed and the caller's notify actions run. A dispatcher timer repeats
 * Update. FrameRateViewModel separately counts Tick calls and publishes the count once per second.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using P1Infrastructure.Utils;

namespace iXFlight.ImageSDK.Viewer
{
	class FrameRateViewModel : Caliburn.Micro.Screen
	{
		public int FPS { get; private set; }

		private int _counter;
		DispatcherTimer _timer = new DispatcherTimer();
		const int _delay = 1000;

		public FrameRateViewModel ()
		{
			_timer.Interval = new TimeSpan(0, 0, 0, 0, _delay);
			_timer.Tick += (object sender, EventArgs e) => {
				// Multiplying and dividing by the same delay leaves FPS equal to the number of
				// Tick calls during the last one-second interval.
				FPS = _counter * _delay / _delay;
				_counter = 0;
				NotifyOfPropertyChange (nameof (FPS));
			};
			_timer.Start();
		}

		~FrameRateViewModel()
		{
			_timer.Stop();
		}

		public void Tick()
		{
			_counter++;
		}
	}

	class ViewerBase
	{
		public ViewerSource Source;
		public Size<int> ViewSize = new Size<int>(100, 100);
		/// <summary>
		/// Normalized 0..1 position in the rotated image; MakeFitView clamps it so the visible
		/// window stays inside the image.
		/// </summary>
		public Point Center = new Point(0.5, 0.5);
		public double Zoom = 1.0;
		/// <summary>
		/// Extra pixels requested on each side of the visible region at the chosen level, so small
		/// pans can be shown from the existing bitmap.
		/// </summary>
		public int Margin = 300;
		public ViewerBitmap Bitmap;
		public ViewerBitmap Bitmap2;

		Rect _clipping = new Rect(0, 0, 1, 1);
		Rect _clipping2 = new Rect(0, 0, 1, 1);
		public Rect Clipping => _clipping;
		public Rect Clipping2 => _clipping2;

		DispatcherTimer _timer = new DispatcherTimer();
		int _fps = 30;
		public bool UseFullView;

		/// <summary>
		/// Size of the visible area in full-image pixels; at Zoom 0.25, a 100×100 view covers
		/// 400×400 image pixels.
		/// </summary>
		Size<int> ImageVisibleSize => new Size<int>((int)(ViewSize.Width / Zoom), (int)(ViewSize.Height / Zoom));

		Action _lastJob;
		Action _notifyBitmap1;
		Action _notifyBitmap2;
		Action _notifyClippings;

		public ViewerBase(ViewerSource source, Action notifyBitmap1, Action notifyBitmap2, Action notifyClippings, bool useFullView)
		{
			Source = source;
			_notifyBitmap1 = notifyBitmap1;
			_notifyBitmap2 = notifyBitmap2;
			_notifyClippings = notifyClippings;
			UseFullView = useFullView;

			// After the first bitmap arrives, a still source is no longer polled, and further
			// updates then come only from explicit Update calls.
			_timer.Tick += (s, e) => {
				if (source.IsVideo || Bitmap == null)
				{
					Update();
				}
			};

			// Video keeps the initial 30 per second (33 ms interval); other sources poll at 3 per
			// second.
			FPS = source.IsVideo ? FPS : 3;
		}

		~ViewerBase()
		{
			Dispose();
		}

		public void Dispose()
		{
			_timer?.Stop();
			_timer = null;
			Source.Dispose();
		}

		public int FPS {
			get => _fps;
			set {
				_fps = value;
				// The interval is 1000 / FPS milliseconds, so FPS must be positive; setting it
				// also starts the timer.
				_timer.Interval = new TimeSpan(0, 0, 0, 0, 1000 / _fps);
				_timer.Start();
			}
		}

		public Rotation ImageRotation { get; set; }

		public Size<int> RotatedImageSize
		{
			get {
				var width  = 0;
				var height = 0;

				switch (ImageRotation)
				{
					case Rotation.Rotate0:
					case Rotation.Rotate180: width = Source.Size.Width; height = Source.Size.Height; break;
					case Rotation.Rotate90:
					case Rotation.Rotate270: width = Source.Size.Height; height = Source.Size.Width; break;
				}
				return new Size<int>(width, height);
			}
		}

		/// <summary>
		/// The zoom at which the whole rotated image just fits in the view, limited by the tighter
		/// of the two axes.
		/// </summary>
		public double ZoomOutZoomLevel => Math.Min((double)ViewSize.Width / RotatedImageSize.Width, (double)ViewSize.Height / RotatedImageSize.Height);

		bool IsZoomedOut => Zoom <= ZoomOutZoomLevel * 1.001;

		public void Move(double dx, double dy)
		{
			// A dx of 1 shifts the center by one full visible width, so dx and dy act as fractions
			// of the view.
			Center.X -= dx * ImageVisibleSize.Width / RotatedImageSize.Width;
			Center.Y -= dy * ImageVisibleSize.Height / RotatedImageSize.Height;
		}

		public void ZoomOut()
		{
			Zoom = ZoomOutZoomLevel;
			Center.X = 0.5;
			Center.Y = 0.5;
		}

		public void CenterViewPosition(double x, double y)
		{
			// Moves the center by the offset of view point (x, y) from the view's middle, so that
			// point becomes the new center.
			Center.X += (x - 0.5) * ImageVisibleSize.Width / RotatedImageSize.Width;
			Center.Y += (y - 0.5) * ImageVisibleSize.Height / RotatedImageSize.Height;
		}

		public void Update()
		{
			UpdateClipping();

			// Turns zoom into a halving count: Zoom 0.3 gives about 1.74, so level 1 with factor
			// 0.5. That pyramid level still has at least the displayed resolution, and any Zoom of
			// 1 or more uses level 0.
			var zoom = Math.Log(Zoom) / Math.Log(0.5);
			var level = Math.Max(0, (int)Math.Floor(zoom));
			var factor = Math.Pow(0.5, level);

			var imageWidth = RotatedImageSize.Width >> level;
			var imageHeight = RotatedImageSize.Height >> level;

			// Request size at the chosen level: a 100-pixel view at Zoom 0.3 and level 1 gives 166
			// + 600 = 766 pixels.
			var width = (int)(ViewSize.Width * (factor / Zoom)) + (Margin * 2);
			var height = (int)(ViewSize.Height * (factor / Zoom)) + (Margin * 2);

			var x = (int) (imageWidth * Center.X);
			var y = (int) (imageHeight * Center.Y);

			var x0 = x - width / 2;
			var y0 = y - height / 2;

			var x1 = x + width / 2;
			var y1 = y + height / 2;

			// Stops when the requested window lies wholly outside the level image or is empty.
			if (!Clamp(imageWidth, imageHeight, ref x0, ref y0, ref x1, ref y1)) return;

			// update actual size
			width = x1 - x0;
			height = y1 - y0;
			/* load preview if not exists */
			if (Bitmap2 == null)
			{
				Source.GetPreview(Invoker<ViewerBitmap>.Dispatch(bitmap =>
				{
					Bitmap2 = bitmap;
					UpdateClipping();
					_notifyBitmap2();
				}));
			}

			// Without a current bitmap, a still source is asked for detail only when it has full
			// bitmaps and full view is enabled; otherwise only the preview is shown.
			if (Bitmap == null && (!Source.HasBitmap || !UseFullView) && !Source.IsVideo)
				return;

			/* cancel last get request */
			_lastJob?.Invoke();

			// Keeps the cancel action returned by the source, so the next Update can drop this
			// request if it is still pending.
			_lastJob = Source.GetBitmap(Invoker<ViewerBitmap>.Dispatch(bitmap => {
				Bitmap = bitmap;
				UpdateClipping();
				_notifyBitmap1();
			}), level, x0, y0, width, height);
		}

		void UpdateClipping()
		{
			// Zoom and Center are corrected first, because both clipping rectangles are derived
			// from them.
			MakeFitView();
			UpdateClipping(ref Bitmap,ref _clipping);
			UpdateClipping(ref Bitmap2, ref _clipping2);
			_notifyClippings();
		}

		void UpdateClipping(ref ViewerBitmap bitmap, ref Rect clipping)
		{

			if (bitmap == null)
			{
				return;
			} 

			switch (ImageRotation)
			{
				case Rotation.Rotate0:
					// The visible left edge in full-image pixels, minus where the bitmap starts,
					// divided by the bitmap's extent, gives the fraction of the bitmap to show.
					clipping.X = (Center.X * RotatedImageSize.Width - ImageVisibleSize.Width / 2 - bitmap.ParentPos.X) / bitmap.ParentSize.Width;
					clipping.Y = (Center.Y * RotatedImageSize.Height - ImageVisibleSize.Height / 2 - bitmap.ParentPos.Y) / bitmap.ParentSize.Height;
					clipping.Width = 1.0 * ImageVisibleSize.Width / bitmap.ParentSize.Width;
					clipping.Height = 1.0 * ImageVisibleSize.Height / bitmap.ParentSize.Height;
					break;

				case Rotation.Rotate90:
					// ParentPos and ParentSize are in unrotated source coordinates, so the rotated
					// cases swap their axes and mirror positions across the rotated size.
					clipping.X = (Center.X * RotatedImageSize.Width - ImageVisibleSize.Width / 2 - (RotatedImageSize.Width - bitmap.ParentPos.Y - bitmap.ParentSize.Height)) / bitmap.ParentSize.Height;
					clipping.Y = (Center.Y * RotatedImageSize.Height - ImageVisibleSize.Height / 2 - bitmap.ParentPos.X) / bitmap.ParentSize.Width;
					clipping.Width = 1.0 * ImageVisibleSize.Width / bitmap.ParentSize.Height;
					clipping.Height = 1.0 * ImageVisibleSize.Height / bitmap.ParentSize.Width;
					break;

				case Rotation.Rotate180:
					clipping.X = (Center.X * RotatedImageSize.Width - ImageVisibleSize.Width / 2 - (RotatedImageSize.Width - bitmap.ParentPos.X - bitmap.ParentSize.Width)) / bitmap.ParentSize.Width;
					clipping.Y = (Center.Y * RotatedImageSize.Height - ImageVisibleSize.Height / 2 - (RotatedImageSize.Height - bitmap.ParentPos.Y - bitmap.ParentSize.Height)) / bitmap.ParentSize.Height;
					clipping.Width = 1.0 * ImageVisibleSize.Width / bitmap.ParentSize.Width;
					clipping.Height = 1.0 * ImageVisibleSize.Height / bitmap.ParentSize.Height;
					break;

				case Rotation.Rotate270:
					clipping.X = (Center.X * RotatedImageSize.Width - ImageVisibleSize.Width / 2 - bitmap.ParentPos.Y) / bitmap.ParentSize.Height;
					clipping.Y = (Center.Y * RotatedImageSize.Height - ImageVisibleSize.Height / 2 - (RotatedImageSize.Height - bitmap.ParentPos.X - bitmap.ParentSize.Width)) / bitmap.ParentSize.Width;
					clipping.Width = 1.0 * ImageVisibleSize.Width / bitmap.ParentSize.Height;
					clipping.Height = 1.0 * ImageVisibleSize.Height / bitmap.ParentSize.Width;
					break;
			}
		}

		void MakeFitView()
		{
			var paddingX = Math.Max(0, ImageVisibleSize.Width - RotatedImageSize.Width);
			var paddingY = Math.Max(0, ImageVisibleSize.Height - RotatedImageSize.Height);

			// When the view is wider and taller than the whole image, the zoom snaps back to the
			// fit-to-view level.
			if (paddingX > 0 && paddingY > 0)
			{
				Zoom = Math.Min((double)ViewSize.Width / RotatedImageSize.Width, (double)ViewSize.Height / RotatedImageSize.Height);
			}

			if (paddingX > 0)
			{
				Center.X = 0.5;
			}
			else
			{
				// With 400 visible pixels of a 1000-pixel image, Center.X is held between 0.2 and
				// 0.8, so the window never passes an edge.
				Center.X = Math.Max(Center.X, ImageVisibleSize.Width / 2.0 / RotatedImageSize.Width);
				Center.X = Math.Min(Center.X, 1 - (ImageVisibleSize.Width / 2.0 / RotatedImageSize.Width));
			}

			if (paddingY > 0)
			{
				Center.Y = 0.5;
			}
			else
			{
				Center.Y = Math.Max(Center.Y, ImageVisibleSize.Height / 2.0 / RotatedImageSize.Height);
				Center.Y = Math.Min(Center.Y, 1 - ImageVisibleSize.Height / 2.0 / RotatedImageSize.Height);
			}
		}

		private static bool Clamp(int width, int height, ref int x0, ref int y0, ref int x1, ref int y1)
		{
			// The rectangle is rejected when it is empty or entirely outside the image; otherwise
			// it is cut to the image bounds.
			if (x0 >= width || x1 <= 0 || x0 >= x1 || y0 >= height || y1 <= 0 || y0 >= y1)
				return false;

			x0 = Math.Max(x0, 0);
			y0 = Math.Max(y0, 0);
			x1 = Math.Min(x1, width);
			y1 = Math.Min(y1, height);

			return true;
		}
	}
}
