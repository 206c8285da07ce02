using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CaptureEngine.Contract;
using EngineUtils;
using ImageEngine.Contract;
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Common.PositionedModels.CaptureModel;
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using iXFlight.FlightManagement.Logics;
using iXFlight.FlightManagement.Plan;
using iXFlight.ImageSDK;
using iXFlight.UiSettings.AllCamerasView.FileNameBuilder.FileNameBuildingService;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using VelvaTo.FlightManagement.Helpers;
using static VelvaTo.FlightManagement.PostFlight.LogLineParsers.BasicLogLineParser;

namespace iXFlight.FlightManagement.ImageManagement
{
    /// <summary>
    /// The capture pipeline delegate of one camera. It pairs each image with the capture it was
    /// taken for (through the GPS event id of the taken-image event), names the file from the
    /// camera's file-name settings, adds the image to its capture when saved, writes the EXIF logs
    /// and passes MEP results on to the captures.
    /// </summary>
    internal class ImageHandler : EventHandlerThread, ICapturePipelineDelegate, IDisposable
    {
        /// <summary>
        /// What the file-name segments read: the image, its line, its index in the line and the
        /// camera name.
        /// </summary>
        internal sealed class FileNameParamsImpl : IFileNameParams
        {
            public FileNameParamsImpl(IHaveAuxAndMetaDataOfImage image, FlightLineId lineNum, int numInLine, string cameraName)
            {
                Image = image;
                LineNum = lineNum;
                NumInLine = numInLine;
                CameraName = cameraName;
            }

            public IHaveAuxAndMetaDataOfImage? Image { get; }
            public FlightLineId LineNum { get; }
            public int NumInLine { get; }
            public string CameraName { get; }
        }

        public sealed class PreflightResult
        {
            public bool IsSaved { get; init; }
        }

        private sealed class Iteration
        {
            public ImageMetadata? Metadata;
            public IXImage Image;
            public Capture Capture;
            public FlightLineId Line = CaptureInfo.NoLineNumber;
            public int NumInLine = CaptureInfo.NoNumberInLine;
        }

        private enum EventId
        {
            kTakenImage = 1,
            kMep
        }

        private const string ExifHeader = "Filename,GPS Event,GPS Time,Weeks:Seconds,Line Number,Number in Line,Longitude,Latitude,Altitude,Pitch,Roll,Yaw,Yaw Type,ISO,Aperture,Shutter Speed";
        private const string ExifTabHeader = "Filename    GPS Event   GPS Time    Weeks:Seconds   Line Number   Number in Line  Longitude   Latitude    Altitude    Pitch   Roll    Yaw    Yaw Type    ISO  Aperture    Shutter Speed";

        private readonly CameraSystemEvents _cameraSystemEvents;
        private readonly CaptureEngineEvents _captureEngineEvents;
        private readonly FlightControlEventGroup _flightControlEventGroup;
        private readonly FlightViewEventGroup _flightViewEventGroup;
        private readonly DataEvent<GpsSpeed> _gpsSpeed;
        private readonly DataEvent<bool> _isInSimulationMode;
        private readonly DataEvent<bool> _isInTestMode;
        private readonly ApplicationLog _operationLog;
        private readonly ActiveCameras _activeCameras;
        private readonly FlightManager _flightManager;

        private readonly ConcurrentDictionary<int, Iteration> _iterations = new();
        private readonly ConcurrentDictionary<ulong, TakenImageInfo> _takenImages = new();
        private readonly ConcurrentDictionary<ulong, Capture> _capturesByImageNumber = new();
        private readonly object _planLock = new();
        private ulong _lastCaptureCount;
        private FlightPlan _plan;
        private ImageNamesChecker _imageNamesChecker;
        private ApplicationLog[] _exifLogs;
        private bool _isInPreflightCheck;

        public ImageHandler(string cameraId, string cameraSerial, CameraSystemEvents cameraSystemEvents,
            CaptureEngineEvents captureEngineEvents, FlightControlEventGroup flightControlEventGroup,
            FlightViewEventGroup flightViewEventGroup, DataEvent<GpsSpeed> gpsSpeed, DataEvent<bool> isInSimulationMode,
            DataEvent<bool> isInTestMode, uint initialCameraCaptureCount, ApplicationLog operationLog,
            ActiveCameras activeCameras, FlightManager flightManager) : base($"ImageHandler-{cameraId}")
        {
            CameraId = cameraId;
            CameraSerial = cameraSerial;
            _cameraSystemEvents = cameraSystemEvents;
            _captureEngineEvents = captureEngineEvents;
            _flightControlEventGroup = flightControlEventGroup;
            _flightViewEventGroup = flightViewEventGroup;
            _gpsSpeed = gpsSpeed;
            _isInSimulationMode = isInSimulationMode;
            _isInTestMode = isInTestMode;
            _operationLog = operationLog;
            _activeCameras = activeCameras;
            _flightManager = flightManager;
            // The count the camera had when opened; the next image is expected to carry one more.
            _lastCaptureCount = initialCameraCaptureCount;

            _cameraSystemEvents.TakenImageEvent.Subscribe(DataEventDispatcher, (int)EventId.kTakenImage);
            _cameraSystemEvents.MepEvent.Subscribe(DataEventDispatcher, (int)EventId.kMep);
        }

        public string CameraId { get; }

        public string CameraSerial { get; }

        public ImageMetadata LastImageMetadata { get; private set; }

        public bool PreflightCheckInDone { get; private set; }

        public PreflightResult PreflightCheckResult { get; private set; } = new();

        /// <summary>
        /// The plan whose captures receive the images. A new plan drops the file-name checker and
        /// the EXIF logs of the old one; they are made again at the first image saved under the
        /// new plan.
        /// </summary>
        public FlightPlan Plan
        {
            get => _plan;
            set
            {
                lock (_planLock)
                {
                    _plan = value;
                    _takenImages.Clear();
                    _capturesByImageNumber.Clear();
                    CloseMissionLogs();
                }
            }
        }

        private CameraSettingsEventGroup Settings => _captureEngineEvents.GetCameraSettingsEventGroup(CameraId);

        public void StartPreflightCheck()
        {
            PreflightCheckInDone = false;
            _isInPreflightCheck = true;
        }

        public void StopPreflightCheck()
        {
            _isInPreflightCheck = false;
        }

        #region ICapturePipelineDelegate

        public void IterationStarted(int counter)
        {
            _iterations[counter] = new Iteration();
            Logger.LogDebug($"ImageHandler {CameraId}: iteration {counter} started");
        }

        public Task ProcessImageAsync(int counter, IHaveAuxAndMetaDataOfImage image, CancellationToken stopper)
        {
            return ProcessImageAsync(counter, image, stopper, image.Metadata);
        }

        /// <summary>
        /// Takes the metadata given rather than the image's own, so a replayed file can carry the
        /// position and GPS event id of the simulated exposure.
        /// </summary>
        public Task ProcessImageAsync(int counter, IHaveAuxAndMetaDataOfImage image, CancellationToken stopper, ImageMetadata metadata)
        {
            var iteration = _iterations.GetOrAdd(counter, _ => new Iteration());
            iteration.Metadata = metadata;
            LastImageMetadata = metadata;
            CheckCaptureCount(metadata.CaptureNumber);

            // Pre-flight and test-mode images belong to no capture of the plan.
            if (_isInPreflightCheck || _isInTestMode.Data)
                return Task.CompletedTask;

            // Looked up, not removed: the heads of a multi-head camera share one GPS event.
            if (_takenImages.TryGetValue(metadata.GpsEventId, out var taken))
            {
                iteration.Line = taken.LineNumber;
                iteration.NumInLine = taken.NumberInLine;
                iteration.Capture = FindCapture(taken.LineNumber, taken.NumberInLine, taken.IsManual);
            }
            if (iteration.Capture != null)
                _capturesByImageNumber[metadata.CaptureNumber] = iteration.Capture;

            try
            {
                var settings = Settings;
                iteration.Image = Factory.Create(metadata, image.Thumbnail, iteration.Capture, settings.CameraConfiguration);
                iteration.Image.LoggedImage = CreateLoggedImage(metadata, iteration, settings);
            }
            catch (Exception e)
            {
                Logger.LogError($"ImageHandler {CameraId}: image {metadata.CaptureNumber} not read. {e.Message}");
            }
            Logger.LogDebug($"ImageHandler {CameraId}: image {metadata.CaptureNumber} EID {metadata.GpsEventId} for L-{iteration.Line} I-{iteration.NumInLine} (simulation {_isInSimulationMode.Data})");
            return Task.CompletedTask;
        }

        /// <summary>
        /// The name comes from the camera's file-name blocks, with the same reference-frame prefix
        /// and left/right suffix that ImageNamesChecker gives. When the blocks can't be resolved yet
        /// (no GPS time stamp, for example) a random 8.3 name is used, which ImageNamesChecker
        /// renames later.
        /// </summary>
        public Task<string> GetImageFileName(int counter, IHaveAuxAndMetaDataOfImage image)
        {
            var iteration = _iterations.GetOrAdd(counter, _ => new Iteration());
            string name;
            try
            {
                var settings = Settings;
                var cameraName = settings.CameraName.Data != "" ? settings.CameraName.Data : "XXXX";
                name = _captureEngineEvents.GetCameraFileNameBuilderService(CameraId).GetResolvedString(
                    new FileNameParamsImpl(image, iteration.Line, iteration.NumInLine, cameraName));
            }
            catch (Exception e)
            {
                Logger.LogDebug($"ImageHandler {CameraId}: file name not resolved for iteration {counter}. {e.Message}");
                name = "";
            }

            if (name == "")
                return Task.FromResult(Path.GetRandomFileName().ToUpperInvariant());

            if (iteration.NumInLine == 0)
                name = $"Black_ref_{name}";
            var metadata = image.Metadata;
            if (metadata.Model != null && metadata.Model.Contains("280"))
                name += metadata.Xmp != null && metadata.Xmp.Contains("Left") ? "L" : "R";
            return Task.FromResult(name);
        }

        /// <summary>
        /// A saved image joins its capture before it is marked saved, so the capture's image
        /// collection counts it as saved.
        /// </summary>
        public Task NotifyImageSaved(int counter, IHaveAuxAndMetaDataOfImage image, string path, bool status)
        {
            var iteration = _iterations.GetOrAdd(counter, _ => new Iteration());
            if (_isInPreflightCheck)
            {
                PreflightCheckResult = new PreflightResult { IsSaved = status };
                PreflightCheckInDone = true;
                return Task.CompletedTask;
            }

            if (!status)
            {
                _operationLog.LogWarning("Image Not Saved, Camera {0} Line {1} Image {2}", CameraId, iteration.Line, iteration.NumInLine);
                return Task.CompletedTask;
            }

            var ixImage = iteration.Image;
            if (ixImage != null)
            {
                if (ixImage.LoggedImage != null)
                    ixImage.LoggedImage.RawFilePath = path;
                if (iteration.Capture != null && Plan != null)
                    iteration.Capture.AddIXImage(ixImage, Settings, NumCameras, out _);
                ixImage.OnImageSavedToDisk(path);
            }

            if (iteration.Metadata.HasValue)
                WriteExifLogLines(Path.GetFileName(path), iteration);
            _operationLog.LogInformation("Image Saved, Camera {0} Line {1} Image {2} File {3}", CameraId, iteration.Line, iteration.NumInLine, path);
            return Task.CompletedTask;
        }

        public void IterationFailed(int counter)
        {
            _iterations.TryRemove(counter, out var iteration);
            _operationLog.LogWarning("Image Failed, Camera {0} Line {1} Image {2}", CameraId,
                iteration?.Line ?? CaptureInfo.NoLineNumber, iteration?.NumInLine ?? CaptureInfo.NoNumberInLine);
        }

        public void IterationDone(int counter)
        {
            _iterations.TryRemove(counter, out _);
            Logger.LogDebug($"ImageHandler {CameraId}: iteration {counter} done");
        }

        public ulong GetDiskFreeSpace(string folder)
        {
            try
            {
                return (ulong)new DriveInfo(Path.GetPathRoot(Path.GetFullPath(folder))!).AvailableFreeSpace;
            }
            catch (Exception e)
            {
                Logger.LogDebug($"ImageHandler {CameraId}: no free space for {folder}. {e.Message}");
                return 0;
            }
        }

        public Task NotifyPipelineClosing()
        {
            Logger.LogDebug($"ImageHandler {CameraId}: pipeline closing, {_iterations.Count} iteration(s) open");
            return Task.CompletedTask;
        }

        #endregion ICapturePipelineDelegate

        #region Captures

        /// <summary>
        /// Manual captures are raised on the default line and found by their index among the
        /// plan's manual captures; planned ones by line id and original index.
        /// </summary>
        private Capture FindCapture(FlightLineId line, int numInLine, bool isManual)
        {
            var plan = Plan;
            if (plan == null || !_flightManager.IsFlyingMission || numInLine == CaptureInfo.NoNumberInLine)
                return null;
            if (isManual || line == FlightLineId.Default)
            {
                lock (plan.CapturesManual)
                {
                    return plan.CapturesManual.Find(c => c.OriginalIndex == numInLine);
                }
            }
            var flightLine = plan.FlightLines?.Find(l => l.ID == line);
            return flightLine?.Captures.Find(c => c.OriginalIndex == numInLine);
        }

        private int NumCameras
        {
            get
            {
                lock (_activeCameras)
                {
                    return Math.Max(1, _activeCameras.Cameras.Count);
                }
            }
        }

        private void CheckCaptureCount(ulong captureNumber)
        {
            if (captureNumber > _lastCaptureCount + 1)
                _operationLog.LogWarning("Camera {0}: {1} image(s) between capture {2} and {3} not received",
                    CameraId, captureNumber - _lastCaptureCount - 1, _lastCaptureCount, captureNumber);
            if (captureNumber > _lastCaptureCount)
                _lastCaptureCount = captureNumber;
        }

        private LoggedImage CreateLoggedImage(ImageMetadata metadata, Iteration iteration, CameraSettingsEventGroup settings)
        {
            var speed = iteration.Capture?.MepSpeedData ?? _gpsSpeed.Data;
            var loggedImage = new LoggedImage
            {
                NumInLine = iteration.NumInLine,
                LineNum = iteration.Line.Id,
                Position = new Position
                {
                    Latitude = metadata.Latitude,
                    Longitude = metadata.Longitude,
                    Altitude = metadata.Altitude,
                    Roll = metadata.Roll,
                    Pitch = metadata.Pitch,
                    Yaw = metadata.Yaw
                },
                ImageID = (int)metadata.CaptureNumber,
                State = iteration.Capture?.MarkedBad == true ? LoggedImageState.Bad : LoggedImageState.Good,
                EventId = metadata.GpsEventId,
                CameraConfiguration = settings.CameraConfiguration,
                CameraSerialNo = metadata.CameraSerialNo,
                CameraModel = metadata.Model,
                GroundSpeed = speed.GroundSpeed,
                GroundTrack = speed.GroundTrack,
                VerticalSpeed = speed.VerticalSpeed,
                MissionFolder = _flightManager.Mission?.MissionFolder
            };
            // A missing GPS stamp (DateTime.MinValue) leaves the time unset.
            if (metadata.GpsTimeStampUTC != DateTime.MinValue)
                loggedImage.Time = Time.FromDateTime(metadata.GpsTimeStampUTC.AddSeconds(DateTimeExtensions.GpsLeapSeconds));
            return loggedImage;
        }

        #endregion Captures

        #region EXIF logs

        /// <summary>
        /// One CSV, one tab-spaced and one image-id log, each in the camera's capture folder and in
        /// the mission folder under Cameras\orientation; ImageNamesChecker rewrites both copies
        /// with the final names at mission end. Nothing is written while no mission is flown.
        /// </summary>
        private ApplicationLog[] EnsureMissionLogs()
        {
            lock (_planLock)
            {
                if (Plan == null || !_flightManager.IsFlyingMission)
                    return null;
                if (_exifLogs != null)
                    return _exifLogs;

                var settings = Settings;
                var folder = settings.FullCaptureFolder(settings.BaseCaptureFolder);
                var missionCameraFolder = Path.Combine(Mission.MissionExecutionFolder, "Cameras", settings.UniqueOrientationName);
                Directory.CreateDirectory(folder);
                Directory.CreateDirectory(missionCameraFolder);
                var key = CameraSerial;
                foreach (var invalidChar in Path.GetInvalidFileNameChars())
                    key = key.Replace(invalidChar, '_');
                string exifName = $"{key}_ExifLog.csv", exifTabName = $"{key}_ExifLog.txt", imageIdName = $"{key}_ImageId.log";

                _exifLogs = new ApplicationLog[]
                {
                    new ExifApplicationLog($"ExifLog-{CameraId}", folder, exifName, ExifHeader),
                    new ExifApplicationLog($"ExifTabLog-{CameraId}", folder, exifTabName, ExifTabHeader),
                    new ExifApplicationLog($"ImageIdLog-{CameraId}", folder, imageIdName, null),
                    new ExifApplicationLog($"ExifLog-{CameraId}-Mission", missionCameraFolder, exifName, ExifHeader),
                    new ExifApplicationLog($"ExifTabLog-{CameraId}-Mission", missionCameraFolder, exifTabName, ExifTabHeader),
                    new ExifApplicationLog($"ImageIdLog-{CameraId}-Mission", missionCameraFolder, imageIdName, null)
                };
                _imageNamesChecker = new ImageNamesChecker(folder, exifName, exifTabName, imageIdName, CameraSerial,
                    imageNumber => _capturesByImageNumber.TryGetValue(imageNumber, out var capture) ? capture : null,
                    () => _iterations.IsEmpty,
                    _captureEngineEvents.GetCameraFileNameBuilderService(CameraId), settings,
                    _flightControlEventGroup, _flightViewEventGroup);
                return _exifLogs;
            }
        }

        private void CloseMissionLogs()
        {
            _imageNamesChecker?.Dispose();
            _imageNamesChecker = null;
            _exifLogs = null;
        }

        private void WriteExifLogLines(string fileName, Iteration iteration)
        {
            var logs = EnsureMissionLogs();
            if (logs == null)
                return;

            var metadata = iteration.Metadata.Value;
            var shutter = (int)Math.Pow(2, metadata.ShutterSpeed);
            shutter = shutter % 10 != 0 ? shutter + (10 - shutter % 10) : shutter;
            string line = iteration.Capture != null ? $"{iteration.Line}" : "XXXX";
            string numInLine = iteration.Capture != null ? $"{iteration.NumInLine}" : "XXXXXX";
            string[] fields =
            {
                fileName, $"{metadata.GpsEventId}",
                $"{metadata.GpsTimeStampUTC.AddSeconds(DateTimeExtensions.GpsLeapSeconds):HH:mm:ss}",
                metadata.GpsTimeStampUTC.FormattedGpsTime(DateTimeExtensions.GpsTimeFormat.SecondsSinceGPSTime),
                line, numInLine, $"{metadata.Longitude}", $"{metadata.Latitude}", $"{metadata.Altitude}",
                $"{metadata.Pitch}", $"{metadata.Roll}", $"{metadata.Yaw}",
                metadata.YawRef == P1.ImageSdk.YawReference.True ? "T" : "U", $"{metadata.Iso}",
                $"{Math.Pow(Math.Sqrt(2), metadata.Aperture):0.#}", $"1/{shutter}"
            };
            var imageIdLine = $"{metadata.GpsTimeStampUTC.FormattedGpsTime(DateTimeExtensions.GpsTimeFormat.SimpleDisplayIgnoreMs)}    {fileName}";
            for (int i = 0; i < logs.Length; i += 3)
            {
                logs[i].LogInformation(string.Join(",", fields));
                logs[i + 1].LogInformation(string.Join("    ", fields));
                logs[i + 2].LogInformation(imageIdLine);
            }
        }

        #endregion EXIF logs

        #region EventDataClient

        public override void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            switch ((EventId)clientId)
            {
                case EventId.kTakenImage:
                {
                    var taken = _cameraSystemEvents.TakenImageEvent.Data;
                    if (taken.GpsEventId != TakenImageInfo.Unknown.GpsEventId)
                        _takenImages[taken.GpsEventId] = taken;
                    break;
                }
                case EventId.kMep:
                {
                    var mep = _cameraSystemEvents.MepEvent.Data;
                    if (mep.Equals(MepInfo.Unknown))
                        break;
                    var capture = FindCapture(mep.LineNumber, mep.NumberInLine, mep.Reason == MepReason.ManualCapture);
                    if (capture == null)
                        break;
                    capture.MepSpeedData = _gpsSpeed.Data;
                    capture.OnMep(mep, mep.Status != MepStatus.Succeeded);
                    break;
                }
            }
        }

        #endregion EventDataClient

        #region Dispose

        public void Dispose()
        {
            Terminate();
        }

        protected override void OnTerminate()
        {
            _cameraSystemEvents.TakenImageEvent.Unsubscribe(DataEventDispatcher, (int)EventId.kTakenImage);
            _cameraSystemEvents.MepEvent.Unsubscribe(DataEventDispatcher, (int)EventId.kMep);
            Plan = null;
        }

        #endregion Dispose
    }
}
