/*
 * Lists six capture states. Waiting is first, so it is the default value of the enum.
 */
using P1Infrastructure.DataEvents;
using VelvaTo;
using iXFlight.FlightManagement.Plan;
using P1Infrastructure.Logging;
using iXFlight.FlightManagement.Common.PositionedModels.AircraftModel;
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using iXFlight.EventGroups;

namespace iXFlight.FlightManagement.Common.PositionedModels.CaptureModel
{
    public enum CaptureState { Waiting, Partial, Captured, CapturedPreviously, ReceivedMep, Missed }
}
