/*
 * Names three sources the UTC time can come from: GPS time, GPS week seconds, or the PC clock.
 */
using VelvaTo;
using P1Infrastructure.DataEvents;
using iXFlight.EventGroups;
using P1Infrastructure.Logging;
using iXFlight.FlightManagement.Common.PositionedModels.AircraftModel;
using Logger = P1Infrastructure.Logging.Logger;

namespace iXFlight.EventHandlers
{
    public enum  UtcSource { UtcSourceGpsTime, UtcSourceGpsWeekSeconds, UtcSourcePC }
}
