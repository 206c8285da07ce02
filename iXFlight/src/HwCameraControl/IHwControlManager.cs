/*
 * Contract for hardware camera control. It is initialised with data events for an enabled flag,
 * line number and GPS capture info, plus the camera system and capture engine events.
 */
using iXFlight.CameraManagement;
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using P1Infrastructure.DataEvents;

namespace iXFlight.HwCameraControl
{
    interface IHwControlManager
    {
        void Init(DataEvent<bool> enabledEvent,
            DataEvent<FlightLineId> lineNoEvent,
            DataEvent<GpsCaptureInfo> gpsCaptureInfoEvent,
            CameraSystemEvents cameraEvents,
            CaptureEngineEvents captureEngineEvents);
    }
}
