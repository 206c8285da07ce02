/*
 * Lays out live preview tiles for each camera of the active camera system and refreshes them as
 * capture images arrive. On construction and on each camera-system change,
 * OnCameraConfigurationChanged rebuilds one ImageViewModel per camera, keyed by camera Id. It
 * sorts them into the position collections the view binds to and derives the row and column counts
 * that CalculateAndSetImageSize turns into tile sizes and grid visibility. HandleDataEvent swaps
 * the watched CaptureImageCollection, and its image events and EnableView go through Update.
 * Update does nothing while the view is disabled or no collection is set; otherwise it queues
 * UpdateOnUIThread on the constructing thread's dispatcher to push each image to its camera's
 * tile.
 */
using Caliburn.Micro;
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Viewports.Common.PositionedModels.CaptureModel;
using iXFlight.ImageSDK;
using VelvaTo.CameraSystem;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using P1Infrastructure.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace iXFlight.UiPreviews
{
		class AllImagesViewModel : ViewAware, IDataEventHandler
		{
				/// <summary>
				/// Set by EnableView and DisableView; while false, Update drops refreshes, so
				/// images that arrived while hidden appear only at the next EnableView.
				/// </summary>
				private bool _isViewEnabled;
				/// <summary>
				/// Captured in the constructor; Update and EnableView queue UI work on it, so it
				/// must be the dispatcher that owns the view's controls.
				/// </summary>
				private readonly Dispatcher _dispatcher;

				private readonly DataEvent<CaptureImageCollection> _imageCollectionDataEvent;
				private readonly CameraSystemConfigurationManager _cameraSystemConfigurationManager;
				private readonly CameraSystemSettingsEventGroup _cameraSystemSettingsEvents;

				/// <summary>
				/// One tile per camera, keyed by camera Id; the same instances sit in the position
				/// collections, so sizing and linger changes made through this map reach what the
				/// view shows.
				/// </summary>
				private Dictionary<int, ImageViewModel> _imageViews = new Dictionary<int, ImageViewModel>();
				private double _imageWidth;
				private double _imageHeight;
				/// <summary>
				/// Tile rows stacked top to bottom across both bands, computed by
				/// OnCameraConfigurationChanged and used as the height divisor when sizing.
				/// </summary>
				private int _maxNoOfVerticalImages;
				/// <summary>
				/// Number of non-empty columns (left, middle, right) in the wider band; used as the
				/// width divisor when sizing.
				/// </summary>
				private int _maxNoOfHorizontalImages;
				
				// Intended for setting the size of the grids.
				private Grid _mainGrid;
				private Grid _rgbGrid;
				private Grid _nirGrid;

				private CaptureImageCollection _imageCollection;
				
				private Action<CameraConfiguration> _onCameraSelected;

				private double _lingerTime;

				/// <summary>
				/// The setter pushes the value to every existing tile; tiles created later copy
				/// _lingerTime in OnCameraConfigurationChanged.
				/// </summary>
				public double LingerTime
				{
						set
						{
								_lingerTime = value;
								foreach (var imageView in _imageViews)
								{
										imageView.Value.LingerTime = _lingerTime;
								}
						}
						get { return _lingerTime; }
				}

				public BindableCollection<ImageViewModel> RgbImagesLeft { get; set; } = new BindableCollection<ImageViewModel>();
				public BindableCollection<ImageViewModel> RgbImagesCenter { get; set; } = new BindableCollection<ImageViewModel>();
				public BindableCollection<ImageViewModel> RgbImagesRight { get; set; } = new BindableCollection<ImageViewModel>();
				
				public BindableCollection<ImageViewModel> RgbImagesFront { get; set; } = new BindableCollection<ImageViewModel>();
				public BindableCollection<ImageViewModel> RgbImagesBack { get; set; } = new BindableCollection<ImageViewModel>();

				public BindableCollection<ImageViewModel> NirImagesLeft { get; set; } = new BindableCollection<ImageViewModel>();
				public BindableCollection<ImageViewModel> NirImagesCenter { get; set; } = new BindableCollection<ImageViewModel>();
				public BindableCollection<ImageViewModel> NirImagesRight { get; set; } = new BindableCollection<ImageViewModel>();

				public BindableCollection<ImageViewModel> NirImagesFront { get; set; } = new BindableCollection<ImageViewModel>();
				public BindableCollection<ImageViewModel> NirImagesBack { get; set; } = new BindableCollection<ImageViewModel>();

				public double ImageWidth
				{
						get { return _imageWidth; }
						set { Set(ref _imageWidth, value); }
				}
				public double ImageHeight
				{
						get { return _imageHeight; }
						set { Set(ref _imageHeight, value); }
				}

				/// <summary>
				/// Client ids given when subscribing; they come back as clientId in HandleDataEvent
				/// to tell the two subscriptions apart.
				/// </summary>
				enum EventId
				{
						kImageCollectionEvent = 0,
						kCameraSystemChangedEvent = 1
				}

				public AllImagesViewModel(DataEvent<CaptureImageCollection> imageCollectionDataEvent,
						CameraSystemSettingsEventGroup cameraSystemSettingsEvents,
						CameraSystemConfigurationManager cameraSystemConfigurationManager,
						Action<CameraConfiguration> onCameraSelected)
				{
						_cameraSystemConfigurationManager = cameraSystemConfigurationManager;
						_cameraSystemSettingsEvents = cameraSystemSettingsEvents;

						_imageCollectionDataEvent = imageCollectionDataEvent;
						_onCameraSelected = onCameraSelected;
						_dispatcher = Dispatcher.CurrentDispatcher;

						// Runs before subscribing so tiles and collections exist before any event
						// can reach HandleDataEvent.
						OnCameraConfigurationChanged();

						var dispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
						_imageCollectionDataEvent.Subscribe(dispatcher, (int)EventId.kImageCollectionEvent);
						_cameraSystemSettingsEvents.SelectedCameraSystemConfiguration.Subscribe(dispatcher,
								(int)EventId.kCameraSystemChangedEvent);
				}

				public void EnableView()
				{
						_isViewEnabled = true;
						// ApplicationIdle priority runs the sizing after pending layout work, so
						// the grids' ActualWidth and ActualHeight reflect the shown view; Update
						// then requests a refresh with the current images.
						_dispatcher?.BeginInvoke(new Action(CalculateAndSetImageSize), DispatcherPriority.ApplicationIdle);
						Update();
				}

				public void DisableView()
				{
						_isViewEnabled = false;
				}

				protected override void OnViewLoaded(object view)
				{
						// The grids are only reachable once the view is loaded; until then
						// CalculateAndSetImageSize returns early.
						var thisView = view as AllImagesView;

						if (thisView is not null)
						{
								_mainGrid = thisView.MainGrid;
								_rgbGrid = thisView.RgbGrid;
								_nirGrid = thisView.NirGrid;
								
								CalculateAndSetImageSize();
						}
				}

				/// <summary>
				/// Fits the tiles into the main grid and hides empty grid rows and columns. Tile
				/// width is the main grid width less 10, divided by the column count; height is a
				/// 4:3 image plus 42 for the info strip. If the stacked rows overflow, both are
				/// scaled by one factor. Example: a 1010×600 grid with 2 columns and 3 rows gives
				/// 500 wide and 417 high; 3×417=1251 &gt; 600, so the factor ≈0.4796 yields about
				/// 239.8×200.
				/// </summary>
				private void CalculateAndSetImageSize()
				{
						// All three grids come from OnViewLoaded; before that the method is a
						// no-op.
						if (_rgbGrid == null)
						{
								return;
						}

						if (_nirGrid == null)
						{
								return;
						}

						if (_mainGrid == null)
						{
								return;
						}

						double mainGridWidth = _mainGrid.ActualWidth - 10;
						double mainGridHeight = _mainGrid.ActualHeight;

						ImageWidth = mainGridWidth / _maxNoOfHorizontalImages;
						ImageHeight = ((ImageWidth * 3 / 4) + 42);

						if (ImageHeight * _maxNoOfVerticalImages > mainGridHeight)
						{
								var factor = mainGridHeight / (ImageHeight * _maxNoOfVerticalImages);
								ImageHeight *= factor;
								ImageWidth *= factor;
						}

						foreach (var imageView in _imageViews)
						{
								imageView.Value.SetSize(_imageWidth, _imageHeight);
						}

						// Empty columns and rows get zero size, so the remaining star-sized ones
						// share all the space.
						GridLength zero = new GridLength(0);
						GridLength one = new GridLength(1, GridUnitType.Star);


						// Column 0 is left, 1 is middle (front, center and back stack there), 2 is
						// right; a column is shown if either band has a tile in it.
						bool[] hasImages = new bool[3];

						hasImages[0] = RgbImagesLeft.Count != 0;
						hasImages[1] = RgbImagesFront.Count + RgbImagesCenter.Count + RgbImagesBack.Count != 0;
						hasImages[2] = RgbImagesRight.Count != 0;
						
						hasImages[0] |= NirImagesLeft.Count != 0;
						hasImages[1] |= NirImagesFront.Count + NirImagesCenter.Count + NirImagesBack.Count != 0;
						hasImages[2] |= NirImagesRight.Count != 0;

						for (int i = 0; i < 3; i++)
						{
								_rgbGrid.ColumnDefinitions[i].Width = hasImages[i] ? one : zero;
								// The NIR grid copies the RGB column widths so the two bands line
								// up column for column.
								_nirGrid.ColumnDefinitions[i].Width = _rgbGrid.ColumnDefinitions[i].Width;
						}

						// Row 0 is front, 1 is the left/center/right row and 2 is back; each band
						// sets its own rows.
						_rgbGrid.RowDefinitions[0].Height = RgbImagesFront.Count == 0 ? zero : one;
						_rgbGrid.RowDefinitions[1].Height = RgbImagesLeft.Count + RgbImagesCenter.Count + RgbImagesRight.Count == 0
								? zero
								: one;
						_rgbGrid.RowDefinitions[2].Height = RgbImagesBack.Count == 0 ? zero : one;

						_nirGrid.RowDefinitions[0].Height = NirImagesFront.Count == 0 ? zero : one;
						_nirGrid.RowDefinitions[1].Height = NirImagesLeft.Count + NirImagesCenter.Count + NirImagesRight.Count == 0
								? zero
								: one;
						_nirGrid.RowDefinitions[2].Height = NirImagesBack.Count == 0 ? zero : one;
				}

				public void HandleDataEvent(int clientId, DataEventBase dataEvent)
				{
						switch ((EventId)clientId)
						{
								case EventId.kImageCollectionEvent:
										// The new collection is read from the subscribed event,
										// not from the dataEvent argument.
										var newImageCollection = _imageCollectionDataEvent.Data;
										// Only a different collection instance causes a
										// resubscribe; the same instance falls straight through to
										// Update.
										if (newImageCollection != _imageCollection)
										{
												if (_imageCollection is not null)
												{
														// Detaching the old handler stops its images from
														// triggering refreshes after the swap.
														_imageCollection.OnImageReceived -= OnImageReceived;
												}

												foreach (var imageView in _imageViews)
												{
														// Tiles keep their old image for the linger time, so
														// a new collection that delivers images quickly
														// replaces them without a blank frame.
														imageView.Value.ClearWithLingering();
												}

												_imageCollection = newImageCollection;
												if (_imageCollection is not null)
												{
														_imageCollection.OnImageReceived += OnImageReceived;
												}
										}

										// Runs for both a new and an unchanged collection, subject
										// to Update's guards.
										Update();
										break;
								case EventId.kCameraSystemChangedEvent:
										OnCameraConfigurationChanged();
										break;
						}
				}

				/// <summary>
				/// Called by the collection for each received image; it only triggers a full
				/// refresh, which reapplies all images from GetImages.
				/// </summary>
				private void OnImageReceived(CaptureImageCollection collection, IXImage image)
				{
						Logger.LogDebug($"Image received from: {image.CameraConfiguration.Name}");
						Update();
				}

				/// <summary>
				/// Rebuilds every tile from the active camera system, placing each camera's tile by
				/// colour type and position. Afterwards, the RGB entries are appended to the NIR
				/// collection of the same position and the RGB collections are emptied, so all
				/// tiles end up in the NIR collections. Row and column counts are then derived and
				/// sizes recalculated. A camera with an unlisted position gets a tile in
				/// _imageViews but in no collection; a repeated camera Id makes Dictionary.Add
				/// throw.
				/// </summary>
				private void OnCameraConfigurationChanged()
				{
						Dictionary<CameraPosition, int> positionCounterRgb = new Dictionary<CameraPosition, int>();
						Dictionary<CameraPosition, int> positionCounterNir = new Dictionary<CameraPosition, int>();

						foreach (CameraPosition position in Enum.GetValues(typeof(CameraPosition)))
						{
								positionCounterRgb.Add(position, 0);
								positionCounterNir.Add(position, 0);
						}

						// Old tiles are discarded; the new tiles stay empty until the next Update
						// pushes images to them.
						_imageViews.Clear();

						RgbImagesBack.Clear();
						RgbImagesCenter.Clear();
						RgbImagesFront.Clear();
						RgbImagesLeft.Clear();
						RgbImagesRight.Clear();

						NirImagesBack.Clear();
						NirImagesCenter.Clear();
						NirImagesFront.Clear();
						NirImagesLeft.Clear();
						NirImagesRight.Clear();

						foreach (var cameraConfiguration in _cameraSystemConfigurationManager.ActiveCameraSystem.Cameras)
						{
								var newImageView =
										new ImageViewModel(cameraConfiguration.Name, _onCameraSelected);

								newImageView.SetSize(_imageWidth, _imageWidth);
								newImageView.LingerTime = _lingerTime;
								
								_imageViews.Add(cameraConfiguration.Id, newImageView);

								if (cameraConfiguration.ColorType == CameraColor.RGB)
								{
										positionCounterRgb[cameraConfiguration.Position]++;

										switch (cameraConfiguration.Position)
										{
												case CameraPosition.Back:
														RgbImagesBack.Add(newImageView);
														break;
												case CameraPosition.Center:
														RgbImagesCenter.Add(newImageView);
														break;
												case CameraPosition.Front:
														RgbImagesFront.Add(newImageView);
														break;
												case CameraPosition.Left:
														RgbImagesLeft.Add(newImageView);
														break;
												case CameraPosition.Right:
														RgbImagesRight.Add(newImageView);
														break;
												default:
														Logger.LogError(
																$"An unsupported camera position is found: {cameraConfiguration.Position}");
														break;
										}
								}
								else
								{
										positionCounterNir[cameraConfiguration.Position]++;

										switch (cameraConfiguration.Position)
										{
												case CameraPosition.Back:
														NirImagesBack.Add(newImageView);
														break;
												case CameraPosition.Center:
														NirImagesCenter.Add(newImageView);
														break;
												case CameraPosition.Front:
														NirImagesFront.Add(newImageView);
														break;
												case CameraPosition.Left:
														NirImagesLeft.Add(newImageView);
														break;
												case CameraPosition.Right:
														NirImagesRight.Add(newImageView);
														break;
												default:
														Logger.LogError(
																$"An unsupported camera position is found: {cameraConfiguration.Position}");
														break;
										}
								}
						}

						// Because RGB tiles are appended after the NIR ones, within each position
						// the NIR tiles come first.
						NirImagesBack.AddRange(RgbImagesBack);
						NirImagesCenter.AddRange(RgbImagesCenter);
						NirImagesFront.AddRange(RgbImagesFront);
						NirImagesLeft.AddRange(RgbImagesLeft);
						NirImagesRight.AddRange(RgbImagesRight);
						
						RgbImagesBack.Clear();
						RgbImagesCenter.Clear();
						RgbImagesFront.Clear();
						RgbImagesLeft.Clear();
						RgbImagesRight.Clear();

						// Per band, rows are the tallest of the left, center and right columns
						// plus the front and back rows; the bands are summed because they stack.
						// Example: left 2, center 1, right 2, front 1, back 0 gives 2+1=3. The RGB
						// collections are empty at this point, so that band adds 0.
						_maxNoOfVerticalImages = 0;
						_maxNoOfVerticalImages = Math.Max(_maxNoOfVerticalImages, RgbImagesLeft.Count);
						_maxNoOfVerticalImages = Math.Max(_maxNoOfVerticalImages, RgbImagesCenter.Count);
						_maxNoOfVerticalImages = Math.Max(_maxNoOfVerticalImages, RgbImagesRight.Count);
						_maxNoOfVerticalImages += RgbImagesFront.Count;
						_maxNoOfVerticalImages += RgbImagesBack.Count;

						var noOfVerticalNir = 0;
						noOfVerticalNir = Math.Max(noOfVerticalNir, NirImagesLeft.Count);
						noOfVerticalNir = Math.Max(noOfVerticalNir, NirImagesCenter.Count);
						noOfVerticalNir = Math.Max(noOfVerticalNir, NirImagesRight.Count);
						noOfVerticalNir += NirImagesFront.Count;
						noOfVerticalNir += NirImagesBack.Count;

						_maxNoOfVerticalImages += noOfVerticalNir;
						
						// Columns are counted per band as non-empty left, middle
						// (front+center+back) and right; the larger band's count is kept. Example:
						// a band with only left and right tiles gives 2.
						_maxNoOfHorizontalImages = 0;
						_maxNoOfHorizontalImages += RgbImagesLeft.Count != 0 ? 1 : 0;
						_maxNoOfHorizontalImages += RgbImagesFront.Count + RgbImagesCenter.Count + RgbImagesBack.Count != 0 ? 1 : 0;
						_maxNoOfHorizontalImages += RgbImagesRight.Count != 0 ? 1 : 0;

						var noOfHorizontalNir = 0;
						noOfHorizontalNir += NirImagesLeft.Count != 0 ? 1 : 0;
						noOfHorizontalNir += NirImagesFront.Count + NirImagesCenter.Count + NirImagesBack.Count != 0 ? 1 : 0;
						noOfHorizontalNir += NirImagesRight.Count != 0 ? 1 : 0;

						_maxNoOfHorizontalImages = Math.Max(_maxNoOfHorizontalImages, noOfHorizontalNir);


						// all these PANA cameras can be switched positions, so images are wrongly attributed
						if (_cameraSystemConfigurationManager.ActiveCameraSystem.Name != null &&
								_cameraSystemConfigurationManager.ActiveCameraSystem.Name.Contains("PANA"))
						{
								// When the active system's name contains the checked marker, the
								// right-hand NIR tiles are reordered by camera name instead of
								// configuration order; OrderBy is stable for equal names.
								var nirSorted = NirImagesRight.OrderBy(c => c.CameraName).ToList();
								NirImagesRight.Clear();
								NirImagesRight.AddRange(nirSorted);
						}

						// Applies the new counts to the tile sizes; a no-op if the view has not
						// loaded yet.
						CalculateAndSetImageSize();
				}

				/// <summary>
				/// Returns early while disabled or with no collection; otherwise the work is queued
				/// on the dispatcher, so event handlers never touch the tiles directly.
				/// </summary>
				private void Update()
				{
						if (!_isViewEnabled)
						{
								return;
						}

						if (_imageCollection is null)
						{
								return;
						}
						
						// Each call queues its own pass, and every pass reads the collection's
						// current images.
						_dispatcher?.BeginInvoke(new Action(UpdateOnUIThread));
				}

				private void UpdateOnUIThread()
				{
						try
						{
								// The outer try logs any exception from GetImages or the loop as a
								// warning, so it does not escape the dispatcher callback.
								var images = _imageCollection.GetImages();

								if (images == null)
								{
										return;
								}

								foreach (var image in images)
								{
										// Used as the key into _imageViews; an Id with no tile
										// throws KeyNotFoundException, which the inner try catches
										// so the remaining images are still applied.
										var cameraId = image.CameraConfiguration.Id;


										// An image without a preview clears its tile with
										// lingering rather than blanking it at once.
										if (image.HasPreview())
										{
												try
												{
														_imageViews[cameraId]?.SetIxImage(image);
												}
												catch (Exception ex)
												{
														Logger.LogWarning($"Exception: {ex.Message}");
												}
										}
										else
										{
												Logger.LogDebug($"No preview in {image.CameraName}");
												try
												{
														_imageViews[cameraId]?.ClearWithLingering();
												}
												catch (Exception ex)
												{
														Logger.LogWarning($"Exception: {ex.Message}");
												}
										}
								}
						}
						catch (Exception ex)
						{
								Logger.LogWarning($"AllImagesViewModel: Exception: {ex.Message}");
						}
				}

				/// <summary>
				/// SizeChanged handler; refits the tiles to the grid's new size.
				/// </summary>
				public void OnSizeChanged(object sender, SizeChangedEventArgs e)
				{
						CalculateAndSetImageSize();
				}

		}
}
