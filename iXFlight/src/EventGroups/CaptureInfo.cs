/*
 * Describes one capture: its flight line, its position within the line, its time and whether it
 * was manual. Unknown marks no capture, with line Unknown and number -1, and leaves When at its
 * default.
 */
using FlightLineModel = iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;

namespace iXFlight.EventGroups
{
    public struct CaptureInfo
    {
        public const int NoNumberInLine = -1;
        public static readonly FlightLineModel.FlightLineId NoLineNumber = FlightLineModel.FlightLineId.Unknown;

        public FlightLineModel.FlightLineId LineNumber;
        public int NumberInLine;
        public DateTime When;
        public bool IsManual;

        public static CaptureInfo Unknown = new()
        {
            LineNumber = NoLineNumber,
            NumberInLine = NoNumberInLine,
            IsManual = false,
        };
    }
}
