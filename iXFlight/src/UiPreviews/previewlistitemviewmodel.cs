/*
 * Presents one capture image collection as an entry in the preview list: a decoded preview for one
 * chosen camera, a label, a received-cameras info line, one status item per image and an exposure
 * indicator. Selection is shared through a DataEvent holding a collection: clicking writes this
 * item's collection into it, and every item compares the event's data with its own collection to
 * update IsSelected. The collection's received, changed and complete events keep the status items
 * and preview current, and previews are decoded on a worker task whose results are applied on the
 * UI dispatcher only if no newer load was started. Dispose detaches from the data event and the
 * collection; the finalizer calls it too.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Caliburn.Micro;
using iXFlight.FlightManagement.Common.PositionedModels.CaptureModel;
using iXFlight.FlightManagement.Viewports.Common.PositionedModels.CaptureModel;
using iXFlight.ImageSDK;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;

namespace iXFlight.UiPreviews;

class PreviewListItemViewModel : PropertyChangedBase, IDataEventHandler, IDisposable
{
	/// <summary>
	/// Status starts at 2; RegisterImage and ImagesComplete set it to 3 for images counted as saved
	/// and ImagesComplete sets 1 for the rest.
	/// </summary>
	public class ReceivedImageItem : PropertyChangedBase
	{
		public string Name { get; set; }
		public byte Status
		{
			get => _status;
			set => Set(ref _status, value);
		}

		private byte _status = 2;
	}

	public ObservableCollection<ReceivedImageItem> ImagesReceived { get; } = new();

	private enum EventId
	{
		KSelectedCollectionEvent
	}

	public PreviewListItemViewModel(CaptureImageCollection           imageCollection, int cameraId,
	                                DataEvent<CaptureImageCollection> selectedCollectionDataEvent, Action disableAutoScroll)
	{
		_imageCollection         = imageCollection;
		_selectedCollectionDataEvent = selectedCollectionDataEvent;
		_disableAutoScroll       = disableAutoScroll;
		IsSelected               = false;
		_uiDispatcher            = Dispatcher.CurrentDispatcher;
		_dataEventDispatcher     = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
		_selectedCollectionDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.KSelectedCollectionEvent);

		// One status entry per camera is created before any image arrives.
		_expectedImageCount = imageCollection.NumCameras;
		lock (ImagesReceived)
		{
			for (int i = 0; i < _expectedImageCount; ++i)
			{
				ImagesReceived.Add(new());
			}
		}

		// Runs before the collection events are hooked, showing whatever images already exist.
		SetSelectedCamera(cameraId);

		_imageCollection.OnComplete      += OnImageComplete;
		_imageCollection.OnChanged       += OnImageChanged;
		_imageCollection.OnImageReceived += OnImageReceived;

		// Catch up with images and a completed state that were reached before this item existed.
		RegisterImage();

		if (_imageCollection.State == CaptureImageCollection.StateType.Completed)
		{
			ImagesComplete();
		}
	}

	public void Dispose()
	{
		_selectedCollectionDataEvent.Unsubscribe(_dataEventDispatcher, (int)EventId.KSelectedCollectionEvent);
		if (_imageCollection != null)
		{
			_imageCollection.OnComplete      -= OnImageComplete;
			_imageCollection.OnChanged       -= OnImageChanged;
			_imageCollection.OnImageReceived -= OnImageReceived;
		}
	}

	~PreviewListItemViewModel()
	{
		Dispose();
	}

	public void HandleDataEvent(int clientId, DataEventBase dataEvent)
	{
		switch (clientId)
		{
			case (int)EventId.KSelectedCollectionEvent:
				// Reference comparison: selecting another item's collection deselects this one.
				// The field is set directly so the IsSelected setter does not write back into the
				// data event.
				_isSelected = _selectedCollectionDataEvent.Data == _imageCollection;
				NotifyOfPropertyChange(nameof(IsSelected));
				break;
			default: break;
		}
	}

	public void SetSelectedCamera(int cameraId)
	{
		_cameraId = cameraId;
		// Bumping the generation discards any preview load still in flight for the previous
		// camera.
		Interlocked.Increment(ref _previewGeneration);
		if (_imageCollection == null)
		{
			Source = null;
			Info   = "Waiting..";
			return;
		}

		if (_imageCollection.ImageCount == 0)
		{
			Source = null;
			Info   = "Waiting..";
			return;
		}

		// Update label string as we have new camera
		System.Text.StringBuilder tip = new System.Text.StringBuilder(20);
		tip.Append(" Rcv: ");
		foreach (IXImageIIQ image in _imageCollection.GetImages())
		{
			tip.Append($" {image.CameraName}");
		}

		Info = tip.ToString();

		IXImageIIQ? imageIIQ = _imageCollection.GetImageWithCameraPosition(cameraId);
		if (imageIIQ != null)
		{
			LoadPreview(imageIIQ);
		}
		else
		{
			Source = null;
		}

		SetLabel(_imageCollection.Capture);
	}

	private void SetLabel(Capture capture)
	{
		if (_imageCollection.Capture.IsPlannedCapture)
		{
			ImageLabel = $"{_imageCollection.Capture.LineNumber}:{_imageCollection.Capture.OriginalIndex}";
		}
		else
		{
			ImageLabel = $"M:{_imageCollection.Capture.OriginalIndex + 1}";
		}
	}

	/// <summary>
	/// Pads the list to ImageCount, then counts only indices not yet registered. Example:
	/// ImageCount 4 with 1 image not saved gives imagesToSkip 3, so indices 0 to 2 get status 3 and
	/// index 3 keeps 2.
	/// </summary>
	private void RegisterImage()
	{
		lock (ImagesReceived)
		{
			while (ImagesReceived.Count < _imageCollection.ImageCount)
			{
				ImagesReceived.Add(new());
			}

			int imagesToSkip = _imageCollection.ImageCount - _imageCollection.NoOfImagesNotSaved;

			while (_noOfImagesReceived < _imageCollection.ImageCount)
			{
				if (ImagesReceived.Count <= _noOfImagesReceived)
				{
					ImagesReceived.Add(new());
				}

				if (_noOfImagesReceived < imagesToSkip)
				{
					ImagesReceived[_noOfImagesReceived].Status = 3;
				}

				_noOfImagesReceived++;
			}
		}
	}

	/// <summary>
	/// Unlike RegisterImage this rewrites every entry: with 4 images and 1 not saved, indices 0 to
	/// 2 get 3 and index 3 gets 1, so the unsaved images are the last ones.
	/// </summary>
	private void ImagesComplete()
	{
		lock (ImagesReceived)
		{
			while (ImagesReceived.Count < _imageCollection.ImageCount)
			{
				ImagesReceived.Add(new());
			}

			int deletedImages = _imageCollection.NoOfImagesNotSaved;
			int imagesToSkip  = _imageCollection.ImageCount - deletedImages;

			for (int i = 0; i < _imageCollection.ImageCount; i++)
			{
				if (i >= imagesToSkip)
				{
					ImagesReceived[i].Status = 1;
				}
				else
				{
					ImagesReceived[i].Status = 3;
				}
			}
		}
	}

	/// <summary>
	/// The preview's bytes are wrapped as a 96 dpi Rgb24 bitmap using its stride; Invoke blocks the
	/// worker until the UI thread applies or drops the result.
	/// </summary>
	private void LoadPreview(IXImage image)
	{
		// Decoding runs off the UI thread; the result is frozen so it can be handed to the UI
		// thread; only the result of the most recent load is applied.
		int generation = Interlocked.Increment(ref _previewGeneration);
		Task.Run(() =>
		         {
			         DateTime    start  = DateTime.Now;
			         IXBitmap?   bitmap = image?.GetPreview();
			         if (bitmap != null)
			         {
				         BitmapSource source = BitmapSource.Create(bitmap!.Size.Width, bitmap.Size.Height,
				                                                   96d,                96d,
				                                                   PixelFormats.Rgb24, null,
				                                                   bitmap.Data,        bitmap.Stride);
				         source?.Freeze();
				         float  exposureDeviation = bitmap.GetExposureDeviation();
				         double executionTime     = (DateTime.Now - start).TotalMilliseconds;
				         _uiDispatcher.Invoke(() =>
				                              {
					                              if (generation != Volatile.Read(ref _previewGeneration))
					                              {
						                              return;
					                              }

					                              Source               = source;
					                              ExposureDeviation    = exposureDeviation;
					                              Info                 = Info + $" [{executionTime}ms]";
				                              });
			         }
		         });
	}

	private void OnImageReceived(CaptureImageCollection collection, IXImage image)
	{
		// Appends the new camera name to the info line; the preview reloads only when the image
		// comes from the camera this item shows.
		Info = _info + " " + image.CameraName;
		if (image.CameraConfiguration.Id == _cameraId)
		{
			LoadPreview(image);
		}
		SetLabel(collection.Capture);
		RegisterImage();
	}

	private void OnImageComplete(CaptureImageCollection collection,
		CaptureImageCollection.StateType               state, bool isMarkedBad, int imageCount, int cameraCount)
	{
		ImagesComplete();
	}

	private void OnImageChanged(CaptureImageCollection collection,
		CaptureImageCollection.StateType state, bool isMarkedBad, int imageCount, int cameraCount)
	{
		NotifyOfPropertyChange(nameof(IsBad));

		// A count ahead of the registered images is only logged here; RegisterImage on the next
		// received image catches up.
		if (imageCount > _noOfImagesReceived)
		{
			Logger.LogDebug("We did not register image");
		}
	}

	// ReSharper disable once UnusedMember.Global
	public void OnClick()
	{
		Logger.LogDebug("Click");
		// Writing the data event notifies every subscribed item, which is how other items become
		// deselected.
		_selectedCollectionDataEvent.Data = _imageCollection;
		IsSelected                        = true;
		_disableAutoScroll();
	}

	// ReSharper disable once UnusedMember.Global
	public void OnDoubleClick()
	{
		Logger.LogDebug("DoubleClick");
	}

	public void OnImageMouseDown(object source)
	{
		_mouseDownTime  = DateTime.Now;
		_mouseDownPoint = Mouse.GetPosition(null);
	}

	public void OnImageMouseUp(object source)
	{
		// A press counts as a click only when the pointer moved less than 10 units and was
		// released within 230 ms, so drags and long presses do not select.
		if ((Mouse.GetPosition(null) - _mouseDownPoint).Length < 10)
		{
			const double clickThreshold = 230.0; // ms
			// Consider it a click
			if ((DateTime.Now - _mouseDownTime).TotalMilliseconds < clickThreshold)
			{
				IsSelected = true;
				_disableAutoScroll();
			}
		}
	}

	public int Id => _imageCollection.Id;

	public bool IsBad => _imageCollection.MarkedBad;

	/// <summary>
	/// Setting false only changes this item; the shared selection keeps its current collection.
	/// </summary>
	public bool IsSelected
	{
		get => _isSelected;
		set
		{
			Set(ref _isSelected, value);
			if (_isSelected)
			{
				_selectedCollectionDataEvent.Data = _imageCollection;
			}
		}
	}

	public double ExposureDeviation
	{
		get => _exposureDeviation;
		private set
		{
			Set(ref _exposureDeviation, value);
			// The first decoded preview marks the deviation as valid and refreshes the indicator
			// properties that derive from it.
			ExposureDeviationValid = true;
			NotifyOfPropertyChange(nameof(IsExposureWithinRange));
			NotifyOfPropertyChange(nameof(ExposurePointOffset));
		}
	}

	public bool ExposureDeviationValid
	{
		get => _exposureDeviationValid;
		set => Set(ref _exposureDeviationValid, value);
	}


	/// <summary>
	/// The deviation is clamped to plus or minus 2, giving offsets from 4 to 84; a deviation of 0.5
	/// gives 54 and 3 gives 84.
	/// </summary>
	public double ExposurePointOffset =>
		44.0 + 20.0 * Math.Max(-KExposureDeviationLimit, Math.Min(KExposureDeviationLimit, _exposureDeviation));

	public bool IsExposureWithinRange
	{
		get
		{
			// Both limits are inclusive, so exactly 2.0 still counts as within range.
			if (_exposureDeviation >= -KExposureDeviationLimit && _exposureDeviation <= KExposureDeviationLimit)
			{
				return true;
			}

			return false;
		}
	}

	public ImageSource? Source
	{
		get => _source;
		private set
		{
			Set(ref _source, value);
			NotifyOfPropertyChange("IsImageValid");
		}
	}

	public bool IsImageValid => _source != null;

	public string Info
	{
		get => _info;
		set => Set(ref _info, value, nameof(Info));
	}

	public string ImageLabel
	{
		get => _imageLabel;
		set => Set(ref _imageLabel, value, nameof(ImageLabel));
	}

	private readonly Dispatcher _uiDispatcher;
	private readonly CaptureImageCollection _imageCollection;
	private readonly DataEvent<CaptureImageCollection> _selectedCollectionDataEvent;
	private readonly Action _disableAutoScroll;
	private string _info       = "";
	private string _imageLabel = "";
	private ImageSource? _source;
	private int _cameraId;
	/// <summary>
	/// Incremented by camera changes and each load; a load applies its result only if its captured
	/// generation still matches.
	/// </summary>
	private int _previewGeneration;
	private bool _isSelected;
	private double _exposureDeviation;

	private bool _exposureDeviationValid;

	// ReSharper disable once InconsistentNaming
	private const double KExposureDeviationLimit = 2.0;

	/// <summary>
	/// Set from the collection's camera count and used only to size the initial status list.
	/// </summary>
	private int _expectedImageCount;
	/// <summary>
	/// Number of image indices already processed by RegisterImage; it only grows.
	/// </summary>
	private int _noOfImagesReceived;
	private DateTime _mouseDownTime;
	private Point _mouseDownPoint;
	private readonly DataEventDispatcher _dataEventDispatcher;
}
