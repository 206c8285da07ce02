/*
 * Single shared set of camera-system events, reached through the static Group: status, capture,
 * MEP, power, IO hardware and taken-image notices. Nothing in the group is persisted. Both raise
 * helpers clear the MEP result before they announce a new capture or black calibration.
 */
using P1Infrastructure.DataEvents;
using P1Infrastructure.DataObjects;

namespace iXFlight.EventGroups
{
    internal class CameraSystemEvents : EventGroup<CameraSystemEvents>
    {
        public static EventGroup<CameraSystemEvents> Group { get; } = new CameraSystemEvents();

        public DataEvent<CameraSystemStatus> CameraSystemStatus { get; }
        public DataEvent<CaptureInfo> CaptureEvent { get; }
        public TriggerEvent RequestBlackCalibrationEvent { get; }
        public DataEvent<MepInfo> MepEvent { get; }
        public DataEvent<Available<bool>> CameraPowerEvent { get; }
        public DataEvent<Available<bool>> AccessoriesPowerEvent { get; }
        public DataEvent<IoHardwareState> IoHardwareStateEvent { get; }
        public DataEvent<TakenImageInfo> TakenImageEvent { get; }
        public DataEvent<bool> EnableCapturing { get; set; }

        private CameraSystemEvents()
        {
            // The list is empty, so no event in this group is saved.
            EventsToPersist = new DataEventBase[] { };

            CameraSystemStatus = new DataEvent<CameraSystemStatus>(nameof(this.CameraSystemStatus), iXFlight.EventGroups.CameraSystemStatus.Bad);
            CaptureEvent = new DataEvent<CaptureInfo>("Capture", CaptureInfo.Unknown);
            RequestBlackCalibrationEvent = new TriggerEvent(nameof(RequestBlackCalibrationEvent));
            MepEvent = new DataEvent<MepInfo>("MEPEvent", MepInfo.Unknown);
            CameraPowerEvent = new DataEvent<Available<bool>>(nameof(CameraPowerEvent), 
                new Available<bool>(false, false));
            AccessoriesPowerEvent = new DataEvent<Available<bool>>(nameof(AccessoriesPowerEvent),
                new Available<bool>(false, false));
            IoHardwareStateEvent = new DataEvent<IoHardwareState>(nameof(IoHardwareStateEvent), IoHardwareState.NotAvailable);
            TakenImageEvent = new DataEvent<TakenImageInfo>(nameof(TakenImageEvent), TakenImageInfo.Unknown);
        }

        /// <summary>
        /// MEP is reset to Unknown before the capture is published, so a capture handler does not
        /// find the previous capture's result in MepEvent.
        /// </summary>
        public void RaiseCaptureEvent(CaptureInfo captureInfo)
        {
            MepEvent.Data = MepInfo.Unknown;
            CaptureEvent.Data = captureInfo;
        }

        /// <summary>
        /// Uses the same reset order as RaiseCaptureEvent: MEP is cleared before the trigger is
        /// signalled.
        /// </summary>
        public void RaiseBlackCalibrationEvent()
        {
            MepEvent.Data = MepInfo.Unknown;
            RequestBlackCalibrationEvent.Signal();
        }
    }
}
