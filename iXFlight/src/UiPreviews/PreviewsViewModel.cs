/*
 * Builds the preview screen's child view models and keeps them in step through one private
 * selected-collection event. Data events are delivered through a DataEventDispatcher on the
 * dispatcher of the thread that ran the constructor, and HandleDataEvent picks the work by
 * EventId. When a collection is selected, its marked-bad flag is copied into the shared flag and
 * its OnChanged is hooked so the received percentage and unsaved count refresh. When the shared
 * flag changes, it is written back to the selected collection. The show-all flag enables one of
 * the two image views and disables the other.
 */
using System;
using System.Windows.Threading;
using Caliburn.Micro;
using iXFlight.EventGroups;
using iXFlight.FlightManagement;
using iXFlight.FlightManagement.Viewports.Common.PositionedModels.CaptureModel;
using iXFlight.UiFlightManagement;
using P1Infrastructure.DataEvents;
using VelvaTo.CameraSystem;

namespace iXFlight.UiPreviews
{
    /// <summary>
    /// The preview side of the flight screen: the exposure controls, the list of received capture
    /// collections, the info panel and either the single image of the selected camera or all
    /// images of the selected collection. New collections come from the loaded flight plan; the
    /// shared marked-bad flag follows and sets the selected collection.
    /// </summary>
    internal class PreviewsViewModel : PropertyChangedBase, IDataEventHandler
    {
        /// <summary>
        /// Client ids given to Subscribe; HandleDataEvent casts the id back to choose its case, so
        /// each value must stay distinct.
        /// </summary>
        private enum EventId
        {
            kSelectedCollection,
            kMarkedBad,
            kHistoryShowAllImages,
            kDebugPressed,
            kClearPressed
        }

        /// <summary>
        /// Owned here and starting null; every child built in the constructor gets this same
        /// instance, so a value set through it reaches all of them and HandleDataEvent.
        /// </summary>
        private readonly DataEvent<CaptureImageCollection> _selectedCollection =
            new DataEvent<CaptureImageCollection>("SelectedCollection", null);
        private readonly DataEvent<int> _selectedCamera;
        private readonly DataEvent<bool> _historyShowAllImages;
        private readonly DataEvent<bool> _markedBad;
        private readonly TestEventGroup _testEventGroup;
        private readonly Dispatcher _dispatcher;
        private readonly DataEventDispatcher _dataEventDispatcher;

        public PreviewsViewModel(ExposureControlViewModel exposureControl,
            FlightControlEventGroup flightControlEventGroup,
            FlightViewEventGroup flightViewEventGroup,
            CameraSystemSettingsEventGroup cameraSystemSettingsEventGroup,
            TestEventGroup testEventGroup,
            CameraSystemConfigurationManager cameraSystemConfigurationManager,
            ActiveCameras activeCameras,
            DataEvent<bool> previewUseIIQFileInitially,
            DataEvent<int> selectedCamera,
            DataEvent<bool> historyShowAllImages,
            DataEvent<bool> markedBad,
            DataEvent<bool> liveView,
            DataEvent<bool> showTestModeSettings)
        {
            ExposureControl = exposureControl;
            _selectedCamera = selectedCamera;
            _historyShowAllImages = historyShowAllImages;
            _markedBad = markedBad;
            _testEventGroup = testEventGroup;
            ShowTestModeSettings = showTestModeSettings;
            // Captures the constructing thread's dispatcher; plan callbacks, collection changes
            // and data events are all run on it.
            _dispatcher = Dispatcher.CurrentDispatcher;

            // The lambda reads the PreviewList property when it is called, not when it is created,
            // so it acts on this list instance.
            PreviewList = new PreviewListViewModel(selectedCamera, _selectedCollection,
                () => PreviewList.IsAutoScrollEnabled = false);
            PreviewInfo = new PreviewInfoViewModel(_selectedCollection, selectedCamera, flightControlEventGroup,
                flightViewEventGroup.AltitudeDisplayUnitDataEvent);
            SingleImage = new SingleImageViewModel(_selectedCollection, selectedCamera, liveView, activeCameras,
                previewUseIIQFileInitially);
            AllImages = new AllImagesViewModel(_selectedCollection, cameraSystemSettingsEventGroup,
                cameraSystemConfigurationManager, OnCameraSelected);

            // Collections are signalled by the plan on the thread that received the image; the
            // list is bound, so they are added on the UI thread.
            flightControlEventGroup.NewFlightPlan += plan =>
            {
                // A null plan adds no handler.
                if (plan != null)
                {
                    plan.OnImageCollectionReceived += collection =>
                        _dispatcher.BeginInvoke(new Action(() => PreviewList.AddImageCollection(collection)));
                }
            };

            // Normal priority: events queue behind work of higher priority on the same dispatcher.
            _dataEventDispatcher = new DataEventDispatcher(this, _dispatcher, DispatcherPriority.Normal);
            _selectedCollection.Subscribe(_dataEventDispatcher, (int)EventId.kSelectedCollection);
            _markedBad.Subscribe(_dataEventDispatcher, (int)EventId.kMarkedBad);
            _historyShowAllImages.Subscribe(_dataEventDispatcher, (int)EventId.kHistoryShowAllImages);
            _testEventGroup.IsDebugPressed.Subscribe(_dataEventDispatcher, (int)EventId.kDebugPressed);
            _testEventGroup.IsClearPressed.Subscribe(_dataEventDispatcher, (int)EventId.kClearPressed);

            // Run once by hand so the single and all-images views start in the state that matches
            // the current flag; that case does not read the null event argument.
            HandleDataEvent((int)EventId.kHistoryShowAllImages, null);
        }

        public ExposureControlViewModel ExposureControl { get; }
        public PreviewListViewModel PreviewList { get; }
        public PreviewInfoViewModel PreviewInfo { get; }
        public SingleImageViewModel SingleImage { get; }
        public AllImagesViewModel AllImages { get; }
        public DataEvent<bool> ShowTestModeSettings { get; }

        /// <summary>
        /// All images of the selected collection, or only the selected camera's image.
        /// </summary>
        public bool ShowAllImages
        {
            get => _historyShowAllImages.Data;
            set => _historyShowAllImages.Data = value;
        }

        /// <summary>
        /// Share of the selected collection's cameras whose image has arrived, in percent.
        /// </summary>
        public double ReceivedPercent
        {
            get
            {
                var collection = _selectedCollection.Data;
                // A missing collection or a zero or negative camera count gives 0 instead of a
                // division by zero; with 3 of 4 images it gives 75.
                if (collection == null || collection.NumCameras <= 0)
                {
                    return 0;
                }
                return 100.0 * collection.ImageCount / collection.NumCameras;
            }
        }

        /// <summary>
        /// With no collection selected the text reads "Unsaved images: 0".
        /// </summary>
        public string UnsavedImages => $"Unsaved images: {_selectedCollection.Data?.NoOfImagesNotSaved ?? 0}";

        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            switch ((EventId)clientId)
            {
                case EventId.kSelectedCollection:
                    var collection = _selectedCollection.Data;
                    if (collection != null)
                    {
                        // Copies the collection's own flag into the shared flag so the exposure
                        // control shows it; if the kMarkedBad case runs afterwards, it stores the
                        // same value back.
                        _markedBad.Data = collection.MarkedBad;
                        // Removing before adding leaves a single handler when the same collection
                        // is selected again.
                        collection.OnChanged -= OnCollectionChanged;
                        collection.OnChanged += OnCollectionChanged;
                    }
                    // Also runs for a null selection, so the percentage falls to 0 and the text to
                    // 0.
                    NotifyOfPropertyChange(nameof(ReceivedPercent));
                    NotifyOfPropertyChange(nameof(UnsavedImages));
                    break;

                case EventId.kMarkedBad:
                    // The exposure control toggles the flag; it applies to the selected collection.
                    if (_selectedCollection.Data != null)
                    {
                        _selectedCollection.Data.MarkedBad = _markedBad.Data;
                    }
                    break;

                case EventId.kHistoryShowAllImages:
                    // Only one of the two image views is enabled at a time.
                    if (_historyShowAllImages.Data)
                    {
                        SingleImage.DisableView();
                        AllImages.EnableView();
                    }
                    else
                    {
                        AllImages.DisableView();
                        SingleImage.EnableView();
                    }
                    // Raised here because the flag can change through OnCameraSelected or the
                    // shared event, not only through the bound setter.
                    NotifyOfPropertyChange(nameof(ShowAllImages));
                    break;

                case EventId.kDebugPressed:
                    PreviewList.IsDevelopmentGridVisible = _testEventGroup.IsDebugPressed.Data;
                    break;

                case EventId.kClearPressed:
                    // Only a true value clears the list; a reset to false does nothing.
                    if (_testEventGroup.IsClearPressed.Data)
                    {
                        PreviewList.OnDebugClear();
                    }
                    break;
            }
        }

        /// <summary>
        /// The previews of a mission end with it: the list is emptied and nothing stays selected.
        /// </summary>
        public void OnMissionEnd()
        {
            PreviewList.Clear();
            // Setting null raises kSelectedCollection, which refreshes the readouts to 0. The old
            // collection keeps its OnChanged handler, but OnCollectionChanged ignores it because
            // it no longer matches the selection.
            _selectedCollection.Data = null;
        }

        /// <summary>
        /// A click on one image of the all-images view shows that camera on its own.
        /// </summary>
        private void OnCameraSelected(CameraConfiguration cameraConfiguration)
        {
            _selectedCamera.Data = cameraConfiguration.Id;
            // Writing the shared flag raises kHistoryShowAllImages, which enables the single-image
            // view for the camera just set.
            ShowAllImages = false;
        }

        private void OnCollectionChanged(CaptureImageCollection collection, CaptureImageCollection.StateType state,
            bool isMarkedBad, int imageCount, int cameraCount)
        {
            // The comparison is made on the dispatcher, so it checks the selection that is current
            // when the update runs, not when the change was raised.
            _dispatcher.BeginInvoke(new Action(() =>
            {
                // Changes from a collection that is no longer selected are dropped; the state and
                // count arguments are not used, because the properties are read again.
                if (collection != _selectedCollection.Data)
                {
                    return;
                }
                NotifyOfPropertyChange(nameof(ReceivedPercent));
                NotifyOfPropertyChange(nameof(UnsavedImages));
            }));
        }
    }
}
