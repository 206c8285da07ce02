/*
 * Serves live-view camera frames to the viewer. Each region request is queued as a job. The job
 * sets the camera's crop in full-resolution coordinates, throttled and followed by skipped frames.
 * It then waits for the next frame from the pipeline delegate callback. A one-shot creator
 * delegate carries each waiting request to ImageReady, and the pipeline start and stop callbacks
 * gate whether waiting is possible.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CaptureEngine.Contract;
using P1Infrastructure.Utils;
using iXFlight.Infrastructure;
using System.Security.Principal;

namespace iXFlight.ImageSDK.Viewer
{
	class ViewerSourceCamera : ViewerSource, IDisposable, ILiveViewPipelineDelegate
	{
		const int _cropDelay = 400;
		/// <summary>
		/// After a crop change, this many frames are discarded before one is used.
		/// </summary>
		const int _cropSkipFrames = 3;

		public ICamera Camera {get;}
		public Size<int> Size { get; }
		public bool IsVideo => true;
		public bool HasBitmap => true;
		
		TimeMeasure _cropTime = new TimeMeasure();
		private int _skipFrames = 0;
		JobQueue _jobQueue;

		bool _isLiveViewStarted;
		Action<ILiveViewImage> _bitmapCreator;

		public ViewerSourceCamera(ICamera camera)
		{
			Camera = camera;

			var config = Camera.GetLiveViewConfiguration();
			// Live-view frames are limited to 1024 pixels on the longer side, while Size keeps the
			// full sensor size that the viewer's coordinates refer to.
			config.PreferredMaxDimension = 1024;
			Size = new Size<int>((int)config.FullImageSize.Width, (int)config.FullImageSize.Height);

			_jobQueue = new JobQueue();
			// On shutdown, live view is switched off first if the camera is open, then the queue
			// is terminated in two steps.
			Termination.OnBeginTerminate += () => {
				if (Camera.IsOpened)
					Camera.IsLiveViewEnable = false;
				_jobQueue.Terminate(false);
			};
			Termination.OnTerminate += () => {
				_jobQueue.Terminate(true);
				Thread.Sleep(200);
			};
			camera.LiveViewPipelineDelegate = this;
		}

		public void Dispose()
		{
			_jobQueue.Terminate(true);
		}

		/// <summary>
		/// Live view has no separate preview, so the returned cancel action does nothing and loaded
		/// is never called.
		/// </summary>
		public Action GetPreview(Action<ViewerBitmap> loaded)
		{
			// noop
			return () => {};
		}

		public Action GetBitmap(Action<ViewerBitmap> loaded, int level, int x0, int y0, int width, int height)
		{
			Action job = () => {
				var bitmap = GetBitmap(level, x0, y0, width, height);

				if (bitmap != null)
				{
					loaded(bitmap);
				}
			};
			// just one job at a time
			_jobQueue.Add(job);
			return () => _jobQueue.Cancel(job);
		}

		void ILiveViewPipelineDelegate.PipelineStarted()
		{
			_isLiveViewStarted = true;
		}

		void ILiveViewPipelineDelegate.ImageReady(ILiveViewImage image)
		{
			_bitmapCreator?.Invoke(image);
		}

		void ILiveViewPipelineDelegate.PipelineStopped()
		{
			_isLiveViewStarted = false;
		}

		private async Task<ViewerBitmapCamera> CreateBitmapAsync(Func<ILiveViewImage, ViewerBitmapCamera> bitmapCreator)
		{
			// With the pipeline stopped, no frame would ever arrive, so the request ends at once
			// with null.
			if (_isLiveViewStarted == false)
			{
				return null;
			}

			TaskCompletionSource<ViewerBitmapCamera> bitmapAwaiter = new TaskCompletionSource<ViewerBitmapCamera>();

			_bitmapCreator = liveViewImage =>
			{
				// Only one frame is taken per request; later frames are ignored until another
				// request sets the creator. It is cleared before the awaiter completes, so the
				// creator of a request that the completion lets start is kept.
				_bitmapCreator = null;

				try
				{
					bitmapAwaiter.TrySetResult(bitmapCreator(liveViewImage));
				}
				catch (Exception e)
				{
					bitmapAwaiter.TrySetException(e);
				}
			};

			return await bitmapAwaiter.Task;
		}

		ViewerBitmap GetBitmap(int level, int x0, int y0, int width, int height)
		{
			// Converts level coordinates to full resolution: at level 1, x0 = 100 and width = 300
			// give a crop from 200 to 800.
			var left   =  x0 << level;
			var top    =  y0 << level;
			var right  = (x0 + width) << level;
			var bottom = (y0 + height) << level;
            if (Camera.IsOpened == false)
            {
                return null;
            }
            try
            {
                var r = new System.Drawing.Rectangle(left, top, right - left, bottom - top);
                var config = Camera.GetLiveViewConfiguration();

                // The crop changes at most once per 400 ms; requests within that window keep the
                // current crop.
                if (!config.Crop.Equals(r) && _cropTime.Millis() > _cropDelay)
                {
                    config.Crop = r;
                    _skipFrames = _cropSkipFrames;
                    _cropTime.Reset();
                }

                if (_skipFrames == 0)
                {
                    // Blocks this job until the next frame arrives and records the frame's
                    // requested crop as its place in the full image.
                    var bitmap = CreateBitmapAsync(image => {
                        return new ViewerBitmapCamera(image, new Point<int>(image.RequestedCrop.X, image.RequestedCrop.Y), new Size<int>(image.RequestedCrop.Size.Width, image.RequestedCrop.Size.Height));
                    }).Result;

                    // A frame whose shape does not match its requested crop is dropped, and the
                    // call returns null.
                    if (bitmap != null && !bitmap.HasAspectRatioError)
                    {
                        return bitmap;
                    }
                }
                else
                {
                    // skip frames before use one
                    CreateBitmapAsync(_ => null).Wait();
                    _skipFrames--;
                }
            }
            catch (Exception)
            {

            }

            return null;
		}
	}
}
