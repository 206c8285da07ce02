/*
 * Immutable MEP result for one capture position, with value equality over all five fields, so
 * identical results compare equal and hash alike. Unknown reuses the no-line and no-number markers
 * of CaptureInfo, with a default time.
 */
using System;
using FlightLineModel = iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;

namespace iXFlight.EventGroups;

public readonly struct MepInfo : IEquatable<MepInfo>
{
    public readonly MepStatus Status;
    public readonly MepReason Reason;
    public readonly FlightLineModel.FlightLineId LineNumber;
    public readonly int NumberInLine;
    public readonly DateTime When;

    public MepInfo(MepStatus status, MepReason reason, FlightLineModel.FlightLineId lineNumber, int numberInLine, DateTime when)
    {
        Status = status;
        Reason = reason;
        LineNumber = lineNumber;
        NumberInLine = numberInLine;
        When = when;
    }

    public bool Equals(MepInfo other)
    {
        // LineNumber is compared through the object overload of Equals, so the line id's
        // Equals(object) decides the match.
        return Status == other.Status
               && Reason == other.Reason
               && LineNumber.Equals((object)other.LineNumber)
               && NumberInLine == other.NumberInLine
               && When.Equals(other.When);
    }

    public override bool Equals(object? obj)
    {
        return obj is MepInfo other && Equals(other);
    }

    public override int GetHashCode()
    {
        // Enums are cast to int before hashing, and the fields are the same ones Equals compares,
        // so equal values get equal hashes.
        return HashCode.Combine((int)Status, (int)Reason, LineNumber, NumberInLine, When);
    }

    public static readonly MepInfo Unknown = new(MepStatus.Unknown, MepReason.Unknown, CaptureInfo.NoLineNumber, CaptureInfo.NoNumberInLine, new DateTime());
}
