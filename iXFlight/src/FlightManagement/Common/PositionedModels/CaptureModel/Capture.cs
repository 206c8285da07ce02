/*
 * Tracks one planned or manual capture point of a flight plan, from waiting through MEP notice or
 * miss to partial or full image receipt. AddIXImage groups arriving images into
 * CaptureImageCollection objects, queues preview files, notifies OnImageReceived subscribers and
 * then recomputes State from the collections. Collection change events feed back through
 * ImageCollectionChanged into the same recomputation. Every State change is reported to the owning
 * FlightPlan through SignalCaptureChanged. The collection list is guarded by ImageCollectionsLock,
 * and the derived flags (Completed, Partial, MarkedBad) are read from it on demand.
 */
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using iXFlight.FlightManagement.Plan;
using iXFlight.FlightManagement.Viewports.Common.PositionedModels.CaptureModel;
using iXFlight.ImageSDK;
using SolviZa;
using VelvaTo.CameraSystem;
using P1Infrastructure.Logging;
using P1Infrastructure.Utils;
using VelvaTo.FlightManagement.PostFlight.LogLineParsers;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Position = VelvaTo.FlightManagement.Helpers.Position;

namespace iXFlight.FlightManagement.Common.PositionedModels.CaptureModel
{
    internal class Capture
    {
        #region fields

        FlightLineId _flightLineId;
        /// <summary>
        /// Holds TriggerTime in DateTime.ToBinary form; the TriggerTime property converts in both
        /// directions.
        /// </summary>
        long _triggerTime;
        List<CaptureImageCollection> _imageCollections;
        /// <summary>
        /// The collection that receives images right now; the State setter reads its image and
        /// camera counts and clears it for Waiting, ReceivedMep and Missed.
        /// </summary>
        CaptureImageCollection _activeCaptureImageCollection;
        CaptureState _internalState;
        /// <summary>
        /// Last reported MarkedBad value, so MarkedBadChanged fires only when the computed flag
        /// actually flips.
        /// </summary>
        bool _cachedMarkedBad;
        /// <summary>
        /// Shared counter that gives each instance its Id; the first Capture created gets 0.
        /// </summary>
        static int _instanceCount;
        /// <summary>
        /// The capture that most recently got a non-missed MEP; it is cleared when that capture
        /// reaches Captured.
        /// </summary>
        static Capture _lastActiveCapture;

        #endregion fields

        #region constructors

        /// <summary>
        /// Signature used both for live images in AddIXImage and for replaying stored images in
        /// GetPreLoadedImages; the two index arguments locate the image within ImageCollections and
        /// within that collection.
        /// </summary>
        public delegate void ImageReceived(Capture capture, Position imagePosition, CameraConfiguration cameraConfiguration, ulong imageID, int imageCollectionsIndex, int imagesIndex, BasicLogLineParser.LoggedImage loggewdImage);

        #endregion constructors

        public bool IsActive { get; set; } = true;

        /// <summary>
        /// When false (manual capture), AddIXImage keeps appending to the last collection and
        /// SavePreview uses the "Manual" file name.
        /// </summary>
        public bool IsPlannedCapture { get; set; } = true;
        /// <summary>
        /// Guards ImageCollections; every reader and writer of the list in this class takes it.
        /// </summary>
        public object ImageCollectionsLock = new object();

        /// <summary>
        /// Handler for CaptureImageCollection.OnChanged. It sets a provisional state from the
        /// collection's state, then lets UpdateStateBasedOnCollections settle the final state from
        /// all collections. An update from a collection that is not the active one is logged but
        /// still processed.
        /// </summary>
        private void ImageCollectionChanged(CaptureImageCollection collection, CaptureImageCollection.StateType collectionState, bool isMarkedBad, int imageCount, int cameraCount)
        {
            if (collection != _activeCaptureImageCollection)
            {
                Logger.LogWarning("Unexpected update from non active ImageCollection");
            }
            switch (collectionState)
            {
                case CaptureImageCollection.StateType.Receiving:
                    State = CaptureState.Partial;
                    break;
                case CaptureImageCollection.StateType.Completed:
                    State = CaptureState.Captured;
                    break;
                case CaptureImageCollection.StateType.Created:
                    break;
                default:
                    Logger.LogWarning($"Unhandled state from ImageCollection: {collectionState}");
                    break;
            }
            UpdateStateBasedOnCollections();
        }

        /// <summary>
        /// Chooses the state by priority: any complete collection (or CapturedPreviously) gives
        /// Captured, then any partial one gives Partial, otherwise an existing Missed or
        /// ReceivedMep is kept, otherwise Waiting. For example, a Missed capture that then gets a
        /// partial collection becomes Partial.
        /// </summary>
        private void UpdateStateBasedOnCollections()
        {
            CaptureState newState;
            if (Completed || State == CaptureState.CapturedPreviously)
            {
                newState = CaptureState.Captured;
            }
            else if (Partial)
            {
                newState = CaptureState.Partial;
            }
            else if (State == CaptureState.Missed)
            {
                newState = CaptureState.Missed;
            }
            else if (State == CaptureState.ReceivedMep)
            {
                newState = CaptureState.ReceivedMep;
            }
            else
            {
                newState = CaptureState.Waiting;
            }
            State = newState;

            // MarkedBad is recomputed from the collections, so the change is detected here rather
            // than in the State setter.
            if (MarkedBad != _cachedMarkedBad)
            {
                _cachedMarkedBad = MarkedBad;
                MarkedBadChanged?.Invoke();
                FlightPlan?.SignalCaptureChanged(this, _internalState, MarkedBad, 0, 0);
            }
        }

        /// <summary>
        /// Ids come from a process-wide counter, so they are unique per process, not per flight
        /// plan.
        /// </summary>
        public Capture()
        {
            Id = _instanceCount++;
        }

        public Capture(FlightPlan flightPlan, Position pos) : this()
        {
            FlightPlan = flightPlan;
            // -1 marks a capture that has not been given a position in a plan line.
            OriginalIndex = -1;
            PlannedPosition = pos;
        }

        /// <summary>
        /// Assigns the image to a collection, adds it, then notifies listeners and refreshes the
        /// state. isNewCollection reports whether a collection had to be created for it. The list
        /// must already exist, since Count is read without a null check.
        /// </summary>
        public void AddIXImage(IXImage image, CameraSettingsEventGroup cameraSettings, int numCameras, out bool isNewCollection)
        {
            CaptureImageCollection capImageCollection = null;
            CaptureImageCollection matchingImageCollection = null;
            isNewCollection = false;
            var imageCollectionsIndex = 0;
            var collectionsIndex = 0;
            int imagesIndex;

            // The lock covers only choosing or creating the collection; adding the image and all
            // notifications run after it is released.
            lock (ImageCollectionsLock)
            {
                Logger.LogDebug($"AddIxImage: Count={ImageCollections.Count}  {image.CameraAndNumber} ");
                // Only the newest collection is ever considered for a match; older ones never
                // receive further images.
                if (ImageCollections.Count > 0)
                {
                    CaptureImageCollection collection = ImageCollections[ImageCollections.Count - 1];
                    // A matching non-zero GPS event id is the strongest match; a zero id on either
                    // side falls through to the other rules.
                    if (collection.GPSEventId != 0 && image.GPSEventId != 0 && collection.GPSEventId == image.GPSEventId)
                    {
                        matchingImageCollection = collection;
                        Logger.LogDebug($"AddIxImage: Capture: {LineNumber}:{OriginalIndex} matched collection by EID({image.GPSEventId}) for image {image.CameraAndNumber}");
                    }
                    else if (!IsPlannedCapture)
                    {
                        matchingImageCollection = collection;
                        Logger.LogDebug($"AddIxImage: Capture: {LineNumber}:{OriginalIndex} matched collection because it is unplanned for image {image.CameraAndNumber}");
                    }
                    else
                    {
                        bool alreadyInList = false;
                        // For planned captures, a second image from the same camera means a new
                        // exposure, so it must start a new collection.
                        foreach (IXImageIIQ img in collection.GetImages())
                        {
                            if (img.CameraId == image.CameraId)
                            {
                                alreadyInList = true;
                                break;
                            }
                        }
                        var elapsedTimeSinceFirst = (DateTime.Now - collection.Time).TotalSeconds;
                        if (!alreadyInList)
                        {
                            // Another camera's image joins only if the collection was created less
                            // than 60 seconds ago. Example: the last collection, 30 s old, holds
                            // camera A; an image from camera B joins it, while another image from
                            // A, or any image after 60 s, creates a new collection.
                            if (elapsedTimeSinceFirst < 60)
                            {
                                matchingImageCollection = collection;
                                Logger.LogDebug($"AddIxImage: Capture: {LineNumber}:{OriginalIndex} matched collection because it is not already there for image {image.CameraAndNumber}");
                            }
                            else
                            {
                                Logger.LogDebug($"AddIxImage: Capture: {LineNumber}:{OriginalIndex} does not matched any collection by time({elapsedTimeSinceFirst:F1}s) for image {image.CameraAndNumber}");
                            }
                        }
                        else
                        {
                            Logger.LogDebug($"AddIxImage: Capture: {LineNumber}:{OriginalIndex} does not matched any collection for image {image.CameraAndNumber}");
                        }
                    }
                }

                if (matchingImageCollection == null)
                {
                    isNewCollection = true;
                    // capImageCollection is set only here, which is why the later
                    // SignalImageCollectionReceived call depends on isNewCollection.
                    matchingImageCollection = capImageCollection = new CaptureImageCollection(this,image.GPSEventId, numCameras);
                    matchingImageCollection.OnChanged += ImageCollectionChanged;
                    if (!IsPlannedCapture && ImageCollections.Count > 0)
                    {
                        Logger.LogWarning("AddIxImage: adding second collection to manual capture!!");
                    }
                    ImageCollections.Add(capImageCollection);
                    Logger.LogDebug($"AddIxImage: Capture: {LineNumber}:{OriginalIndex} created new collection for image {image.CameraAndNumber}. EID-{image.GPSEventId}");
                }
                // The matched collection is always the last one in the list, so this count is its
                // 1-based position: with three collections it is 3, while collectionsIndex is 2.
                imageCollectionsIndex = ImageCollections.Count;
                collectionsIndex = ImageCollections.IndexOf(matchingImageCollection);
            }

            // Making the collection active before Add lets ImageCollectionChanged, raised by the
            // Add, recognise it as expected.
            _activeCaptureImageCollection = matchingImageCollection;
            imagesIndex = matchingImageCollection.Add(image, false);

            // The 1-based position becomes part of the preview file name and is also stored on the
            // logged image.
            SavePreview(image, cameraSettings, imageCollectionsIndex);
            image.LoggedImage.ImageCollectionIndex = imageCollectionsIndex;


            Logger.LogDebug($"AddIxImage: Capture: added image {image.CameraAndNumber} to capture {LineNumber}:{OriginalIndex} collection");

            // Images without a GPS fix are placed at the trigger position, so subscribers always
            // get a usable position.
            Position validPosition = GetValidPositionForImage(image);
            try
            {
                OnImageReceived?.Invoke(this, validPosition,
                   image.CameraConfiguration,
                   image.ImageNumber,
                   collectionsIndex,
                   imagesIndex,
                   image.LoggedImage);
            }
            catch (Exception e)
            {
                Logger.LogError("Capture.OnImageReceived caused an exception: " + e.Message);
                // graceful continuation even in case of exception in client
            }

            image.CheckAndWriteImageLog($"Capture - {image.CameraAndNumber}");

            // Sent after OnImageReceived, so plan listeners see the new collection only once the
            // image itself has been reported.
            if (isNewCollection)
                FlightPlan.SignalImageCollectionReceived(capImageCollection);

            // Runs even when the collection raised no change event, so the state and the MarkedBad
            // notification stay in line with the collections.
            UpdateStateBasedOnCollections();

            Logger.LogDebug($"Capture: finished treatment of {image.ImageNumber}");
        }

        private void SavePreview(IXImage image, CameraSettingsEventGroup cameraSettings, int collectionIndex)
        {
            string previewFolder = FlightPlan.CurrentMission.PreviewsFolder;
            string lowResPreviewFolder = FlightPlan.CurrentMission.LowResPreviewsFolder;
            string orientationName = cameraSettings.UniqueOrientationName;
            string name;
            if (IsPlannedCapture)
            {
                name = $"{LineNumber}.{OriginalIndex}.{collectionIndex} {orientationName}";
            }
            else
            {
                name = $"Manual {OriginalIndex} {orientationName}";
            }
            string filename = Path.Combine(previewFolder, name + ".jpeg");
            string lowResFilename = Path.Combine(lowResPreviewFolder, name + ".jpeg");
            UIWorker.JobQueue.Add(() =>
                {
                    image.MakePreviewPersistent(filename, lowResFilename);
                }
            );
        }

        private Position GetValidPositionForImage(IXImage image)
        {
            // an image can have an invalid position if a missing GPS event
            Position validPosition;
            // Position.Unknown is the marker for a missing GPS event; any other value is taken as
            // valid.
            if (image.GPSPosition.Equals(Position.Unknown))
            {
                validPosition = new Position(TriggerPosition);  // copy constructor
            }
            else
            {
                validPosition = new Position(image.GPSPosition);
            }
            return validPosition;
        }

        public event ImageReceived OnImageReceived;

        /// <summary>
        /// Lets collaborators raise MarkedBadChanged from outside; unlike
        /// UpdateStateBasedOnCollections, it does not update _cachedMarkedBad or signal the flight
        /// plan.
        /// </summary>
        internal void OnMarkedBadChanged()
        {
            if (MarkedBadChanged != null)
                MarkedBadChanged();
        }

        /// <summary>
        /// Replays every stored image to one handler, with the same indices a live image would get.
        /// Images without a camera configuration are skipped with a warning. The handler runs while
        /// ImageCollectionsLock is held.
        /// </summary>
        internal void GetPreLoadedImages(ImageReceived onNewImageReceived)
        {
            lock (ImageCollectionsLock)
            {
                if (ImageCollections != null)
                {
                    foreach (var imageCollection in ImageCollections)
                    {
                        List<IXImageIIQ> imgCollection = imageCollection.GetImages();
                        foreach (var image in imgCollection)
                        {
                            string model = String.Format("{0} {1}mm", image.CameraModel, image.FocalLength);
                            CameraConfiguration camConfig = image.CameraConfiguration;
                            if (camConfig == null)
                            {
                                Logger.LogWarning("Capture: Cannot create configuration for loaded image " + image.Path + ". model: " + model);
                                continue;
                            }

                            Position validPosition = GetValidPositionForImage(image);
                            onNewImageReceived(this, validPosition,
                                               camConfig,
                                               image.ImageNumber,
                                               ImageCollections.IndexOf(imageCollection),
                                               imgCollection.IndexOf(image),
                                               image.LoggedImage);
                        }
                    }
                }
            }
        }

        public event Action MarkedBadChanged;

        /// <summary>
        /// Detaches from and empties all collections, then always leaves a fresh empty list, even
        /// if the list was null before. Setting Waiting also clears the active collection and
        /// signals the plan if the state changed.
        /// </summary>
        public void Cleanup()
        {
            lock (ImageCollectionsLock)
            {
                if (ImageCollections != null)
                {
                    foreach (CaptureImageCollection collection in ImageCollections)
                    {
                        collection.OnChanged -= ImageCollectionChanged;
                    }
                    ImageCollections.Clear();
                }
                ImageCollections = new List<CaptureImageCollection>();
            }
            State = CaptureState.Waiting;
            TriggerPosition = Position.Unknown;
            TriggerTime = DateTime.MinValue;
        }

        #region properties

        /// <summary>
        /// Counts collections with CompleteAndOk; zero when the list has not been created.
        /// </summary>
        public int NumCompletedCaptures
        {
            get
            {
                int numComplete = 0;
                lock (ImageCollectionsLock)
                {
                    if (ImageCollections == null)
                    {
                        return 0;
                    }
                    numComplete = ImageCollections.FindAll(col => col.CompleteAndOk == true).Count();
                }
                return numComplete;
            }
        }

        /// <summary>
        /// Sum of unsaved images over all collections; zero when the list has not been created.
        /// </summary>
        public int NoOfUnsavedImages
        {
            get
            {
                int accum = 0;
                lock (ImageCollectionsLock)
                {
                    if (ImageCollections == null)
                    {
                        return 0;
                    }
                    foreach (CaptureImageCollection col in ImageCollections)
                    {
                        accum += col.NoOfImagesNotSaved;
                    }
                }
                return accum;
            }
        }

        /// <summary>
        /// One complete-and-ok collection is enough to treat the whole capture as completed.
        /// </summary>
        public bool Completed
        {
            get { return NumCompletedCaptures >= 1; }
        }

        /// <summary>
        /// True only when there is at least one collection, every collection is marked bad and none
        /// is complete. Example: two collections, both marked bad, none complete gives true; if
        /// either one is complete it gives false.
        /// </summary>
        public bool MarkedBad
        {
            get
            {
                bool allMarkedBad = false;
                lock (ImageCollectionsLock)
                {
                    if (ImageCollections == null)
                    {
                        return false;
                    }
                    if (ImageCollections.Count == 0)
                    {
                        return false;
                    }
                    if (ImageCollections.FindAll(col => col.MarkedBad == true).Count == ImageCollections.Count)
                    {
                        allMarkedBad = true;
                    }
                }
                return !Completed && allMarkedBad;
            }
        }

        /// <summary>
        /// Partial means not yet completed but with at least one collection flagged PartialAndOk.
        /// </summary>
        bool Partial
        {
            get
            {
                lock (ImageCollectionsLock)
                {
                    if (ImageCollections == null)
                    {
                        return false;
                    }
                    return !Completed && ImageCollections.FindAll(col => col.PartialAndOk == true).Any();
                }
            }
        }

        bool SavedOnDisk
        {
            get
            {
                lock (ImageCollectionsLock)
                {
                    if (ImageCollections == null)
                    {
                        return false;
                    }
                    return !Completed && ImageCollections.FindAll(col => col.NoOfImagesNotSaved == 0).Any();
                }
            }
        }

        public FlightLineId FlightLineId
        {
            get { return _flightLineId; }
            set { _flightLineId = value; }
        }

        public int LineNumber
        {
            get { return _flightLineId.Id; }
            set { _flightLineId.Id = value; }
        }

        public List<CaptureImageCollection> ImageCollections
        {
            get { return _imageCollections; }
            set
            {
                _imageCollections = value;
            }
        }

        public DateTime TriggerTime
        {
            get { return DateTime.FromBinary(_triggerTime); }
            set { _triggerTime = value.ToBinary(); }
        }


        #endregion properties

        public FlightPlan FlightPlan { get; set; }

        public int OriginalIndex { get; set; }

        public Position PlannedPosition { get; set; }

        public Position TriggerPosition { get; set; }

        /// <summary>
        /// Only Captured and CapturedPreviously count as done; Partial, Missed and the other states
        /// still need a capture.
        /// </summary>
        public bool CaptureNeeded
        {
            get { return State != CaptureState.Captured && State != CaptureState.CapturedPreviously; }
        }

        public int Id { get; }


        /// <summary>
        /// Every accepted assignment may call FlightPlan.SignalCaptureChanged, including
        /// assignments from UpdateStateBasedOnCollections that leave the value unchanged.
        /// </summary>
        public CaptureState State
        {
            get
            {
                return _internalState;
            }
            set
            {
                bool changed = value != _internalState;
                // Missed must not undo a capture that already has its images; the assignment is
                // dropped with a debug message.
                if (value == CaptureState.Missed)
                {
                    // prevent overriding a Completed state
                    if (_internalState == CaptureState.Captured || _internalState == CaptureState.CapturedPreviously)
                    {
                        Logger.LogDebug("Capture=Missed will be ignored - already captured");
                        return;
                    }
                }
                _internalState = value;
                switch (_internalState)
                {
                    // These states have no images in progress, so the active collection is
                    // released and the plan is told with zero counts.
                    case CaptureState.Waiting:
                    case CaptureState.ReceivedMep:
                    case CaptureState.Missed:
                        _activeCaptureImageCollection = null;
                        if (changed)
                            FlightPlan?.SignalCaptureChanged(this, _internalState, MarkedBad, 0, 0);
                        return;
                    case CaptureState.Captured:
                        // CompletedTime is restamped each time Captured is assigned, including
                        // repeated assignments of the same value.
                        CompletedTime = DateTime.Now;
                        if (_lastActiveCapture == this)
                        {
                            _lastActiveCapture = null;
                        }
                        break;
                    case CaptureState.CapturedPreviously:
                        // Forced so the plan is always signalled, even when the state was already
                        // CapturedPreviously.
                        changed = true;
                        break;
                }
                // With an active collection the signal carries its image and camera counts and is
                // sent only on change. Without one, zeros are sent on every assignment and a
                // warning is logged.
                if (_activeCaptureImageCollection != null)
                {
                    if (changed)
                        FlightPlan?.SignalCaptureChanged(this, _internalState, MarkedBad, _activeCaptureImageCollection.ImageCount, _activeCaptureImageCollection.NumCameras);
                }
                else
                {
                    FlightPlan?.SignalCaptureChanged(this, _internalState, MarkedBad, 0, 0);
                    Logger.LogWarning($"Inconsistent capturestate, activeCollection is null in state {_internalState}");
                }
            }
        }

        public DateTime MepTime { get; private set; }

        public DateTime CompletedTime { get; private set; }

        /// <summary>
        /// A missed MEP goes through the State setter's guard, so it is ignored for a capture
        /// already captured. Otherwise the capture becomes the shared last active capture and
        /// records the MEP time.
        /// </summary>
        public void OnMep(MepInfo mepInfo, bool isMissed)
        {
            if (isMissed)
            {
                State = CaptureState.Missed;
            }
            else
            {
                State = CaptureState.ReceivedMep;
                _lastActiveCapture = this;
                MepTime = mepInfo.When;
            }
        }

        /// <summary>
        /// Uses the same guarded setter as OnMep, so a capture already captured stays captured.
        /// </summary>
        public void SetMissed()
        {
            Logger.LogInformation($"Capture.SetMissed [{LineNumber}:{OriginalIndex}] (current state={State})");
            State = CaptureState.Missed;
        }

        public GpsSpeed MepSpeedData { get; set; }

        public double GSDMin { get; set; }

        public double GSDMax { get; set; }

        public double GSD { get; set; }

        public double DistanceToNext { get; set; }

    }
}
