/*
 * Shows details of one image from the currently selected capture collection: the first image whose
 * camera configuration id matches the selected camera orientation. Selection changes arrive
 * through a DataEventDispatcher, and the selected collection's image and change events plus
 * capture state changes of each new flight plan also feed in; every path ends in Update. Update
 * caches the collection and image, formats latitude, longitude and altitude into stored strings,
 * and raises change notifications, while the remaining properties read directly from the cached
 * collection and image. When no matching image exists, a linger timer postpones clearing, so the
 * previous details stay on screen for LingerTime milliseconds.
 */
using System.Windows.Threading;
using Caliburn.Micro;
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Common.PositionedModels;
using FlightLineModel = iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using iXFlight.FlightManagement.Common.PositionedModels.CaptureModel;
using iXFlight.FlightManagement.Viewports.Common.PositionedModels.CaptureModel;
using iXFlight.ImageSDK;
using iXFlight.Utils;
using VelvaTo.Utils;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;

namespace iXFlight.UiPreviews;

class PreviewInfoViewModel :Screen, IDataEventHandler
{
	private enum EventId
	{
		KSelectedCollection,
		KSelectedCameraOrientation
	}

	public PreviewInfoViewModel(DataEvent<CaptureImageCollection> selectedCollection, DataEvent<int> selectedCameraOrientation, FlightControlEventGroup flightControlEventGroup, DataEvent<DistanceUnit> altDistanceDisplayUnit)
	{
		_selectedCollection = selectedCollection;
		_selectedCameraOrientation = selectedCameraOrientation;
		_altDistanceDisplayUnit = altDistanceDisplayUnit;
		_imageLingerTimer                          = new DispatcherTimer();
		_imageLingerTimer.Tick                     += OnLingerTimeout;
		_imageLingerTimer.Interval                 =  TimeSpan.FromMilliseconds(_lingerTime);
		// Handlers are routed through the dispatcher of the thread constructing this view model at
		// normal priority.
		_dataEventDispatcher                       =  new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
		_selectedCollection.Subscribe(_dataEventDispatcher, (int)EventId.KSelectedCollection);
		_selectedCameraOrientation.Subscribe(_dataEventDispatcher, (int)EventId.KSelectedCameraOrientation);
		// Capture state changes are compared by reference against the selected collection's
		// capture, so only changes to the displayed capture trigger a refresh.
		flightControlEventGroup.NewFlightPlan += flightPlan =>
		{
			flightPlan.OnCaptureStateChanged += capture =>
			                                    {
				                                    if (capture == _selectedCollection.Data?.Capture)
				                                    {
					                                    Update();
				                                    }
			                                    };
		};
		Update();
	}

	public void HandleDataEvent(int clientId, DataEventBase dataEvent)
	{
		switch (clientId)
		{
			case (int)EventId.KSelectedCollection:
				CaptureImageCollection collection = _selectedCollection.Data;
				if (collection != null)
				{
					// Hooking the newly selected collection lets later image arrivals and state
					// changes refresh the details without another selection event.
					collection.OnImageReceived += OnImageReceived;
					collection.OnChanged       += ImageCollectionChanged;
				}

				Update();
				break;
			case (int)EventId.KSelectedCameraOrientation:
				Update();
				break;
			default: break;
		}
	}

	private void OnImageReceived(CaptureImageCollection collection, IXImage image)
	{
		Update();
	}

	private void ImageCollectionChanged(CaptureImageCollection collection,
		CaptureImageCollection.StateType collectionState,
		bool isMarkedBad,
		int imageCount,
		int cameraCount   )
	{
		Update();
	}

	/// <summary>
	/// Example with the default 400 ms: the camera's image is missing, so the flag is set, the
	/// timer starts and the method returns without notifications, keeping the old values; 400 ms
	/// later OnLingerTimeout calls Update(false), which stores null and hides the panel. If the
	/// image arrives meanwhile, it is shown at once and the later timeout simply re-reads the
	/// current data.
	/// </summary>
	private void Update(bool linger=true)
	{
		try
		{
			_collection = _selectedCollection.Data;
			int         camConfigId = _selectedCameraOrientation.Data;
			// Without a selected collection the result is null and the linger path is taken.
			IXImage? image = _collection?.GetImages()
			                             .Find(i => i.CameraConfiguration.Id == camConfigId);
			if (image == null && linger && _lingerTime > 0.0)
			{
				// Handle linger
				_isLingeringActive = true;
				_imageLingerTimer.Start();
				return;
			}
			else
			{
				// With a null image, Latitude, Longitude and Altitude keep their last strings;
				// only properties read from _image become empty and Visible turns false.
				_image = image;
				if (_image != null)
				{
					(int degLat, int minLat, int secLAt) = _image.GPSPosition.Latitude.ConvertToDegMinSec();
					// The hemisphere comes from the sign of the latitude itself, so a value such as
					// -0.5 degrees whose degree part is 0 is labelled S.
					Latitude = $"{degLat}°{minLat}'{secLAt}\"" + (_image.GPSPosition.Latitude >= 0 ? "N" : "S");

					(int degLon, int minLon, int secLon) = _image.GPSPosition.Longitude.ConvertToDegMinSec();
					Longitude = $"{degLon}°{minLon}'{secLon}\"" + (_image.GPSPosition.Longitude >= 0 ? "E" : "W");

					DistanceUnit unit = _altDistanceDisplayUnit.Data;
					// Altitude is converted from the standard unit into the unit chosen for
					// display; meters and feet show whole numbers (123.6 gives "124"), larger
					// units one decimal. A unit outside these five leaves Altitude unchanged.
					double       value = StandardToUiUnitConverter.GetDistance(_image.GPSPosition.Altitude, unit);
					switch (unit)
					{
						case DistanceUnit.Meter:
						case DistanceUnit.Foot:
							Altitude = value.ToString("F0") + " " + StandardToUiUnitConverter.GetDistanceUnitText(unit);
							break;
						case DistanceUnit.Km:
						case DistanceUnit.NauticalMile:
						case DistanceUnit.Mile:
							Altitude = value.ToString("F1") + " " + StandardToUiUnitConverter.GetDistanceUnitText(unit);
							break;
					}
				}
			}

			// Raised after every non-lingering update, even when nothing changed, so bindings
			// re-read all derived values.
			NotifyOfPropertyChange(nameof(Visible));
			NotifyOfPropertyChange(nameof(Line));
			NotifyOfPropertyChange(nameof(Id));
			NotifyOfPropertyChange(nameof(IsPlannedCapture));
			NotifyOfPropertyChange(nameof(MarkedBad));
			NotifyOfPropertyChange(nameof(ExposureDeviation));
			NotifyOfPropertyChange(nameof(Shutter));
			NotifyOfPropertyChange(nameof(Aperture));
			NotifyOfPropertyChange(nameof(ISO));
			NotifyOfPropertyChange(nameof(EV));
			NotifyOfPropertyChange(nameof(Latitude));
			NotifyOfPropertyChange(nameof(Longitude));
			NotifyOfPropertyChange(nameof(Altitude));
			NotifyOfPropertyChange(nameof(Date));
			NotifyOfPropertyChange(nameof(Time));
			NotifyOfPropertyChange(nameof(Filename));
			NotifyOfPropertyChange(nameof(CameraName));
			NotifyOfPropertyChange(nameof(CameraModel));
			NotifyOfPropertyChange(nameof(SerialNo));
		}
		catch (Exception exception)
		{
			// Any exception during an update is only logged, and the notifications for that pass
			// are skipped.
			Logger.LogWarning("HistoryPreviewInfoViewModel: failed update. " + exception.Message);
		}
	}

	// ReSharper disable once UnusedParameter.Local
	private void OnLingerTimeout(object sender, EventArgs e)
	{
		// The timer is stopped first so each linger fires once.
		_imageLingerTimer.Stop();
		if (_isLingeringActive)
		{
			_isLingeringActive = false;
			Update(false);
		}
	}

	private Capture? Capture => _collection?.Capture;

	/// <summary>
	/// Without a selected capture these fall back to default line, index 0, Waiting state and a
	/// planned capture.
	/// </summary>
	public FlightLineModel.FlightLineId Line => Capture?.FlightLineId ?? FlightLineModel.FlightLineId.Default;

	public int Id => Capture?.OriginalIndex ?? 0;

	public CaptureState State => Capture?.State ?? CaptureState.Waiting;

	public bool Visible => _image != null;

	public bool IsPlannedCapture => Capture?.IsPlannedCapture ?? true;

	public bool MarkedBad => _collection?.MarkedBad ?? false;

	public string? Shutter => _image?.ShutterPresentation;

	public string? Aperture => _image?.AperturePresentation;

	public string? ISO => _image?.ISO.ToString();

	public string? EV => _image?.EVPresentation;

	public string? Latitude { get; set; }

	public string? Longitude { get; set; }

	public string? Altitude { get; set; }

	public string? Date => _image?.CameraTime;

	/// <summary>
	/// Formats the camera timestamp as 24-hour time.
	/// </summary>
	public string? Time => _image?.CameraDateTime.ToString("HH:mm:ss");

	public string? Filename => _image?.Filename;

	public string? CameraModel => _image?.CameraModel;

	public string? CameraName => _image?.CameraName;

	public string? SerialNo => _image?.CameraSerialNo;

	public double ExposureDeviation => _image?.ExposureDeviation ?? 0.0;

	/// <summary>
	/// Changing the value also updates the running timer's interval; a value of 0 or less turns
	/// lingering off in Update.
	/// </summary>
	public double LingerTime
	{
		get => _lingerTime;
		set
		{
			_imageLingerTimer.Interval = TimeSpan.FromMilliseconds(value);
			_lingerTime                = value;
		}
	}

	private                 CaptureImageCollection?        _collection;
	private                 IXImage?                       _image;
	private                 DataEventDispatcher            _dataEventDispatcher;
	private readonly        DataEvent<CaptureImageCollection> _selectedCollection;
	private readonly        DataEvent<int>                 _selectedCameraOrientation;
	/// <summary>
	/// Default linger delay, also used for the timer interval in the constructor.
	/// </summary>
	private                 double                         _lingerTime = 400.0; // milliseconds
	private readonly        DataEvent<DistanceUnit>        _altDistanceDisplayUnit;
	private readonly        DispatcherTimer                _imageLingerTimer;
	private                 bool                           _isLingeringActive;
}
