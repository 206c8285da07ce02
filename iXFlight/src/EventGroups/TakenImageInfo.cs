/*
 * Describes an image actually taken: its flight line, position, GPS event id, UTC time in
 * microseconds and manual flag. Unknown sets the GPS id to ulong.MaxValue, builds the line id from
 * -1 and 0, and sets the other numbers to -1 as markers.
 */
using FlightLineModel = iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;

namespace iXFlight.EventGroups
{
    public struct TakenImageInfo
    {
        public FlightLineModel.FlightLineId LineNumber;
        public int NumberInLine;
        public ulong GpsEventId;
        public long UtcMicroSeconds;
        public bool IsManual;

        public static TakenImageInfo Unknown = new()
        {
            GpsEventId = ulong.MaxValue,
            LineNumber = new FlightLineModel.FlightLineId(-1, 0),
            NumberInLine = -1,
            UtcMicroSeconds = -1,
            IsManual = false,
        };
    }
}
