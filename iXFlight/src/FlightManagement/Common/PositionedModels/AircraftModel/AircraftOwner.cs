/*
 * Names the two possible owners of the aircraft model: operator or pilot.
 */
using VelvaTo;
using P1Infrastructure.DataEvents;
using iXFlight.EventGroups;
using iXFlight.EventHandlers;

namespace iXFlight.FlightManagement.Common.PositionedModels.AircraftModel
{
    public enum AircraftOwner
    {
        OperatorOwner, PilotOwner
    }
}
