using ThreadingSupport;
using VelvaTo;
using P1Infrastructure.DataEvents;
using EventSupportP1.ConfiguredEvents;
using iXFlight.EventGroups;
using iXFlight.EventHandlers;
using P1Infrastructure.Tests;

namespace iXFlight.FlightManagement.Common.PositionedModels.AircraftModel
{
    /// <summary>
    /// Which side owns the aircraft model.
    /// </summary>
    public enum AircraftOwner
    {
        OperatorOwner, PilotOwner
    }
}
