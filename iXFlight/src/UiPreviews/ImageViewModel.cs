/*
 * Models one camera's preview tile: it holds the current image, renders its preview into Thumbnail
 * off the UI thread and exposes exposure and capture-point text. SetIxImage shows a new image and
 * cancels any pending clear. ClearWithLingering defers Clear by LingerTime milliseconds through a
 * DispatcherTimer, so a replacement arriving within that window avoids a blank tile. SetSize
 * decides whether the info strip fits, and IsValid combines that with having an image.
 */
using Caliburn.Micro;
using iXFlight.ImageSDK;
using iXFlight.ImageSDK.Viewer;
using VelvaTo.CameraSystem;
using P1Infrastructure.Logging;
using P1Infrastructure.Utils;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace iXFlight.UiPreviews
{
		class ImageViewModel : PropertyChangedBase
		{
				public BitmapSource Thumbnail { set; get; }

				/// <summary>
				/// Height reserved for the info strip when the tile is wide enough; SetSize
				/// switches InfoHeight between this and 0.
				/// </summary>
				public const double kInfoHeight = 42.0;
				public double ThumbnailWidth { set; get; } = 400.0;
				public double ThumbnailHeight { set; get; } = 300.0;
				public double InfoHeight { set; get; } = 42.0;

				private IXImageIIQ _imageIIQ;

				private string _cameraName;

				private bool _isValid;
				/// <summary>
				/// Set by SetSize; while false, IsValid reports false even with an image present.
				/// </summary>
				private bool _isSizeLargeEnough;

				private double _lingerTime = 400.0;

				private Action<CameraConfiguration> _onCameraSelected;
				private DispatcherTimer _imageLingerTimer;
				/// <summary>
				/// True from ClearWithLingering until the timer ticks or a new image arrives; the
				/// tick clears only if it is still true.
				/// </summary>
				private bool _isLingeringActive;

				/// <summary>
				/// In milliseconds; a value of 0 or less makes ClearWithLingering clear at once.
				/// </summary>
				public double LingerTime
				{
						set
						{
								_imageLingerTimer.Interval = TimeSpan.FromMilliseconds(value);
								_lingerTime = value;
						}
						get
						{
								return _lingerTime;
						}
				}

				public ImageViewModel(string cameraName, Action<CameraConfiguration> onCameraSelected)
				{
						_cameraName = cameraName;
						_onCameraSelected = onCameraSelected;
						
						// A DispatcherTimer created this way ticks on the creating thread's
						// dispatcher, so tiles must be built on the UI thread for OnLingerTimeout
						// to update bound properties.
						_imageLingerTimer = new DispatcherTimer();
						_imageLingerTimer.Tick += OnLingerTimeout;
						_imageLingerTimer.Interval = TimeSpan.FromMilliseconds(_lingerTime);
				}

				private void OnLingerTimeout(object sender, EventArgs e)
				{
						// Stopped on every tick, so each ClearWithLingering produces at most one
						// timeout.
						_imageLingerTimer.Stop();

						if (_isLingeringActive)
						{
								_isLingeringActive = false;
								Clear();
						}
				}

				public void ClearWithLingering()
				{
						if (_lingerTime > 0.0)
						{
								_isLingeringActive = true;
								_imageLingerTimer.Start();

						}
						else
						{
								Clear();
						}
				}

				public void Clear()
				{
						_imageIIQ = null;

						Thumbnail = null;
						NotifyOfPropertyChange(nameof(Thumbnail));

						IsValid = false;

						NotifyAll();
				}

				public void SetIxImage(IXImageIIQ image)
				{
						// Returning early on the same instance keeps the repeated full refreshes
						// from rebuilding the thumbnail each time.
						if (image == _imageIIQ)
						{
								return;
						}
						
						if (_isLingeringActive)
						{
								_isLingeringActive = false;
								_imageLingerTimer.Stop();
						}

						_imageIIQ = image;

						IsValid = true;

						// The old thumbnail is dropped now; the new one appears when the
						// background render completes.
						Thumbnail = null;
						CreateThumbnail();
						
						NotifyAll();
				}

				private void NotifyAll()
				{
						NotifyOfPropertyChange(nameof(ISO));
						NotifyOfPropertyChange(nameof(Aperture));
						NotifyOfPropertyChange(nameof(ShutterTime));
						NotifyOfPropertyChange(nameof(EV));
						NotifyOfPropertyChange(nameof(CapturePoint));
				}

				private void CreateThumbnail()
				{
						if (_imageIIQ == null)
						{
								Thumbnail = null;
								return;
						}

						// Captured so the render can detect that the tile has moved on to another
						// image before it finished.
						var image = _imageIIQ;
						Task.Run(() =>
						{
								{
										var source = new ViewerSourceFile(image);
										source.GetPreview(Invoker<ViewerBitmap>.Dispatch(
												bitmap => { var result = BitmapSource.Create(
														bitmap.Size.Width, bitmap.Size.Height,
														96, 96,
														System.Windows.Media.PixelFormats.Rgb24, 
													null, 
														bitmap.Data, 
														bitmap.Stride);
														
												Execute.OnUIThread(() =>
												{
														// A later SetIxImage or Clear has replaced the
														// image, so this stale bitmap is discarded.
														if (_imageIIQ != image)
														{
																return;
														}
														Thumbnail = result;
														NotifyOfPropertyChange(nameof(Thumbnail));
												} );
														
												}, null));
								}
						});
				}

				public void OnMouseDown(object sender, MouseButtonEventArgs args)
				{
						// Marking the event handled stops the click bubbling further; the callback
						// runs only when an image is set, since the camera is taken from it.
						args.Handled = true;
						if (_imageIIQ != null && _onCameraSelected != null)
						{
								_onCameraSelected.Invoke(_imageIIQ.CameraConfiguration);
						}

						Logger.LogDebug($"Clicked {_imageIIQ?.CameraName}");
				}


				/// <summary>
				/// Fits a 4:3 thumbnail into the given box after removing a 13-unit margin,
				/// reserving the info strip only when the width is at least 180. Example: 253×200
				/// becomes 240×187; the strip takes 42, leaving 145; 240×3/4=180 is not below 145,
				/// so the height is 145 and the width ≈193.3. A width of 150 becomes 137, so the
				/// strip is hidden.
				/// </summary>
				public void SetSize(double width, double height)
				{
						width = Math.Max(width - 13.0, 0.0);
						height = Math.Max(height - 13.0, 0.0);

						if (width < 180.0)
						{
								_isSizeLargeEnough = false;
								InfoHeight = 0.0;
						}
						else
						{
								_isSizeLargeEnough = true;
								InfoHeight = kInfoHeight;
						}

						var infoHeight = InfoHeight;
						var remainingHeight = height - infoHeight;

						if (width * 3.0 / 4.0 < remainingHeight)
						{
								ThumbnailWidth = width;
								ThumbnailHeight = width * 3.0 / 4.0;
						}
						else
						{
								ThumbnailWidth = remainingHeight * 4.0 / 3.0;
								ThumbnailHeight = remainingHeight;
						}

						NotifyOfPropertyChange(nameof(ThumbnailWidth));
						NotifyOfPropertyChange(nameof(ThumbnailHeight));
						NotifyOfPropertyChange(nameof(InfoHeight));
						// IsValid depends on _isSizeLargeEnough, so it is re-announced whenever
						// the size changes.
						NotifyOfPropertyChange(nameof(IsValid));
				}

				public string CameraName
				{
						private set
						{
								Set(ref _cameraName, value);
						}
						get
						{
								return _cameraName;
						}
				}

				/// <summary>
				/// Each exposure field shows "?" when no image is set.
				/// </summary>
				public string ISO => _imageIIQ?.ISO.ToString() ?? "?";
				public string Aperture => _imageIIQ != null ? _imageIIQ.AperturePresentation : "?";
				public string ShutterTime => _imageIIQ != null ? _imageIIQ.ShutterPresentation : "?";
				public string EV => _imageIIQ != null ? _imageIIQ.EVPresentation : "?";

				public string CapturePoint
				{
						get
						{
								if (_imageIIQ == null)
								{
										return "";
								}

								// A negative NumInLine marks a manual capture and is shown as its
								// magnitude, e.g. -3 gives "Manual: 3"; otherwise the result is
								// "line.number", e.g. "12.7". With no logged image, the comparison
								// is false and the result is ".".
								if (_imageIIQ.LoggedImage?.NumInLine < 0)
								{
										return $"Manual: {-_imageIIQ.LoggedImage?.NumInLine}";
								}

								return $"{_imageIIQ.LoggedImage?.LineNum}.{_imageIIQ.LoggedImage?.NumInLine}";
						}
				}

				public bool IsValid
				{
						set => Set(ref _isValid, value);
						// True only when an image is set and the last SetSize left enough width.
						get => _isValid && _isSizeLargeEnough;
				}
		}
}
