using VelvaTo;
using P1Infrastructure.DataEvents;
using EventSupportP1.ConfiguredEvents;
using iXFlight.EventGroups;
using P1Infrastructure.Logging;
using P1Infrastructure.Tests;
using iXFlight.FlightManagement.Common.PositionedModels.AircraftModel;
using Logger = P1Infrastructure.Logging.Logger;
using iXFlight.FlightManagement.Replan;

namespace iXFlight.EventHandlers
{
    /// <summary>
    /// Where the UTC time is taken from: GPS time, GPS week seconds, or the PC clock.
    /// </summary>
    public enum  UtcSource { UtcSourceGpsTime, UtcSourceGpsWeekSeconds, UtcSourcePC }
}
