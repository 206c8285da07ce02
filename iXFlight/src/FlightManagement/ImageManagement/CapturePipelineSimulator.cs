/*
 * Simulates camera capture traffic so that fake image handlers receive images while a simulation
 * flight mode is active. Two settings (simulation on/off and the number of fake pipelines) drive
 * CheckSubscription and UpdateFakeImageHandlers, which attach the camera events and size the
 * handler list. Capture and black calibration events each push a GPS metadata snapshot onto a FIFO
 * queue, and each successful MEP event pops one entry. After a delay, that entry and an image file
 * from the playback folder are fed through every fake handler's pipeline callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EngineUtils;
using P1.ImageSdk;
using VelvaTo.FlightManagement.Helpers;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using P1Infrastructure.Utils;
using iXFlight.EventGroups;

namespace iXFlight.FlightManagement.ImageManagement
{
    /// <summary>
    /// Events reach HandleDataEvent through the base class dispatcher, tagged with an EventID
    /// value.
    /// </summary>
    class CapturePipelineSimulator : EventHandlerThread, IDisposable
    {
        enum EventID
        {
            kMepEvent = 1,
            kFakeCaptureEngineAmount = 2,
            kCaptureEvent = 3,
            kBlackCalibrationEvent = 4,
            kFlightMode = 5
        }

        /// <summary>
        /// Holds one (counter, position, GPS time, GPS event id) entry per capture or calibration
        /// event. Each successful MEP event consumes the oldest entry, so MEP successes pair with
        /// those events in arrival order. The 5 is only an initial capacity.
        /// </summary>
        private readonly Queue<(int, VelvaTo.FlightManagement.Helpers.Position, GpsTime, uint)> _fakeMetadata = new Queue<(int, VelvaTo.FlightManagement.Helpers.Position, GpsTime, uint)>(5);
        private int _imageCounter = 1;
        private ImageHandlerFactory _imageHandlerFactory;
        private iXFlight.EventGroups.CameraSystemEvents _cameraSystemEvents;
        private iXFlight.EventGroups.GpsDataEventGroup _gpsDataEvents;
        private iXFlight.EventGroups.FlightModeSettingsEventGroup _flightModeSettingsEventGroup;
        private FilenameList _filenameList;
        private List<ImageHandler> _fakeImageHandlers;
        private CaptureInfo? _lastCaptureInfo;
        private bool _isSubscribed;

        /// <summary>
        /// Both counters are seeded from Unix seconds when the type is first used, so numbering
        /// differs between process runs. They are shared by all instances.
        /// </summary>
        private static ulong _simImageNumOffset = (ulong)DateTimeOffset.Now.ToUnixTimeSeconds();
        private static uint _gpsEventId = (uint) DateTimeOffset.Now.ToUnixTimeSeconds();

        public CapturePipelineSimulator(ImageHandlerFactory imageHandlerFactory, iXFlight.EventGroups.CameraSystemEvents cameraSystemEvents, iXFlight.EventGroups.GpsDataEventGroup gpsDataGroup, iXFlight.EventGroups.FlightModeSettingsEventGroup flightModeSettingsEventGroup) : base("CapturePipelineSimulator")
        {
            _imageHandlerFactory = imageHandlerFactory;
            _cameraSystemEvents = cameraSystemEvents;
            _gpsDataEvents = gpsDataGroup;
            _flightModeSettingsEventGroup = flightModeSettingsEventGroup;
            _fakeImageHandlers = new List<ImageHandler>(10);
            _flightModeSettingsEventGroup.FakeCapturePipelineAmount.Subscribe(DataEventDispatcher, (int)EventID.kFakeCaptureEngineAmount);
            _flightModeSettingsEventGroup.IsSimulationActive.Subscribe(DataEventDispatcher, (int)EventID.kFlightMode); 
            // Camera events stay unsubscribed until a settings event calls CheckSubscription with
            // a positive amount.
            _isSubscribed = false;
        }

        /// <summary>
        /// Hides the base Dispose rather than overriding it. It detaches the two settings
        /// subscriptions and also the camera event subscriptions.
        /// </summary>
        public new void Dispose()
        {
            _flightModeSettingsEventGroup.FakeCapturePipelineAmount.Unsubscribe(DataEventDispatcher, (int)EventID.kFakeCaptureEngineAmount);
            _flightModeSettingsEventGroup.IsSimulationActive.Unsubscribe(DataEventDispatcher, (int)EventID.kFlightMode);
            UnsubscribeToDataEvents();
        }
        private void SubscribeToDataEvents()
        {
            _cameraSystemEvents.MepEvent.Subscribe(DataEventDispatcher, (int)EventID.kMepEvent);
            _cameraSystemEvents.CaptureEvent.Subscribe(DataEventDispatcher, (int)EventID.kCaptureEvent);
            _cameraSystemEvents.RequestBlackCalibrationEvent.Subscribe(DataEventDispatcher, (int)EventID.kBlackCalibrationEvent);
            _isSubscribed = true;
        }
        private void UnsubscribeToDataEvents()
        {
            _cameraSystemEvents.MepEvent.Unsubscribe(DataEventDispatcher, (int)EventID.kMepEvent);
            _cameraSystemEvents.CaptureEvent.Unsubscribe(DataEventDispatcher, (int)EventID.kCaptureEvent);
            _cameraSystemEvents.RequestBlackCalibrationEvent.Unsubscribe(DataEventDispatcher, (int)EventID.kBlackCalibrationEvent);
            _isSubscribed = false;
        }

        public override void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            switch (clientId)
            {
                // Turning simulation off forces the amount to 0, which detaches the camera events
                // and deletes every fake handler.
                case (int)EventID.kFlightMode:
                {
                    if (_flightModeSettingsEventGroup.IsSimulationActive.Data)
                    {
                        CheckSubscription(_flightModeSettingsEventGroup.FakeCapturePipelineAmount.Data);
                        UpdateFakeImageHandlers(_flightModeSettingsEventGroup.FakeCapturePipelineAmount.Data);
                    }
                    else
                    {
                        CheckSubscription(0);
                        UpdateFakeImageHandlers(0);
                    }
                    break;
                }
                // An amount change while simulation is off is ignored. It takes effect when
                // simulation is next switched on, because the kFlightMode branch rereads the
                // amount.
                case (int)EventID.kFakeCaptureEngineAmount:
                {
                    if (_flightModeSettingsEventGroup.IsSimulationActive.Data)
                    {
                        CheckSubscription(_flightModeSettingsEventGroup.FakeCapturePipelineAmount.Data);
                        UpdateFakeImageHandlers(_flightModeSettingsEventGroup.FakeCapturePipelineAmount.Data);
                    }
                    break;
                }
                case (int)EventID.kCaptureEvent:
                {
                    var info = _cameraSystemEvents.CaptureEvent.Data;
                    // A -1 line id or number in line marks a capture to ignore. No metadata is
                    // queued and _lastCaptureInfo is left as it was.
                    if (info.LineNumber.Id != -1 && info.NumberInLine != -1)
                    {
                        _lastCaptureInfo = info;
                        // The id is taken once so that the queued metadata and the delayed
                        // taken-image event carry the same GPS event id.
                        var currentGpsEventId = _gpsEventId++;
                        // let's make a fake taken image event that happens some time after the capture event
                        var gpsPosition = _gpsDataEvents.Position.Data;
                        var gpsAttitude = _gpsDataEvents.Attitude.Data;
                        var pos = new VelvaTo.FlightManagement.Helpers.Position()
                        {
                            Latitude = gpsPosition.Latitude,
                            Longitude = gpsPosition.Longitude,
                            Altitude = gpsPosition.Altitude,
                            Roll = gpsAttitude.Roll,
                            Pitch = gpsAttitude.Pitch,
                            Yaw = gpsAttitude.Heading
                        };
                        _fakeMetadata.Enqueue((_imageCounter++, pos, _gpsDataEvents.Time.Data, currentGpsEventId));

                        // info is a value copy, so later capture events do not change what this
                        // task publishes. The timestamp is taken before the 200 ms pause.
                        Task.Factory.StartNew(() =>
                        {
                            var takenImageInfo = new TakenImageInfo
                            {
                                GpsEventId = currentGpsEventId,
                                UtcMicroSeconds = DateTime.Now.ToUnixMicroseconds(),
                                LineNumber = info.LineNumber,
                                NumberInLine = info.NumberInLine
                            };
                            Thread.Sleep(200);
                            _cameraSystemEvents.TakenImageEvent.Data = takenImageInfo;
                            
                            Logger.LogDebug($"TakenImage GPSID:{takenImageInfo.GpsEventId}");
                        });
                    }
                    break;
                }
                case (int)EventID.kBlackCalibrationEvent:
                {
                    var gpsPosition = _gpsDataEvents.Position.Data;
                    var gpsAttitude = _gpsDataEvents.Attitude.Data;
                    var pos = new VelvaTo.FlightManagement.Helpers.Position()
                    {
                        Latitude = gpsPosition.Latitude,
                        Longitude = gpsPosition.Longitude,
                        Altitude = gpsPosition.Altitude,
                        Roll = gpsAttitude.Roll,
                        Pitch = gpsAttitude.Pitch,
                        Yaw = gpsAttitude.Heading
                    };
                    // Calibration requests queue a metadata entry like captures do, but publish no
                    // taken-image event.
                    _fakeMetadata.Enqueue((_imageCounter++, pos, _gpsDataEvents.Time.Data, _gpsEventId++));
                    break;
                }
                case (int)EventID.kMepEvent:
                {
                    if (_cameraSystemEvents.MepEvent.Data.Status == MepStatus.Succeeded)
                    {
                        // Pops the oldest entry, matching this MEP success to the earliest
                        // unmatched capture or calibration.
                        var ( counter, pos, gpsTime, currentGpsEventId) = _fakeMetadata.Dequeue();
                        var simTransferId = $"{new string('T',24)}{_simImageNumOffset++}";
                        // The per-handler work runs 700 ms later on another thread and reads the
                        // handler list and _lastCaptureInfo as they are at that time.
                        Task.Factory.StartNewDelayed(700, () =>
                        {
                            foreach (var imageHandler in _fakeImageHandlers)
                            {
                                var filename = GetFilename();
                                // A null filename stops the loop, so the remaining handlers also
                                // receive nothing for this MEP event.
                                if (filename == null)
                                {
                                    Logger.LogDebug("SavedImageSimulator: no image on disk (filename == null)");
                                    break;
                                }
                                
                                try
                                {
                                    RawImage image = new RawImage(filename);
                                    ImageEngine.Contract.ImageMetadata metadata = new ImageEngine.Contract.ImageMetadata(image);
                                    metadata.GpsEventId = currentGpsEventId;
                                    metadata.Latitude = pos.Latitude;
                                    metadata.Longitude = pos.Longitude;
                                    metadata.Altitude = pos.Altitude;
                                    metadata.Roll = pos.Roll;
                                    metadata.Pitch = pos.Pitch;
                                    metadata.Yaw = pos.Yaw;
                                    metadata.YawRef = YawReference.True;
                                    metadata.GpsTimeStampUTC = DateTime.Now;
                                    // Combines today's date in the current culture's short format
                                    // with unpadded GPS time fields. For example, 7 h 5 min 9 s
                                    // gives "... 7:5:9".
                                    metadata.DateTimeOriginal = $"{DateTime.Now.Date:d} {gpsTime.Hours}:{gpsTime.Minutes}:{gpsTime.Seconds}";
                                    // Reads the shared counter when the delayed work runs and
                                    // subtracts one, giving the value it held before its last
                                    // increment.
                                    metadata.CaptureNumber = _simImageNumOffset -1;
                                    metadata.CameraName = "Fake";

                                    using (var image2 = ImageEngine.Contract.EntryPoint.CreateImage(image))
                                    {
                                        CaptureEngine.Contract.ICapturePipelineDelegate pipelineDelegate = imageHandler;
                                        pipelineDelegate.IterationStarted(counter);
                                        // The returned task is not awaited. The 300 ms pause is
                                        // the only ordering between processing and the saved
                                        // notification that follows.
                                        var dummy = imageHandler.ProcessImageAsync(counter, image2, CancellationToken.None, metadata);
                                        Thread.Sleep(300);
                                        // The callbacks run in this order: IterationStarted,
                                        // NotifyImageSaved, then IterationDone, all using the same
                                        // counter. The using block disposes image2 after
                                        // IterationDone.
                                        pipelineDelegate.NotifyImageSaved(counter, (ImageEngine.Contract.IHaveAuxAndMetaDataOfImage)image2, filename,true);
                                        pipelineDelegate.IterationDone(counter);
                                        Logger.LogDebug($"SavedImageSimulator: Image Metadata event generated for file {filename}");
                                    }
                                }
                                catch (Exception)
                                {
                                    Logger.LogDebug($"SavedImageSimulator: unsupported image file {filename}");
                                }
                            }
                        });
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Idempotent. A positive count subscribes to the camera events only if not yet subscribed,
        /// and zero or a negative count unsubscribes only if subscribed.
        /// </summary>
        private void CheckSubscription(int fakes)
        {
            if (fakes > 0)
            {
                if (_isSubscribed)
                    return;

                SubscribeToDataEvents();
            }
            else
            {
                if (_isSubscribed)
                    UnsubscribeToDataEvents();
            }
        }
        /// <summary>
        /// Trims or grows the handler list from its end, so names stay indexed 0..n-1. For example,
        /// going from 3 to 1 removes index 2 then index 1 and deletes their factory entries, and
        /// going from 1 to 3 creates DUMMY-1/D1 and DUMMY-2/D2. A negative count empties the list.
        /// </summary>
        private void UpdateFakeImageHandlers(int fakes)
        {
            if (_fakeImageHandlers.Count == fakes)
                return;

            while (_fakeImageHandlers.Count > fakes)
            {
                var fieldOut = _fakeImageHandlers[_fakeImageHandlers.Count - 1];
                _imageHandlerFactory.DeleteAll(fieldOut.CameraId);
                _fakeImageHandlers.RemoveAt(_fakeImageHandlers.Count - 1);
            }
            while (_fakeImageHandlers.Count < fakes)
            {
                var newOne = _imageHandlerFactory.Create($"DUMMY-{_fakeImageHandlers.Count}", $"D{_fakeImageHandlers.Count}", 1);
                _fakeImageHandlers.Add(newOne);
            }
            
            Logger.LogDebug($"CapturePipelineSimulator: number of fakes: {_fakeImageHandlers.Count}");
        }
        private string GetFilename()
        {
            if (_filenameList == null)
            {
                // The list is built on first use, so the playback folder setting is read only
                // once. Files must match the C-_L-_G-_I- naming pattern with an IIQ or JPG
                // extension.
                _filenameList = new FilenameList(_flightModeSettingsEventGroup.PlaybackImageFolder.Data,
                    "C-(\\d+)_L-(\\d+)-(\\d+)_G-(\\d+)_I-(\\d+)\\.(IIQ|JPG)");
            }

            // With no matching files in the folder, "Sample.IIQ" is returned even if no capture
            // has happened yet.
            if (_filenameList.Count == 0)
                return "Sample.IIQ";

            // Without a prior valid capture, there is no line or number to match against, so no
            // image is used.
            if (_lastCaptureInfo is null)
                return null;

            string lineNo = _lastCaptureInfo.Value.LineNumber.ToString();
            string imageNo = _lastCaptureInfo.Value.NumberInLine.ToString();

            var matches = _filenameList.ToList().FindAll(
                delegate (KeyValuePair<string, string[]> pair)
                {
                    return pair.Value[1] == lineNo &&
                           pair.Value[2] == imageNo;
                }
            );

            // Only a single match is returned. Zero matches or more than one yield null, which
            // stops the MEP loop.
            if (matches.Count == 1)
                return matches[0].Key;

            return null;
        }
    }
}
